/*
 * Stores a user's login details and relay settings as a Realm object. Every string starts as empty
 * rather than null.
 */
using System;
using Realms;

namespace Velledex.DeltaVMobile.Models
{
    /// <summary>
    /// Save user login credentials locally to DB for future server connection
    /// </summary>
    public class LoginCredentials : RealmObject
    {
        public string Username { get; set; } = string.Empty;

        public string Password { get; set; } = string.Empty;

        public string Server { get; set; } = string.Empty;

        public string AzureSendKey { get; set; } = string.Empty;

        public string HCName { get; set; } = string.Empty;

        public string HCNamespace { get; set; } = string.Empty;

        /// <summary>
        /// Set to the current local time with offset when the object is constructed, unless it is
        /// assigned later.
        /// </summary>
        public DateTimeOffset LoginDate { get; set; } = DateTimeOffset.Now;
    }
}
