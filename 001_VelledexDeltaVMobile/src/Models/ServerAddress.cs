/*
 * Keeps a server address and the time it was added in two forms: a plain in-memory class and a
 * Realm-persisted class. Each form copies both fields into the other, so data read from a Realm
 * instance can outlive that instance.
 */
using System;
using Realms;

namespace Velledex.DeltaVMobile.Models
{
    public class ServerAddress
    {
        public string Server { get; set; } = string.Empty;

        /// <summary>
        /// Takes the current time when no time is passed in.
        /// </summary>
        public DateTimeOffset DateAdded { get; set; } = DateTimeOffset.Now;

        public ServerAddress()
        {
        }

        public ServerAddress(string server, DateTimeOffset dateTime)
        {
            Server = server;
            DateAdded = dateTime;
        }

        /// <summary>
        /// To Realm Object.
        /// </summary>
        /// <returns></returns>
        public ServerAddressRealmObject ToRealmObject()
        {
            // The new object is not managed by Realm; it is stored only once it is added, for
            // example through RealmStore.Create.
            return new ServerAddressRealmObject(Server, DateAdded);
        }
    }

    /// <summary>
    /// Save server address locally to DB for future server connection
    /// </summary>
    public class ServerAddressRealmObject : RealmObject
    {
        /// <summary>
        /// The class has no primary key, so storing the same server twice creates two rows.
        /// </summary>
        public string Server { get; set; } = string.Empty;

        public DateTimeOffset DateAdded { get; set; } = DateTimeOffset.Now;

        /// <summary>
        /// Realm needs a parameterless constructor to create objects it reads back from the file.
        /// </summary>
        public ServerAddressRealmObject() { }

        public ServerAddressRealmObject(string server, DateTimeOffset dateTime)
        {
            Server = server;
            DateAdded = dateTime;
        }

        /// <summary>
        /// To InMemory
        /// </summary>
        /// <returns></returns>
        public ServerAddress ToStandalone()
        {
            // Copies the values into a plain object that stays usable after the Realm instance is
            // disposed.
            return new ServerAddress(Server, DateAdded);
        }
    }

}
