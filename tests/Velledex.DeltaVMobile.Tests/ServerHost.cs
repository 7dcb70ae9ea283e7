using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using ApiServer;
using Microsoft.AspNetCore.Builder;
using ModernHttpClient;

namespace Velledex.DeltaVMobile.Tests
{
    /// <summary>
    /// The API server stand-in on a free loopback port, with its own state. Unless told otherwise its
    /// certificate is in the device's trust store, as if the user had installed it.
    /// </summary>
    public sealed class ServerHost : IDisposable
    {
        private ServerHost(WebApplication app)
        {
            App = app;
        }

        public WebApplication App { get; }

        public ServerState State => ApiServerHost.GetState(App);

        public X509Certificate2 Certificate => ApiServerHost.GetCertificate(App);

        /// <summary>
        /// The server as a user types it, e.g. "localhost:40123".
        /// </summary>
        public string Address => "localhost:" + new Uri(App.Urls.First()).Port;

        public static ServerHost Start(bool trusted = true)
        {
            var app = ApiServerHost.Build(new[] { "--urls", "https://127.0.0.1:0", "--Logging:LogLevel:Default=Warning" });
            app.StartAsync().GetAwaiter().GetResult();
            var host = new ServerHost(app);
            if (trusted)
            {
                NativeMessageHandler.AddTrustedCertificate(host.Certificate);
            }
            else
            {
                NativeMessageHandler.ClearTrustedCertificates();
            }
            return host;
        }

        public void Dispose()
        {
            App.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }
    }
}
