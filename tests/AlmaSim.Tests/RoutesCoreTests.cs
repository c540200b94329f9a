using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ALMACore.Core.DataTypes;
using ALMACore.Equipment;
using ALMACore.HaulNet;
using ALMACore.HaulNet.Optimiser;
using ALMACore.IO;
using ALMACore.Parameters;
using ALMACore.UiHelper;
using Xunit;
using static ALMACore.HaulNet.HaulSegmentProperties;

namespace AlmaSim.Tests
{
    public class RoutesCoreTests : CoreBuild
    {
        private const AlmaNet.PathFindingCostFunction ByDistance = AlmaNet.PathFindingCostFunction.Distance;
        private const AlmaNet.PathFindingCostFunction ByTime = AlmaNet.PathFindingCostFunction.TravelTime;

        private static AlmaJunction J(AlmaPoint p) => new AlmaJunction(p, p.ToString(), LocationType.Junction);

        private static T Table<T>(params (double key, double kph)[] points) where T : SpeedByValuePoints, new()
        {
            var t = new T();
            t.SetPoints(points.Select(p => new SpeedByValue(p.key, p.kph / 3.6)).ToArray());
            return t;
        }

        /// <summary>
        /// 100 t empty, 200 t loaded. Rimpull falls from 30 t at rest to 10 t at 40 km/h; retard from
        /// 6 t at rest to nothing at 48 km/h. 50 km/h on the flat, 30 km/h on a 10 % upgrade. Loaded
        /// it takes a right angle at 20 km/h; empty it does not slow for turns.
        /// </summary>
        private static Truck TestTruck() => new Truck("T", new EquipmentWeight(50_000, 50_000, 100_000, 100_000),
            new[] { Curve(false, (0, 30_000), (40, 10_000)) }, new[] { Curve(true, (0, 6_000), (48, 0)) },
            Table<SpeedByGradePoints>((-0.1, 50), (0, 50), (0.1, 30)), Table<SpeedByGradePoints>((-0.1, 50), (0, 50), (0.1, 30)),
            Table<SpeedByDeflectionAnglePoints>((0, 60), (180, 60)), Table<SpeedByDeflectionAnglePoints>((0, 60), (90, 20)));

        [Fact]
        public async Task A_flag_closes_a_segment_to_the_legs_its_type_names()
        {
            AlmaPoint a = P(0, 0, 0), b = P(100, 0, 0), c = P(200, 0, 0), island = P(500, 500, 0);
            var helper = await NetworkOf((a, b), (b, c));
            var narrow = new HaulSegmentRestrictionFlag { FlagName = "Narrow", FlagType = HaulSegmentGeneralAccessFlagType.Loaded, GlobalIndex = 0 };
            Assert.True(helper.UIHelper_AddGlobalAlmaFlag(narrow, null).Item1.OK);
            Assert.True(helper.UIHelper_SetAlmaFlag((b, c), narrow, true, null).OK);

            // The trip's flag is matched by name; a trip without it is not restricted.
            var tripFlag = new HaulSegmentFlagList(new[] { new HaulSegmentRestrictionFlag { FlagName = "NARROW", FlagType = HaulSegmentGeneralAccessFlagType.FullAccess } });
            var batch = new List<(AlmaJunction, AlmaJunction, HaulSegmentFlagList)>
            {
                (J(a), J(c), tripFlag),
                (J(a), J(c), new HaulSegmentFlagList()),
                (J(a), J(island), new HaulSegmentFlagList())
            };
            var output = new List<(bool, bool)>();
            Assert.True((await helper.UIHelper_Net_Batch_HasAlmaPathAsync(output, batch, ByDistance, TestTruck(), OperatorBehaviour.Default, null, null)).OK);
            Assert.Equal(new[] { (false, true), (true, true), (false, false) }, output);

            // Both closes the empty leg too.
            Assert.True(helper.UIHelper_ChangeAlmaGlobalFlagType(narrow, HaulSegmentGeneralAccessFlagType.Both, null).Item1.OK);
            output.Clear();
            await helper.UIHelper_Net_Batch_HasAlmaPathAsync(output, batch.Take(1).ToList(), ByDistance, TestTruck(), OperatorBehaviour.Default, null, null);
            Assert.Equal((false, false), output.Single());
        }

        [Fact]
        public async Task Distance_and_travel_time_choose_different_routes()
        {
            // Over a 12 % hill (1020 m) or round it on the flat (1887 m).
            AlmaPoint a = P(0, 0, 0), hill = P(500, 0, 60), round = P(500, 800, 0), d = P(1000, 0, 0);
            var helper = await NetworkOf((a, hill), (hill, d), (a, round), (round, d));
            var batch = new List<(AlmaJunction, AlmaJunction, HaulSegmentFlagList)> { (J(a), J(d), new HaulSegmentFlagList()) };
            var truck = TestTruck();

            var byDistance = new List<(List<SpeedTime>, List<SpeedTime>, List<AlmaPoint>, List<AlmaPoint>)>();
            var byTime = new List<(List<SpeedTime>, List<SpeedTime>, List<AlmaPoint>, List<AlmaPoint>)>();
            await helper.UIHelper_Net_Batch_GetAlmaTravelTimeDetailAsync(byDistance, batch, ByDistance, truck, OperatorBehaviour.Default, null, null);
            await helper.UIHelper_Net_Batch_GetAlmaTravelTimeDetailAsync(byTime, batch, ByTime, truck, OperatorBehaviour.Default, null, null);

            Assert.Equal(new[] { a, hill, d }, byDistance.Single().Item3);
            Assert.Equal(new[] { a, round, d }, byTime.Single().Item3);
            Assert.Equal(new[] { d, round, a }, byTime.Single().Item4);
            Assert.True(byTime.Single().Item1.Sum(s => s.Time.Times.Sum()) < byDistance.Single().Item1.Sum(s => s.Time.Times.Sum()));
        }

        /// <summary>
        /// The steps of the trip from a to c and back, 1000 m east then 1000 m north (rising by
        /// 'rise'), at most 36 km/h, under these engine settings; the default rolling resistance is
        /// set after the segments are drawn.
        /// </summary>
        private static async Task<(List<SpeedTime> loaded, List<SpeedTime> empty)> Trip(PropertiesCore core, double rollingResistance = 0.02, double rise = 0)
        {
            AlmaPoint a = P(0, 0, 0), b = P(1000, 0, 0), c = P(1000, 1000, rise);
            var helper = await NetworkOf((a, b), (b, c));
            var net = PropertiesHaulnet.Default;
            net.Global.GlobalSpeedLimitKph = 36;
            net.Global.GlobalRollingResistance = rollingResistance;
            await helper.UIHelper_Net_SetProperties_Async(net, null);
            await helper.UIHelper_Core_SetProperties_Async(core, null);
            var detail = new List<(List<SpeedTime>, List<SpeedTime>, List<AlmaPoint>, List<AlmaPoint>)>();
            await helper.UIHelper_Net_Batch_GetAlmaTravelTimeDetailAsync(detail, new List<(AlmaJunction, AlmaJunction, HaulSegmentFlagList)> { (J(a), J(c), new HaulSegmentFlagList()) },
                ByDistance, TestTruck(), OperatorBehaviour.Default, null, null);
            return (detail.Single().Item1, detail.Single().Item2);
        }

        private static double Speed(SpeedTime step) => step.Speed.SpeedData.Speed.Sum();

        [Fact]
        public async Task The_truck_starts_from_rest_slows_for_a_corner_and_stops_at_the_end()
        {
            var (loaded, empty) = await Trip(PropertiesCore.Default);

            // 10 m steps; the first at the 1.5 km/h per second acceleration limit from rest
            Assert.Equal(200, loaded.Count);
            double first = Math.Sqrt(2 * 1.5 / 3.6 * 10);
            Assert.Equal(first, Speed(loaded[0]), 9);
            Assert.Equal(20 / first, loaded[0].Time.Times.Sum(), 9);
            Assert.True(loaded.Zip(loaded.Skip(1), (x, y) => Math.Abs(Speed(y) * Speed(y) - Speed(x) * Speed(x))).All(d => d <= 2 * 1.5 / 3.6 * 10 + 1e-9));
            // loaded it takes the right angle at 20 km/h, empty at the speed limit; both stop at the end
            Assert.Equal(20 / 3.6, Speed(loaded[99]), 9);
            Assert.Equal(36 / 3.6, Speed(empty[99]), 9);
            Assert.Equal(36 / 3.6, loaded.Max(Speed), 9);
            Assert.Equal(0, Speed(loaded.Last()));
            Assert.False(loaded.Last().Speed.IsPropulsion);
            Assert.Equal(2000, loaded.Sum(s => s.Distance), 6);
        }

        [Fact]
        public async Task Each_engine_setting_takes_effect()
        {
            // without the behaviour limit the first step takes the whole rimpull: 30 t less the 4 t (loaded) of rolling resistance
            var core = PropertiesCore.Default;
            core.Limits.EnabledPreferenceBehaviouralLinearAccelerations = false;
            core.Limits.LimitTractionToAllLinearAccelerations = false;
            Assert.Equal(Math.Sqrt(2 * 9.81 * 26 / 200 * 10), Speed((await Trip(core)).loaded[0]), 9);
            // half the payload: 150 t loaded; the empty leg keeps its 100 t
            core.Behaviour.DefaultMaxUseOfPayloadCapacity = 50;
            var (loaded, empty) = await Trip(core);
            Assert.Equal(Math.Sqrt(2 * 9.81 * 27 / 150 * 10), Speed(loaded[0]), 9);
            Assert.Equal(Math.Sqrt(2 * 9.81 * 28 / 100 * 10), Speed(empty[0]), 9);
            // the linear traction limit: 0.1 of 200 t
            core = PropertiesCore.Default;
            core.Limits.EnabledPreferenceBehaviouralLinearAccelerations = false;
            core.Limits.CoefficientForFrictionLoaded = 0.1;
            Assert.Equal(Math.Sqrt(2 * 9.81 * 16 / 200 * 10), Speed((await Trip(core)).loaded[0]), 9);
            // below 24 km/h the retard gives its 6 t: the stop from two steps out takes 6 t + 4 t all the way
            core.Limits.MinMechanicalBrakingSpeed = 24 / 3.6;
            Assert.Equal(Math.Sqrt(2 * 9.81 * 10 / 200 * 20), Speed((await Trip(core)).loaded[197]), 9);

            // the corner's radius is 1000 / √2 m: empty, √(0.001 g r) (linear traction off, or 0.1 t could not move it)
            core = PropertiesCore.Default;
            core.Limits.LimitTractionToAllLinearAccelerations = false;
            core.Limits.CoefficientForFrictionEmpty = 0.001;
            Assert.Equal(Math.Sqrt(0.001 * 9.81 * 1000 / Math.Sqrt(2)), Speed((await Trip(core)).empty[99]), 9);
            // to stop within 10 m with 6 t of retard or less and 4 t of rolling resistance
            core = PropertiesCore.Default;
            core.Behaviour.DefaultBrakingDistanceLoaded = 10;
            Assert.InRange((await Trip(core)).loaded.Max(Speed), Math.Sqrt(2 * 9.81 * 8.59 / 200 * 10), Math.Sqrt(2 * 9.81 * 10 / 200 * 10));
            // 22 % up is more than the 30 t of rimpull can climb: the truck creeps on at the minimum speed
            core.Limits.MinSpeed = 1;
            Assert.Equal(1 / 3.6, Speed((await Trip(core, rise: 200)).loaded[198]), 9);
            // the default rolling resistance reaches segments drawn before it changed: 20 t is given up to 20 km/h
            Assert.Equal(20 / 3.6, (await Trip(PropertiesCore.Default, 0.1)).loaded.Max(Speed), 9);
        }

        [Fact]
        public async Task A_mine_plan_with_a_cell_that_is_no_number_is_refused_naming_its_line()
        {
            var map = new MinePlanMappings();
            map.SetColumnMap(new[] { "From", "To", "Start", "End", "Tonnes" });
            var bad = WriteFile("bad.csv", "Start,End,From,To,Tonnes\n2024-01-01,2024-01-31,Pit A,Crusher,1000\n2024-01-01,2024-01-31,Pit A,Crusher,lots\n");
            var (resp, plan) = await new UiHelper().UIHelper_IO_GetAlmaMinePlanFromFile(bad, map, null, null);
            Assert.False(resp.OK);
            Assert.Contains("Line 3", resp.Message);
            Assert.Empty(plan.MinePlanMovements);
        }
    }
}
