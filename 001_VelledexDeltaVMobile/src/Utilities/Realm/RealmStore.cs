/*
 * Wraps a Realm database named by its subclass, sharing one configuration built from the database
 * name, schema version and migration callback. Each operation opens a fresh instance through
 * GetRealmInstance. Reads, updates and deletes dispose that instance when they finish, while
 * BeginQuery and Create leave it open so the live objects they return stay usable. Every change
 * runs inside a write transaction, either through Write or through BeginWrite followed by Commit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Realms;

namespace Velledex.DeltaVMobile.Utilities.Realm
{
    public abstract class RealmStore : IRealmStore
    {
        /// <summary>
        /// DeleteStore builds a separate configuration from this name alone.
        /// </summary>
        private readonly string _databaseName;
        private readonly ulong _schemaVersion;
        private readonly RealmConfiguration _config;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="databaseName">The database name.</param>
        public RealmStore(string databaseName, ulong schemaVersion, RealmConfiguration.MigrationCallbackDelegate migrationCallback = null)
        {
            _databaseName = databaseName;
            _schemaVersion = schemaVersion;
            _config = new RealmConfiguration(databaseName);
            // Realm compares this value with the version stored in the file and runs the migration
            // callback when the stored version is older. A null callback is allowed.
            _config.SchemaVersion = _schemaVersion;
            _config.MigrationCallback = migrationCallback;
        }

        /// <summary>
        /// Returns an instance of the realm store for use when performing queries.  Not required to call Dispose on this instance.
        /// </summary>
        /// <returns></returns>
        public Realms.Realm BeginQuery()
        {
            // Objects and queries read from the returned instance are live and stay tied to that
            // instance.
            return GetRealmInstance();
        }

        /// <summary>
        /// Checks whether table has any objects of given type.
        /// </summary>
        /// <typeparam name="T">Specific realm object type</typeparam>
        /// <returns>Boolean whether store contains objects or not</returns>
        public bool Any<T>() where T : RealmObject
        {
            using (Realms.Realm store = GetRealmInstance())
            {
                // Only the boolean leaves the method; the instance is disposed before the caller
                // sees the result.
                return store.All<T>().ToList().Any();
            }
        }

        /// <summary>
        /// Removes a range of objects from the store.
        /// </summary>
        /// <typeparam name="T">The specific type.</typeparam>
        /// <param name="range">The range of objects.</param>
        public void RemoveRange<T>(IQueryable<T> range) where T : RealmObject
        {
            using (Realms.Realm store = GetRealmInstance())
            {
                // Removal runs inside a write transaction on a new instance, and that instance is
                // disposed once the transaction ends.
                store.Write(() =>
                {
                    store.RemoveRange(range);
                });
            }
        }

        /// <summary>
        /// Get all entries of a type in from the store.
        /// </summary>
        /// <typeparam name="T">The specific type.</typeparam>
        /// <returns></returns>
        public IEnumerable<P> All<T,P>(Func<IEnumerable<T>, IEnumerable<P>> convertToStandalone) where T : RealmObject
        {
            using (Realms.Realm store = GetRealmInstance())
            {
                // The converter runs before the instance is disposed. It must copy values into
                // standalone objects, as ServerAddressRealmObject.ToStandalone does, and finish
                // enumerating before it returns, because the managed objects are invalid once the
                // instance closes.
                var list = store.All<T>().ToList();
                return convertToStandalone(list);
            }
        }
        
        /// <summary>
        /// Create operation. As with BeginQuery, the instance is not disposed, so the returned
        /// object stays valid.
        /// </summary>
        /// <typeparam name="T">The specific type.</typeparam>
        /// <param name="action">The action to perform.</param>
        /// <returns></returns>
        public T Create<T>(Action<T> action) where T : RealmObject, new()
        {
            T createdObject;
            // The braces below only form a scope, not a using, so this instance is never disposed
            // here.
            Realms.Realm store = GetRealmInstance();
            {
                createdObject = null;
                // Creation and the caller's setup run in the same transaction. If action throws,
                // Write lets the exception through and nothing is committed.
                store.Write(() =>
                {
                    createdObject = store.CreateObject<T>();
                    action(createdObject);
                });

                if (createdObject == null)
                {
                    throw new Exception($"Failed to persist object of type {typeof(T)}.");
                }

                return createdObject;
            }
        }

        /// <summary>
        /// Create operation. As with BeginQuery, the instance is not disposed, so the returned
        /// object stays valid.
        /// </summary>
        /// <typeparam name="T">The specific type.</typeparam>
        /// <param name="obj">The object we're adding</param>
        /// <returns></returns>
        public T Create<T>(T obj) where T : RealmObject, new()
        {
            T createdObject;
            // A null argument returns null without opening the database.
            if (obj == null)
            {
                return default;
            }
            Realms.Realm store = GetRealmInstance();
            {
                createdObject = null;

                store.Write(() =>
                {
                    // Add is called without the update flag, so adding an object whose primary key
                    // is already stored throws inside Write.
                    createdObject = store.Add(obj);
                });

                if (createdObject == null)
                {
                    throw new Exception($"Failed to persist object of type {typeof(T)}.");
                }

                return createdObject;
            }
        }

        /// <summary>
        /// Executes a transaction on realm
        /// </summary>
        /// <param name="action">The action to perform within a transaction</param>
        public void Update(Action action)
        {
            using (Realms.Realm store = GetRealmInstance())
            {
                // Commit runs only after action returns. If action throws, disposing the
                // uncommitted transaction rolls back its changes.
                using (Realms.Transaction transaction = store.BeginWrite())
                {
                    // Update object with new data if found.
                    action();
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Update operation.
        /// </summary>
        /// <typeparam name="T">The specific type.</typeparam>
        /// <param name="findObject">Localizes the object to update.</param>
        /// <param name="updateAction">Performs an update action on the object.</param>
        public void Update<T>(Func<T, bool> findObject, Action<T> updateAction) where T : RealmObject
        {
            using (Realms.Realm store = GetRealmInstance())
            {
                // Collection all of a specific type.
                var objectCollection = store.All<T>();

                // Find existing object.
                var existingObject = objectCollection.Where(findObject).SingleOrDefault();

                // No match means no transaction is opened and nothing changes.
                if (existingObject == null)
                {
                    return;
                }

                using (Realms.Transaction transaction = store.BeginWrite())
                {
                    // Update object with new data if found.
                    updateAction(existingObject);

                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Deletes an object from the store.
        /// </summary>
        /// <param name="objectToDelete">The specific object to remove.</param>
        public void Delete(RealmObject objectToDelete)
        {
            using (Realms.Realm store = GetRealmInstance())
            {
                using (Realms.Transaction transaction = store.BeginWrite())
                {
                    store.Remove(objectToDelete);
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Deletes an object from the store.
        /// </summary>
        /// <typeparam name="T">The specific type.</typeparam>
        /// <param name="findObject">Localizes the object to delete.</param>
        public void Delete<T>(Func<T, bool> findObject) where T : RealmObject
        {
            using (Realms.Realm store = GetRealmInstance())
            {
                // Collection all of a specific type.
                var objectCollection = store.All<T>().ToList();

                // Find existing object.
                var existingObject = objectCollection.Where(findObject).SingleOrDefault();

                if (existingObject == null)
                {
                    return;
                }

                using (Realms.Transaction transaction = store.BeginWrite())
                {
                    store.Remove(existingObject);
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Deletes an entire store from the application.
        /// </summary>
        public void DeleteStore()
        {
            // Realm will not delete a file while instances of it are open, so instances returned
            // by BeginQuery and Create must be disposed first.
            Realms.Realm.DeleteRealm(new RealmConfiguration(_databaseName));
        }

        /// <summary>
        /// Get an instance of realm.
        /// </summary>
        /// <returns></returns>
        protected Realms.Realm GetRealmInstance()
        {
            // Each call returns a new instance from the shared configuration, and the caller
            // decides when to dispose it.
            return Realms.Realm.GetInstance(_config);
        }
    }
}
