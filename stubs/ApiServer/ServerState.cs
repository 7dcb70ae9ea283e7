// Stand-in for what the app's process-data server and its cloud relay keep: users with their
// passwords and licence flags, device registrations by phone id, the tokens issued, notification
// registrations received, alarm and notification claims, and the relay's send keys. All in memory,
// seeded from serversettings.json and plant.json; public so tests can read and change it.
using System.Security.Cryptography;
using System.Text.Json;

namespace ApiServer
{
    public enum DeviceRegistrationStatus
    {
        Unregistered = 0,
        Registered = 1,
        Pending = 2,
    }

    public class ServerSettings
    {
        public VersionSettings Version { get; set; } = new VersionSettings();
        public RegistrationSettings Registration { get; set; } = new RegistrationSettings();
        public RelaySettings Relay { get; set; } = new RelaySettings();
        public List<UserAccount> Users { get; set; } = new List<UserAccount>();
        public List<DeviceRegistration> Devices { get; set; } = new List<DeviceRegistration>();
    }

    public class VersionSettings
    {
        public string CurrentVersion { get; set; } = "3.0";
        public string MinimumSupportedVersion { get; set; } = "2.0";

        /// <summary>
        /// Hours; the app divides by 24 and warns relay users "in N days".
        /// </summary>
        public string GracePeriodValidity { get; set; } = "72";
    }

    public class RegistrationSettings
    {
        /// <summary>
        /// A registration request makes the device Registered at once instead of Pending.
        /// </summary>
        public bool AutoApprove { get; set; }

        /// <summary>
        /// A user with this many pending devices gets MaxRegistrationRequests when logging in from
        /// another unregistered device.
        /// </summary>
        public int MaxPendingRegistrations { get; set; } = 2;
    }

    public class RelaySettings
    {
        public string HcNamespace { get; set; } = "plantrelay";
        public string HcName { get; set; } = "planthc";
        public string KeyName { get; set; } = "SendKey";
        public string ClientId { get; set; } = "MobileApp";
    }

    public class UserAccount
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public bool IsMobileUser { get; set; } = true;
        public bool NoMobileLicenses { get; set; }
        public bool SystemLicenseInvalid { get; set; }
        public bool LicenceExpired { get; set; }
        public bool Locked { get; set; }

        /// <summary>
        /// When false the user's logins answer DeviceRegistrationStatus 1 from any phone.
        /// </summary>
        public bool RequiresDeviceRegistration { get; set; }
    }

    public class DeviceRegistration
    {
        public string PhoneIdentifier { get; set; }
        public string PhoneIdentifierType { get; set; }
        public string Username { get; set; }
        public DeviceRegistrationStatus Status { get; set; }
    }

    public class NotificationRegistration
    {
        public string Platform { get; set; }
        public string DeviceToken { get; set; }
        public string PhoneIdentifier { get; set; }
        public string Username { get; set; }
        public DateTime Time { get; set; }
    }

    public class ClaimInfo
    {
        public string User { get; set; }
        public DateTime Time { get; set; }
    }

    public class SendKeyInfo
    {
        public string PrimaryKey { get; set; }
        public string SecondaryKey { get; set; }
    }

    public class ServerState
    {
        private static readonly JsonSerializerOptions _jsonOptions = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true,
        };

        public ServerState(ServerSettings settings, Plant plant, Func<DateTime> clock = null)
        {
            Settings = settings;
            Plant = plant;
            Clock = clock ?? (() => DateTime.UtcNow);
            StartTime = Clock();

            foreach (var device in settings.Devices)
            {
                Devices[device.PhoneIdentifier] = device;
            }

            foreach (var alarm in plant.Alarms.Where(x => !string.IsNullOrEmpty(x.ClaimedBy)))
            {
                AlarmClaims[alarm.Id] = new ClaimInfo { User = alarm.ClaimedBy, Time = StartTime.AddMinutes(-alarm.ClaimedMinutesAgo) };
            }

            foreach (var notification in plant.CustomNotifications.Where(x => !string.IsNullOrEmpty(x.ClaimedBy)))
            {
                NotificationClaims[notification.Id] = new ClaimInfo { User = notification.ClaimedBy, Time = StartTime.AddMinutes(-notification.ClaimedMinutesAgo) };
            }
        }

        /// <summary>
        /// Every member below is guarded by this lock.
        /// </summary>
        public object Lock { get; } = new object();
        public ServerSettings Settings { get; }
        public Plant Plant { get; }

        /// <summary>
        /// UTC now; tests may replace it.
        /// </summary>
        public Func<DateTime> Clock { get; set; }
        public DateTime StartTime { get; }
        public List<UserAccount> Users => Settings.Users;
        public Dictionary<string, DeviceRegistration> Devices { get; } = new Dictionary<string, DeviceRegistration>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Server access tokens by token, each with the user it was issued to.
        /// </summary>
        public Dictionary<string, string> Tokens { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Tokens the relay's key service issued (client credentials).
        /// </summary>
        public HashSet<string> RelayAccessTokens { get; } = new HashSet<string>();
        public List<NotificationRegistration> NotificationRegistrations { get; } = new List<NotificationRegistration>();
        public Dictionary<int, ClaimInfo> AlarmClaims { get; } = new Dictionary<int, ClaimInfo>();
        public Dictionary<int, ClaimInfo> NotificationClaims { get; } = new Dictionary<int, ClaimInfo>();

        /// <summary>
        /// The authorised api/ requests served, in order, as path and query as sent
        /// ("/api/alarmlistitems/1?xaxis=Six").
        /// </summary>
        public List<string> Requests { get; } = new List<string>();

        /// <summary>
        /// The relay send keys issued, by user name.
        /// </summary>
        public Dictionary<string, SendKeyInfo> SendKeys { get; } = new Dictionary<string, SendKeyInfo>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Reads serversettings.json and plant.json (default: beside this assembly).
        /// </summary>
        public static ServerState Load(string settingsPath = null, string plantPath = null)
        {
            var directory = Path.GetDirectoryName(typeof(ServerState).Assembly.Location);
            settingsPath ??= Path.Combine(directory, "serversettings.json");
            plantPath ??= Path.Combine(directory, "plant.json");
            var settings = JsonSerializer.Deserialize<ServerSettings>(File.ReadAllText(settingsPath), _jsonOptions);
            var plant = JsonSerializer.Deserialize<Plant>(File.ReadAllText(plantPath), _jsonOptions);
            return new ServerState(settings, plant);
        }

        public UserAccount FindUser(string username)
        {
            lock (Lock)
            {
                return Users.FirstOrDefault(x => string.Equals(x.Username, username, StringComparison.OrdinalIgnoreCase));
            }
        }

        public string IssueToken(string username)
        {
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            lock (Lock)
            {
                Tokens[token] = username;
            }
            return token;
        }

        /// <summary>
        /// The user a token was issued to, or null for a token this server did not issue.
        /// </summary>
        public string UserForToken(string token)
        {
            lock (Lock)
            {
                return token != null && Tokens.TryGetValue(token, out var user) ? user : null;
            }
        }

        public DeviceRegistrationStatus GetDeviceStatus(string phoneIdentifier)
        {
            lock (Lock)
            {
                return phoneIdentifier != null && Devices.TryGetValue(phoneIdentifier, out var device) ? device.Status : DeviceRegistrationStatus.Unregistered;
            }
        }

        public int PendingCount(string username)
        {
            lock (Lock)
            {
                return Devices.Values.Count(x => x.Status == DeviceRegistrationStatus.Pending && string.Equals(x.Username, username, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Adds a pending (or, with AutoApprove, registered) registration; false when the user
        /// already has the maximum number of pending requests.
        /// </summary>
        public bool RequestRegistration(string username, string phoneIdentifier, string phoneIdentifierType)
        {
            lock (Lock)
            {
                if (Devices.TryGetValue(phoneIdentifier, out var existing) && existing.Status != DeviceRegistrationStatus.Unregistered)
                {
                    return true;
                }

                if (!Settings.Registration.AutoApprove && PendingCount(username) >= Settings.Registration.MaxPendingRegistrations)
                {
                    return false;
                }

                Devices[phoneIdentifier] = new DeviceRegistration
                {
                    PhoneIdentifier = phoneIdentifier,
                    PhoneIdentifierType = phoneIdentifierType,
                    Username = username,
                    Status = Settings.Registration.AutoApprove ? DeviceRegistrationStatus.Registered : DeviceRegistrationStatus.Pending,
                };
                return true;
            }
        }

        /// <summary>
        /// What an administrator does: the device becomes Registered (added if unknown).
        /// </summary>
        public void ApproveDevice(string phoneIdentifier, string username = null)
        {
            lock (Lock)
            {
                if (!Devices.TryGetValue(phoneIdentifier, out var device))
                {
                    device = new DeviceRegistration { PhoneIdentifier = phoneIdentifier, Username = username };
                    Devices[phoneIdentifier] = device;
                }
                device.Status = DeviceRegistrationStatus.Registered;
            }
        }

        public void AddNotificationRegistration(NotificationRegistration registration)
        {
            lock (Lock)
            {
                NotificationRegistrations.RemoveAll(x => x.PhoneIdentifier == registration.PhoneIdentifier);
                NotificationRegistrations.Add(registration);
            }
        }

        public ClaimInfo GetClaim(Dictionary<int, ClaimInfo> claims, int id)
        {
            lock (Lock)
            {
                return claims.TryGetValue(id, out var claim) ? claim : null;
            }
        }

        /// <summary>
        /// Claims for the user unless someone else holds the claim.
        /// </summary>
        public void Claim(Dictionary<int, ClaimInfo> claims, int id, string user)
        {
            lock (Lock)
            {
                if (!claims.ContainsKey(id))
                {
                    claims[id] = new ClaimInfo { User = user, Time = Clock() };
                }
            }
        }

        /// <summary>
        /// Only the claimer can unclaim.
        /// </summary>
        public void Unclaim(Dictionary<int, ClaimInfo> claims, int id, string user)
        {
            lock (Lock)
            {
                if (claims.TryGetValue(id, out var claim) && string.Equals(claim.User, user, StringComparison.OrdinalIgnoreCase))
                {
                    claims.Remove(id);
                }
            }
        }

        public string IssueRelayAccessToken()
        {
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            lock (Lock)
            {
                RelayAccessTokens.Add(token);
            }
            return token;
        }

        public bool IsRelayAccessToken(string token)
        {
            lock (Lock)
            {
                return token != null && RelayAccessTokens.Contains(token);
            }
        }

        /// <summary>
        /// The user's current send key, made on first request.
        /// </summary>
        public SendKeyInfo GetOrCreateSendKey(string username)
        {
            lock (Lock)
            {
                if (!SendKeys.TryGetValue(username, out var key))
                {
                    key = new SendKeyInfo { PrimaryKey = NewSecret(), SecondaryKey = NewSecret() };
                    SendKeys[username] = key;
                }
                return key;
            }
        }

        /// <summary>
        /// Replaces the user's send keys, so tokens signed with the old ones are rejected.
        /// </summary>
        public SendKeyInfo RotateSendKey(string username)
        {
            lock (Lock)
            {
                SendKeys.Remove(username);
                return GetOrCreateSendKey(username);
            }
        }

        public List<string> ValidSendKeys()
        {
            lock (Lock)
            {
                return SendKeys.Values.SelectMany(x => new[] { x.PrimaryKey, x.SecondaryKey }).ToList();
            }
        }

        private static string NewSecret()
        {
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
        }
    }
}
