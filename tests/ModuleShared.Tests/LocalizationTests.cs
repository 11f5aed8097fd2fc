using System;
using System.IO;
using Xunit;

namespace ModuleShared.Tests
{
    [Collection("Console")]
    public class LocalizationTests
    {
        [Fact]
        public void RawStringsAndLogLinesAreTranslated()
        {
            Directory.CreateDirectory("WebRoot/Locale");
            File.WriteAllText("WebRoot/Locale/fr.json",
                "{ \"LocaleName\": \"fr\", \"Strings\": { \"Server started\": \"Serveur démarré\", \"Player {0} joined with {1} items\": \"{1} objets pour {0}\" } }");
            try
            {
                LogLocalization.Init("fr");
                string player = "Alice";
                int items = 3;

                RawString plain = "Server started";
                FormattableString interpolated = $"Player {player} joined with {items} items";
                RawString formatted = interpolated;
                RawString missing = "Server stopped";
                Assert.Equal("Serveur démarré", plain.Value);
                Assert.Equal("3 objets pour Alice", formatted.Value);
                Assert.Equal("MISSING TRANSLATION (fr) - Server stopped", missing.Value);
                Assert.Contains("fr", LogLocalization.AvailableLocales);

                string output = LoggerTests.CaptureConsole(() => new ConsoleLogger(SupportedOS.Linux).Info($"Player {player} joined with {items} items"));
                Assert.Matches(@"\[Info/\d+\] 3 objets pour Alice", output);
            }
            finally
            {
                LogLocalization.DefaultServerLocale = null;
                Directory.Delete("WebRoot", true);
            }
        }
    }
}
