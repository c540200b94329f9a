using System.Linq;
using Xunit;
using static AlmaSim.Tests.JobSteps;

namespace AlmaSim.Tests
{
    /// <summary>
    /// The single trip of the Simulation tab through the player, behind the licence wizard: a
    /// network imported with the step wizards, a truck from the editor, then the lists, the run,
    /// the chart and the copy.
    /// </summary>
    public class TripJobTests
    {
        const string Sim = "click unity-tab__header/Simulation\n";

        // Lone is on no segment: no route leads to it
        static string Nodes => OpenNetwork + ImportNodes(NewFile("nodes.csv", "NodeName,Easting,Northing,RL\nPitA,0,0,100\nJ1,1000,0,150\nCrusher1,2000,0,150\nLone,5000,5000,0\n"));

        // a 5 % ramp up, then flat
        static string Segments => ImportSegments(NewFile("segs.csv", "SegId,SegName,Easting,Northing,RL\nS1,Ramp1,0,0,100\nS1,Ramp1,1000,0,150\nS2,Haul1,1000,0,150\nS2,Haul1,2000,0,150\n"));

        static readonly string Truck = "click unity-tab__header/Equipment\n" + AddTruck("Hauler");

        static string Run(string src, string dst) => Sim + $"set SrcDropdown {src}\nset DstDropdown {dst}\nset TruckDropdown Hauler\nclick RunButton\nwait 1\n";

        [Fact]
        public void ListsShowTheLocationsAndTrucksAndStayFilledAfterATripWithNoRoute()
        {
            string output = PlayerRun.Run(Nodes + Sim + "dump SimulationTemplate\n" + Truck + Run("PitA", "Lone") +
                "dump SimulationTemplate\nclick unity-tab__header/Console\ndump ConsolePanel\nquit\n");

            Assert.Contains("#SrcDropdown 'Source' [PitA|J1|Crusher1|Lone]", output);
            Assert.Contains("#TruckDropdown 'Truck' []", output);
            string after = output.Substring(output.LastIndexOf("#SimulationTemplate"));
            Assert.Contains("No route from PitA to Lone and back for Hauler", output);
            Assert.Contains("rows: 0", after);
            Assert.Contains("#DstDropdown 'Destination' =  [PitA|J1|Crusher1|Lone]", after);
            Assert.Contains("#TruckDropdown 'Truck' =  [Hauler]", after);
        }

        [Fact]
        public void RunListsTheLoadedThenTheEmptySegmentsChartsThemAndCopiesTheRows()
        {
            string output = PlayerRun.Run(Nodes + Segments + Truck + Run("PitA", "Crusher1") + "dump SimulationTemplate\nclick ExportButton\nclipboard\n" +
                "click unity-tab__header/Analytics\nchart\n" + Run("PitA", "Lone") + "chart\nquit\n");

            string[][] rows = Rows(output, "#SimulationTemplate");
            Assert.Equal(new[] { "Ramp1 Loaded", "Haul1 Loaded", "Haul1 Empty", "Ramp1 Empty" }, rows.Select(r => r[1] + " " + r[2]));
            // distance, slope, rolling resistance, road type; the ramp up is slower loaded than the flat
            Assert.Equal(new[] { "1,001.2", "5.00", "2", "Standard" }, rows[0].Skip(3).Take(4));
            Assert.Equal("-5.00", rows[3][4]);
            Assert.True(double.Parse(rows[0][10]) < double.Parse(rows[1][10]));
            Assert.Contains("2\tHaul1\tLoaded\t1,000.0\t0.00\t2\tStandard\t" + string.Join("\t", rows[1].Skip(7)), output);
            // the speed along the distance in 10 m steps, from rest (the first at 1.5 km/h per second) to
            // a stop at each leg's end; the elevation; then both cleared by the trip with no route
            Assert.Matches(@"\nHauler: 0,0 9.9,10.35 (\S+ ){99}1001.2,\S+ (\S+ ){99}2001.2,0 (\S+ ){200}4002.5,0\n", output);
            Assert.Contains("\nElevation: 0,100 1001.2,150", output);
            Assert.Contains("\nHauler (hidden): \n", output);
            Assert.Contains("\nElevation (hidden): \n", output);
        }
    }
}
