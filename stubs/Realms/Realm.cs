// Stand-in for Realm (Realms), a replacement: an in-process object store. Each database name has one
// shared store that lives in memory for the life of the process. Objects are kept by reference, so a
// property change on an object read from the store is what persists, as with Realm's live objects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Realms
{
    /// <summary>
    /// Base class of stored models. Gives each get-only IList&lt;T&gt; auto-property a working list,
    /// as Realm fills such members itself.
    /// </summary>
    public abstract class RealmObject
    {
        protected RealmObject()
        {
            foreach (var property in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var type = property.PropertyType;
                if (property.CanWrite || !type.IsGenericType || type.GetGenericTypeDefinition() != typeof(IList<>))
                {
                    continue;
                }

                var field = property.DeclaringType.GetField($"<{property.Name}>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance);
                if (field != null && field.GetValue(this) == null)
                {
                    field.SetValue(this, Activator.CreateInstance(typeof(List<>).MakeGenericType(type.GetGenericArguments())));
                }
            }
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
    }

    public class Migration
    {
        internal Migration()
        {
        }
    }

    public class RealmConfiguration
    {
        public delegate void MigrationCallbackDelegate(Migration migration, ulong oldSchemaVersion);

        public RealmConfiguration(string databasePath)
        {
            DatabasePath = databasePath;
        }

        internal string DatabasePath { get; }

        public ulong SchemaVersion { get; set; }

        /// <summary>
        /// Kept for the callers; the store lives only for the process, so there is never an older
        /// schema to migrate and this is not called.
        /// </summary>
        public MigrationCallbackDelegate MigrationCallback { get; set; }
    }

    public class Transaction : IDisposable
    {
        private readonly Realm _realm;
        private bool _done;

        internal Transaction(Realm realm)
        {
            _realm = realm;
        }

        public void Commit()
        {
            _done = true;
            _realm.EndWrite(true);
        }

        /// <summary>
        /// Without a commit, objects created in the transaction are dropped. Property changes made to
        /// stored objects are not rolled back.
        /// </summary>
        public void Dispose()
        {
            if (!_done)
            {
                _done = true;
                _realm.EndWrite(false);
            }
        }
    }

    public class Realm : IDisposable
    {
        private static readonly object _lock = new object();
        private static readonly Dictionary<string, Dictionary<Type, List<RealmObject>>> _databases =
            new Dictionary<string, Dictionary<Type, List<RealmObject>>>();

        private readonly Dictionary<Type, List<RealmObject>> _data;
        private readonly List<RealmObject> _created = new List<RealmObject>();
        private bool _inWrite;

        private Realm(Dictionary<Type, List<RealmObject>> data)
        {
            _data = data;
        }

        public static Realm GetInstance(RealmConfiguration config)
        {
            lock (_lock)
            {
                if (!_databases.TryGetValue(config.DatabasePath, out var data))
                {
                    data = new Dictionary<Type, List<RealmObject>>();
                    _databases[config.DatabasePath] = data;
                }

                return new Realm(data);
            }
        }

        public static Realm GetInstance(string databasePath)
        {
            return GetInstance(new RealmConfiguration(databasePath));
        }

        /// <summary>
        /// Clears every object of that database. Instances already open see the empty store.
        /// </summary>
        public static void DeleteRealm(RealmConfiguration config)
        {
            lock (_lock)
            {
                if (_databases.TryGetValue(config.DatabasePath, out var data))
                {
                    data.Clear();
                }
            }
        }

        /// <summary>
        /// A snapshot of the objects of T stored now, so callers may remove while iterating it.
        /// </summary>
        public IQueryable<T> All<T>() where T : RealmObject
        {
            lock (_lock)
            {
                return _data.TryGetValue(typeof(T), out var list)
                    ? list.Cast<T>().ToList().AsQueryable()
                    : new List<T>().AsQueryable();
            }
        }

        public void Write(Action action)
        {
            using (var transaction = BeginWrite())
            {
                action();
                transaction.Commit();
            }
        }

        public Transaction BeginWrite()
        {
            _inWrite = true;
            return new Transaction(this);
        }

        /// <summary>
        /// Adds the object; throws if its [PrimaryKey] value is already stored for its type. Adding an
        /// object that is already stored returns it unchanged.
        /// </summary>
        public T Add<T>(T obj) where T : RealmObject
        {
            lock (_lock)
            {
                Store(obj);
            }

            return obj;
        }

        /// <summary>
        /// A new object; inside a write it is stored when the write commits, so its primary key can
        /// be set first. Outside a write it is stored at once.
        /// </summary>
        public T CreateObject<T>() where T : RealmObject, new()
        {
            var obj = new T();
            if (_inWrite)
            {
                _created.Add(obj);
            }
            else
            {
                Add(obj);
            }

            return obj;
        }

        /// <summary>
        /// Removes the object from the store; an object that is not stored is left alone.
        /// </summary>
        public void Remove(RealmObject obj)
        {
            lock (_lock)
            {
                if (_data.TryGetValue(obj.GetType(), out var list))
                {
                    list.Remove(obj);
                }
            }
        }

        public void RemoveRange<T>(IQueryable<T> range) where T : RealmObject
        {
            foreach (var obj in range.ToList())
            {
                Remove(obj);
            }
        }

        public void Dispose()
        {
        }

        internal void EndWrite(bool commit)
        {
            _inWrite = false;
            var created = _created.ToList();
            _created.Clear();
            if (!commit)
            {
                return;
            }

            lock (_lock)
            {
                foreach (var obj in created)
                {
                    Store(obj);
                }
            }
        }

        private void Store(RealmObject obj)
        {
            var type = obj.GetType();
            if (!_data.TryGetValue(type, out var list))
            {
                list = new List<RealmObject>();
                _data[type] = list;
            }

            if (list.Contains(obj))
            {
                return;
            }

            var key = type.GetProperties().FirstOrDefault(p => p.IsDefined(typeof(PrimaryKeyAttribute)));
            if (key != null)
            {
                var value = key.GetValue(obj);
                if (list.Any(o => Equals(key.GetValue(o), value)))
                {
                    throw new InvalidOperationException(
                        $"An object of type {type.Name} with primary key {key.Name} = {value} is already stored.");
                }
            }

            list.Add(obj);
        }
    }
}
