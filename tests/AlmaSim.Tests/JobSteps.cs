using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace AlmaSim.Tests
{
    /// <summary>
    /// The player commands several job tests give alike: the node and segment step wizards, a truck
    /// from the editor, a mine plan through the column mapper; and the readers of what the player prints.
    /// </summary>
    public static class JobSteps
    {
        public const string OpenNetwork = "wait 2\nclick unity-tab__header/Network\n";

        /// <summary>Writes the text to a file of that name in a new folder; returns its path.</summary>
        public static string NewFile(string name, string text)
        {
            string path = Path.Combine(PlayerRun.NewFolder(), name);
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>Two segments: Ramp1, which carries the flag Wet, then Haul1.</summary>
        public static string WetRampAndHaul => NewFile("segs.csv", "SegId,SegName,Easting,Northing,RL,FLAG_Wet\nS1,Ramp1,0,0,100,true\nS1,Ramp1,1000,2000,600,true\n" +
            "S2,Haul1,1000,2000,600,false\nS2,Haul1,3000,0,1100,false\n");

        /// <summary>An ASCII DXF file's text with these entities.</summary>
        public static string Dxf(string entities) =>
            "0\nSECTION\n2\nHEADER\n9\n$ACADVER\n1\nAC1009\n0\nENDSEC\n0\nSECTION\n2\nENTITIES\n" + entities + "0\nENDSEC\n0\nEOF\n";

        /// <summary>Drops each column of a step wizard's table on its field.</summary>
        public static string Place(string prefix, params string[] columnThenField) => string.Concat(Enumerable.Range(0, columnThenField.Length / 2)
            .Select(i => $"click {prefix}_mainSec_mappingSub_attrTbl/{columnThenField[2 * i]}\nclick {prefix}_field_{columnThenField[2 * i + 1]}_dropZone\n"));

        /// <summary>Goes on from the mapping, shows the validation, and imports.</summary>
        public static string Finish(string prefix) => $"click {prefix}_bottomSec_mappingNextBtn\nwait 0.5\ndump {prefix}_mainSec_validationSub\nclick {prefix}_bottomSec_validationFinishBtn\nwait 0.5\n";

        public static string ImportNodes(string file, string name = "NodeName", string x = "Easting", string y = "Northing", string z = "RL") =>
            $"click ImportNodesCsvButton\nclick impNod_mainSec_importSub_fldNodesBtn\n{file}\nclick impNod_bottomSec_importNextBtn\n" +
            Place("impNod", name, "nodeName", x, "xCoordinate", y, "yCoordinate", z, "zCoordinate") + Finish("impNod");

        /// <summary>The segment wizard, with a change of file cancelled before going on.</summary>
        public static string ImportSegments(string file, string id = "SegId", string name = "SegName", string x = "Easting", string y = "Northing", string z = "RL") =>
            $"click ImportSegmentsCsvButton\nclick impSeg_mainSec_importSub_fldSegmentsBtn\n{file}\nclick impSeg_filePreview_changeBtn\n\nclick impSeg_bottomSec_importNextBtn\n" +
            Place("impSeg", id, "segmentId", name, "segmentName", x, "xCoordinate", y, "yCoordinate", z, "zCoordinate") + Finish("impSeg");

        /// <summary>
        /// PitA climbs to J1, then flat to Crusher1; PitB reaches J1 only by Wet1, which the flag Wet
        /// closes both ways; and the truck Hauler.
        /// </summary>
        public static string PitsAndCrusherWithTruck => OpenNetwork + ImportNodes(NewFile("nodes.csv", "NodeName,Easting,Northing,RL\nPitA,0,0,100\nJ1,1000,0,150\nCrusher1,2000,0,150\nPitB,1000,1000,150\n")) +
            ImportSegments(NewFile("segs.csv", "SegId,SegName,Easting,Northing,RL,FLAG_Wet:Both\nS1,Ramp1,0,0,100,false\nS1,Ramp1,1000,0,150,false\n" +
                "S2,Haul1,1000,0,150,false\nS2,Haul1,2000,0,150,false\nS3,Wet1,1000,1000,150,true\nS3,Wet1,1000,0,150,true\n")) +
            "click unity-tab__header/Equipment\n" + AddTruck("Hauler");

        /// <summary>Adds a truck with the editor's defaults and this name (the Equipment tab open).</summary>
        public static string AddTruck(string name) => $"click AddTruckButton\nset TruckNameField {name}\nclick OkButton\nwait 0.3\n";

        /// <summary>Loads the plan, mapping its first five columns to the mapper's in order.</summary>
        public static string LoadMinePlan(string file) => $"click Mine Plan\nclick loadMinePlanButton\n{file}\nwait 1\n" +
            string.Concat(Enumerable.Range(0, 5).Select(i => $"drag inputListview/Source {i} outputColumnListview/Source {i}\n")) + "click OkButton\nwait 2\n";

        /// <summary>The rows of the table in the last dump that starts with <paramref name="table"/>, as their cells.</summary>
        public static string[][] Rows(string output, string table) => Regex.Matches(output.Substring(output.LastIndexOf(table)), @"\[\d+\] VisualElement((?:\s+Label ""[^""]*"")+)")
            .Cast<Match>().Select(m => Regex.Matches(m.Groups[1].Value, @"""([^""]*)""").Cast<Match>().Select(c => c.Groups[1].Value).ToArray()).ToArray();

        /// <summary>The sections of the output after each "scene".</summary>
        public static string[] Scenes(string output) => output.Split(new[] { "ALMAManager [" }, StringSplitOptions.None).Skip(1).ToArray();
    }
}
