// Stand-in for ModernHttpClient's NativeMessageHandler on Android (modernhttpclient), which sends requests
// through the device's HTTP stack and checks server certificates against the device's trust store. Here the
// requests go through .NET's handler; a certificate is trusted when this machine's default chain validation
// accepts it, or when its chain ends at a certificate installed in the stand-in device's trust store
// (AddTrustedCertificate, as the device's certificate installer would add it). Otherwise the request fails with
// Android's words for an untrusted chain.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace ModernHttpClient
{
    public class NativeMessageHandler : HttpClientHandler
    {
        public const string UntrustedChainMessage =
            "javax.net.ssl.SSLHandshakeException: java.security.cert.CertPathValidatorException: Trust anchor for certification path not found.";

        private static readonly List<X509Certificate2> _trustedCertificates = new List<X509Certificate2>();
        private static readonly HttpRequestOptionsKey<string> _failureKey = new HttpRequestOptionsKey<string>("NativeMessageHandler.CertificateFailure");

        public NativeMessageHandler()
        {
            ServerCertificateCustomValidationCallback = ValidateServerCertificate;
        }

        /// <summary>Installs a certificate in the stand-in device's trust store.</summary>
        public static void AddTrustedCertificate(X509Certificate2 certificate)
        {
            lock (_trustedCertificates) _trustedCertificates.Add(certificate);
        }

        public static void ClearTrustedCertificates()
        {
            lock (_trustedCertificates) _trustedCertificates.Clear();
        }

        /// <summary>
        /// The HTTP stack is the device's, not this handler's: an HttpClient disposed with the
        /// handler (the app makes a new client when its server changes) leaves it working.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            try
            {
                return await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            }
            catch (HttpRequestException e) when (request.Options.TryGetValue(_failureKey, out var failure))
            {
                throw new HttpRequestException(failure, e);
            }
        }

        private static bool ValidateServerCertificate(HttpRequestMessage request, X509Certificate2 certificate, X509Chain chain, SslPolicyErrors errors)
        {
            if (errors == SslPolicyErrors.None)
            {
                return true;
            }

            if (errors == SslPolicyErrors.RemoteCertificateChainErrors && IsTrustedOnDevice(certificate, chain))
            {
                return true;
            }

            var failure = (errors & SslPolicyErrors.RemoteCertificateChainErrors) != 0 || certificate == null
                ? UntrustedChainMessage
                : $"javax.net.ssl.SSLPeerUnverifiedException: Hostname {request.RequestUri?.Host} not verified";
            request.Options.Set(_failureKey, failure);
            return false;
        }

        private static bool IsTrustedOnDevice(X509Certificate2 certificate, X509Chain chain)
        {
            X509Certificate2[] trusted;
            lock (_trustedCertificates) trusted = _trustedCertificates.ToArray();
            if (Array.Exists(trusted, installed => installed.Thumbprint == certificate.Thumbprint))
            {
                return true;
            }
            if (trusted.Length == 0)
            {
                return false;
            }

            using (var deviceChain = new X509Chain())
            {
                deviceChain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
                deviceChain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                deviceChain.ChainPolicy.CustomTrustStore.AddRange(trusted);
                foreach (var element in chain.ChainElements)
                {
                    deviceChain.ChainPolicy.ExtraStore.Add(element.Certificate);
                }
                return deviceChain.Build(certificate);
            }
        }
    }
}
