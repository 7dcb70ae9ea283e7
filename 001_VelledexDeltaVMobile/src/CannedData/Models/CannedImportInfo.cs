/*
 * Realm object recording the time of the last import as a DateTimeOffset.
 */
using Realms;
using System;

namespace Velledex.DeltaVMobile.CannedData.Models
{
    public class CannedImportInfo : RealmObject
    {
        public DateTimeOffset LastImport { get; set; }
    }
}
