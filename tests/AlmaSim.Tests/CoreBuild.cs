using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ALMACore.Equipment;
using ALMACore.HaulNet;
using ALMACore.HaulNet.Optimiser;
using ALMACore.UiHelper;
using Xunit;

namespace AlmaSim.Tests
{
    /// <summary>
    /// What the core tests share: a folder of their own, removed after each test, and the builders of
    /// their networks and truck tables.
    /// </summary>
    public abstract class CoreBuild : IDisposable
    {
        protected readonly string dir = Path.Combine(Path.GetTempPath(), "almasim-core-" + Guid.NewGuid().ToString("N"));

        protected CoreBuild()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        protected string WriteFile(string name, string text)
        {
            var path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        public static AlmaPoint P(double x, double y, double z) => new AlmaPoint(x, y, z);

        /// <summary>A default network with these segments joined through the facade.</summary>
        public static async Task<UiHelper> NetworkOf(params (AlmaPoint, AlmaPoint)[] segments)
        {
            var helper = new UiHelper();
            Assert.True((await helper.UIHelper_Net_LoadDefaultHaulageNetwork_Async(null, null)).OK);
            foreach (var (a, b) in segments)
                Assert.True(helper.UIHelper_JoinAlmaSegment(a, b, "s", "test", "pit", null).OK);
            return helper;
        }

        /// <summary>A diesel rimpull or retard table through these points.</summary>
        public static RimpullTable Curve(bool retard, params (double kph, double force)[] points)
        {
            var t = new RimpullTable("P", RimpullType.Diesel, SegmentRoadType.Standard, EnergyConsumption.Default, retard);
            t.SetSpeedForcePoints(points.Select(p => new SpeedForce(p.kph, p.force, true)).ToArray());
            return t;
        }
    }
}
