/*
 * Realm-stored parameter detail kept as JSON plus two numeric line bounds.
 */
using Realms;

namespace Velledex.DeltaVMobile.CannedData.Models
{
    /// <summary>
    /// https://realm.io/docs/dotnet/latest/
    /// </summary>
    public class CannedParameterDetail : RealmObject
    {
        /// <summary>
        /// No [PrimaryKey] here, so Realm does not enforce unique Id values.
        /// </summary>
        public int Id { get; set; }
        public int ListId { get; set; }
        public string Json { get; set; }
        public double MinLineValue { get; set; }
        public double MaxLineValue { get; set; }
    }
}
