/*
 * Edits the network in the scene the way a user does, with pointer and key events at fixed pixels.
 * Start imports the two segments, lays a flat DXF surface under them, prints the screen points of
 * two nodes and both segments, and opens the Properties panel. Run checks those printed points
 * before any test trusts its hard-coded clicks, so a change in camera or layout fails there first
 * and not as a wrong selection. Scene dumps show each object's material, which Material reads to
 * tell selected objects from unselected ones.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static AlmaSim.Tests.JobSteps;

namespace AlmaSim.Tests
{
    /// <summary>
    /// Editing in the scene as a user does it, from the player's start: two segments imported with
    /// the segment wizard (which takes the licence wizard's place) over a flat DXF surface at RL 0,
    /// then clicks at the screen points of the scene's objects.
    /// </summary>
    public class SceneJobTests
    {
        /// <summary>
        /// Scene paths of the two imported segments and of the nodes at their start and at their
        /// shared point.
        /// </summary>
        const string Node0 = "Network/Node (0 0 100)", Ramp = "Network/Segment Ramp1 (0 0 100)-(1000 2000 600)",
            Haul = "Network/Segment Haul1 (1000 2000 600)-(3000 0 1100)", Node1 = "Network/Node (1000 2000 600)";

        /// <summary>The network, the surface, and the screen points the clicks below use.</summary>
        static string Start()
        {
            // One DXF 3DFACE on layer G: group codes 10/20/30 to 13/23/33 are the x, y, z of its
            // four corners. The fourth corner repeats the third, so it is a triangle with corners
            // (-500, -500), (3500, 2500) and (x, y), all at z 0.
            string Face(string x, string y) => "0\n3DFACE\n8\nG\n10\n-500\n20\n-500\n30\n0\n11\n3500\n21\n2500\n31\n0\n" +
                $"12\n{x}\n22\n{y}\n32\n0\n13\n{x}\n23\n{y}\n33\n0\n";
            // The two triangles, with third corners (3500, -500) and (-500, 2500), together cover
            // the rectangle from -500 to 3500 by -500 to 2500 at RL 0, under every node.
            string ground = NewFile("ground.dxf", Dxf(Face("3500", "-500") + Face("-500", "2500")));
            return OpenNetwork + ImportSegments(WetRampAndHaul) + $"click ImportSurfaceDxfButton\n{ground}\nwait 1\n" +
                $"screen {Node0}\nscreen {Ramp}\nscreen {Haul}\nscreen {Node1}\nclick PropertiesToggle\n";
        }

        /// <summary>Runs the commands after the start; the screen points must be those the clicks use.</summary>
        static string Run(string commands)
        {
            string output = PlayerRun.Run(Start() + commands + "quit\n");
            // Every click below is tied to these pixels; for example 428 589 is Node0 and 757 470
            // is the Ramp.
            Assert.Contains($"{Node0} 428 589\n{Ramp} 757 470\n{Haul} 1118 522\n{Node1} 1057 360\n", output.Replace("\r", ""));
            return output;
        }

        /// <summary>
        /// Press and release at the same pixel. Button 0 selects, and button 1 is used to open the
        /// context menus; the short wait lets the click take effect before the next command.
        /// </summary>
        static string Click(int x, int y, int button = 0) => $"pointer ScenePanel down {x} {y} {button}\npointer ScenePanel up {x} {y} {button}\nwait 0.2\n";

        /// <summary>
        /// Takes the word after "active" on the object's scene line; if the object is inactive or
        /// missing, the match fails and this gives an empty string.
        /// </summary>
        static string Material(string scene, string path) => Regex.Match(scene, Regex.Escape(path) + @" \[\w+\] \(.*?\) active (\w+)").Groups[1].Value;

        [Fact]
        public void AClickSelectsAndShowsTheObjectCtrlAddsAndADragSelectsWhatItsRectangleHolds()
        {
            // Click Node0 then the Ramp, Ctrl-click Node0 to add it, then drag the same rectangle
            // twice, first from (1100, 400) up and left to (1000, 300), then with Select clicked
            // from (1000, 300) down and right to (1100, 400).
            string output = Run(Click(428, 589) + "dump NodeSegmentInfo\n" + Click(757, 470) + "dump NodeSegmentInfo\n" +
                "key ControlButton down\n" + Click(428, 589) + "key ControlButton up\nscene\n" +
                "pointer ScenePanel down 1100 400 0\npointer ScenePanel move 1050 350 0\npointer ScenePanel move 1000 300 0\npointer ScenePanel up 1000 300 0\nscene\n" +
                "click ToolsSelectToggle\npointer ScenePanel down 1000 300 0\npointer ScenePanel move 1100 400 0\npointer ScenePanel up 1100 400 0\nscene\n");

            Assert.Matches("NodeTypeLabel \"Junction\"\\s+Label #NodeXLabel \"0.000\"\\s+Label #NodeYLabel \"0.000\"\\s+Label #NodeZLabel \"100.000\"\\s+VisualElement #SegmentInfo \\[hidden\\]", output);
            // Length and slope from (0 0 100) to (1000 2000 600): horizontal √(1000² + 2000²) =
            // 2236.07, with the rise of 500 the length is √5 250 000 = 2291.3 m, and the slope is
            // 500 / 2236.07 = 22.36 %.
            Assert.Matches("NodeInfo \\[hidden\\]\\s+VisualElement #SegmentInfo\\s+Label #SegmentNameLabel \"Ramp1\"\\s+Label #SegmentGroupNameLabel \"Default\"\\s+" +
                "Label #SegmentTypeLabel \"Standard\"\\s+Label #SegmentLengthLabel \"2291.3m\"\\s+Label #SegmentSlopeLabel \"22.36%\"\\s+Label #SegmentRRLabel \"2.00%\"\\s+Label #SegmentConnectionsLabel \"1\"", output);
            string[] scenes = Scenes(output);
            // The Ctrl-click adds Node0 and keeps the Ramp selected.
            Assert.Equal(new[] { "selectedPointMaterial", "selectedSegmentMaterial", "pointMaterial" }, new[] { Node0, Ramp, Node1 }.Select(p => Material(scenes[0], p)));
            // dragged up and left: only what lies inside; down and right (with Select clicked): also what the rectangle touches
            Assert.Equal(new[] { "pointMaterial", "steepSegmentMaterial", "steepSegmentMaterial", "selectedPointMaterial" }, new[] { Node0, Ramp, Haul, Node1 }.Select(p => Material(scenes[1], p)));
            // Node1 at (1057, 360) lies inside the rectangle from 1000 to 1100 by 300 to 400, so
            // it is picked both times; the second drag also picks Ramp and Haul, which only cross
            // the rectangle.
            Assert.Equal(new[] { "pointMaterial", "selectedSegmentMaterial", "selectedSegmentMaterial", "selectedPointMaterial" }, new[] { Node0, Ramp, Haul, Node1 }.Select(p => Material(scenes[2], p)));
        }

        [Fact]
        public void DrawingOnTheSurfaceAddsNodesAndSegmentsAndConnectJoinsTwoNodes()
        {
            // With Draw and Surface on, two clicks on the ground add two nodes; with Connect on,
            // clicking Node0 and then the first new node joins them.
            string output = Run("set ToolsDrawToggle true\nset ToolsDrawSurfaceToggle true\n" + Click(600, 800) + "scene\n" + Click(800, 850) + "scene\n" +
                "set ToolsDrawConnectToggle true\n" + Click(428, 589) + Click(600, 800) + "scene\n");

            string[] scenes = Scenes(output);
            // the first point only starts the segment; the next one on the surface (RL 0) joins it
            Assert.Contains("Network/Node (1122.184 5.425 0) [Node] (1.12, -0.10, 0.01) active selectedPointMaterial", scenes[0]);
            Assert.DoesNotContain("Segment 3", scenes[0]);
            Assert.Contains("Network/Segment Segment 3 (1122.184 5.425 0)-(1631.494 289.952 0) [Segment]", scenes[1]);
            // The connection runs from Node0 to the first drawn node, and the Ramp is still there.
            Assert.Contains("Network/Segment Segment 4 (0 0 100)-(1122.184 5.425 0) [Segment]", scenes[2]);
            Assert.Contains(Ramp, scenes[2]);
        }
        [Fact]
        public void TheDeleteToolTheDeleteKeyAndTheContextMenusDeleteButtonDelete()
        {
            // The Haul is deleted three ways with an undo between them: with the delete tool, with
            // the Delete key after selecting it, and finally Node0 through its context menu's
            // Delete button.
            string output = Run("set ToolsDeleteToggle true\n" + Click(1118, 522) + "scene\nset ToolsDeleteToggle false\nkey Undo\n" +
                Click(1118, 522) + "key Delete\nwait 0.2\nscene\nkey Undo\n" + Click(428, 589) + Click(428, 589, 1) + "click PointContext/DeleteButton\nwait 0.2\nscene\n");

            string[] scenes = Scenes(output);
            Assert.DoesNotContain(Haul, scenes[0]);
            Assert.Contains(Ramp, scenes[0]);
            Assert.DoesNotContain(Haul, scenes[1]);
            Assert.Contains(Ramp, scenes[1]);
            // the node goes with its segment
            Assert.DoesNotContain(Ramp, scenes[2]);
            // Deleting Node0 also takes away the Ramp that starts there, while the Haul stays.
            Assert.DoesNotContain(Node0, scenes[2]);
            Assert.Contains(Haul, scenes[2]);
        }

        [Fact]
        public void TheContextMenusPromoteANodeRenameAndRetypeALocationAndEditASegment()
        {
            // Promote Node0 to a bench exit named Pit A, rename it to Pit B, make it a crusher,
            // then through the segment menu set the Ramp's name, group, rolling resistance and
            // trolley type and clear its flag.
            string output = Run(Click(428, 589) + Click(428, 589, 1) + "set PointContext/LocationNameField Pit A\nclick PromoteToBenchexit\nwait 0.2\n" +
                Click(428, 589) + Click(428, 589, 1) + "dump LocationContext\nset LocationContext/LocationNameField Pit B\nclick LocationContext/OkButton\nwait 0.2\n" +
                Click(428, 589, 1) + "set CrusherToggle true\nwait 0.2\ndump NodeInfo\n" +
                Click(757, 470) + Click(757, 470, 1) + "set CtxNameTextField Ramp9\nclick NameOKButton\nwait 0.2\n" +
                Click(757, 470, 1) + "set CtxGroupNameTextField West\nclick GroupNameOKButton\nwait 0.2\n" +
                Click(757, 470, 1) + "set CtxRollingResistanceTextField 2.5%\nclick RollingResistanceOKButton\nwait 0.2\n" +
                Click(757, 470, 1) + "set TrolleyToggle true\nwait 0.2\n" + Click(757, 470, 1) + "set SegmentContext/flag false\nwait 0.2\n" +
                Click(757, 470, 1) + "dump SegmentContext\ndump SegmentInfo\nclick SegmentVisibilityToggle\nset SegmentVisibility/0/0 true\nset SegmentVisibility/1/0 true\n" +
                "dump SegmentVisibility\nscene\n");

            // The location menu opens with the name and type from the promotion.
            Assert.Matches("TextField #LocationNameField 'Name' = Pit A\\s+Button #OkButton \"OK\"\\s+Toggle #BenchExitToggle = true", output);
            // Renaming and ticking Crusher both apply to the same location.
            Assert.Matches("NodeNameLabel \"Pit B\"\\s+Label #NodeTypeLabel \"Crusher\"", output);
            // The promoted node is now drawn as a Location under its new name.
            Assert.Contains("Network/Location Pit B [Location] (0.00, 0.00, 0.00) active", output);
            // 2.5% typed in shows as 2.50%, and the flag toggle stays off.
            Assert.Matches("CtxNameTextField 'Name' = Ramp9\\s+.*\\s+.*'Group name' = West\\s+.*\\s+.*'Rolling resistance' = 2.50%\\s+.*\\s+Toggle #TrolleyToggle = true\\s+" +
                "VisualElement #FlagListContainer\\s+Toggle #flag = false", output);
            Assert.Matches("SegmentNameLabel \"Ramp9\"\\s+Label #SegmentGroupNameLabel \"West\"\\s+Label #SegmentTypeLabel \"Trolley\"\\s+.*\\s+.*\\s+Label #SegmentRRLabel \"2.50%\"", output);
            // The tree files the Ramp again under Trolley, then West, then its new name.
            Assert.Matches("\"Trolley\"[^\\[]*\\[1\\][^\\[]*\"West\"[^\\[]*\\[2\\][^\\[]*\"Ramp9\"", output);
            Assert.Contains("Network/Segment Ramp9 (0 0 100)-(1000 2000 600) [Segment]", output);
        }

        [Fact]
        public void UndoAndRedoStepThroughTheEditsWithButtonsEnabledExactlyWhenTheyCan()
        {
            // After each action: wait, then dump the two buttons and the selected segment's name.
            string steps = "wait 0.2\ndump ToolsUndoRedoPanel\ndump SegmentNameLabel\n";
            string output = Run("dump ToolsUndoRedoPanel\n" + Click(757, 470) + Click(757, 470, 1) + "set CtxNameTextField Ramp9\nclick NameOKButton\n" + steps +
                "click ToolsUndoButton\n" + steps + "key Redo\n" + steps + "key Undo\n" + steps + "click ToolsRedoButton\n" + steps);

            // Each dump becomes two characters, U or R for an enabled Undo or Redo and - for a
            // disabled one.
            var states = Regex.Matches(output, "Button #ToolsUndoButton \"Undo\"( \\[disabled\\])?\\s+Button #ToolsRedoButton \"Redo\"( \\[disabled\\])?")
                .Cast<Match>().Select(m => (m.Groups[1].Success ? "-" : "U") + (m.Groups[2].Success ? "-" : "R"));
            // There is nothing to undo at first; with a single rename in the history, each undo or
            // redo flips the buttons between U- and -R, whether done by button or by key.
            Assert.Equal(new[] { "--", "U-", "-R", "U-", "-R", "U-" }, states);
            // The name follows the same steps, alternating between the new and the old name.
            Assert.Equal(new[] { "Ramp9", "Ramp1", "Ramp9", "Ramp1", "Ramp9" },
                Regex.Matches(output, "#SegmentNameLabel \"(\\w+)\"").Cast<Match>().Select(m => m.Groups[1].Value));
        }

        [Fact]
        public void RefreshDrawsTheSceneAgainFromTheCore()
        {
            // A segment row is hidden, then the scene is refreshed from the core.
            string output = Run("click SegmentVisibilityToggle\nset SegmentVisibility/0/1 false\nscene\nkey RefreshScene\nwait 0.2\nscene\n");

            string[] scenes = Scenes(output);
            Assert.Contains(Ramp + " [Segment] (0.50, 0.25, 1.00) inactive", scenes[0]);
            // After the refresh the hidden Ramp is active again, so a refresh does not keep what
            // the tree had hidden.
            Assert.Contains(Ramp + " [Segment] (0.50, 0.25, 1.00) active", scenes[1]);
        }
    }
}
