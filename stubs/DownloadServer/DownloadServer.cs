// Stand-in for the release download server that VersionManifest fetches from, which can't be had here.
// It serves the files of a folder over HTTPS on loopback, with a self-signed certificate for localhost made
// when it starts (no key is kept anywhere); the test that starts it decides whether to trust that certificate.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Stubs
{
    public sealed class DownloadServer : IAsyncDisposable
    {
        private readonly WebApplication app;

        public X509Certificate2 Certificate { get; }

        private DownloadServer(string root, int port)
        {
            Certificate = CreateCertificate();

            WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(kestrel => kestrel.ListenLocalhost(port, listen => listen.UseHttps(Certificate)));
            app = builder.Build();
            app.Run(async context =>
            {
                string path = Path.Combine(root, context.Request.Path.Value.TrimStart('/'));
                if (!File.Exists(path))
                {
                    context.Response.StatusCode = StatusCodes.Status404NotFound;
                    return;
                }
                await context.Response.SendFileAsync(path);
            });
        }

        public static async Task<DownloadServer> StartAsync(string root, int port)
        {
            DownloadServer server = new DownloadServer(root, port);
            await server.app.StartAsync();
            return server;
        }

        private static X509Certificate2 CreateCertificate()
        {
            using RSA key = RSA.Create(2048);
            CertificateRequest request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
            names.AddDnsName("localhost");
            names.AddIpAddress(IPAddress.Loopback);
            request.CertificateExtensions.Add(names.Build());
            using X509Certificate2 created = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
            return X509CertificateLoader.LoadPkcs12(created.Export(X509ContentType.Pfx), null);
        }

        public async ValueTask DisposeAsync()
        {
            await app.StopAsync();
            await app.DisposeAsync();
        }
    }
}
