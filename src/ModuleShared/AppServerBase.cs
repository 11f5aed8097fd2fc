/*
 * Base for an application server that tracks a lifecycle state, reports process metrics, keeps a
 * short console backscroll and routes each output line to regex-matched handlers. Setting State
 * raises StateChanged, and WaitForStateAsync listens to that event so callers can await a target
 * state. Metrics and the start time are read from the process only while the state is in
 * ValidStates and a process is set. Otherwise they fall back to zero or to the current time. The
 * constructor scans the concrete type for MessageHandlerAttribute methods and fills the async and
 * sync handler tables. ProcessOutput walks those tables, async first.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace ModuleShared
{
    public abstract class AppServerBase
    {
        /// <summary>
        /// Set once in the constructor, falling back to Utilities.DefaultLogger when null is
        /// passed. It is used for the state-change debug line and to echo injected output.
        /// </summary>
        private readonly ILogger log;

        /// <summary>
        /// Synchronous handler: receives the successful match for an output line, and its bool
        /// becomes ProcessOutput's result.
        /// </summary>
        public delegate bool MessageHandlingDelegate(Match match);
        /// <summary>
        /// Async variant; ProcessOutput gets the bool from the returned task through UnwrapTask.
        /// </summary>
        public delegate Task<bool> MessageHandlingDelegateAsync(Match match);

        [ScheduleableEvent("The application state changes")]
        public event EventHandler<ApplicationStateChangeEventArgs> StateChanged;

        private ApplicationState _state;
        public ApplicationState State
        {
            get => _state;
            set
            {
                // Assigning the current state again is a no-op, so repeats raise no event and log
                // no line.
                if (_state != value)
                {
                    // The old value is kept so the event can report the transition, e.g. from
                    // Starting to Ready.
                    ApplicationState previous = _state;
                    _state = value;

                    // Raised after the field is updated, so a handler that reads State sees the
                    // new value. WaitForStateAsync depends on this event.
                    StateChanged.InvokeSafe(this, new ApplicationStateChangeEventArgs(previous, value));

                    log.Debug($"Application state changed from {previous} to {value}");
                }
            }
        }

        public virtual SupportedOS SupportedOperatingSystems { get; } = SupportedOS.Windows | SupportedOS.Linux;

        public virtual Architecture SupportedPlatforms { get; } = Architecture.x86_64;

        public AMPProcess ApplicationProcess { get; protected set; }

        public virtual bool SupportsSleep => false;
        public virtual bool CanRunVirtualized => true;
        public virtual bool CanUpdateApplication => true;
        public virtual bool ReadyToUpdate => true;
        public virtual int MaxRAMUsage => 0;
        public virtual string ModuleAuthor => "CaldaNix Limited";
        /// <summary>
        /// States in which the process is expected to exist; CanQueryMetrics checks membership
        /// here. The list is static and shared by every subclass, so changing it changes the rule
        /// for all servers.
        /// </summary>
        protected static List<ApplicationState> ValidStates { get; } = new List<ApplicationState>
        {
            ApplicationState.Starting,
            ApplicationState.Ready,
            ApplicationState.Stopping
        };

        /// <summary>
        /// Guards every metric read below. It is false when the state is outside ValidStates or no
        /// process is assigned, which keeps ApplicationProcess from being dereferenced while null.
        /// </summary>
        private bool CanQueryMetrics =>
            ValidStates.Contains(State) && ApplicationProcess != null;

        /// <summary>
        /// This and the three RAM and swap getters below return 0 whenever metrics can't be
        /// queried, so a stopped server reads as idle instead of throwing.
        /// </summary>
        public int GetCPUUsage()
        {
            if (!CanQueryMetrics)
                return 0;

            return ApplicationProcess.CPUUsage;
        }

        public int GetRAMUsage()
        {
            if (!CanQueryMetrics)
                return 0;

            return ApplicationProcess.MemoryUsageMB;
        }

        public int GetPhysicalRAMUsage()
        {
            if (!CanQueryMetrics)
                return 0;

            return ApplicationProcess.PhysicalRAMUsageMB;
        }

        public int GetSwapUsage()
        {
            if (!CanQueryMetrics)
                return 0;

            return ApplicationProcess.SwapUsageMB;
        }

        public DateTime StartTime
        {
            get
            {
                // Falls back to the current UTC time, so outside the valid states StartTime reads
                // as now.
                if (!CanQueryMetrics)
                    return DateTime.UtcNow;

                // Converted to UTC so it subtracts consistently from DateTime.UtcNow in Uptime.
                return ApplicationProcess.StartTime.ToUniversalTime();
            }
        }

        public TimeSpan Uptime
        {
            get
            {
                // Returns a zero span directly rather than relying on the StartTime fallback.
                if (!CanQueryMetrics)
                    return new TimeSpan(0);

                // For example, a process that started at 10:00 UTC and is read at 10:30 UTC gives
                // 30 minutes.
                return DateTime.UtcNow.Subtract(StartTime);
            }
        }

        /// <summary>
        /// Filled by the constructor from MessageHandlerAttribute. Keys are Regex instances, so
        /// equality is by reference, not by pattern text.
        /// </summary>
        protected readonly Dictionary<Regex, MessageHandlingDelegate> MessageHandlers = new Dictionary<Regex, MessageHandlingDelegate>();

        /// <summary>
        /// Checked before MessageHandlers, so an async handler wins when both kinds match the same
        /// line.
        /// </summary>
        protected readonly Dictionary<Regex, MessageHandlingDelegateAsync> AsyncMessageHandlers = new Dictionary<Regex, MessageHandlingDelegateAsync>();

        /// <summary>
        /// Backscroll cap: AddConsoleEntry drops the oldest entry once the list holds more than 40.
        /// </summary>
        private const int consoleBackscrollLength = 40;
        /// <summary>
        /// The capacity is 41 because an entry is added before the oldest is removed, so the list
        /// briefly holds one extra item. Every access locks on this list.
        /// </summary>
        private readonly List<ConsoleEntry> consoleLines = new List<ConsoleEntry>(consoleBackscrollLength + 1);
        /// <summary>
        /// Returns a copy of the entries strictly newer than Timestamp, and null means all entries.
        /// An entry whose timestamp equals the argument is excluded, so passing the last timestamp
        /// seen returns only new lines. ToList runs inside the lock, so callers never enumerate the
        /// live list.
        /// </summary>
        public IEnumerable<ConsoleEntry> GetEntriesSince(DateTime? Timestamp = null)
        {
            lock (consoleLines)
                return consoleLines.Where(cl => cl.Timestamp > (Timestamp ?? DateTime.MinValue)).ToList();
        }

        public void InjectOutput(string Source, string Data)
        {
            // Wraps raw text as a Console-type entry stamped with the current UTC time.
            ConsoleEntry entry = new ConsoleEntry()
            {
                Contents = Data,
                Source = Source,
                Type = "Console",
                Timestamp = DateTime.UtcNow
            };
            // Stored unless a ConsoleOutputReceived subscriber cancels it, and echoed to the
            // logger either way.
            AddConsoleEntry(entry);
            log.ConsoleOutput(Data);
        }

        /// <summary>
        /// Raised for each new entry before it is stored; setting Cancel on the args discards the
        /// entry.
        /// </summary>
        public event EventHandler<CancelableEventArgs<ConsoleEntry>> ConsoleOutputReceived;
        public void AddConsoleEntry(ConsoleEntry newEntry)
        {
            lock (consoleLines)
            {
                // Subscribers run while the list lock is held, so other threads reading or adding
                // entries wait until they return.
                if (ConsoleOutputReceived != null)
                {
                    CancelableEventArgs<ConsoleEntry> args = new CancelableEventArgs<ConsoleEntry>(newEntry);
                    ConsoleOutputReceived(this, args);
                    if (args.Cancel)
                        return;
                }

                consoleLines.Add(newEntry);

                // Trims from the front to keep the 40 newest entries; the 41st add removes index
                // 0, the oldest.
                if (consoleLines.Count > consoleBackscrollLength)
                    consoleLines.RemoveAt(0);
            }
        }

        /// <summary>
        /// Runs at most one handler per line: the first whose regex matches, trying the async table
        /// first and then the sync one, each in dictionary enumeration order. Blank or whitespace
        /// lines return true without any handler. The result is false when nothing matches or when
        /// the matched handler throws.
        /// </summary>
        protected virtual bool ProcessOutput(string data)
        {
            if (string.IsNullOrWhiteSpace(data))
                return true;

            foreach (KeyValuePair<Regex, MessageHandlingDelegateAsync> handler in AsyncMessageHandlers)
            {
                Match match;

                try
                {
                    // A regex that throws while matching is logged and skipped, so later handlers
                    // still get a chance.
                    match = handler.Key.Match(data);
                }
                catch (Exception ex)
                {
                    Utilities.DefaultLogger.Error($"Error processing async message handler: {handler.Key}, {ex.Message}");
                    Utilities.DefaultLogger.WriteException(ex);
                    continue;
                }

                if (match.Success)
                {
                    try
                    {
                        // Returning here ends the scan, so no other handler sees this line.
                        return handler.Value(match).UnwrapTask();
                    }
                    catch (Exception ex)
                    {
                        Utilities.DefaultLogger.Error($"Error processing async message handler: {handler.Value.Method.Name}, {ex.Message}");
                        Utilities.DefaultLogger.WriteException(ex);
                    }
                    // Reached only when the handler threw. The line counts as unhandled, and no
                    // further handler is tried.
                    return false;
                }
            }

            // Same flow as the async loop, reached only when no async pattern matched.
            foreach (KeyValuePair<Regex, MessageHandlingDelegate> handler in MessageHandlers)
            {
                Match match;

                try
                {
                    match = handler.Key.Match(data);
                }
                catch (Exception ex)
                {
                    Utilities.DefaultLogger.Error($"Error processing message handler: {handler.Key}, {ex.Message}");
                    Utilities.DefaultLogger.WriteException(ex);
                    continue;
                }

                if (match.Success)
                {
                    try
                    {
                        return handler.Value(match);
                    }
                    catch (Exception ex)
                    {
                        Utilities.DefaultLogger.Error($"Error processing message handler: {handler.Value.Method.Name}, {ex.Message}");
                        Utilities.DefaultLogger.WriteException(ex);
                    }
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Completes with whichever listed state the server reaches first. If it is already in one,
        /// a completed task is returned at once with no subscription. There is no timeout or
        /// cancellation, so the task stays pending if no listed state is ever reached, including
        /// when the list is empty.
        /// </summary>
        public Task<ApplicationState> WaitForStateAsync(params ApplicationState[] waitForState)
        {
            if (waitForState.Contains(State))
                return Task.FromResult(State);

            TaskCompletionSource<ApplicationState> tcs = new TaskCompletionSource<ApplicationState>();

            // Declared as null first so the lambda can refer to itself when unsubscribing.
            EventHandler<ApplicationStateChangeEventArgs> stateHandler = null;
            stateHandler = (object sender, ApplicationStateChangeEventArgs e) =>
            {
                if (waitForState.Contains(e.NextState))
                {
                    StateChanged -= stateHandler;
                    // TrySetResult tolerates a second call if two state changes race before the
                    // handler is removed.
                    tcs.TrySetResult(e.NextState);
                }
            };
            StateChanged += stateHandler;
            // Runs the handler once by hand after subscribing, passing the current State as both
            // previous and next. This covers a change that landed between the first Contains check
            // and the subscription.
            stateHandler(this, new ApplicationStateChangeEventArgs(State, State));

            return tcs.Task;
        }

        /// <summary>
        /// The scan uses GetType(), so it sees public and non-public instance methods of the
        /// concrete type. Methods are ordered ascending by the Priority of their first attribute,
        /// with a missing value taken as 0, so lower values are added to the tables first.
        /// </summary>
        protected AppServerBase(ILogger log = null)
        {
            this.log = log ?? Utilities.DefaultLogger;
            foreach ((MethodInfo method, IEnumerable<MessageHandlerAttribute> attribs) entry in from m in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                                                                                                  where m.GetCustomAttributes<MessageHandlerAttribute>().Any()
                                                                                                  select (method: m, attribs: m.GetCustomAttributes<MessageHandlerAttribute>()) into p
                                                                                                  orderby (p.attribs.FirstOrDefault()?.Priority ?? 0)
                                                                                                  select p)
            {
                ParameterInfo[] parameters = entry.method.GetParameters();
                // Only methods taking exactly one Match parameter qualify. Other methods, and
                // qualifying methods that return neither Task<bool> nor bool, are ignored without
                // any message.
                if (parameters.Length == 1 && parameters[0].ParameterType == typeof(Match))
                {
                    if (entry.method.ReturnType == typeof(Task<bool>))
                    {
                        // The delegate is bound to this instance, so handlers act on this object's
                        // state.
                        MessageHandlingDelegateAsync handler = entry.method.CreateDelegate<MessageHandlingDelegateAsync>(this);

                        foreach (MessageHandlerAttribute attrib in entry.attribs)
                        {
                            // Each attribute adds its own regex key pointing to the same delegate.
                            // Add throws if that Regex instance is already a key.
                            AsyncMessageHandlers.Add(attrib.Expression, handler);
                        }
                        // Skips the bool check, since the return type is already known.
                        continue;
                    }
                    if (entry.method.ReturnType == typeof(bool))
                    {
                        MessageHandlingDelegate handler = entry.method.CreateDelegate<MessageHandlingDelegate>(this);

                        foreach (MessageHandlerAttribute attrib in entry.attribs)
                        {
                            MessageHandlers.Add(attrib.Expression, handler);
                        }
                    }
                }
            }
        }
    }
}
