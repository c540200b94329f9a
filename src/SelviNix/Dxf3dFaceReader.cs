/*
 * Loads triangle meshes from ASCII DXF files. Read3dFaces streams the file on a background task
 * and collects the corner coordinates of each 3DFACE into the caller's list. GenerateMesh then
 * turns that list into vertex and index lists and returns their bounds. Both methods only append
 * to the lists and dictionary they are given, so the caller must clear them between loads and
 * leave them alone while a task runs. Progress is reported first as a percentage of bytes read,
 * then of faces converted.
 */
using ALMACore.Core.DataTypes;
using ALMACore.UiHelper;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace SelviNix
{
    /// <summary>
    /// One 3DFACE entity: four corners; a triangle repeats its third corner as the fourth.
    /// </summary>
    public struct Dxf3DFace
    {
        public Vector3f[] Corners;

        /// <summary>
        /// Exact equality of corners: a face whose four corners are all distinct gives two
        /// triangles in GenerateMesh.
        /// </summary>
        public bool IsTriangle => Corners[3].Equals(Corners[2]);
    }

    public static class Dxf3dFaceReader
    {
        /// <summary>
        /// Reads the 3DFACE entities of the ENTITIES section of an ASCII DXF file into list, as
        /// group code and value pairs. A face whose corners fail to parse is skipped with a log line.
        /// </summary>
        public static Task Read3dFaces(string path, List<Dxf3DFace> list, Action<int> dxfProgress = null, ALMAProgressHelper progress = null, Logger log = null)
        {
            return Task.Run(() =>
            {
                using (var fs = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                using (var sr = new System.IO.StreamReader(fs))
                {
                    // Max(1, ...) keeps the percentage division from dividing by zero on an empty
                    // file.
                    long size = Math.Max(1, fs.Length);
                    bool isEntities = false;
                    // Null means no 3DFACE is being read, so coordinate pairs are ignored.
                    Dxf3DFace? face = null;
                    long pairs = 0;
                    string code, value;
                    // DXF stores group code and value on alternate lines. A last line with no
                    // partner ends the loop without being read.
                    while ((code = sr.ReadLine()) != null && (value = sr.ReadLine()) != null)
                    {
                        code = code.Trim();
                        value = value.Trim();
                        // Group code 0 starts the next entity or marker, so the face being read is
                        // complete.
                        if (code == "0")
                        {
                            if (face != null)
                                list.Add(face.Value);
                            face = null;
                            if (string.Equals(value, "ENDSEC", StringComparison.OrdinalIgnoreCase))
                                isEntities = false;
                            else if (isEntities && string.Equals(value, "3DFACE", StringComparison.OrdinalIgnoreCase))
                                face = new Dxf3DFace { Corners = new Vector3f[4] };
                        }
                        else if (code == "2" && string.Equals(value, "ENTITIES", StringComparison.OrdinalIgnoreCase))
                        {
                            // A section name ENTITIES switches collecting on, and ENDSEC switches
                            // it off again, so 3DFACE entities in other sections are passed over.
                            isEntities = true;
                        }
                        else if (face != null && int.TryParse(code, NumberStyles.Integer, CultureInfo.InvariantCulture, out int group))
                        {
                            // Group codes 10 to 13 hold X for corners 0 to 3, 20 to 23 hold Y and
                            // 30 to 33 hold Z; for example, 21 is the Y of corner 1. Codes such as
                            // 14 or 29 are skipped.
                            if (group >= 10 && group <= 33 && group % 10 <= 3)
                            {
                                if (!float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float coordinate))
                                {
                                    log?.Log("Error: could not read 3DFACE coordinate " + value, ALMAProgressType.Error);
                                    // A bad coordinate drops the whole face. Its remaining pairs
                                    // are then ignored until the next code 0.
                                    face = null;
                                    continue;
                                }
                                // face.Value returns a copy, so the edited copy is stored back
                                // into face.
                                var f = face.Value;
                                int corner = group % 10;
                                if (group < 20) f.Corners[corner].X = coordinate;
                                else if (group < 30) f.Corners[corner].Y = coordinate;
                                else f.Corners[corner].Z = coordinate;
                                face = f;
                            }
                        }
                        // A report every 100000 pairs. fs.Position includes the StreamReader's
                        // read-ahead buffer, so the percentage can run slightly ahead of the
                        // parsing.
                        if (++pairs % 100000 == 0)
                        {
                            int percentage = (int)(fs.Position * 100 / size);
                            dxfProgress?.Invoke(percentage);
                            progress?.Report(percentage, ALMAProgressType.Percent);
                        }
                    }
                    // The file may end without a closing code 0, so a pending face is added here.
                    if (face != null)
                        list.Add(face.Value);
                }
                dxfProgress?.Invoke(100);
                progress?.Report(100, ALMAProgressType.Percent);
            });
        }

        /// <summary>
        /// Turns the faces into triangles: a quadrilateral gives two. With hardEdges every corner
        /// is its own vertex; otherwise equal corners share one vertex through lookup. At most
        /// maxSamples faces are used. Returns the bounds of the vertices as (min, max).
        /// </summary>
        public static Task<(Vector3f, Vector3f)> GenerateMesh(List<Dxf3DFace> faces, List<Vector3f> vertices, List<int> triangles, Dictionary<Vector3f, int> lookup, int maxSamples, bool hardEdges, ALMAProgressHelper progress = null, Logger log = null)
        {
            return Task.Run(() =>
            {
                // The bounds start reversed; with no face used, (Vector3f.Max, Vector3f.Min) is
                // returned unchanged.
                Vector3f min = Vector3f.Max;
                Vector3f max = Vector3f.Min;
                int n = Math.Min(faces.Count, maxSamples);
                // Spacing that gives about 100 progress reports: n = 250 gives gap 3. With n = 0
                // the loop never runs.
                int gap = n / 100 + 1;

                int AddCorner(Vector3f v)
                {
                    min = new Vector3f(Math.Min(min.X, v.X), Math.Min(min.Y, v.Y), Math.Min(min.Z, v.Z));
                    max = new Vector3f(Math.Max(max.X, v.X), Math.Max(max.Y, v.Y), Math.Max(max.Z, v.Z));
                    // Shared vertices are matched by exact corner value. With hardEdges, lookup is
                    // neither read nor written.
                    if (!hardEdges && lookup.TryGetValue(v, out int shared))
                        return shared;
                    vertices.Add(v);
                    if (!hardEdges)
                        lookup[v] = vertices.Count - 1;
                    return vertices.Count - 1;
                }

                for (int i = 0; i < n; i++)
                {
                    Vector3f[] c = faces[i].Corners;
                    triangles.Add(AddCorner(c[0]));
                    triangles.Add(AddCorner(c[1]));
                    triangles.Add(AddCorner(c[2]));
                    // A quad is split along the diagonal from corner 0 to corner 2 into (0,1,2)
                    // and (0,2,3), both with the same winding.
                    if (!faces[i].IsTriangle)
                    {
                        triangles.Add(AddCorner(c[0]));
                        triangles.Add(AddCorner(c[2]));
                        triangles.Add(AddCorner(c[3]));
                    }
                    if (i % gap == 0)
                        progress?.Report(100 * (i + 1) / n);
                }
                log?.Log($"3D faces: {n} faces, {vertices.Count} vertices", ALMAProgressType.Information);
                progress?.Report(100);
                return (min, max);
            });
        }
    }
}
