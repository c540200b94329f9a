/*
 * Loads a DXF surface file, turns it into a triangle mesh, and saves or reloads that mesh as a
 * text file. Calls go in order: construct with the file name, Initialise to detect the DXF type
 * and allocate matching buffers, ReadFile to fill those buffers, then GetMeshParameters to fill
 * Vertices and Triangles and record bounds. Polyline input is triangulated by Delaunator in
 * GetDelaunayHardEdges, while 3D-face input is meshed by Dxf3dFaceReader.GenerateMesh. Write
 * stores the JSON-marked properties on the first line, then one "V," line per vertex and one "T,"
 * line per index, and Read rebuilds an object from that layout.
 */
using ALMACore.Core.DataTypes;
using ALMACore.UiHelper;
using DelaunatorSharp;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using static SelviNix.DxfReader;

namespace SelviNix
{
    /// <summary>
    /// OptIn limits the JSON header to members marked JsonProperty, so Vertices, Triangles,
    /// MaxSamples and Resolution stay out of it; Write stores the mesh lists as separate lines
    /// instead.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class DXFTriangulation
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("folder")]
        public string FolderName { get; set; }

        [JsonProperty("groupname")]
        public string GroupName { get; set; }

        [JsonProperty("filename")]
        public string FileName { get; set; }

        [JsonProperty("type")]
        public DxfType Type { get; set; }

        /// <summary>
        /// Set true by Initialise only when the detected type is polyline or 3D face.
        /// </summary>
        [JsonProperty("initialised")]
        public bool Initialised { get; set; }

        /// <summary>
        /// In the polyline path every triangle corner is added as its own entry, so a point shared
        /// by several triangles appears several times.
        /// </summary>
        public List<Vector3f> Vertices;
        /// <summary>
        /// Indices into Vertices, three consecutive entries per triangle.
        /// </summary>
        public List< int> Triangles;
        /// <summary>
        /// Yields 0 rather than throwing when Vertices has been set to null.
        /// </summary>
        public int NumVerticies
        {
            get {
                if (Vertices != null)
                {
                    return Vertices.Count;
                }
                else 
                {
                    return 0;
                }
            }
        }
        public int NumTriangles
        {
            get
            {
                if (Triangles != null)
                {
                    return Triangles.Count;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Private but still serialised through the attribute; filled by GetMeshParameters and
        /// returned by GetFullBounds.
        /// </summary>
        [JsonProperty("min")]
        private Vector3f min;

        [JsonProperty("max")]
        private Vector3f max;

        public int MaxSamples { get; set; }
        public double Resolution { get; set; }

        // polyline reading
        List<Vector3f> listPoly = null;
        /// <summary>
        /// Allocated only by Initialise for polyline files and handed to the polyline reader
        /// together with listPoly.
        /// </summary>
        HashSet<Vector3f> hashPoly = null;

        // dxf 3dfaceread
        List<Dxf3DFace> list3DFace;
        /// <summary>
        /// Allocated only by Initialise for 3D-face files and passed to GenerateMesh.
        /// </summary>
        Dictionary<Vector3f, int> lookup3DFace;

        /// <summary>
        /// Returns a new empty list when no polyline buffer exists; otherwise it returns the
        /// internal list itself, not a copy.
        /// </summary>
        public List<Vector3f> GetPolyLineRawData { get {
                if (listPoly != null)
                {
                    return listPoly;
                }
                return new List<Vector3f>();
            } }

        public int Progress;

        //Constructors
        public DXFTriangulation(string filename, double resolution, int maxSamples = int.MaxValue)
        {
            FileName = filename;
            // For "data/site/terrain.dxf", Name becomes "terrain" and FolderName becomes "site",
            // the last folder of the directory path.
            Name = Path.GetFileNameWithoutExtension(filename);

            FolderName = Path.GetFileName(Path.GetDirectoryName(filename));
            GroupName = "DefaultGroup";
            // Type stays Unknown until Initialise runs; for Unknown, ReadFile returns false and
            // GetMeshParameters leaves the lists empty.
            Type = DxfType.Unknown;

            Vertices = new List<Vector3f>();
            Triangles = new List<int>();

            MaxSamples = maxSamples;
            Resolution = resolution;
        }

        // Save / Load
        public static Task<bool> Write(string filename, DXFTriangulation surface, ALMAProgressHelper progress, Logger log)
        {
            // Runs on the thread pool and overwrites the target file; an I/O exception faults the
            // returned task rather than producing false.
            return Task.Run(() =>
            {
                // serialise the surface properties to the first line;
                string surfaceJson = JsonConvert.SerializeObject(surface);
                using (StreamWriter file = new StreamWriter(filename))
                {
                    // The JSON header must be the first line because Read parses only its first
                    // line as JSON.
                    file.WriteLine(surfaceJson);

                    for (int i = 0, n = surface.Vertices.Count; i < n; i++)
                    {
                        // Read splits each line on commas and takes fields 1 to 3 after the "V"
                        // tag as the coordinates.
                        file.WriteLine("V," + surface.Vertices[i].ToCsv());
                    }
                    for (int i = 0, n = surface.Triangles.Count; i < n; i++)
                    {
                        // Written with the invariant culture so Read's invariant parse reads the
                        // same number back.
                        file.WriteLine("T," + surface.Triangles[i].ToString(CultureInfo.InvariantCulture));
                    }
                }

                return true;
            });
        }

        public static Task<DXFTriangulation> Read(string filename, ALMAProgressHelper progress, Logger log)
        {
            return Task.Run(() =>
            {
                try
                {
                    // If the file is empty this stays null, so assigning Vertices below throws and
                    // the outer catch returns null.
                    DXFTriangulation returnSurface = null;
                    List<Vector3f> vertices = new List<Vector3f>();
                    List<int> triangles = new List<int>();

                    string[] parsedLine = new string[0];
                    Vector3f vert = new Vector3f();

                    using (StreamReader reader = new StreamReader(filename))
                    {
                        bool first = true;
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            // A blank line ends reading, and anything after it is ignored.
                            if (line == "")
                            {
                                break;
                            }
                            if (first)
                            {
                                first = false;
                                try
                                {
                                    // A header that fails to deserialise logs a warning and
                                    // returns null, since returnSurface is still unset.
                                    returnSurface = JsonConvert.DeserializeObject<DXFTriangulation>(line);
                                    continue;
                                }
                                catch (Exception ex)
                                {
                                    log?.Log("Error: " + ex.Message, ALMAProgressType.Warning);
                                    return returnSurface;
                                }
                            }
                            // For example "T,5" splits into "T" and "5"; a line with no comma
                            // stops reading but keeps what was already parsed.
                            parsedLine = line.Split(',');
                            if (parsedLine.Length < 2)
                            {
                                log?.Log("Error: incorrectly formatted surface file", ALMAProgressType.Warning);
                                break;
                            }
                            // A "V" line with fewer than four fields makes the indexing throw,
                            // which the outer catch turns into a null result; lines with other
                            // tags are skipped.
                            if (parsedLine[0] == "V")
                            {
                                vert = Vector3f.Parse(parsedLine[1], parsedLine[2], parsedLine[3]);
                                vertices.Add(vert);
                            }
                            else if (parsedLine[0] == "T")
                            {
                                triangles.Add(int.Parse(parsedLine[1], NumberStyles.Integer, CultureInfo.InvariantCulture));
                            }
                        }
                    }

                    log?.Log($"Deserialised: {vertices.Count} verticies, {triangles.Count} triangles successfully");
                    progress?.Report(100);
                    // The parsed lists replace whatever the header deserialisation produced for
                    // these fields.
                    returnSurface.Vertices = vertices;
                    returnSurface.Triangles = triangles;

                    return returnSurface;
                }
                catch (Exception ex)
                {
                    log?.Log("Error: " + ex.Message, ALMAProgressType.Error);
                    return null;
                }
            });
        }

        // Outputs
        public (Vector3f, Vector3f) GetFullBounds()
        {
            // Values come from the last GetMeshParameters call or from the JSON header read by
            // Read; before either, they are default Vector3f values.
            return (min, max);
        }

        public async Task<bool> Initialise()
        {
            Type = await DxfReader.ReadType(FileName, null, null);
            if (Type == DxfType.DxfPolyline)
            {
                listPoly = new List<Vector3f>();
                hashPoly = new HashSet<Vector3f>();
                Initialised = true;
            }
            else if (Type == DxfType.Dxf3DFace)
            {
                list3DFace = new List<Dxf3DFace>();
                lookup3DFace = new Dictionary<Vector3f, int>();
                Initialised = true;
            }
            else
            {
                // Any other type leaves Initialised unchanged, allocates no buffers and returns
                // false.
                return false;
            }

            return true;
        }

        public async Task<bool> ReadFile(Action<int> SetProgress, ALMAProgressHelper progress = null, Logger log = null)
        {
            if (Type == DxfType.DxfPolyline)
            {
                await DxfPolylineReader.ReadPolyine(FileName, listPoly, hashPoly, SetProgress, progress, log);
                // True only if the reader added at least one point to listPoly.
                return listPoly.Count > 0;
            }
            else if (Type == DxfType.Dxf3DFace)
            {
                await Dxf3dFaceReader.Read3dFaces(FileName, list3DFace, SetProgress, progress, log);
                return list3DFace.Count > 0;
            }
            return false;
        }

        public async Task<(List<Vector3f>, List<int>)> GetMeshParameters(bool hardEdges, ALMAProgressHelper progress = null, Logger log = null)
        {
            // hardEdges is used only by the 3D-face path; both paths append to Vertices and
            // Triangles without clearing them first.
            if (Type == DxfType.DxfPolyline)
            {
                (min, max) = await GetDelaunayHardEdges(listPoly, Vertices, Triangles, Resolution, MaxSamples, progress, log);
            }
            else if (Type == DxfType.Dxf3DFace)
            {
                (min, max) = await Dxf3dFaceReader.GenerateMesh(list3DFace, Vertices, Triangles, lookup3DFace, MaxSamples, hardEdges, progress, log);
            }

            // Returns the same list instances this object holds, not copies.
            return (Vertices, Triangles);
        }

        public async Task<(Vector3f, Vector3f)> GetDelaunayHardEdges(List<Vector3f> list, List<Vector3f> vertices, List<int> triangles, double resolution, int maxSamples, ALMAProgressHelper progress = null, Logger log = null)
        {
            return await Task.Run(() =>
            {
                // min starts at Vector3f.Max and max at Vector3f.Min; every emitted vertex then
                // tightens each axis separately, and with no triangles these starting values are
                // returned.
                Vector3f min = Vector3f.Max;
                Vector3f max = Vector3f.Min;

                // Child reporters for setup, triangulation and clean-up; all are null when
                // progress is null, and the null-conditional calls then do nothing.
                ALMAProgressHelper progressSetup = progress?.CreateChild("Setup",2);
                ALMAProgressHelper progressTriangualte = progress?.CreateChild("Triangulate", 50);
                ALMAProgressHelper progressClean = progress?.CreateChild("Clean", 1);

                // report some initial progress
                progressSetup?.Report(0);

                // copy to array the right type
                IPoint[] pointsList = list.Select(u => { return (IPoint)u; }).ToArray();
                progressSetup?.Report(100);
                var delaunator = new Delaunator(pointsList, progressTriangualte);

                // find a sensible division to break up progress updates
                int gap = (int)((delaunator.Triangles.Length / 100.0)) + 1;

                //From the given points, generate the new triangles - coordinates
                int index = 0;

                // delaunator.Triangles holds three point indices per triangle; corners [4,7,2]
                // emit list[4], list[7], list[2] as new vertices with output indices 0, 1, 2, so
                // Vertices grows by Triangles.Length.
                for (int i = 0, n = delaunator.Triangles.Length; i < n; i++)
                {
                    int pIdx = delaunator.Triangles[i];
                    triangles.Add(index++);

                    Vector3f vert = list[pIdx];
                    vertices.Add(vert);

                    //Calculate max coordinates to display the terrain at the center of the screen
                    if (vert.X < min.X)
                    {
                        min.X = vert.X;
                    }
                    if (vert.Y < min.Y)
                    {
                        min.Y = vert.Y;
                    }
                    if (vert.Z < min.Z)
                    {
                        min.Z = vert.Z;
                    }
                    if (vert.X > max.X)
                    {
                        max.X = vert.X;
                    }
                    if (vert.Y > max.Y)
                    {
                        max.Y = vert.Y;
                    }
                    if (vert.Z > max.Z)
                    {
                        max.Z = vert.Z;
                    }

                    if (i % gap == 0)
                    {
                        // Multiplies before dividing so integer division still yields a
                        // percentage, e.g. i = 30 and n = 3000 give 3100 / 3000 = 1.
                        progressClean?.Report(100 * (i + 1) / n);
                    }
                }

                // Marks the whole parent as complete after the loop, whatever the children last
                // reported.
                progress?.Report(100);

                return (min, max);
            });
        }
    }
}
