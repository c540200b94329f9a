/*
 * Builds small ASCII DXF files in the temp folder from group code and value lines, loads them
 * through DXFTriangulation and checks the resulting mesh. Each test composes Polyline or Face
 * text, wraps it with Dxf, saves it with Write and passes the path to Load. Load runs Initialise,
 * ReadFile and GetMeshParameters in that order. The checks cover the detected type, the counts,
 * the bounds and a round trip through the cache format.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using SelviNix;
using Xunit;

namespace AlmaSim.Tests
{
    public class SurfaceDxfTests
    {
        static string Write(string name, string text)
        {
            string dir = Path.Combine(Path.GetTempPath(), "almasim-dxf-tests");
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            // Carriage returns are removed so every line ends in a bare newline, whatever the
            // source text held.
            File.WriteAllText(path, text.Replace("\r", ""));
            return path;
        }

        /// <summary>
        /// Each argument goes on its own line, so arguments taken in twos form DXF code and value
        /// lines: Pairs(0, "VERTEX") gives "0\nVERTEX\n".
        /// </summary>
        static string Pairs(params object[] codeValue)
        {
            var sb = new StringBuilder();
            foreach (object o in codeValue)
                sb.Append(o).Append('\n');
            return sb.ToString();
        }

        static string Polyline(params (float x, float y, float z)[] points)
        {
            // Group 66 set to 1 marks that VERTEX entities follow, and SEQEND closes that
            // sequence.
            var sb = new StringBuilder(Pairs(0, "POLYLINE", 5, "1F2", 8, "GROUND", 66, 1));
            foreach (var p in points)
                sb.Append(Pairs(0, "VERTEX", 8, "GROUND", 100, "AcDbVertex", 100, "AcDb3dPolylineVertex", 10, p.x, 20, p.y, 30, p.z));
            sb.Append(Pairs(0, "SEQEND"));
            return sb.ToString();
        }

        static string Face(params (float x, float y, float z)[] c)
        {
            var sb = new StringBuilder(Pairs(0, "3DFACE", 8, "GROUND"));
            // Corners use codes 10/20/30 through 13/23/33, so c needs at least four points; a
            // triangle is written by repeating its third corner as the fourth.
            for (int i = 0; i < 4; i++)
                sb.Append(Pairs(10 + i, c[i].x, 20 + i, c[i].y, 30 + i, c[i].z));
            return sb.ToString();
        }

        static string Dxf(string entities) => Pairs(0, "SECTION", 2, "HEADER", 9, "$ACADVER", 1, "AC1009", 0, "ENDSEC", 0, "SECTION", 2, "ENTITIES") + entities + Pairs(0, "ENDSEC", 0, "EOF");

        static async Task<DXFTriangulation> Load(string path, bool hardEdges = true)
        {
            var surface = new DXFTriangulation(path, 1.0, int.MaxValue);
            // Initialise and ReadFile must both report success before GetMeshParameters builds the
            // mesh; with hardEdges false the corners are shared, otherwise each triangle keeps its
            // own.
            Assert.True(await surface.Initialise());
            Assert.True(await surface.ReadFile(null));
            await surface.GetMeshParameters(hardEdges);
            return surface;
        }

        [Fact]
        public async Task PolylinesAreTriangulatedIntoASurfaceWithTheirBounds()
        {
            string path = Write("poly.dxf", Dxf(
                Polyline((0, 0, 0), (10, 0, 1), (20, 0, 2)) +
                Polyline((0, 10, 1), (10, 10, 2), (20, 10, 3))));
            var surface = await Load(path);

            Assert.Equal(DxfReader.DxfType.DxfPolyline, surface.Type);
            // six points on their hull give four triangles; each corner is its own vertex
            Assert.Equal(12, surface.NumTriangles);
            Assert.Equal(12, surface.NumVerticies);
            var (min, max) = surface.GetFullBounds();
            Assert.Equal(new Vector3f(0, 0, 0), min);
            Assert.Equal(new Vector3f(20, 10, 3), max);
            // every triangle is a real one, and the Z values come from the file
            for (int t = 0; t < 12; t += 3)
            {
                var a = surface.Vertices[t]; var b = surface.Vertices[t + 1]; var c = surface.Vertices[t + 2];
                // Twice the signed area in the XY plane, as the 2D cross product of b-a and c-a;
                // zero would mean collinear corners.
                float area = (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
                Assert.NotEqual(0f, area);
            }
            Assert.Contains(new Vector3f(20, 10, 3), surface.Vertices);
        }

        [Fact]
        public async Task FacesGiveTrianglesAndShareCornersWithoutHardEdges()
        {
            string path = Write("faces.dxf", Dxf(
                Face((0, 0, 5), (10, 0, 5), (10, 10, 6), (10, 10, 6)) +
                Face((0, 0, 5), (10, 10, 6), (0, 10, 7), (-5, 5, 4))));
            var surface = await Load(path, hardEdges: false);

            Assert.Equal(DxfReader.DxfType.Dxf3DFace, surface.Type);
            // a triangle and a quadrilateral: three triangles over five distinct corners
            Assert.Equal(9, surface.NumTriangles);
            Assert.Equal(5, surface.NumVerticies);
            var (min, max) = surface.GetFullBounds();
            // Min X -5 and min Z 4 both come from the fourth corner of the second face.
            Assert.Equal(new Vector3f(-5, 0, 4), min);
            Assert.Equal(new Vector3f(10, 10, 7), max);
            // a file of the entities section alone is read as well
            var alone = await Load(Write("alone.dxf", Pairs(0, "SECTION", 2, "ENTITIES") + Face((0, 0, 5), (10, 0, 5), (10, 10, 6), (10, 10, 6)) + Pairs(0, "ENDSEC", 0, "EOF")));
            Assert.Equal(DxfReader.DxfType.Dxf3DFace, alone.Type);
        }

        [Fact]
        public async Task CacheFileRoundTripKeepsTheSurface()
        {
            // Z values 1.5 and 3.25 are exact binary fractions, so exact float equality after the
            // round trip is a fair check.
            var surface = await Load(Write("cache.dxf", Dxf(Face((0, 0, 1.5f), (10, 0, 2), (10, 10, 3.25f), (0, 10, 4)))), hardEdges: false);
            string cache = Path.Combine(Path.GetTempPath(), "almasim-dxf-tests", "cache.surface");

            Assert.True(await DXFTriangulation.Write(cache, surface, null, null));
            var back = await DXFTriangulation.Read(cache, null, null);

            Assert.NotNull(back);
            Assert.Equal(surface.Name, back.Name);
            Assert.Equal(surface.Type, back.Type);
            // Assert.Equal compares the collections element by element, so order as well as values
            // must survive.
            Assert.Equal(surface.Vertices, back.Vertices);
            Assert.Equal(surface.Triangles, back.Triangles);
            Assert.Equal(surface.GetFullBounds(), back.GetFullBounds());
        }
    }
}
