/*
 * Holds one process-wide settings object, built in the static constructor and returned by
 * GetInstance, that carries the server address, relay credentials, auth token, demo-mode state and
 * notification flags. SetApiBaseUrl picks relay or direct mode and fills either the relay fields
 * or ApiBaseUrl. ToUri normalizes a direct address to https with a trailing slash, and to port
 * 44155 when no port is given. GetBaseUrl and IsValidUrl read back or check addresses by the same
 * rules. Turning demo mode on forces the default thread culture to en-US, and turning it off
 * restores the culture name saved at that point.
 */
using Velledex.DeltaVMobile.Models;
using Velledex.DeltaVMobile.Utilities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;

namespace Velledex.DeltaVMobile.Infrastructure
{
    public class Config
    {
        private static readonly Config ConfigInstance;
        public bool IsInDemoMode { get; private set; }
        public double Version { get; set; }
        /// <summary>
        /// ToUri puts this port on a direct address that has no explicit port, and GetBaseUrl
        /// strips it off again.
        /// </summary>
        public const int DEFAULT_PORT = 44155;
        public const string PORT_SEPARATOR = ":";
        public DateTime DemoStartTime { get; private set; }
        public Uri ApiBaseUrl { get; private set; }
        public string RelayUrl { get; private set; }
        public AzureRelayCredentials RelayCredentials { get; private set; }
        public bool IsARelayUrl { get; set; }
        public int PollingIntervalInSeconds { get; private set; }
        public System.Globalization.CultureInfo DateTimeFormatCulture { get; set; } = new System.Globalization.CultureInfo("en-US");
        public HashSet<string> PagesLockedToPortrait { get; set; }
        public string AuthToken { get; set; }
        public int NotificationAlarmListId { get; set; }
        public int NotificationWatchListItemId { get; set; }
        public bool IsOpeningFromUrl { get; set; }
        public string ShareViewUrl { get; set; }
        public bool IsNotification { get; set; }
        public int OnResumeCounter { get; set; }
        public string defaultCultureName { get; set; }
        public string GracePeriodValidity { get; set; }

        /// <summary>
        /// Private, so the only instance is the one the static constructor creates.
        /// </summary>
        private Config()
        {
        }

        public static Config GetInstance()
        {
            return ConfigInstance;
        }

        public const string MainNotificationChannelId = "main";
        public const string AlarmNotificationTitle = "DeltaV Mobile Alarm";
        public const string CustomNotificationTitle = "DeltaV Mobile Custom Notification";
        public const string GeneralNotificationTitle = "DeltaV Mobile";
        public string RelayApiUrl { get; private set; }

        /// <summary>
        /// Runs once, before the type is first used, and seeds polling at 3 seconds and an empty
        /// set of portrait-locked pages.
        /// </summary>
        static Config()
        {
            ConfigInstance = new Config
            {
                PollingIntervalInSeconds = 3,
                PagesLockedToPortrait = new HashSet<string>(),
            };
        }

        /// <summary>
        /// Saves the current culture name before forcing en-US. Clearing AuthToken makes
        /// IsUserLoggedIn return false.
        /// </summary>
        public void TurnOnDemoMode()
        {
            ForceLocalization();
            AuthToken = null;
            Version = 3;
            ConfigInstance.IsInDemoMode = true;
            DemoStartTime = DateTime.UtcNow;
        }

        public void TurnOffDemoMode()
        {
            ReturnToDefaultCulture();
            ConfigInstance.IsInDemoMode = false;
            Version = 0;
        }

        private void ForceLocalization()
        {
            // A second TurnOnDemoMode before TurnOffDemoMode overwrites this with whatever culture
            // is current at that moment.
            defaultCultureName = System.Globalization.CultureInfo.CurrentCulture.Name;
            var cultureInfo = new System.Globalization.CultureInfo("en-US", true);
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
            System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
        }

        private void ReturnToDefaultCulture()
        {
            // With no saved name, the default thread cultures stay as they are.
            if (string.IsNullOrEmpty(defaultCultureName))
            {
                return;
            }

            var cultureInfo = new System.Globalization.CultureInfo(defaultCultureName, true);
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = cultureInfo;
            System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = cultureInfo;
        }

        public void SetApiBaseUrl(string apiBaseUrl)
        {
            // In relay mode only the relay fields change and ApiBaseUrl keeps its previous value.
            // SetApiBaseUrlHC is the setter that writes ApiBaseUrl without port substitution.
            IsARelayUrl = RelayHelper.IsARelayUrl(apiBaseUrl);
            if (IsARelayUrl)
            {
                RelayCredentials = RelayHelper.GetAzureRelayCredentials(apiBaseUrl);
                RelayUrl = apiBaseUrl;
                RelayApiUrl = RelayHelper.GetRelayApiUrl();
            }
            else
            {
                ApiBaseUrl = ToUri(apiBaseUrl, IsARelayUrl);
            }
        }

        public void SetApiBaseUrlHC(string url)
        {
            // Passing isRelay as true keeps the default https port 443 instead of switching it to
            // 44155.
            ApiBaseUrl = ToUri(url, true);
        }

        public string GetBaseUrl()
        {
            if (IsARelayUrl)
            {
                return RelayUrl;
            }

            // Outside relay mode, ApiBaseUrl must already be set. For example, the authority
            // "plant:44155" returns "plant", while "plant:8443" comes back unchanged.
            if (ApiBaseUrl.Authority.Contains(string.Format("{0}{1}", PORT_SEPARATOR, DEFAULT_PORT)))
            {
                return ApiBaseUrl.Authority.Replace(string.Format("{0}{1}", PORT_SEPARATOR, DEFAULT_PORT), "");
            }
            else
            {
                return ApiBaseUrl.Authority;
            }
        }

        public bool IsValidUrl(string baseUrl)
        {
            if (RelayHelper.IsARelayUrl(baseUrl))
            {
                return RelayHelper.IsAValidRelayUrl(baseUrl);
            }
            else
            {
                var uri = ToUri(baseUrl);

                // ToUri returns null when Uri.TryCreate cannot parse the normalized string.
                if (uri == null)
                {
                    return false;
                }

                var httpPort = 80;
                if (uri.Port == httpPort)
                {
                    return false;
                }

                return true;
            }
        }

        public bool IsUserLoggedIn()
        {
            return !string.IsNullOrEmpty(AuthToken);
        } 
        
        public Uri ToUri(string baseUrl, bool isRelay = false)
        {
            baseUrl = baseUrl.Replace("http://", "");
            if (!baseUrl.StartsWith("https://"))
            {
                baseUrl = "https://" + baseUrl;
            }

            if (!baseUrl.EndsWith("/"))
            {
                baseUrl += "/";
            }

            // On malformed input TryCreate leaves uri null, and IsValidUrl treats that as invalid.
            Uri.TryCreate(baseUrl, UriKind.Absolute, out Uri uri);
            if (uri != null && uri.IsDefaultPort && !isRelay)
            {
                var builder = new UriBuilder(uri);
                builder.Port = DEFAULT_PORT;
                uri = builder.Uri;
            }
            return uri;
        }

        public void SetRelaySendKey(string sendKey)
        {
            // RelayCredentials is set only by the relay branch of SetApiBaseUrl, so that call must
            // come first.
            RelayCredentials.Key = sendKey;
            RelayHelper.ResetExpiration();
        }
    }
}
