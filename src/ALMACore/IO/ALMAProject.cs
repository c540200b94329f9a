using System;
using System.Collections.Generic;
using System.IO;
using ALMACore.Core.DataTypes;
using ALMACore.HaulNet.Optimiser;
using ALMACore.UiHelper;
using Newtonsoft.Json;

namespace ALMACore.IO
{
    /// <summary>
    /// A project: its network profiles (and what else joins Data), saved as JSON in an .almasim
    /// file.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public partial class ALMAProject
    {
        /// <summary>
        /// The file the project was loaded from or saved to; empty for a project never saved.
        /// </summary>
        public string path = "";

        [JsonProperty("data", ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public ALMAProjectData Data = new ALMAProjectData();

        public bool SaveToFile()
        {
            return SaveToFile(path);
        }

        /// <summary>
        /// Writes the project to filePath, which becomes its path. False when it cannot be written.
        /// </summary>
        public bool SaveToFile(string filePath, Logger log = null)
        {
            try
            {
                File.WriteAllText(filePath, JsonConvert.SerializeObject(this, Formatting.Indented));
                path = filePath;
                return true;
            }
            catch (Exception e)
            {
                log?.Log("Cannot save the project to " + filePath + ": " + e.Message, ALMAProgressType.Error);
                return false;
            }
        }

        /// <summary>
        /// The project in filePath; null when the file cannot be read as a project.
        /// </summary>
        public static ALMAProject LoadFromFile(string filePath)
        {
            try
            {
                var project = JsonConvert.DeserializeObject<ALMAProject>(File.ReadAllText(filePath));
                if (project?.Data == null)
                    return null;
                project.path = filePath;
                foreach (var net in project.Data.AlmaNetworkProfiles)
                    net.IsDirty = false;
                return project;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// What a project holds.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public partial class ALMAProjectData
    {
        [JsonProperty("networks", ObjectCreationHandling = ObjectCreationHandling.Replace)]
        public List<AlmaNet> AlmaNetworkProfiles = new List<AlmaNet>();
    }
}
