using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace ModuleShared.Tests
{
    public enum AuditCategory { Login }

    [Collection("Console")]
    public class LoggerTests
    {
        internal static string CaptureConsole(Action action, string input = "")
        {
            TextReader originalIn = Console.In;
            TextWriter originalOut = Console.Out;
            StringWriter output = new StringWriter();
            try
            {
                Console.SetOut(output);
                Console.SetIn(new StringReader(input));
                action();
            }
            finally
            {
                Console.SetIn(originalIn);
                Console.SetOut(originalOut);
            }
            return output.ToString();
        }

        [Fact]
        public void ConsoleLoggerHonoursItsLevel()
        {
            List<string> logged = new List<string>();
            string output = CaptureConsole(() =>
            {
                ConsoleLogger log = new ConsoleLogger(SupportedOS.Linux);
                log.MessageLogged += (s, e) => logged.Add(e.Level + ":" + e.Message);
                log.Debug("hidden detail");
                log.Info("server up");
                log.Warning("disk low");
                log.Error("crashed");
            });
            Assert.DoesNotContain("hidden detail", output);
            Assert.Matches(@"\[Info/\d+\] server up", output);
            Assert.Matches(@"\[Warning/\d+\] disk low", output);
            Assert.Matches(@"\[Error/\d+\] crashed", output);
            Assert.Equal(new[] { "Info:server up", "Warning:disk low", "Error:crashed" }, logged);

            try
            {
                Environment.SetEnvironmentVariable("AMP_LOG_LEVEL", "Debug");
                output = CaptureConsole(() => new ConsoleLogger(SupportedOS.Linux).Debug("shown detail"));
                Assert.Matches(@"\[Debug/\d+\] shown detail", output);

                Environment.SetEnvironmentVariable("AMP_LOG_LEVEL", "Chatty");
                ConsoleLogger fallback = null;
                CaptureConsole(() => fallback = new ConsoleLogger(SupportedOS.Linux));
                Assert.Equal(LogLevels.Activity, fallback.MinLogLevel);
            }
            finally
            {
                Environment.SetEnvironmentVariable("AMP_LOG_LEVEL", null);
            }

            CaptureConsole(() =>
            {
                ConsoleLogger log = new ConsoleLogger(SupportedOS.Linux);
                Assert.Equal("typed", log.Query("Name?", "default", false));
                Assert.Equal("default", log.Query("Name?", "default", false));
            }, "typed\n\n");
        }

        [Fact]
        public void OtherLoggersWriteLevelAndText()
        {
            List<string> logged = new List<string>();
            DebugLogger debug = new DebugLogger();
            debug.MessageLogged += (s, e) => logged.Add(e.Message);
            string output = CaptureConsole(() =>
            {
                debug.Notice("backup started");
                debug.AddAuditLogEntry("Web", "admin", AuditCategory.Login, "signed in");
                NullLogger.Default.Error("nothing");
            });
            Assert.Equal("[Notice] backup started" + Environment.NewLine + "[Activity] Audit: Web/admin [Login] signed in" + Environment.NewLine, output);
            Assert.Equal(new[] { "backup started", "Audit: Web/admin [Login] signed in" }, logged);

            StringWriter written = new StringWriter();
            StringWriterLogger stringLog = new StringWriterLogger(written);
            stringLog.MessageLogged += (s, e) => logged.Add(e.Level);
            stringLog.Warning("low memory");
            stringLog.Chat("Alice", "hello");
            Assert.Equal("[Warning] low memory" + Environment.NewLine + "[Chat] Alice : hello" + Environment.NewLine, written.ToString());
            Assert.Equal(new[] { "Warning", "Chat" }, logged.Skip(2));

            written.GetStringBuilder().Clear();
            TextWriterWrapper wrapper = new TextWriterWrapper(stringLog);
            wrapper.WriteLine("Got a bad hardware address length for an AF_PACKET 16 8");
            wrapper.WriteLine("kept line");
            Assert.Equal("[Debug] kept line" + Environment.NewLine, written.ToString());
        }

        [Fact]
        public void ExceptionsAreLoggedWithInnerOnesAndCleanTraces()
        {
            Exception caught;
            try
            {
                try
                {
                    throw new InvalidOperationException("inner failure");
                }
                catch (Exception inner)
                {
                    throw new ApplicationException("outer failure", inner);
                }
            }
            catch (Exception ex)
            {
                caught = ex;
            }

            StringWriter written = new StringWriter();
            new StringWriterLogger(written).WriteException(caught);
            string text = written.ToString();
            Assert.Contains("[Error] [0] (ApplicationException) : outer failure", text);
            Assert.Contains("[Error] [1] (InvalidOperationException) : inner failure", text);
            Assert.Contains("at ModuleShared.Tests.LoggerTests.ExceptionsAreLoggedWithInnerOnesAndCleanTraces()", text);
            Assert.DoesNotContain(":line ", text);

            written.GetStringBuilder().Clear();
            new StringWriterLogger(written).WriteExceptionDebug(caught);
            Assert.Contains("[Debug] [1] (InvalidOperationException) : inner failure", written.ToString());
        }
    }
}
