/*
 * Holds a response payload as properties, class names, child entities and a quality string. Every
 * member starts out empty rather than null, so callers can add items or read values right away.
 */
using System.Collections.Generic;

namespace Velledex.DeltaVMobile.Infrastructure
{
    public class ApiData
    {                
        public IDictionary<string,object>  Properties { get; set; }

        public IList<string> Class { get; set; }

        public List<ApiEntity> Entities { get; set; }

        public string Quality { get; set; }

        public ApiData()
        {
            Class = new List<string>();
            Entities = new List<ApiEntity>();
            Properties = new Dictionary<string, object>();
            Quality = "";
        }
    }
}
