/*
 * Realm object holding only a JSON string, with no Id or primary key.
 */
using Realms;

namespace Velledex.DeltaVMobile.CannedData.Models
{
    /// <summary>
    /// https://realm.io/docs/dotnet/latest/
    /// </summary>
    public class CannedHomeList : RealmObject
    {
        public string Json { get; set; }
    }
}
