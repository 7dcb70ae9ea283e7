/*
 * Fetches a server's TLS certificate by making one HTTP request and capturing the certificate in
 * the validation callback, then either reports its hash or installs it. GetX509Certificate stores
 * the certificate and URI in static fields, and InstallSSLCert reads those fields, so it must run
 * after a thumbprint lookup.
 */
using System;
using System.Net;
using System.Net.Security;
using Velledex.DeltaVMobile.Custom;
using Velledex.DeltaVMobile.Infrastructure;
using Splat;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using IdentityModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Velledex.DeltaVMobile.Utilities
{
    public static class CertificateHelper
    {
        static string _latestServer;
        static X509Certificate _latestCertificate;
        static Config _config = Locator.Current.GetService<Config>();
        static ICustomStoreCert _storeCert = Locator.Current.GetService<ICustomStoreCert>();

        public static string GetCertificateThumbprint(string server)
        {
            // GetCertHashString returns the certificate hash as a hex string.
            return GetX509Certificate(server).GetCertHashString();
        }

        public static void InstallSSLCert()
        {
            if (Device.RuntimePlatform == "Android")
            {
                // Android stores the exported DER bytes keyed by the base URL; other platforms
                // open the server's certificate endpoint in the browser instead.
                _storeCert.SaveCertFile(_config.GetBaseUrl(), _latestCertificate.Export(X509ContentType.Cert));
            }
            else
            {
                Launcher.OpenAsync(new Uri(_latestServer + "api/certificate"));
            }
        }

        static X509Certificate GetX509Certificate(string server)
        {
            var uri = _config.ToUri(server, false);
            var servicePoint = ServicePointManager.FindServicePoint(uri);
            // A new connection group name forces a fresh connection, so the handshake and callback
            // run even if a pooled connection exists; the group is closed right after.
            var connGroupName = Guid.NewGuid().ToString();
            var httpWebRequest = WebRequest.Create(uri) as HttpWebRequest;
            httpWebRequest.ConnectionGroupName = connGroupName;
            httpWebRequest.ServerCertificateValidationCallback +=
                ((sender, certificate, chain, sslPolicyErrors) => { _latestCertificate = new X509Certificate(certificate); return true; });
            httpWebRequest.GetResponse();
            servicePoint.CloseConnectionGroup(connGroupName);
            _latestServer = uri.ToString();
            return _latestCertificate;
        }
    }
}
