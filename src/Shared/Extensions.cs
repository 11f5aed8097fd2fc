using Ionic.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Net;
using System.Threading;
using System.Net.NetworkInformation;
using System.Net.Http;
using ModuleShared;
#if NETFRAMEWORK
using System.Management;
#endif
using System.Runtime.CompilerServices;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace ModuleShared
{
	public static class Extensions
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static T UnwrapTask<T>(this Task<T> task) { return task.GetAwaiter().GetResult(); }
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void UnwrapTask(this Task task) { task.GetAwaiter().GetResult(); }


		public static TValue ValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, TValue defaultValue = default)
		{
			return dict.TryGetValue(key, out TValue value) ? value : defaultValue;
		}

		public static void AddIfNotSet<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, TValue value)
		{
			if (!dict.ContainsKey(key))
				dict.Add(key, value);
		}

		public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dict, IEnumerable<KeyValuePair<TKey, TValue>> pairs)
		{
			foreach (var pair in pairs)
				dict[pair.Key] = pair.Value;
		}

		public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
		{
			foreach (T item in source)
				action(item);
		}

		public static void AddEnvirionmentVariable(this System.Diagnostics.ProcessStartInfo info, string key, string value)
		{
			info.EnvironmentVariables[key] = value;
		}

		public static Task ExtractAllAsync(this ZipFile zip, string path, ExtractExistingFileAction existingFileAction = ExtractExistingFileAction.OverwriteSilently, RunningTask task = null)
		{
			ZipErrorAction originalAction = zip.ZipErrorAction;
			zip.ZipErrorAction = ZipErrorAction.Skip;
			return Task.Run(() =>
			{
				try
				{
					zip.ExtractAll(path, existingFileAction);
					task?.End();
				}
				catch
				{
					task?.End(TaskState.Failed, "Error extracting archive");
					if (task == null)
						throw;
				}
				finally
				{
					zip.ZipErrorAction = originalAction;
				}
			});
		}

		public static Task ExtractMultipleAsync(this ZipFile zip, Func<ZipEntry, bool> predicate, string path, ExtractExistingFileAction existingFileAction)
		{
			return Task.Run(() =>
			{
				foreach (var entry in zip.Entries.Where(predicate))
					entry.Extract(path, existingFileAction);
			});
		}

		public static T CreateDelegate<T>(this MethodInfo method, object target = null)
		{
			if (!typeof(T).IsSubclassOf(typeof(Delegate)))
			{
				throw new InvalidOperationException(typeof(T).Name +
					" is not a delegate type");
			}
			return (T)(object)method.CreateDelegate(typeof(T), target);
		}

		public static T Invoke<T>(this MethodInfo method, object obj, params object[] parameters)
		{
			return (T)method.Invoke(obj, parameters);
		}

		public static T GetValue<T>(this FieldInfo info, object obj)
		{
			return ((T)info.GetValue(obj));
		}

		public static string GetFriendlyTypeName(this Type t, bool DynamicForComplex = false)
		{
			if (t.IsGenericType)
			{
				if (t.BaseType == typeof(Task<>) || t.BaseType == typeof(Task))
				{
					return t.GenericTypeArguments.FirstOrDefault().GetFriendlyTypeName(DynamicForComplex);
				}
				else
				{
					string baseName = t.Name.Substring(0, t.Name.Length - 2);
					string parameterNames = string.Join(", ", t.GenericTypeArguments.Select(a => a.GetFriendlyTypeName(DynamicForComplex)).ToArray());
					return baseName + "<" + parameterNames + ">";
				}
			}
			else
			{
				if (t.Assembly != typeof(ActionResult).Assembly && t.IsComplexType() && DynamicForComplex)
				{
					return "JObject";
				}
				else
				{
					return t.Name;
				}
			}
		}

		public static bool IsComplexType(this Type t)
		{
			return t.Assembly != typeof(int).Assembly || t.GetGenericArguments().Any(IsComplexType);
		}

		public static void InvokeSafe<T>(this EventHandler<T> handler, object sender, T args)
		{
			if (handler != null)
				handler(sender, args);
		}

		//
		// Exceptions
		//

		public static string FriendlyName(this Exception ex) => Regex.Replace(ex.GetType().Name, "(.+?)Exception", "$1").DeCamelCase();

		//
		// Formatting
		//

		public static string FormatFrom(this string format, Dictionary<string, string> data)
		{
			return Regex.Replace(format, @"\{([\w\$\.]+)\}", m =>
			{
				if (data.ContainsKey(m.Groups[1].Value))
					return data[m.Groups[1].Value];
				else
					return m.Value;
			});
		}

		public static string MergeMembersIntoFormat(this object source, string format, bool htmlEncode = false)
		{
			return Regex.Replace(format, @"\{\{(\w+)\}\}", match =>
			{
				string value = "";
				string memberName = match.Groups[1].Value;
				Type type = source.GetType();

				FieldInfo field = type.GetField(memberName);
				PropertyInfo property = type.GetProperty(memberName);
				value = field?.GetValue(source)?.ToString() ?? property?.GetValue(source)?.ToString() ?? "";
				if (htmlEncode)
					value = WebUtility.HtmlEncode(value);
				return value;
			});
		}

		//
		// Networking
		//

		public static bool IsPrivateNetwork(this IPAddress address)
		{
			if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
			{
				return address.IsIPv6SiteLocal || address.IsIPv6LinkLocal;
			}
			else if (address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
			{
				byte[] bytes = address.GetAddressBytes();
				return (bytes[0] == 10) || (bytes[0] == 172 && (bytes[1] >= 16 && bytes[1] <= 31)) || (bytes[0] == 192 && bytes[1] == 168);
			}
			else
			{
				return false;
			}
		}

		//
		// Misc
		//

		public static string ToDisplayString(this Version version)
		{
			if (version.Revision > 0)
				return version.ToString();

			if (version.Build > 0)
				return version.ToString(3);

			return version.ToString(2);
		}

		public static void ConDump(this byte[] toDump)
		{
			Console.WriteLine(toDump.Dump());
		}

		public static string Dump(this byte[] toDump)
		{
			if (toDump == null || toDump.Length == 0)
				return string.Empty;

			var stream = new MemoryStream(toDump);

			StringBuilder result = new StringBuilder();
			byte[] buffer = new byte[16];
			int read;
			int offset = 0;
			do
			{
				read = stream.Read(buffer, 0, buffer.Length);
				StringBuilder hex = new StringBuilder();
				StringBuilder ascii = new StringBuilder();
				bool addspace = false;
				for (int i = 0; i < read; i++)
				{
					byte c = buffer[i];
					hex.Append(c.ToString("x2"));
					if (addspace) hex.Append(" ");
					char c2 = (char)c;
					if (c2 < ' ' || c2 > '~')
						c2 = '.';
					ascii.Append(c2);
					addspace = !addspace;
				}

				result.Append(offset.ToString("x7"));
				result.Append(": ");
				if (hex.Length < 38)
					hex.Append(new string(' ', 39 - hex.Length));
				result.Append(hex);
				result.Append("  ");
				result.Append(ascii);
				result.AppendLine();
				offset += read;
			}
			while (read == 16 && stream.Position < stream.Length);

			return result.ToString();
		}

		public static string AsFileTimestamp(this DateTime date)
		{
			return date.ToString("yyyyMMdd-HHmmss");
		}

		public static DateTime RetrieveLinkerTimestamp(this Assembly asm)
		{
			string filePath = asm.Location;
			const int c_PeHeaderOffset = 60;
			const int c_LinkerTimestampOffset = 8;
			byte[] b = new byte[2048];
			System.IO.Stream s = null;

			try
			{
				s = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
				s.Read(b, 0, 2048);
			}
			finally
			{
				if (s != null)
				{
					s.Close();
				}
			}

			int i = System.BitConverter.ToInt32(b, c_PeHeaderOffset);
			int secondsSince1970 = System.BitConverter.ToInt32(b, i + c_LinkerTimestampOffset);
			DateTime dt = new DateTime(1970, 1, 1, 0, 0, 0);
			dt = dt.AddSeconds(secondsSince1970);
			dt = dt.AddHours(TimeZone.CurrentTimeZone.GetUtcOffset(dt).Hours);
			return dt;
		}

		public static void StopAndWait(this IApplicationWrapper app, int millisecondsTimeout = -1)
		{
			if (app.State == ApplicationState.Stopped)
				return;

			using (ManualResetEvent Wait = new ManualResetEvent(false))
			{
				EventHandler<ApplicationStateChangeEventArgs> handler = null;
				handler = (s, e) =>
				{
					if (e.NextState == ApplicationState.Stopped)
					{
						app.StateChanged -= handler;
						Wait.Set();
					}
				};
				app.StateChanged += handler;

				try
				{
					app.Stop();
					Wait.WaitOne(millisecondsTimeout);
				}
				catch(Exception ex)
				{
					Utilities.DefaultLogger.Warning("Failed to cleanly stop application.");
					Utilities.DefaultLogger.WriteException(ex);
				}

				app.StateChanged -= handler;
				if (app.State != ApplicationState.Stopped)
					app.Kill();

				StopAndWait(app, millisecondsTimeout);
			}
		}

		public static async Task StopAndWaitAsync(this IApplicationWrapper app, int millsecondsTimeout = -1)
		{
			var tcs = new TaskCompletionSource<object>();

			if (app.State == ApplicationState.Stopped)
				return;

			EventHandler<ApplicationStateChangeEventArgs> handler = null;
			handler = (s, e) =>
			{
				if (e.NextState == ApplicationState.Stopped)
				{
					tcs.TrySetResult(null);
					app.StateChanged -= handler;
				}
			};
			app.StateChanged += handler;
			app.Stop();

			if (millsecondsTimeout > -1)
			{
				var result = await Task.WhenAny(tcs.Task, Task.Delay(millsecondsTimeout));
				if (result == tcs.Task)
					return;
				app.StateChanged -= handler;
				app.Kill();
				await StopAndWaitAsync(app);
			}
			else
			{
				await tcs.Task;
			}
		}
	}
}
