/*
 * Drives the application through PlayerRun scripts of newline-separated commands and matches the
 * printed output. The scripts open the Network tab, import generated DXF files, and dump the
 * surface table, the surface tree, the scene and the console. Pit and Dump rewrite their fixture
 * file each time they are read. Tables and Active cut that output into sections and test whether a
 * named surface is active.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace AlmaSim.Tests
{
    /// <summary>
    /// The surface jobs as a user does them, behind the licence wizard: DXF files imported through
    /// the Network tab, the surface table and the surface tree.
    /// </summary>
    public class SurfaceJobTests
    {
        const string Open = "wait 1\nclick unity-tab__header/Network\n";
        const string Table = "SurfaceTemplate/ListViewContainer";

        static string Dxf(string name, string entities)
        {
            string dir = Path.Combine(Path.GetTempPath(), "almasim-surface-jobs");
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            // JobSteps.Dxf wraps the entity text into a whole file; the folder name later appears
            // as a table label.
            File.WriteAllText(path, JobSteps.Dxf(entities));
            return path;
        }

        /// <summary>
        /// Each point is an "x y z" string split on single spaces and must have all three parts.
        /// </summary>
        static string Polyline(params string[] xyz) =>
            "0\nPOLYLINE\n8\nGROUND\n66\n1\n" + string.Concat(xyz.Select(p => p.Split(' ')).Select(p => $"0\nVERTEX\n8\nGROUND\n100\nAcDbVertex\n100\nAcDb3dPolylineVertex\n10\n{p[0]}\n20\n{p[1]}\n30\n{p[2]}\n")) + "0\nSEQEND\n";

        /// <summary>
        /// These are the same six points as the triangulation test, in two rows of three; the table
        /// shows 12 and 4 for this surface.
        /// </summary>
        static string Pit => Dxf("pit.dxf", Polyline("0 0 0", "10 0 1", "20 0 2") + Polyline("0 10 1", "10 10 2", "20 10 3"));

        /// <summary>
        /// A single 3DFACE with four distinct corners forms a quadrilateral, which the table shows
        /// as 6 and 2.
        /// </summary>
        static string Dump => Dxf("dump.dxf", "0\n3DFACE\n8\nGROUND\n10\n0\n20\n0\n30\n5\n11\n10\n21\n0\n31\n5\n12\n10\n22\n10\n32\n6\n13\n0\n23\n10\n33\n7\n");

        static string ImportOne(string path) => $"click ImportSurfaceDxfButton\n{path}\nwait 1\n";

        /// <summary>The sections the output prints for each "dump" of the surface table, in order.</summary>
        static string[] Tables(string output) => output.Split(new[] { "ScrollView #ListViewContainer" }, System.StringSplitOptions.None).Skip(1).ToArray();

        /// <summary>
        /// [^\n]* keeps the match on one line, so " active" must follow the surface's own entry, as
        /// in "Surfaces/pit [Surface] ... active".
        /// </summary>
        static bool Active(string output, string surface) => Regex.IsMatch(output, $@"Surfaces/{surface} \[Surface\][^\n]* active");

        [Fact]
        public void OneDxfAddsARowATreeItemAndAMeshAndAnotherFileIsRefused()
        {
            // LINE entities are neither polylines nor 3DFACEs, so this import is refused and
            // leaves the table empty.
            string lines = Dxf("lines.dxf", "0\nLINE\n8\n0\n10\n0\n20\n0\n30\n0\n11\n1\n21\n1\n31\n1\n");
            string output = PlayerRun.Run(Open + ImportOne(lines) + $"dump {Table}\nscene\n" + ImportOne(Pit) +
                $"click SurfaceVisibilityToggle\ndump {Table}\ndump SurfaceVisibility\nscene\nclick unity-tab__header/Console\ndump ConsolePanel\nquit\n");

            // tables[0] is the dump after the refused import and tables[1] the dump after pit;
            // each section runs on to the next dump.
            string[] tables = Tables(output);
            Assert.Contains("rows: 0", tables[0]);
            Assert.Contains("lines.dxf is not an ASCII DXF of polylines or 3DFACEs", output);
            Assert.Contains("File type: Unknown", output);
            Assert.Matches("Toggle = true\\s+TextField = DefaultGroup\\s+TextField = pit\\s+Label \"almasim-surface-jobs\"\\s+Label \"DxfPolyline\"\\s+Label \"12\"\\s+Label \"4\"", tables[1]);
            Assert.Contains("rows: 1", tables[1]);
            Assert.Contains("Label #almaLabel \"DefaultGroup\"", output);
            Assert.True(Active(output, "pit"));
            // Only one surface exists in the scene, so the refused file created none.
            Assert.Single(Regex.Matches(output, @"\[Surface\]"));
            Assert.Contains("File: " + Pit, output);
            Assert.Contains("File type: DxfPolyline", output);
        }

        [Fact]
        public void SeveralDxfGoThroughTheWizardIntoOneGroupWithTheirEditedNames()
        {
            // Two paths joined by ';' open the import wizard; GroupNameField sets one group for
            // both, and row 1 column 0 renames the second file before Start.
            string output = PlayerRun.Run(Open + $"click ImportSurfaceDxfButton\n{Pit};{Dump}\nwait 1\nset GroupNameField Benches\n" +
                "set SurfaceImportWizard/ListViewContainer/1/0 Ramp\nclick StartButton\nwait 2\ndump SurfaceImportWizard\nclick OkButton\nwait 2\n" +
                $"dump {Table}\nclick SurfaceVisibilityToggle\ndump SurfaceVisibility\nscene\nquit\n");

            Assert.Matches("TextField = pit\\s+ProgressBar = 100\\s+Label \"DxfPolyline\"\\s+Label \"Benches\"", output);
            Assert.Matches("TextField = Ramp\\s+ProgressBar = 100\\s+Label \"Dxf3DFace\"\\s+Label \"Benches\"", output);
            string table = Tables(output).Last();
            Assert.Matches("TextField = Benches\\s+TextField = pit\\s", table);
            Assert.Matches("TextField = Benches\\s+TextField = Ramp\\s+Label \"almasim-surface-jobs\"\\s+Label \"Dxf3DFace\"\\s+Label \"6\"\\s+Label \"2\"", table);
            Assert.Contains("Label #almaLabel \"Benches\"", output);
            Assert.True(Active(output, "pit") && Active(output, "Ramp"));
        }

        [Fact]
        public void TheTableRenamesHidesShowsSortsAndRemovesSurfaces()
        {
            // In a table row, column 2 is the name, column 1 the group and column 0 the visibility
            // toggle, as the first dump confirms.
            string output = PlayerRun.Run(Open + ImportOne(Pit) + ImportOne(Dump) +
                $"set {Table}/0/2 Zpit\nset {Table}/1/1 Waste\nset {Table}/0/0 false\nwait 0.5\nscene\ndump {Table}\n" +
                $"select {Table} 0\ndblclick {Table} 0\nwait 0.5\nscene\nclick SortSurfaceDxfButton\nwait 0.5\ndump {Table}\n" +
                $"select {Table} 0\nclick RemoveSurfaceDxfButton\nclick CancelButton\nwait 0.5\ndump {Table}\n" +
                $"click RemoveSurfaceDxfButton\nclick OkButton\nwait 0.5\ndump {Table}\nclick SurfaceVisibilityToggle\nset SurfaceVisibility/0/0 true\nset SurfaceVisibility/1/0 true\ndump SurfaceVisibility\nscene\nquit\n");

            string[] tables = Tables(output);
            string[] scenes = JobSteps.Scenes(output);
            Assert.Matches("Toggle = false\\s+TextField = DefaultGroup\\s+TextField = Zpit\\s", tables[0]);
            Assert.Matches("Toggle = true\\s+TextField = Waste\\s+TextField = dump\\s", tables[0]);
            Assert.False(Active(scenes[0], "Zpit"));
            // a double click on the hidden row shows it again
            Assert.True(Active(scenes[1], "Zpit"));
            Assert.Matches("TextField = dump[\\s\\S]*TextField = Zpit", tables[1]);
            // Cancel in the remove dialog keeps both rows; OK then removes the selected row 0,
            // which after the sort is dump.
            Assert.Contains("rows: 2", tables[2]);
            Assert.Contains("rows: 1", tables[3]);
            Assert.Contains("TextField = Zpit", tables[3]);
            // Only the text from the last TreeView onward is searched, so dump's earlier presence
            // in the tree does not count.
            Assert.DoesNotContain("\"dump\"", output.Substring(output.LastIndexOf("TreeView")));
            Assert.DoesNotContain("Surfaces/dump", scenes[2]);
        }

        [Fact]
        public void TheTreeHidesAndShowsASurfaceOrAWholeGroup()
        {
            string tree = "SurfaceVisibility";
            // Row 3 column 1 hides dump alone, then row 0 column 1 hides and shows both surfaces
            // together.
            string output = PlayerRun.Run(Open + ImportOne(Pit) + ImportOne(Dump) +
                $"click SurfaceVisibilityToggle\nset {tree}/0/0 true\nset {tree}/1/0 true\nset {tree}/3/1 false\nscene\n" +
                $"set {tree}/0/1 false\nscene\nset {tree}/0/1 true\nscene\ndump {tree}\nquit\n");

            string[] scenes = JobSteps.Scenes(output);
            Assert.True(Active(scenes[0], "pit"));
            Assert.False(Active(scenes[0], "dump"));
            Assert.False(Active(scenes[1], "pit") || Active(scenes[1], "dump"));
            // Turning row 0 back on also restores dump, even though it had been hidden on its own.
            Assert.True(Active(scenes[2], "pit") && Active(scenes[2], "dump"));
            Assert.Matches("almaToggle = true\\s+Label #almaLabel \"dump\"", output);
        }
    }
}
