/*
 * Writes an exception and its chain of inner exceptions to a logger, at error or debug level. For
 * each exception in the chain it writes the type name, an indexed message line and a cleaned stack
 * trace.
 */
using System;

namespace ModuleShared
{
	public static class LoggerExtensions
	{
		public static void WriteException(this ILogger log, Exception ex)
		{
			Exception curException = ex;
			int current = 0;
			int max = 10;

			while(curException != null)
			{
				// Type names show Win32 as Platform and Mono as Framework, e.g. Win32Exception is
				// written as PlatformException.
				log.Error(curException.GetType().Name.Replace("Win32", "Platform").Replace("Mono", "Framework"));
				log.Error($"[{current}] ({curException.GetType().Name.Replace("Win32", "Platform").Replace("Mono", "Framework")}) : {curException.Message}");
				log.Error(Utilities.CleanStacktrace(curException.StackTrace));
				
				curException = curException.InnerException;
				++current;

				// The loop stops after eleven exceptions, once indices 0 through 10 have been
				// written.
				if (current > max)
					break;
			}
		}

		public static void WriteExceptionDebug(this ILogger log, Exception ex)
		{
			Exception curException = ex;
			int current = 0;
			int max = 10;

			while (curException != null)
			{
				log.Debug(curException.GetType().Name.Replace("Win32", "Platform").Replace("Mono", "Framework"));
				log.Debug($"[{current}] ({curException.GetType().Name.Replace("Win32", "Platform").Replace("Mono", "Framework")}) : {curException.Message}");
				log.Debug(Utilities.CleanStacktrace(curException.StackTrace));

				curException = curException.InnerException;
				++current;

				if (current > max)
					break;
			}
		}
	}
}
