using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ALMACore.Core.DataTypes;
using ALMACore.Equipment;
using ALMACore.HaulNet;
using ALMACore.HaulNet.Optimiser;
using ALMACore.IO;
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

        [Fact]
        public async Task The_travel_time_of_a_route_follows_the_truck_tables()
        {
            // Up 5 % for 1000 m, then a right angle onto 1000 m of flat.
            AlmaPoint a = P(0, 0, 0), b = P(1000, 0, 50), c = P(1000, 1000, 50);
            var helper = new UiHelper();
            var props = ALMACore.Parameters.PropertiesHaulnet.Default;
            props.Global.GlobalSpeedLimitKph = 36;
            props.Global.GlobalRollingResistance = 0.02;
            await helper.UIHelper_Net_SetProperties_Async(props, null);
            await helper.UIHelper_Net_LoadDefaultHaulageNetwork_Async(null, null);
            helper.UIHelper_JoinAlmaSegment(a, b, "up", "test", "pit", null);
            helper.UIHelper_JoinAlmaSegment(b, c, "flat", "test", "pit", null);

            var batch = new List<(AlmaJunction, AlmaJunction, HaulSegmentFlagList)> { (J(a), J(c), new HaulSegmentFlagList()) };
            var summary = new List<(CycleActivity, CycleActivity)>();
            var detail = new List<(List<SpeedTime>, List<SpeedTime>, List<AlmaPoint>, List<AlmaPoint>)>();
            await helper.UIHelper_Net_Batch_GetAlmaTravelTimeSummaryAsync(summary, batch, ByTime, TestTruck(), OperatorBehaviour.Default, null, null);
            await helper.UIHelper_Net_Batch_GetAlmaTravelTimeDetailAsync(detail, batch, ByTime, TestTruck(), OperatorBehaviour.Default, null, null);

            double up = Math.Sqrt(1000 * 1000 + 50 * 50);
            // Loaded: 200 t * (5 % + 2 %) = 14 t of rimpull, given up to 32 km/h; then the turn: 20 km/h.
            // Empty: the speed limit, 36 km/h; then 100 t * (-5 % + 2 %) = 3 t of retard, held up to 24 km/h.
            double loaded = up / (32 / 3.6) + 1000 / (20 / 3.6);
            double empty = 1000 / (36 / 3.6) + up / (24 / 3.6);
            Assert.Equal(loaded, summary.Single().Item1.Duration.Times.Sum(), 6);
            Assert.Equal(empty, summary.Single().Item2.Duration.Times.Sum(), 6);

            // On the flat at 20 km/h the 4 t needed is a fifth of the 20 t the curve gives there.
            var flat = detail.Single().Item1[1];
            Assert.True(flat.Speed.IsPropulsion);
            Assert.Equal(0.2, flat.Speed.LoadFactor.LoadFactorPropulsion.Sum(), 9);
            Assert.False(detail.Single().Item2[1].Speed.IsPropulsion);
        }

        [Fact]
        public async Task A_mine_plan_is_read_with_its_mapping()
        {
            var map = new MinePlanMappings();
            map.SetColumnMap(new[] { "From", "To", "Start", "End", "Tonnes" });
            var good = WriteFile("plan.csv",
                "Start,End,From,To,Tonnes,FLAG_Narrow,FLAG_Wet:Both\n" +
                "2024-02-01,2024-02-29,Pit B,Crusher,1500.5,false,true\n" +
                "2024-01-01,2024-01-31,Pit A,Crusher,1000,true,false\n" +
                "2024-02-01,2024-02-29,Pit C,Stock,200,no,no\n");
            var helper = new UiHelper();
            var (resp, plan) = await helper.UIHelper_IO_GetAlmaMinePlanFromFile(good, map, null, null);
            Assert.True(resp.OK, resp.Message);
            Assert.Equal(new[] { new DateTime(2024, 1, 1), new DateTime(2024, 2, 1) }, plan.MinePlanMovements.Keys);
            var feb = plan.MinePlanMovements[new DateTime(2024, 2, 1)];
            Assert.Equal(new[] { "Pit B", "Pit C" }, feb.Select(m => m.Source));
            Assert.Equal("Crusher", feb[0].Destination);
            Assert.Equal(new DateTime(2024, 2, 29), feb[0].EndDate);
            Assert.Equal(1500.5, feb[0].DryTonnes);
            Assert.Equal("Wet", feb[0].Flags.Single().FlagName);
            Assert.Equal(HaulSegmentGeneralAccessFlagType.Both, feb[0].Flags.Single().FlagType);
            Assert.Equal("Narrow", plan.MinePlanMovements[new DateTime(2024, 1, 1)].Single().Flags.Single().FlagName);

            var bad = WriteFile("bad.csv", "Start,End,From,To,Tonnes\n2024-01-01,2024-01-31,Pit A,Crusher,1000\n2024-01-01,2024-01-31,Pit A,Crusher,lots\n");
            (resp, plan) = await helper.UIHelper_IO_GetAlmaMinePlanFromFile(bad, map, null, null);
            Assert.False(resp.OK);
            Assert.Contains("Line 3", resp.Message);
            Assert.Empty(plan.MinePlanMovements);
        }

        [Fact]
        public async Task The_licence_is_refused_and_the_core_status_stays_behind_it()
        {
            var helper = new UiHelper();
            var none = await helper.UIHelper_License_SetLicensePath(Path.Combine(dir, "license.lic"), null, null);
            Assert.False(none.OK);
            Assert.Equal(CoreStatus.NoLicenceFile, none.Status);
            Assert.Equal(CoreStatus.NoLicenceFile, helper.Status());

            var path = WriteFile("license.lic", "ABCD-1234-EFGH\nsecond line\n");
            await helper.UIHelper_Net_LoadDefaultHaulageNetwork_Async(null, null);
            var refused = await helper.UIHelper_License_SetLicensePath(path, null, null);
            Assert.False(refused.OK);
            Assert.Equal(CoreStatus.LicenceVoid, refused.Status);
            Assert.False(string.IsNullOrEmpty(refused.Message));
            Assert.Equal(CoreStatus.LicenceVoid, helper.Status());

            var beat = await helper.UIHelper_License_SendHeartBeat(new HeartbeatData { mac = "00", username = "u", client_version = "1", ip = "127.0.0.1", uptime = 120 }, null, null);
            Assert.False(beat.OK);
            Assert.Equal(CoreStatus.LicenceVoid, beat.Status);
        }
    }
}
