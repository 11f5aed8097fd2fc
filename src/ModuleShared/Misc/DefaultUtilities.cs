using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace ModuleShared {
	public static class Utilities {
		public static ILogger DefaultLogger { get; set; } = new ConsoleLogger(MiniPlatformInfo.GetOS());

		public static string GetUtilityOutput(string utility, string args = "") {
			ProcessStartInfo psi = new ProcessStartInfo(utility, args) {
				UseShellExecute = false,
				RedirectStandardOutput = true,
				CreateNoWindow = true
			};

			using (Process proc = Process.Start(psi)) {
				string output = proc.StandardOutput.ReadToEnd();
				proc.WaitForExit();
				return output;
			}
		}

		public static string GetEnvPathContaining(string name) {
			string path = Environment.GetEnvironmentVariable("PATH") ?? "";

			return path.Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries)
				.Select(dir => Path.Combine(dir, name))
				.FirstOrDefault(File.Exists);
		}

		public static string CleanStacktrace(string stackTrace) {
			if (stackTrace == null) {
				return string.Empty;
			}

			return Regex.Replace(stackTrace, @" in .+?:line \d+", string.Empty);
		}
	}
}
