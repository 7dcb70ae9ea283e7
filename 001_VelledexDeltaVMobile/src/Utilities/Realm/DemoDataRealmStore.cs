namespace Velledex.DeltaVMobile.Utilities.Realm
{
    /// <summary>
    /// Store of the demo data, seeded anew at every start.
    /// </summary>
    [DefaultRegistration]
    public class DemoDataRealmStore : RealmStore
    {
        private const string DATABASE_NAME = "DemoData.realm";
        private const ulong SchemaVersion = 0;

        public DemoDataRealmStore() : base(DATABASE_NAME, SchemaVersion)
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
    }
}
