/*
 * Downloads and parses a release manifest that lists mirrors and per-stream versions, optionally
 * trimmed to one platform, and keeps one copy in memory for repeated lookups. FetchAsync builds
 * the URL from the static Mirror prefix and deserializes the JSON into VersionManifest,
 * DownloadMirror, ReleaseStream, ReleaseVersion and ReleaseBuild; on any exception it logs it and
 * returns null. GetCachedPlatformManifest sits in front of FetchAsync and reuses the last result
 * for the same platform while it is young enough. All cache state is static and shared by every
 * caller.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace ModuleShared
{
    public class VersionManifest
    {
        /// <summary>
        /// One client with a 30-second timeout serves both the manifest request and the best-mirror
        /// request.
        /// </summary>
        private static readonly HttpClient web = new HttpClient()
        {
            Timeout = TimeSpan.FromSeconds(30),
        };
        /// <summary>
        /// Prepended directly to the host in Source, so a non-empty value needs its own trailing
        /// dot; the empty default uses the bare host.
        /// </summary>
        [JsonIgnore]
        public static string Mirror { get; set; } = "";
        /// <summary>
        /// Fetched only when no platform is given. The response body becomes the BaseURL of an
        /// "[Automatic]" mirror.
        /// </summary>
        public static string BestMirrorURI { get; set; } = @"https://best-mirror.example";
        [JsonProperty("lastUpdated")]
        public DateTime LastUpdated { get; set; }

        [JsonProperty("availableMirrors")]
        public List<DownloadMirror> AvailableMirrors { get; set; }

        [JsonProperty("streams")]
        public Dictionary<string, ReleaseStream> Streams { get; set; }

        [JsonIgnore]
        public static string Source
        {
            get
            {
                return @"https://" + Mirror + @"downloads.example/AMP/manifest.json";
            }
        }

        /// <summary>
        /// A single-entry cache: a request for a different platform replaces it instead of adding a
        /// second entry.
        /// </summary>
        private static VersionManifest cachedManifest = null;
        private static string cachedPlatform = null;
        private static DateTime lastCacheTime = DateTime.MinValue;

        public static async Task<VersionManifest> FetchAsync(string forPlatform = null)
        {
            try
            {
                var json = await web.GetStringAsync(Source);
                var data = JsonConvert.DeserializeObject<VersionManifest>(json);
                // A null or whitespace platform returns the full manifest with the automatic
                // mirror inserted at index 0. If the best-mirror request throws, the catch makes
                // the whole call return null.
                if (String.IsNullOrWhiteSpace(forPlatform))
                {
                    String amirror = await web.GetStringAsync(BestMirrorURI);
                    data.AvailableMirrors.Insert(0, new DownloadMirror() { BaseURL = amirror, Country = "Auto", Name = "[Automatic]" });
                    return data;
                }

                // Removes from every stream each version whose Platform is not exactly forPlatform
                // (a case-sensitive comparison), so a stream can be left with an empty Versions
                // list.
                data.Streams.Values.ForEach(x => x.Versions.RemoveAll(v => v.Platform != forPlatform));

                return data;
            }
            catch (Exception ex)
            {
                Utilities.DefaultLogger.WriteException(ex);
                // Every failure ends here, so callers must handle a null manifest.
                return null;
            }
        }

        public static async Task<VersionManifest> GetCachedPlatformManifest(string forPlatform, bool ignoreCache = false, int maxAgeMinutes = 120)
        {
            // A cache hit needs ignoreCache false, a stored non-null manifest, the same platform
            // string and an age within the limit. With the default of 120, a copy stored 119
            // minutes ago is reused and one stored 121 minutes ago is fetched again.
            if (!ignoreCache && cachedManifest != null && cachedPlatform == forPlatform)
            {
                if (DateTime.UtcNow.Subtract(lastCacheTime).TotalMinutes <= maxAgeMinutes)
                {
                    return cachedManifest;
                }
            }
            VersionManifest versionManifest = await FetchAsync(forPlatform);
            // Only non-null platforms are stored. A null result from a failed fetch is stored too,
            // and the cachedManifest null check forces a new fetch next time. A whitespace
            // platform is cached as well, even though FetchAsync treated it as unfiltered.
            if (forPlatform != null)
            {
                cachedManifest = versionManifest;
                cachedPlatform = forPlatform;
                lastCacheTime = DateTime.UtcNow;
            }
            return versionManifest;
        }
    }
    public class DownloadMirror
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("baseURL")]
        public string BaseURL { get; set; }
    }
    public class ReleaseStream
    {
        [JsonProperty("minimumVersion")]
        public Version MinimumVersion { get; set; }

        [JsonProperty("versions")]
        public List<ReleaseVersion> Versions { get; set; }
    }

    public class ReleaseVersion
    {
        [JsonProperty("platform")]
        public string Platform { get; set; }

        [JsonProperty("version")]
        public Version Version { get; set; }

        [JsonProperty("codename")]
        public string Codename { get; set; }

        [JsonProperty("releaseNotesURL")]
        public string ReleaseNotesURL { get; set; }

        [JsonProperty("latestBuild")]
        public string LatestBuild { get; set; }

        [JsonProperty("latestBuildTimestamp")]
        public DateTime LatestBuildTimestamp { get; set; }

        [JsonProperty("builds")]
        public List<ReleaseBuild> Builds { get; set; }

        /// <summary>
        /// Formats only Version and throws if Version is null.
        /// </summary>
        public override string ToString()
        {
            return Version.ToString();
        }
    }

    public class ReleaseBuild
    {
        [JsonProperty("timestamp")]
        public DateTime Timestamp { get; set; }

        [JsonProperty("buildNumber")]
        public string BuildNumber { get; set; }
    }
}
