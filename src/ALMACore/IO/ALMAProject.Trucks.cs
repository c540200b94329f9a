using System.Collections.Generic;
using ALMACore.Equipment;
using Newtonsoft.Json;

namespace ALMACore.IO
{
    /// <summary>
    /// The trucks of a project, saved and loaded with it.
    /// </summary>
    public partial class ALMAProjectData
    {
        [JsonProperty("trucks", ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<Truck> Trucks = new List<Truck>();
    }
}
