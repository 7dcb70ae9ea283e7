using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.Models;
using Splat;

namespace Velledex.DeltaVMobile.Utilities
{
    /// <summary>
    /// Off-premise access through a relay. A relay address names the relay namespace and hybrid
    /// connection, as in "sb://plantns.plant1"; the relay and its key service are found through
    /// the app preferences RelayNamespaceFormat (the namespace's host and path, with {0} for the
    /// namespace) and RelayApiUrl. Requests carry a shared access signature signed with the send
    /// key, renewed when it expires.
    /// </summary>
    public static class RelayHelper
    {
        private const string RelayScheme = "sb://";
        private static readonly TimeSpan TokenLifetime = TimeSpan.FromHours(1);
        private static DateTime _tokenExpiration = DateTime.MinValue;

        public static bool IsARelayUrl(string url)
        {
            return url != null && url.StartsWith(RelayScheme, StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsAValidRelayUrl(string url)
        {
            var parts = url.Substring(RelayScheme.Length).Split('.');
            return parts.Length == 2 && parts.All(part => part.Length > 0 && part.All(char.IsLetterOrDigit));
        }

        public static AzureRelayCredentials GetAzureRelayCredentials(string url)
        {
            var parts = url.Substring(RelayScheme.Length).Split('.');
            return new AzureRelayCredentials
            {
                HcNamespace = parts[0],
                HcName = parts[1],
                Address = url
            };
        }

        public static string GetRelayApiUrl()
        {
            return Locator.Current.GetService<IAppPreference>().Get("RelayApiUrl");
        }

        public static string GetHCNamespaceConcat(string hcNamespace)
        {
            return string.Format(Locator.Current.GetService<IAppPreference>().Get("RelayNamespaceFormat"), hcNamespace);
        }

        public static string GetRelayUrl(AzureRelayCredentials credentials)
        {
            return $"https://{credentials.HcNamespaceConcat}/{credentials.HcName}/";
        }

        public static void ResetExpiration()
        {
            _tokenExpiration = DateTime.MinValue;
        }

        public static bool IsSendKeyTokenExpired()
        {
            return DateTime.UtcNow >= _tokenExpiration;
        }

        /// <summary>
        /// "SharedAccessSignature sr=..&amp;sig=..&amp;se=..&amp;skn=..": the resource is the hybrid
        /// connection's address, signed with HMAC-SHA256 over the encoded resource and the expiry.
        /// </summary>
        public static string GenerateToken(string hcNamespaceConcat, string hcName, string keyName, string key)
        {
            _tokenExpiration = DateTime.UtcNow + TokenLifetime;
            var expiry = new DateTimeOffset(_tokenExpiration).ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture);
            var resource = Uri.EscapeDataString($"http://{hcNamespaceConcat}/{hcName}");

            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
            {
                var signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(resource + "\n" + expiry)));
                return $"SharedAccessSignature sr={resource}&sig={Uri.EscapeDataString(signature)}&se={expiry}&skn={keyName}";
            }
        }
    }
}
