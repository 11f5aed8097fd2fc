/*
 * Implements ILogger by discarding every message, for use where a logger is required but no output
 * is wanted. The FormattableString overloads forward to the RawString versions, some by cast and
 * some by formatting to a string first, and all end in empty methods. Query always returns an
 * empty string, and MessageLogged is never raised.
 */
using System;

namespace ModuleShared;

public class NullLogger : ILogger
{
    /// <summary>
    /// A single shared instance is enough because the logger holds no state.
    /// </summary>
    public static ILogger Default { get; } = new NullLogger();

    public event EventHandler<LogEventArgs> MessageLogged;

    public void Activity(RawString message)
    {
    }

    public void Chat(string who, RawString message)
    {
    }

    public void Debug(RawString message)
    {
    }

    public void Developer(RawString message)
    {
    }

    public void Error(RawString message)
    {
    }

    public void Info(RawString message)
    {
    }

    public void Notice(RawString message)
    {
    }

    public void Warning(RawString message)
    {
    }

    public void Fatal(RawString message)
    {
    }

    public void ConsoleOutput(RawString message)
    {
    }

    public void Activity(FormattableString message) => Activity((RawString)message);

    /// <summary>
    /// Formats with the current culture before forwarding, unlike the overloads that cast.
    /// </summary>
    public void Chat(string who, FormattableString message) => Chat(who, message.ToString());

    public void Debug(FormattableString message) => Debug((RawString)message);

    public void Developer(FormattableString message) => Developer(message.ToString());

    public void Error(FormattableString message) => Error((RawString)message);

    public void Info(FormattableString message) => Info((RawString)message);

    public void Notice(FormattableString message) => Notice((RawString)message);

    public void Warning(FormattableString message) => Warning((RawString)message);

    public void Fatal(FormattableString message) => Fatal((RawString)message);

    public void ConsoleOutput(FormattableString message) => ConsoleOutput(message.ToString());

    /// <summary>
    /// Ignores the prompt and the supplied default value.
    /// </summary>
    public string Query(string Prompt, string DefaultValue = "", bool Hidden = false) => "";

    public void SetContext(string Name)
    {
    }
}
