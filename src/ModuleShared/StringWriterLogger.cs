/*
 * Logger that appends each message to a caller-supplied StringWriter as a line "[Level] text" and
 * then raises MessageLogged with the same text. Every public logging overload ends in the private
 * WriteLine. The FormattableString overloads get there by converting to RawString and calling the
 * matching RawString overload. Query never prompts and returns an empty string, and SetContext
 * does nothing.
 */
using System;
using System.IO;

namespace ModuleShared
{
    public class StringWriterLogger : ILogger
    {
        private readonly StringWriter _sw;

        public event EventHandler<LogEventArgs> MessageLogged;

        public StringWriterLogger(StringWriter sw)
        {
            _sw = sw;
        }

        /// <summary>
        /// Writes before raising the event, so the line is already in the writer even if a handler
        /// throws. Handlers run on the caller's thread with an empty Origin and a UTC timestamp.
        /// Example: Error("disk full") writes "[Error] disk full".
        /// </summary>
        private void WriteLine(LogLevels level, string line)
        {
            _sw.WriteLine($"[{level}] {line}");
            MessageLogged?.Invoke(this, new LogEventArgs()
            {
                Level = level.ToString(),
                Message = line,
                Origin = "",
                Timestamp = DateTime.UtcNow
            });
        }

        public void Activity(RawString message)
        {
            WriteLine(LogLevels.Activity, message.Value);
        }

        public void Chat(string who, RawString message)
        {
            // The sender goes into the message text rather than the level, e.g. "[Chat] player1 :
            // hi".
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
            // Developer messages are tagged with the LogLevels.Dev name, so they appear as "[Dev]
            // ...", not "[Developer] ...".
            WriteLine(LogLevels.Dev, message.Value);
        }

        public void ConsoleOutput(RawString message)
        {
            WriteLine(LogLevels.Console, message.Value);
        }

        public void Activity(FormattableString message)
        {
            Activity((RawString)message);
        }

        public void Chat(string who, FormattableString message)
        {
            // Chat, Developer and ConsoleOutput format with ToString and pass the string on to the
            // RawString overload, while the others cast; both routes end in WriteLine.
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

        public string Query(string Prompt, string DefaultValue = "", bool Hidden = false)
        {
            return "";
        }

        public void SetContext(string Name)
        {
        }
    }
}
