/*
 * Loads translation tables from the JSON files in WebRoot/Locale, keyed by locale name, and
 * translates strings into the current locale. The locale is chosen on each call from the
 * async-local session, then the server default, then "en". For "en" or a locale with no loaded
 * table, the text comes back unchanged. A loaded locale that lacks the key returns a visible
 * MISSING TRANSLATION marker instead of the text.
 */
using ModuleShared;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ModuleShared
{
	public static class LogLocalization
	{
		class LocaleDataInfo
		{
			public string LocaleName { get; set; }
			public Dictionary<string, string> Strings { get; set; }
		}

		private static readonly SortedDictionary<string, SortedDictionary<string, string>> localeData = new SortedDictionary<string, SortedDictionary<string, string>>();

		/// <summary>
		/// The flag is set before any loading, so a missing directory or a failed load is never
		/// retried by a later Init call.
		/// </summary>
		private static bool initComplete = false;
		public static void Init(string defaultLocale = "en")
		{
			if (initComplete) return;
			initComplete = true;

			DefaultServerLocale = defaultLocale;

			DirectoryInfo localeDir = new DirectoryInfo("WebRoot/Locale");

			if (!localeDir.Exists)
			{
				Utilities.DefaultLogger.Info($"No locale data exists (Missing WebRoot/Locale directory). Translations will not be available.");
				return;
			}

			IEnumerable<FileInfo> JsonFiles = localeDir.EnumerateFiles("*.json");

			if (!JsonFiles.Any())
			{
				Utilities.DefaultLogger.Info($"No locale data exists (WebRoot/Locale contains no json files). Translations will not be available.");
				return;
			}

			foreach(FileInfo LocaleFile in JsonFiles)
			{
				try
				{
					// Each file must deserialize to a LocaleName and a Strings map. A file that
					// fails, including one with no LocaleName, is logged and skipped while the
					// other files still load.
					LocaleDataInfo data = JsonConvert.DeserializeObject<LocaleDataInfo>(File.ReadAllText(LocaleFile.FullName));

					// The first file loaded for a locale wins, and any later file for the same
					// locale is skipped.
					if (localeData.ContainsKey(data.LocaleName))
					{
						Utilities.DefaultLogger.Warning($"Duplicate locale data found for {data.LocaleName} from {LocaleFile.Name}. This will be ignored.");
						continue;
					}
					else
					{
						Utilities.DefaultLogger.Debug($"Loading locale data for {data.LocaleName} from {LocaleFile.Name}...");

						localeData[data.LocaleName] = new SortedDictionary<string, string>(data.Strings);
					}
				}
				catch(Exception ex)
				{
					Utilities.DefaultLogger.Error($"Error loading locale data for {LocaleFile.FullName}...");
					Utilities.DefaultLogger.WriteExceptionDebug(ex);
				}
			}
		}

		public static IEnumerable<string> AvailableLocales => localeData.Keys;
		public static string DefaultServerLocale { get; set; } = null;

		public static string LocaliseFormattable(FormattableString data)
		{
			string CurLocale = AMPSession.Current?.PreferredLocale ?? DefaultServerLocale ?? "en";

			if (CurLocale == "en" || !localeData.ContainsKey(CurLocale))
				return data.ToString();

			SortedDictionary<string, string> local_data = localeData[CurLocale];

			if (!local_data.ContainsKey(data.Format))
				return $"MISSING TRANSLATION ({CurLocale}) - {data} : {data.Format}";

			try
			{
				// The lookup key is the composite format with its placeholders, e.g. "Started
				// {0}". The translated format is filled with the original arguments, and a format
				// that doesn't fit those arguments yields the BAD TRANSLATION text instead of
				// throwing.
				return string.Format(local_data[data.Format], data.GetArguments());
			}
			catch
			{
				return $"BAD TRANSLATION DATA ({CurLocale}) - {data}";
			}
		}

		public static string LocaliseString(string data)
		{
			// A null input returns null rather than a marker. Otherwise the whole string is the
			// lookup key.
			if (data == null)
				return null;

			string CurLocale = AMPSession.Current?.PreferredLocale ?? DefaultServerLocale ?? "en";

			if (CurLocale == "en" || !localeData.ContainsKey(CurLocale))
				return data.ToString();

			SortedDictionary<string, string> local_data = localeData[CurLocale];

			if (!local_data.ContainsKey(data))
				return "MISSING TRANSLATION (" + CurLocale + ") - " + data;

			return local_data[data];
		}
	}
}
