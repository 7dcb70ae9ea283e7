/*
 * Holds an entity's class names and property map; Class starts empty while Properties stays null
 * until assigned.
 */
using System.Collections.Generic;

namespace Velledex.DeltaVMobile.Infrastructure
{
    public class ApiEntity
    {
        public ApiEntity()
        {
            Class = new List<string>();
        }
        public IList<string> Class { get; set; }
        public IDictionary<string, object> Properties { get; set; }
    }
}
