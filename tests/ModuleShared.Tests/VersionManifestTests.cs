/*
 * Runs VersionManifest against a local HTTPS download server that serves files from a temporary
 * directory. It checks parsing, per-platform filtering, caching, the automatic mirror entry and a
 * null result once the server stops. The server certificate is trusted through the current user's
 * root store only for the test; the finally block removes it along with the directory. Rewriting
 * the manifest between calls tells a cached answer apart from a fresh fetch.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Stubs;
using Xunit;

namespace ModuleShared.Tests
{
    public class VersionManifestTests
    {
        /// <summary>
        /// Only the Linux Mainline version is a parameter, so each rewrite changes just the value
        /// that shows where a result came from.
        /// </summary>
        private static string Manifest(string linuxVersion) => @"{
  ""lastUpdated"": ""2026-12-01T10:00:00Z"",
  ""availableMirrors"": [ { ""name"": ""Primary"", ""country"": ""GB"", ""baseURL"": ""https://primary.example/"" } ],
  ""streams"": {
    ""Mainline"": { ""minimumVersion"": ""2.5.0"", ""versions"": [
      { ""platform"": ""Linux"", ""version"": """ + linuxVersion + @""", ""latestBuildTimestamp"": ""2026-11-30T08:00:00Z"",
        ""builds"": [ { ""timestamp"": ""2026-11-30T08:00:00Z"", ""buildNumber"": ""1201"" } ] },
      { ""platform"": ""Windows"", ""version"": ""2.6.0"", ""latestBuildTimestamp"": ""2026-11-29T08:00:00Z"", ""builds"": [] } ] },
    ""Preview"": { ""minimumVersion"": ""2.6.0"", ""versions"": [
      { ""platform"": ""Windows"", ""version"": ""2.7.0"", ""latestBuildTimestamp"": ""2026-12-02T08:00:00Z"", ""builds"": [] },
      { ""platform"": ""Linux"", ""version"": ""2.7.0"", ""latestBuildTimestamp"": ""2026-12-02T09:00:00Z"", ""builds"": [] } ] }
  }
}";

        [Fact]
        public async Task ManifestIsFetchedFilteredAndCached()
        {
            string root = Directory.CreateTempSubdirectory().FullName;
            string manifestPath = Path.Combine(root, "downloads.example", "AMP", "manifest.json");
            Directory.CreateDirectory(Path.GetDirectoryName(manifestPath));
            File.WriteAllText(manifestPath, Manifest("2.6.1"));
            File.WriteAllText(Path.Combine(root, "mirror.txt"), "https://fastest.example/");

            // Port 0 lets the OS choose a free port; the listener stops at once so the download
            // server can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            DownloadServer server = await DownloadServer.StartAsync(root, port);
            using X509Certificate2 publicCertificate = X509CertificateLoader.LoadCertificate(server.Certificate.RawData);
            using X509Store trusted = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            trusted.Open(OpenFlags.ReadWrite);
            // Only the certificate reloaded from its raw bytes, without the private key, goes into
            // the trusted root store.
            trusted.Add(publicCertificate);
            try
            {
                // These are static, so the local addresses stay set after this test.
                VersionManifest.Mirror = $"localhost:{port}/";
                VersionManifest.BestMirrorURI = $"https://localhost:{port}/mirror.txt";

                VersionManifest linux = await VersionManifest.GetCachedPlatformManifest("Linux");
                Assert.NotNull(linux);
                Assert.Equal(new DateTime(2026, 12, 1, 10, 0, 0), linux.LastUpdated);
                // The platform argument filters each stream to that platform's versions, so
                // Preview keeps only its Linux entry.
                Assert.All(linux.Streams.Values.SelectMany(s => s.Versions), v => Assert.Equal("Linux", v.Platform));
                ReleaseVersion mainline = Assert.Single(linux.Streams["Mainline"].Versions);
                Assert.Equal(new Version(2, 6, 1), mainline.Version);
                Assert.Equal(new DateTime(2026, 11, 30, 8, 0, 0), mainline.LatestBuildTimestamp);
                Assert.Equal("1201", Assert.Single(mainline.Builds).BuildNumber);
                Assert.Equal(new Version(2, 5, 0), linux.Streams["Mainline"].MinimumVersion);
                Assert.Equal(new Version(2, 7, 0), Assert.Single(linux.Streams["Preview"].Versions).Version);

                File.WriteAllText(manifestPath, Manifest("2.6.2"));
                // The file now says 2.6.2, yet the same object is returned, so this answer came
                // from the cache.
                Assert.Same(linux, await VersionManifest.GetCachedPlatformManifest("Linux"));
                // Windows has not been requested yet, so it is fetched and filtered to its own
                // version.
                VersionManifest windows = await VersionManifest.GetCachedPlatformManifest("Windows");
                Assert.Equal(new Version(2, 6, 0), Assert.Single(windows.Streams["Mainline"].Versions).Version);
                // ignoreCache forces a fetch, which sees the rewritten 2.6.2.
                VersionManifest refetched = await VersionManifest.GetCachedPlatformManifest("Linux", ignoreCache: true);
                Assert.Equal(new Version(2, 6, 2), Assert.Single(refetched.Streams["Mainline"].Versions).Version);

                VersionManifest all = await VersionManifest.FetchAsync();
                // Unfiltered results put an [Automatic] mirror first, ahead of the listed mirrors,
                // with its base URL taken from the text at BestMirrorURI.
                Assert.Equal(("[Automatic]", "https://fastest.example/"), (all.AvailableMirrors[0].Name, all.AvailableMirrors[0].BaseURL));
                Assert.Equal("Primary", all.AvailableMirrors[1].Name);
                Assert.Equal(2, all.Streams["Preview"].Versions.Count);

                await server.DisposeAsync();
                // Cleared so the finally block does not dispose the server twice.
                server = null;
                // With nothing listening, the fetch returns null rather than throwing.
                Assert.Null(await VersionManifest.FetchAsync("Linux"));
            }
            finally
            {
                trusted.Remove(publicCertificate);
                if (server != null)
                    await server.DisposeAsync();
                Directory.Delete(root, true);
            }
        }
    }
}
