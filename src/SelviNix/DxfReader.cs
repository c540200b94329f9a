/*
 * Identifies what kind of entity a DXF file holds by scanning for the ENTITIES marker and reading
 * the entity name two lines later, then mapping that name to DxfType. Binary DXF files are
 * detected from their first bytes and reported as Unknown, and so is any file without an ENTITIES
 * line.
 */
using System;
using ALMACore.Core.DataTypes;
using ALMACore.UiHelper;
using System.Text;
using System.Threading.Tasks;

namespace SelviNix
{
    public static class DxfReader
    {
        public enum DxfType
        {
            Unknown,
            Dxf3DFace,
            DxfPolyline
        }

        /// <summary>
        /// Only the names 3DFace and Polyline match, ignoring case, and a null name from a file
        /// that ends early also gives Unknown.
        /// </summary>
        private static DxfType ParseType(string entitiesType)
        {
            if (string.Equals("3DFace", entitiesType, StringComparison.OrdinalIgnoreCase))
            {
                return DxfType.Dxf3DFace;
            }
            else if (string.Equals("Polyline", entitiesType, StringComparison.OrdinalIgnoreCase))
            {
                return DxfType.DxfPolyline;
            }
            else
            {
                return DxfType.Unknown;
            }
        }

        public static Task<DxfType> ReadType(string path, ALMAProgressHelper progress = null, Logger log = null)
        {
            var result = Task.Run(() =>
            {
                string line;

                using (var fs = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                {
                    //Check whether Binary is being used
                    {
                        // Twenty-two bytes cover the binary sentinel, and a shorter file yields
                        // fewer bytes and simply fails the match.
                        byte[] buffer = new byte[22];
                        int i = fs.Read(buffer, 0, buffer.Length);
                        string test = System.Text.Encoding.ASCII.GetString(buffer, 0, i);
                        if (test.StartsWith("AutoCAD Binary DXF", StringComparison.Ordinal))
                        {
                            log?.Log("Error: Binary CAD DXF files not currently supported", ALMAProgressType.Information);
                            return DxfType.Unknown;
                        }
                    }
                    
                    // The scan starts again at the file's beginning, so a section line within the
                    // first 22 bytes is read whole.
                    fs.Position = 0;
                    using (var sr = new System.IO.StreamReader(fs))
                    {
                        while ((line = sr.ReadLine()) != null)
                        {
                            if (string.Equals(line, "ENTITIES", StringComparison.OrdinalIgnoreCase) == true)
                            {
                                sr.ReadLine();//"  0

                                // Only the first entity after ENTITIES decides the type, so a file
                                // mixing entity kinds is classed by whichever comes first.
                                line = sr.ReadLine();//"3DFACE" | POLYLINE
                                return ParseType(line);
                                    
                            }
                        }
                    }
                }
                log?.Log("Warning: Unknown DXF format. Contact support for help", ALMAProgressType.Information);
                return DxfType.Unknown;
            });

            // This runs as soon as the task is started, so 100 is reported before the scan has
            // finished.
            progress?.Report(100, ALMAProgressType.Percent);

            return result;

        }
    }
}
