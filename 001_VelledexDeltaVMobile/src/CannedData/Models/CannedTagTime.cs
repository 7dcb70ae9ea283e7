/*
 * Realm record pairing a placeholder tag in canned JSON with its time modifier.
 */
using Realms;

namespace Velledex.DeltaVMobile.CannedData.Models
{
    public class CannedTagTime : RealmObject
    {
        public string Tag { get; set; }

        public string Modifier { get; set; }
    }
}
