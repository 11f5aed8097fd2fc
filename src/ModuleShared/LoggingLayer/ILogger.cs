/*
 * Logging contracts. A logger has one method per level, each with a RawString and a
 * FormattableString overload, an event for logged messages, a prompt that returns the user's
 * answer, and a context name. An audit log records entries by source, user and enum category, and
 * reads them back by time or by search.
 */
using System;
using System.Collections.Generic;

namespace ModuleShared
{
    /// <summary>
    /// Declared order gives underlying values from Debug 0 to Console 9. Chat and Console come
    /// after Fatal, so a numeric test such as level &gt;= Warning also admits them.
    /// </summary>
    public enum LogLevels
    {
        Debug,
        Dev,
        Activity,
        Info,
        Notice,
        Warning,
        Error,
        Fatal,
        Chat,
        Console
    }

    public interface ILogger
    {
        event EventHandler<LogEventArgs> MessageLogged;

        void Activity(RawString message);
        void Debug(RawString message);
        void Developer(RawString message);
        void Error(RawString message);
        void Fatal(RawString message);
        void Info(RawString message);
        void Notice(RawString message);
        void Warning(RawString message);
        void ConsoleOutput(RawString message);
        /// <summary>
        /// Chat takes the speaker's name apart from the message text, in both overloads.
        /// </summary>
        void Chat(string who, RawString message);

        void Activity(FormattableString message);
        void Debug(FormattableString message);
        void Developer(FormattableString message);
        void Error(FormattableString message);
        void Fatal(FormattableString message);
        void Info(FormattableString message);
        void Notice(FormattableString message);
        void Warning(FormattableString message);
        void ConsoleOutput(FormattableString message);
        void Chat(string who, FormattableString message);

        /// <summary>
        /// Hidden and DefaultValue are passed through with the prompt; the answer comes back as a
        /// string.
        /// </summary>
        string Query(string Prompt, string DefaultValue, bool Hidden);

        void SetContext(string Name);
    }

    public interface IAuditLogEntry
    {
    }

    public interface IAuditLog
    {
        /// <summary>
        /// Source and User are given explicitly here; the shorter overload takes only a category
        /// and a message.
        /// </summary>
        void AddAuditLogEntry(string Source, string User, Enum Category, string Message = "");
        void AddAuditLogEntry(Enum Category, string Message = "");
        /// <summary>
        /// Before is nullable, and Count caps how many entries are requested.
        /// </summary>
        IEnumerable<IAuditLogEntry> GetEntries(DateTime? Before, int Count);
        IEnumerable<IAuditLogEntry> SearchEntries(AuditSearchParams parameters);
    }
}
