/*
 * Unit tests of the equipment core, run without the player. They check speed and energy tables
 * interpolated by key, rimpull and retard curves turned into a speed for a force, and the IsValid
 * checks of each table, of the weight and of a whole truck. Points and NewTruck build the inputs.
 * Curve, imported from CoreBuild, takes (speed, force) pairs whose speeds come back divided by
 * 3.6, so the expected speeds are written as the given speed over 3.6.
 */
using System.Linq;
using ALMACore.Equipment;
using ALMACore.UiHelper;
using Xunit;
using static AlmaSim.Tests.CoreBuild;

namespace AlmaSim.Tests
{
    public class EquipmentCoreTests
    {
        static SpeedByValue[] Points(params (double key, double speed)[] p) => p.Select(x => new SpeedByValue(x.key, x.speed)).ToArray();

        /// <summary>
        /// A truck made of default parts throughout; the validity test shows it valid and then
        /// varies one part at a time against it.
        /// </summary>
        static Truck NewTruck(string name) => new Truck(name, EquipmentWeight.Default, new[] { RimpullTable.Default }, new[] { RimpullTable.DefaultRetard },
            SpeedByGradePoints.Default, SpeedByGradePoints.Default, SpeedByDeflectionAnglePoints.Default, SpeedByDeflectionAnglePoints.Default);

        [Fact]
        public void Tables_interpolate_between_points_and_hold_the_end_values_beyond()
        {
            var grade = new SpeedByGradePoints();
            // The points are given out of key order yet interpolate as if sorted. -0.05 is halfway
            // between -0.1 (10) and 0 (16), giving 13, and 0.05 is halfway between 0 (16) and 0.1
            // (6), giving 11. Keys past 0.1 hold 6, and keys below -0.1 hold 10.
            grade.SetPoints(Points((0.1, 6), (-0.1, 10), (0, 16)));
            Assert.Equal(13, grade.interpolateSpeed(-0.05), 9);
            Assert.Equal(11, grade.interpolateSpeed(0.05), 9);
            Assert.Equal(6, grade.interpolateSpeed(0.1), 9);
            Assert.Equal(6, grade.interpolateSpeed(0.3), 9);
            Assert.Equal(10, grade.interpolateSpeed(-0.4), 9);

            var deflection = new SpeedByDeflectionAnglePoints();
            deflection.SetPoints(Points((0, 16), (90, 6)));
            Assert.Equal(11, deflection.interpolateSpeed(45), 9);
            Assert.Equal(16, deflection.interpolateSpeed(0), 9);
            Assert.Equal(6, deflection.interpolateSpeed(135), 9);

            var energy = new EnergyConsumption(new[] { new EnergyByLoadFactor(1, 300), new EnergyByLoadFactor(0, 30) });
            // A load factor of 0.5 is halfway from 30 at 0 to 300 at 1, so 30 + 135 = 165; outside
            // 0 to 1 the end values hold.
            Assert.Equal(165, energy.getEnergyForLoadFactor(0.5), 9);
            Assert.Equal(300, energy.getEnergyForLoadFactor(1), 9);
            Assert.Equal(300, energy.getEnergyForLoadFactor(1.7), 9);
            Assert.Equal(30, energy.getEnergyForLoadFactor(-0.2), 9);
        }

        [Fact]
        public void A_curve_gives_the_highest_speed_at_which_it_still_gives_the_force()
        {
            // The points are out of speed order. The force 54 850 lies halfway between 73 000 at
            // 10 and 36 700 at 20, so it is met at 15.
            var rimpull = Curve(false, (20, 36_700), (0, 75_000), (10, 73_000));
            Assert.Equal(20 / 3.6, rimpull.GetMaxSpeed(), 9);
            Assert.Equal(15 / 3.6, rimpull.GetSpeedForForce(54_850, 1.0), 9);
            // The second argument scales the curve: at 0.5 the 73 000 at 10 becomes 36 500, so
            // that force is met at 10.
            Assert.Equal(10 / 3.6, rimpull.GetSpeedForForce(36_500, 0.5), 9);
            // A force below the whole curve gives the top speed, and one above it gives 0.
            Assert.Equal(20 / 3.6, rimpull.GetSpeedForForce(10_000, 1.0), 9);
            Assert.Equal(0, rimpull.GetSpeedForForce(80_000, 1.0));

            // A retard curve that rises and then falls: the crossing on the falling side counts.
            var retard = Curve(false, (0, 20_000), (20, 60_000), (40, 30_000));
            // 45 000 is halfway down from 60 000 at 20 to 30 000 at 40, giving 30; the rising side
            // would have given 12.5.
            Assert.Equal(30 / 3.6, retard.GetSpeedForForce(45_000, 1.0), 9);

            // New points replace the prepared curve.
            rimpull.Prepare();
            rimpull.SetSpeedForcePoints(new[] { new SpeedForce(0, 1000, true), new SpeedForce(40, 1000, true) });
            Assert.Equal(40 / 3.6, rimpull.GetSpeedForForce(500, 1.0), 9);
        }

        [Fact]
        public void Each_table_refuses_what_it_cannot_use()
        {
            void Refused(IValidator v) => Assert.False(v.IsValid().valid);

            Assert.True(NewTruck("T").IsValid().valid);

            var grade = new SpeedByGradePoints();
            // Refused in turn: an empty table, a key given twice, and a point whose speed is 0.
            Refused(grade);
            grade.SetPoints(Points((0, 10), (0, 12)));
            Refused(grade);
            grade.SetPoints(Points((0, 10), (0.1, 0)));
            Refused(grade);
            var deflection = new SpeedByDeflectionAnglePoints();
            // An angle of 200 is refused.
            deflection.SetPoints(Points((0, 10), (200, 5)));
            Refused(deflection);

            // Energy tables are refused when empty, with a load factor of 1.5, or with a negative
            // energy.
            Refused(new EnergyConsumption(new EnergyByLoadFactor[0]));
            Refused(new EnergyConsumption(new[] { new EnergyByLoadFactor(0, 10), new EnergyByLoadFactor(1.5, 20) }));
            Refused(new EnergyConsumption(new[] { new EnergyByLoadFactor(0, -1) }));

            // Curves are refused with one point, with a negative force, with only zero forces, or
            // with an empty energy table.
            Refused(Curve(false, (0, 1000)));
            Refused(Curve(false, (0, 1000), (10, -5)));
            Refused(Curve(false, (0, 0), (10, 0)));
            var noEnergy = Curve(false, (0, 1000), (10, 500));
            noEnergy.SetEnergyConsumption(new EnergyConsumption(new EnergyByLoadFactor[0]));
            Refused(noEnergy);

            Refused(new EquipmentWeight(0, 100, 50, 200));
            Refused(new EquipmentWeight(50, 100, 50, 100));

            // A truck is refused for a blank name, for an empty list of retard tables, or for one
            // invalid rimpull table among valid ones.
            Refused(NewTruck(" "));
            Refused(new Truck("T", EquipmentWeight.Default, new[] { RimpullTable.Default }, new RimpullTable[0],
                SpeedByGradePoints.Default, SpeedByGradePoints.Default, SpeedByDeflectionAnglePoints.Default, SpeedByDeflectionAnglePoints.Default));
            Refused(new Truck("T", EquipmentWeight.Default, new[] { RimpullTable.Default, Curve(false, (0, 1000)) }, new[] { RimpullTable.DefaultRetard },
                SpeedByGradePoints.Default, SpeedByGradePoints.Default, SpeedByDeflectionAnglePoints.Default, SpeedByDeflectionAnglePoints.Default));
        }
    }
}
