/*
 * Reads an ASCII DXF file on a background task and collects the vertices of each 3D polyline in
 * the ENTITIES section into the caller's list. A line-by-line state machine tracks whether it is
 * inside ENTITIES and inside a POLYLINE. Each polyline header builds a new DxfPolyline, each
 * vertex marker parses X, Y and Z for AddVertex, and SEQEND finalises the polyline and appends its
 * densified vertices. Progress goes to the optional callback and helper, and a parse failure logs
 * an error and ends the task with false.
 */
using ALMACore.Core.DataTypes;
using ALMACore.UiHelper;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SelviNix
{
    public static class DxfPolylineReader
    {
        public static Task<bool> ReadPolyine(string path,
            List<Vector3f> list,
            HashSet<Vector3f> hash,
            Action<int> dxfProgress = null,
            ALMAProgressHelper progress = null,
            Logger log = null)
        {
            // The whole read runs inside Task.Run, so list is filled on a pool thread and should
            // be read only once the task has completed.
            return Task.Run(() =>
            {
                Vector3f node = new Vector3f();
                // Until the first POLYLINE header replaces it, poly is a default struct with no
                // vertex list. The inPolyline flag keeps vertex lines from reaching it before
                // then.
                DxfPolyline poly = new DxfPolyline();
                poly.Empty = true;

                string line;
                long size = 0;
                long currentLine = 0;

                // Progress is reported every 100,000 lines counted by this loop, and lines
                // consumed by the inner ReadLine calls don't advance currentLine.
                long progressInterval = 100000;

                using (var fs = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                {
                    size = fs.Length;
                    using (var sr = new System.IO.StreamReader(fs))
                    {
                        bool isEntities = false;

                        bool inPolyline = false;

                        while ((line = sr.ReadLine()) != null)
                        {

                            currentLine++;

                            //as long as we read the start of a polyline in the right way
                            // we dont care what we read between, as we exit when
                            // we read "SEQEND"
                            //"CLOSED" is not always present in Polylines

                            //e.g.
                            //POLYLINE
                            //5
                            //1F2
                            //100
                            //AcDb3dPolyline
                            //8
                            //CL000_A
                            //66
                            //1
                            //10   POSSIBLY MORE CODES HERE

                            if (isEntities == false)
                            {
                                // Keyword matching compares the whole line while ignoring case, so
                                // a keyword line carrying extra spaces is not recognised.
                                if (string.Equals("ENTITIES", line, StringComparison.OrdinalIgnoreCase) == true)
                                {
                                    isEntities = true;
                                }
                            }
                            else if (string.Equals("ENDSEC", line, StringComparison.OrdinalIgnoreCase) == true)
                            {
                                // ENDSEC is tested before the polyline state, so it ends the
                                // section even in the middle of a polyline, while inPolyline stays
                                // set.
                                isEntities = false;
                            }
                            else if (inPolyline == false)
                            {
                                if (string.Equals("POLYLINE", line, StringComparison.OrdinalIgnoreCase) == true)
                                {
                                    // The header is consumed as a fixed run of six lines after
                                    // POLYLINE: the second becomes the ID and the sixth the layer
                                    // name, as in the layout shown above. A header with its codes
                                    // in another order yields the wrong ID and layer.
                                    inPolyline = true;

                                    //2
                                    sr.ReadLine();

                                    //5
                                    //1F2
                                    string number = sr.ReadLine();

                                    //100
                                    //AcDbPolyline
                                    sr.ReadLine();
                                    sr.ReadLine();

                                    //8
                                    sr.ReadLine();
                                    string layer = sr.ReadLine();


                                    poly = new DxfPolyline(layer, number);
                                }
                            }
                            else
                            {
                                if (string.Equals("SEQEND", line, StringComparison.OrdinalIgnoreCase) == true)
                                {
                                    inPolyline = false;

                                    // Polylines with fewer than two stored vertices are dropped,
                                    // and only polylines closed by SEQEND reach list, so a file
                                    // that ends before SEQEND loses its last polyline. Vertices of
                                    // consecutive polylines are appended back to back with nothing
                                    // marking where one ends.
                                    if (poly.Empty == false && poly.VerticesList.Count > 1)
                                    {
                                        poly.Finalise();
                                        list.AddRange(poly.VerticesList);
                                    }
                                }
                                else if (string.Equals("AcDb3dPolylineVertex", line, StringComparison.OrdinalIgnoreCase) == true)
                                {
                                    //o:1
                                    //100
                                    //AcDbVertex
                                    //100
                                    //AcDb3dPolylineVertex

                                    try
                                    {
                                        // Each value is the line after its group code, read in the
                                        // fixed order 10, 20, 30, and the code lines are skipped
                                        // without checking. Parsing uses the invariant culture, so
                                        // the decimal separator is '.', and thousands separators
                                        // are allowed.
                                        node = new Vector3f();

                                        //10
                                        //267.704098669739
                                        sr.ReadLine();
                                        line = sr.ReadLine();

                                        node.X = float.Parse(line, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture);

                                        //20
                                        //4235.13713119332
                                        sr.ReadLine();
                                        line = sr.ReadLine();

                                        node.Y = float.Parse(line, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture);

                                        //30
                                        //319.999592267666
                                        sr.ReadLine();
                                        line = sr.ReadLine();

                                        node.Z = float.Parse(line, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture);

                                        poly.AddVertex(node);
                                    }
                                    catch (Exception e)
                                    {
                                        // A malformed number lands here, as does a file ending
                                        // mid-vertex, where ReadLine returns null and float.Parse
                                        // rejects it. The task returns false with dxfProgress
                                        // reset to 0, and list keeps whatever earlier polylines
                                        // already added.
                                        log?.Log("Error: " + e.Message, ALMAProgressType.Error);
                                        progress?.Report(100, ALMAProgressType.Error);
                                        dxfProgress?.Invoke(0);

                                        return false;
                                    }
                                }
                            }

                            if (currentLine % progressInterval == 0)
                            {
                                // fs.Position marks how far the StreamReader's buffered reads have
                                // got, so the percentage can run slightly ahead of the lines
                                // handled. size is non-zero here because at least 100,000 lines
                                // have been read.
                                int percentage = (int)((fs.Position * 100) / size);
                                dxfProgress?.Invoke(percentage);
                                progress?.Report(percentage, ALMAProgressType.Percent);
                            }
                        }
                    }
                }
                // Completion reports 100 on both channels, including when no polyline was found.
                dxfProgress?.Invoke(100);
                progress?.Report(100, ALMAProgressType.Percent);

                return true;
            });
        }
    }
}
