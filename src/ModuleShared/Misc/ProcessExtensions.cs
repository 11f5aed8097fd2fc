using System.Diagnostics;

namespace ModuleShared {
	public static partial class ProcessExtensions {
		static Process GetParent_Linux(Process ForProc) {
			try {
				string ppid = Utilities.GetUtilityOutput("ps", string.Format("-o ppid= -p {0}", ForProc.Id)).Trim();
				return Process.GetProcessById(int.Parse(ppid));
			} catch {
				return null;
			}
		}
	}
}
