/*
 * Runs command-line tools and captures their output, finds a file on PATH, strips source locations
 * from stack traces and walks the process tree. The process extensions use WMI queries when
 * AMPProcess.RunningInMono is false and the ps utility otherwise, and the ps paths go through
 * GetUtilityOutput. A failed parent lookup returns null, and a child process that cannot be opened
 * is skipped.
 */
using System.Management;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System;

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
				// Output is read to the end before WaitForExit, so a child that fills the pipe
				// buffer is not left blocked; standard error is not captured.
				string output = proc.StandardOutput.ReadToEnd();
				proc.WaitForExit();
				return output;
			}
		}

		public static string GetEnvPathContaining(string name) {
			string path = Environment.GetEnvironmentVariable("PATH") ?? "";

			// Directories are tried in PATH order and the first existing file wins: with PATH
			// "/usr/bin:/bin" and name "ps", /usr/bin/ps is returned if present. The result is
			// null if nothing matches.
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

	public static partial class ProcessExtensions {
		/// <summary>
		/// Only group 1, the leading PID, is read, and the ps header row never matches because it
		/// does not start with digits.
		/// </summary>
		static readonly Regex parsePsRegex = new Regex(@"^\s*(\d+)\s+-?(.+?) ?(?:[: ]+(.+?))?$");

		static Process GetParent_Windows(Process ForProc) {
			try {
				string query = string.Format("SELECT ParentProcessId FROM Win32_Process WHERE ProcessId = {0}", ForProc.Id);
				using (var searcher = new ManagementObjectSearcher("root\\CIMV2", query)) {
					using var collection = searcher.Get();
					using var results = collection.GetEnumerator();
					results.MoveNext();

					// The WMI value comes back boxed as uint, so it must be unboxed as uint before
					// it is narrowed to int.
					return Process.GetProcessById((int) (uint) results.Current["ParentProcessId"]);
				}
			} catch {
				return null;
			}
		}

		static Process GetParent_Linux(Process ForProc) {
			try {
				string ppid = Utilities.GetUtilityOutput("ps", string.Format("-o ppid= -p {0}", ForProc.Id)).Trim();
				return Process.GetProcessById(int.Parse(ppid));
			} catch {
				return null;
			}
		}

		/// <summary>
		/// An iterator, so ps runs only on enumeration. The yield sits outside the try because C#
		/// forbids yield return inside a try block that has a catch.
		/// </summary>
		static IEnumerable<Process> GetChildren_Linux(Process ForProc) {
			string[] Lines = Utilities.GetUtilityOutput("ps", string.Format("--ppid {0} -o pid,command", ForProc.Id)).Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

			foreach (string Line in Lines) {
				Match psMatch = parsePsRegex.Match(Line);
				if (psMatch.Success && int.TryParse(psMatch.Groups[1].Value, out int PID) && PID != 0) {
					Process child;
					try {
						child = Process.GetProcessById(PID);
					} catch {
						Utilities.DefaultLogger.Warning($"Tried to get information for PID {PID}, but failed.");
						continue;
					}

					if (child != null) {
						yield return child;
					}
				}
			}
		}

		static IEnumerable<Process> GetChildren_Win32(Process ForProc) {
			using (var searcher = new ManagementObjectSearcher(string.Format("Select * From Win32_Process Where ParentProcessID={0}", ForProc.Id))) {
				foreach (var processResults in searcher.Get().OfType<ManagementObject>()) {
					if (!int.TryParse(processResults["ProcessID"].ToString(), out int pid)) {
						continue;
					}

					Process process;
					try {
						process = Process.GetProcessById(pid);
					} catch {
						continue;
					}

					if (process == null) {
						continue;
					}

					yield return process;
				}
			}
		}

		public static IEnumerable<Process> GetChildren(this Process ForProc) {
			if (!AMPProcess.RunningInMono) {
                return GetChildren_Win32(ForProc);
			}

			return GetChildren_Linux(ForProc);
		}

		public static Process GetParent(this Process ForProc) {
			if (!AMPProcess.RunningInMono) {
				return GetParent_Windows(ForProc);
			}

			return GetParent_Linux(ForProc);
		}
	}
}
