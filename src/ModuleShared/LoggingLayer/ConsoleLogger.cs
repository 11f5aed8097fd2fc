/*
 * Logger and audit sink that writes filtered, color-coded lines to the console. The minimum level
 * is read once from an environment variable in the constructor and falls back to Activity. Every
 * level method funnels into WriteLine, which runs under a static lock shared by all instances. It
 * drops blank or below-threshold lines, raises MessageLogged, then prints the line with its level
 * and managed thread id. Audit entries become Activity lines, and Query reads one answer from
 * standard input.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace ModuleShared
{
    public class ConsoleLogger : ILogger, IAuditLog
    {
        public event EventHandler<LogEventArgs> MessageLogged;

        /// <summary>
        /// Used only by Query, to pick the cursor row it rewrites.
        /// </summary>
        private readonly SupportedOS OS;

        /// <summary>
        /// Becomes true after any failure to set console colors, and from then on color changes are
        /// skipped for this instance.
        /// </summary>
        private bool ConsoleColorError = false;

        /// <summary>
        /// Public and reassignable. WriteLine compares levels by the enum's numeric value, so the
        /// filter follows the declaration order of LogLevels.
        /// </summary>
        public LogLevels MinLogLevel = LogLevels.Activity;

        /// <summary>
        /// Static, so lines from every instance and thread print one at a time, and one line's
        /// color can't leak into another's.
        /// </summary>
        private static readonly object ConsoleWriterLock = new object();

        public ConsoleLogger(SupportedOS OS)
        {
            this.OS = OS;

            // Let you specify the log level via an env var, useful for debugging module loads etc
            string env_minloglevel = Environment.GetEnvironmentVariable("AMP_LOG_LEVEL");
            if (env_minloglevel != null)
            {
                // Parsing is case-insensitive. Enum.TryParse also accepts numeric text that names
                // no member, which is why the parsed value is checked again against the defined
                // members.
                if (!Enum.TryParse(env_minloglevel, true, out MinLogLevel))
                    MinLogLevel = LogLevels.Activity;

                // Make sure the log level is actually valid, otherwise set to default
                if (!Enum.IsDefined(typeof(LogLevels), MinLogLevel))
                    MinLogLevel = LogLevels.Activity;

                // Printed directly rather than through WriteLine, so it shows whatever level was
                // chosen.
                Console.WriteLine($"[Info] Logging level set to {MinLogLevel}");
            }
            else
                MinLogLevel = LogLevels.Activity;
        }

        /// <summary>
        /// Synchronized locks on this instance, a separate lock from ConsoleWriterLock; WriteLine
        /// already holds the static lock when it calls here.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void SetConsoleColor(ConsoleColor fg, ConsoleColor bg = ConsoleColor.Black)
        {
            if (!ConsoleColorError)
            {
                try
                {
                    Console.ForegroundColor = fg;

                    // Black is treated as leaving the background alone, so a request for a black
                    // background changes nothing.
                    if (bg != ConsoleColor.Black)
                        Console.BackgroundColor = bg;
                }
                catch
                {
                    ConsoleColorError = true;
                }
            }
        }

        private void WriteLine(LogLevels level, string line)
        {
            lock (ConsoleWriterLock)
            {
                // Blank lines are dropped before the event is raised, so subscribers never see
                // them.
                if (string.IsNullOrWhiteSpace(line))
                    return;

                // Filtering happens before MessageLogged, so subscribers receive only lines at or
                // above MinLogLevel.
                if (level < MinLogLevel)
                    return;

                // Subscribers run inside the static lock, before the line is printed.
                MessageLogged?.Invoke(this, new LogEventArgs()
                {
                    Level = level.ToString(),
                    Message = line,
                    Origin = "",
                    Timestamp = DateTime.UtcNow
                });

                // Levels without a case print in the default color restored by the previous
                // ResetColor.
                switch (level)
                {
                    case LogLevels.Debug:
                        SetConsoleColor(ConsoleColor.DarkGreen);
                        break;

                    case LogLevels.Notice:
                        SetConsoleColor(ConsoleColor.DarkBlue);
                        break;

                    case LogLevels.Warning:
                        SetConsoleColor(ConsoleColor.DarkYellow);
                        break;

                    case LogLevels.Error:
                        SetConsoleColor(ConsoleColor.White, ConsoleColor.Red);
                        break;
                }

                Console.WriteLine($"[{level}/{Thread.CurrentThread.ManagedThreadId}] {line}");

                // Reset after every line so a color never carries over to the next line.
                Console.ResetColor();
            }
        }

        public void Activity(RawString message)
        {
            WriteLine(LogLevels.Activity, message.Value);
        }

        /// <summary>
        /// Formatted as "who : message" before filtering, at Chat level.
        /// </summary>
        public void Chat(string who, RawString message)
        {
            WriteLine(LogLevels.Chat, $"{who} : {message}");
        }

        public void Debug(RawString message)
        {
            WriteLine(LogLevels.Debug, message.Value);
        }

        public void Error(RawString message)
        {
            WriteLine(LogLevels.Error, message.Value);
        }

        public void Info(RawString message)
        {
            WriteLine(LogLevels.Info, message.Value);
        }

        public void Notice(RawString message)
        {
            WriteLine(LogLevels.Notice, message.Value);
        }

        public void Warning(RawString message)
        {
            WriteLine(LogLevels.Warning, message.Value);
        }

        public void Fatal(RawString message)
        {
            WriteLine(LogLevels.Fatal, message.Value);
        }

        public void Developer(RawString message)
        {
            WriteLine(LogLevels.Dev, message.Value);
        }

        public void ConsoleOutput(RawString message)
        {
            WriteLine(LogLevels.Console, message.Value);
        }

        /// <summary>
        /// Each FormattableString overload converts its argument and forwards to the RawString
        /// version. Chat, Developer and ConsoleOutput go through ToString first.
        /// </summary>
        public void Activity(FormattableString message)
        {
            Activity((RawString)message);
        }

        public void Chat(string who, FormattableString message)
        {
            Chat(who, message.ToString());
        }

        public void Debug(FormattableString message)
        {
            Debug((RawString)message);
        }

        public void Developer(FormattableString message)
        {
            Developer(message.ToString());
        }

        public void Error(FormattableString message)
        {
            Error((RawString)message);
        }

        public void Info(FormattableString message)
        {
            Info((RawString)message);
        }

        public void Notice(FormattableString message)
        {
            Notice((RawString)message);
        }

        public void Warning(FormattableString message)
        {
            Warning((RawString)message);
        }

        public void Fatal(FormattableString message)
        {
            Fatal((RawString)message);
        }

        public void ConsoleOutput(FormattableString message)
        {
            ConsoleOutput(message.ToString());
        }

        /// <summary>
        /// Prints the prompt and a "&gt;" marker, then returns the line read. A blank answer is
        /// replaced by DefaultValue when one is given, and the default is echoed over what was
        /// typed.
        /// </summary>
        public string Query(string Prompt, string DefaultValue = null, bool Hidden = false)
        {
            string val;

            Console.WriteLine(Prompt);
            Console.Write(">");

            (int x, int y) cursorPos = (Console.CursorLeft, OS == SupportedOS.Windows ? Console.CursorTop : Math.Max(Console.CursorTop - 1, 0));

            // The cursor position captured just before this read marks where the answer appears.
            // On non-Windows the row is taken one higher, clamped at 0.
            val = Console.ReadLine();

            // Whitespace counts as blank: entering spaces with DefaultValue "yes" returns "yes".
            if (string.IsNullOrWhiteSpace(val) && DefaultValue != null)
            {
                // Clear what they typed and use the default
                val = DefaultValue;
                Console.SetCursorPosition(cursorPos.x, cursorPos.y);
                Console.WriteLine(val);
            }

            // Rewrites the echoed answer as one asterisk per character, so "secret" becomes six
            // asterisks. A null answer writes an empty line.
            if (Hidden)
            {
                Console.SetCursorPosition(cursorPos.x, cursorPos.y);
                Console.WriteLine(new string('*', val?.Length ?? 0));
            }

            Console.WriteLine();

            return val;
        }

        public void SetContext(string Name)
        {

        }

        public void AddAuditLogEntry(string Source, string User, Enum Category, string Message = "")
        {
            // Audit entries pass through the normal level filter as Activity lines, formatted as
            // "Audit: Source/User [Category] Message".
            WriteLine(LogLevels.Activity, $"Audit: {Source}/{User} [{Category}] {Message}");
        }
        public void AddAuditLogEntry(Enum Category, string Message = "")
        {
            // Fills in placeholder source and user names.
            AddAuditLogEntry("Unknown", "None", Category, Message);
        }

        public System.Collections.Generic.IEnumerable<IAuditLogEntry> GetEntries(DateTime? Before, int Count)
        {
            throw new NotImplementedException();
        }

        public System.Collections.Generic.IEnumerable<IAuditLogEntry> SearchEntries(AuditSearchParams parameters)
        {
            throw new NotImplementedException();
        }
    }
}
