/*
 * Holds the current web session separately for each async flow, so every call chain sees its own
 * session value.
 */
using System.Threading;

namespace ModuleShared
{
	public static class AMPSession
	{
		private static readonly AsyncLocal<IWebSession> _CurrentAsync = new AsyncLocal<IWebSession>();

		public static IWebSession Current
		{
			get => _CurrentAsync.Value;
			internal set => _CurrentAsync.Value = value;
		}
	}
}
