/*
 * Provides the concrete Realm store for server data. It fixes the file name, sets schema version 1
 * and supplies a migration callback, and its parameterless constructor lets the store be created
 * without arguments.
 */
using Realms;

namespace Velledex.DeltaVMobile.Utilities.Realm
{
    [DefaultRegistration]
    public class ServerRealmStore : RealmStore
    {
        private const string DATABASE_NAME = "ServerData.realm";
        /// <summary>
        /// This must be raised whenever persisted models in this file change, so Realm can run the
        /// migration callback.
        /// </summary>
        private const ulong SchemaVersion = 1;

        /// <summary>
        /// Constructor
        /// </summary>
        public ServerRealmStore() : base(DATABASE_NAME, SchemaVersion, MigrationCallback)
        {
        }

        /// <summary>
        /// Gets the database name.
        /// </summary>
        /// <returns>The name of the database.</returns>
        public string GetDatabaseName()
        {
            return DATABASE_NAME;
        }


        /// <summary>
        /// The callback is empty, so moving to a higher version relies only on Realm's own schema
        /// update and no stored data is rewritten.
        /// </summary>
        private static void MigrationCallback(Migration migration, ulong oldSchemaVersion)
        {

        }
    }
}
