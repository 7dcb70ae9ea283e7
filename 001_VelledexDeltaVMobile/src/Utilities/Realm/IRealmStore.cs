/*
 * Declares a Realm-backed store. BeginQuery hands out a Realm that the watch list generator
 * disposes with using, and the generic members check, read, create, update and delete RealmObject
 * types or remove the whole store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

using Realms;

namespace Velledex.DeltaVMobile.Utilities.Realm
{
    public interface IRealmStore 
    {
        Realms.Realm BeginQuery();
        bool Any<T>() where T : RealmObject;
        /// <summary>
        /// The caller's function converts the matched objects into the P results.
        /// </summary>
        IEnumerable<P> All<T, P>(Func<IEnumerable<T>, IEnumerable<P>> convertToStandalone) where T: RealmObject;
        void RemoveRange<T>(IQueryable<T> range) where T: RealmObject;
        T Create<T>(Action<T> action) where T: RealmObject, new();
        T Create<T>(T obj) where T: RealmObject, new();
        void Update(Action action);
        void Update<T>(Func<T, bool> findObject, Action<T> updateAction) where T: RealmObject;
        void Delete(RealmObject objectToDelete);
        void Delete<T>(Func<T, bool> findObject) where T: RealmObject;
        void DeleteStore();
    }
}
