/*
 * Keeps saved logins as one JSON dictionary from server to credentials, without storing anything
 * itself. Every call reads the current JSON through the delegate given to the constructor, and
 * every change returns the new JSON. The caller must persist one result before making the next
 * change, or that change starts again from the old JSON. The static mappers turn realm objects
 * into standalone server addresses and then into dated credentials.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velledex.DeltaVMobile.Models;
using Newtonsoft.Json;

namespace Velledex.DeltaVMobile.Utilities
{
    /// <summary>
    /// The saved logins are one JSON dictionary keyed by server. Each change returns the whole
    /// dictionary, serialized, for the caller to store. Passwords are never part of it.
    /// </summary>
    public class LoginInfoStorageHelper
    {
        private readonly Func<string> _getSerializedDictionary;

        public LoginInfoStorageHelper(Func<string> getSerializedDictionary)
        {
            _getSerializedDictionary = getSerializedDictionary;
        }

        public string AddOrUpdate(LoginCredentials loginCredentials)
        {
            var logins = GetLoginInformation();
            // The entry is replaced, not merged: it holds only the values below. Stamping
            // LoginDate with now makes this server the one GetLoginCredentials() returns next.
            logins[loginCredentials.Server] = new LoginCredentials
            {
                Username = loginCredentials.Username,
                Server = loginCredentials.Server,
                AzureSendKey = loginCredentials.AzureSendKey,
                HCName = loginCredentials.HCName,
                HCNamespace = loginCredentials.HCNamespace,
                LoginDate = DateTimeOffset.Now
            };
            return JsonConvert.SerializeObject(logins);
        }

        public string AddOrUpdateSendKey(string server, string sendKey)
        {
            var logins = GetLoginInformation();
            // An unknown server gets an entry holding only its server and key. An existing entry
            // keeps its LoginDate, so a new key does not change which login counts as most recent.
            if (!logins.TryGetValue(server, out var login))
            {
                login = new LoginCredentials { Server = server };
                logins[server] = login;
            }

            login.AzureSendKey = sendKey;
            return JsonConvert.SerializeObject(logins);
        }

        /// <summary>
        /// The most recent login, or empty credentials when none is saved.
        /// </summary>
        public LoginCredentials GetLoginCredentials()
        {
            // Newest LoginDate first, and with no saved login a fresh empty object rather than
            // null. Equal dates keep dictionary order, because OrderByDescending is stable.
            return GetLoginInformation().Values.OrderByDescending(login => login.LoginDate).FirstOrDefault()
                   ?? new LoginCredentials();
        }

        public Dictionary<string, LoginCredentials> GetLoginInformation()
        {
            var serialized = _getSerializedDictionary();
            // A null, empty or whitespace string means nothing has been saved yet. Anything else
            // must be valid JSON, or Newtonsoft throws.
            if (string.IsNullOrWhiteSpace(serialized))
            {
                return new Dictionary<string, LoginCredentials>();
            }

            return JsonConvert.DeserializeObject<Dictionary<string, LoginCredentials>>(serialized);
        }

        public string GetSendKey(string server)
        {
            // Null when the server has no saved entry.
            return GetLoginCredentials(server)?.AzureSendKey;
        }

        public LoginCredentials GetLoginCredentials(string server)
        {
            // On a miss, TryGetValue leaves login null, and that null is returned.
            GetLoginInformation().TryGetValue(server, out var login);
            return login;
        }

        public static IEnumerable<ServerAddress> MapRealmObjectListToStandaloneList(List<ServerAddressRealmObject> realmObjects)
        {
            // Select is lazy: ToStandalone runs each time the result is enumerated, not here.
            return realmObjects.Select(realmObject => realmObject.ToStandalone());
        }

        public static Dictionary<string, LoginCredentials> MapServerRealmObjectsToLoginCredentials(List<ServerAddress> servers)
        {
            // Duplicate Server values make ToDictionary throw ArgumentException. Each login's date
            // comes from the server's DateAdded.
            return servers.ToDictionary(
                server => server.Server,
                server => new LoginCredentials { Server = server.Server, LoginDate = server.DateAdded });
        }
    }
}
