// Stand-in for the app's process-data server and its cloud relay: builds the ASP.NET Core app that
// serves both over HTTPS with a self-signed certificate made at start. Tests host it in-process:
// Build(new[] { "--urls", "https://127.0.0.1:0" }, state), StartAsync, then read app.Urls.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace ApiServer
{
    public static class ApiServerHost
    {
        /// <summary>
        /// Command-line settings besides --urls: --settings PATH and --plant PATH (the JSON files
        /// ServerState.Load reads; ignored when a state is given).
        /// </summary>
        public static WebApplication Build(string[] args, ServerState state = null)
        {
            var builder = WebApplication.CreateBuilder(args);
            state ??= ServerState.Load(builder.Configuration["settings"], builder.Configuration["plant"]);
            var certificate = CreateCertificate();

            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
            {
                builder.WebHost.UseUrls("https://localhost:44155");
            }
            builder.WebHost.ConfigureKestrel(options => options.ConfigureHttpsDefaults(https => https.ServerCertificate = certificate));
            builder.Services.AddSingleton(state);
            builder.Services.AddSingleton(new ServerCertificate(certificate));

            var app = builder.Build();
            RelayEndpoints.UseRelay(app, state);
            app.UseRouting();
            ApiEndpoints.Map(app, state, certificate);
            RelayEndpoints.MapKeyService(app, state);
            return app;
        }

        public static X509Certificate2 GetCertificate(WebApplication app)
        {
            return app.Services.GetRequiredService<ServerCertificate>().Certificate;
        }

        public static ServerState GetState(WebApplication app)
        {
            return app.Services.GetRequiredService<ServerState>();
        }

        /// <summary>
        /// A self-signed certificate for localhost, 127.0.0.1 and ::1, valid from yesterday for a
        /// year.
        /// </summary>
        public static X509Certificate2 CreateCertificate()
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddDnsName("localhost");
            names.AddIpAddress(IPAddress.Loopback);
            names.AddIpAddress(IPAddress.IPv6Loopback);
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, false));
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));

            using var created = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            // Round-tripped through PFX so the private key is usable by the TLS stack.
            return X509CertificateLoader.LoadPkcs12(created.Export(X509ContentType.Pfx), null);
        }
    }

    public class ServerCertificate
    {
        public ServerCertificate(X509Certificate2 certificate)
        {
            Certificate = certificate;
        }

        public X509Certificate2 Certificate { get; }
    }
}
