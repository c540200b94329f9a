using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ALMACore.Core.DataTypes;
using ALMACore.Equipment;
using ALMACore.HaulNet;

namespace ALMACore.UiHelper
{
    /// <summary>
    /// The truck calls: they edit the current project's truck list. A truck is known by its
    /// instance.
    /// </summary>
    public partial class UiHelper
    {
        private List<Truck> Trucks => currentProject.Data.Trucks;

        /// <summary>
        /// Adds the truck at the preferred index, or at the end when the index is out of range.
        /// </summary>
        public (UiResponse, bool) UIHelper_Equipment_AddTruck(Truck truck, int preferredIndex, Logger log)
        {
            if (truck == null)
                return (UiResponse.Failure("No truck to add"), false);
            Insert(truck, preferredIndex);
            return (UiResponse.Success($"{truck.VisibleName} added"), true);
        }

        /// <summary>
        /// Removes the truck; false when the project does not hold it.
        /// </summary>
        public (UiResponse, bool) UIHelper_Equipment_RemoveTruck(Truck truck, Logger log)
        {
            if (truck == null || !Trucks.Remove(truck))
                return (UiResponse.Failure($"The truck {truck?.VisibleName} is not in the project"), false);
            return (UiResponse.Success($"{truck.VisibleName} removed"), true);
        }

        /// <summary>
        /// Puts the new truck in the old one's place. An old truck the project does not hold (a new
        /// truck from the editor) makes the new one added as AddTruck does.
        /// </summary>
        public (UiResponse, bool) UIHelper_Equipment_UpdateTruck(Truck oldTruck, Truck newTruck, int preferredIndex, Logger log)
        {
            if (newTruck == null)
                return (UiResponse.Failure("No truck to put in"), false);
            int index = oldTruck == null ? -1 : Trucks.IndexOf(oldTruck);
            if (index < 0)
            {
                Insert(newTruck, preferredIndex);
                return (UiResponse.Success($"{newTruck.VisibleName} added"), true);
            }
            Trucks[index] = newTruck;
            return (UiResponse.Success($"{newTruck.VisibleName} updated"), true);
        }

        /// <summary>
        /// The trucks become the project's whole truck list.
        /// </summary>
        public UiResponse UIHelper_Equipment_SetTrucks(Truck[] trucks, Logger log)
        {
            Trucks.Clear();
            Trucks.AddRange((trucks ?? new Truck[0]).Where(t => t != null));
            return UiResponse.Success($"{Trucks.Count} trucks set");
        }

        /// <summary>
        /// The project's trucks, in order.
        /// </summary>
        public (UiResponse, Truck[]) UIHelper_Equipment_GetTrucks(Logger log)
        {
            return (UiResponse.Success($"{Trucks.Count} trucks"), Trucks.ToArray());
        }

        /// <summary>
        /// A stock 980 truck: 262 t empty, 625 t loaded (363 t payload), about 2300 kW at the rim up
        /// to 64 km/h. It is not added to the project.
        /// </summary>
        public Task<(UiResponse Response, Truck Truck)> UIHelper_Equipment_Get980Truck(ALMAProgressHelper progress, Logger log)
        {
            var rimpull = RimpullTable.WithPoints(
                new RimpullTable("980", RimpullType.Diesel, SegmentRoadType.Standard, Energy((0, 60), (1, 650)), false),
                (0, 110_000), (8, 100_000), (10, 84_000), (15, 56_000), (20, 42_000), (30, 28_000), (40, 21_000), (50, 16_800), (64, 13_100));
            var retard = RimpullTable.WithPoints(
                new RimpullTable("980", RimpullType.Diesel, SegmentRoadType.Standard, Energy((0, 60), (1, 90)), true),
                (0, 85_000), (19, 85_000), (30, 55_000), (40, 41_300), (50, 33_000), (64, 25_800));
            var truck = new Truck("980", new EquipmentWeight(87_000, 175_000, 206_000, 419_000), new[] { rimpull }, new[] { retard },
                Speeds(new SpeedByGradePoints(), (-0.10, 45), (-0.05, 55), (0, 64), (0.10, 64)),
                Speeds(new SpeedByGradePoints(), (-0.10, 25), (-0.05, 40), (0, 55), (0.10, 55)),
                Speeds(new SpeedByDeflectionAnglePoints(), (0, 64), (45, 45), (90, 25), (135, 15), (180, 10)),
                Speeds(new SpeedByDeflectionAnglePoints(), (0, 55), (45, 35), (90, 20), (135, 12), (180, 8)));
            progress?.Report(100, ALMAProgressType.Success);
            return Task.FromResult((UiResponse.Success("980 truck built"), truck));
        }

        private void Insert(Truck truck, int preferredIndex)
        {
            if (preferredIndex >= 0 && preferredIndex <= Trucks.Count)
                Trucks.Insert(preferredIndex, truck);
            else
                Trucks.Add(truck);
        }

        private static EnergyConsumption Energy(params (double loadFactor, double energy)[] points)
        {
            return new EnergyConsumption(points.Select(p => new EnergyByLoadFactor(p.loadFactor, p.energy)).ToArray());
        }

        /// <summary>
        /// The table with the points given as key and km/h.
        /// </summary>
        private static T Speeds<T>(T table, params (double key, double kph)[] points) where T : SpeedByValuePoints
        {
            table.SetPoints(points.Select(p => new SpeedByValue(p.key, p.kph / 3.6)).ToArray());
            return table;
        }
    }
}
