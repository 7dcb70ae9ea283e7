/*
 * Stores a watch list as a Realm record holding its rendered Json under an Id. The plain
 * definition holds name and description, and a companion class groups that definition with the
 * parameter detail definitions it lists.
 */
using Realms;
using System.Collections.Generic;

namespace Velledex.DeltaVMobile.CannedData.Models
{
    public class CannedWatchList : RealmObject
    {
        public int Id { get; set; }

        public string Json { get; set; }

    }

    public class CannedWatchListDefinition
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class CannedWatchListDefinitionWithParameters
    {
        public CannedWatchListDefinition Definition { get; set; }

        /// <summary>
        /// Details are parameter detail definitions, not stored Realm records.
        /// </summary>
        public IList<CannedParameterDetailDefintion> Details { get; set; }
    }
}
