/*
 * Converts haul networks to and from CSV text. Each reader parses the text into a header and
 * numbered rows, resolves the mapped columns with FindColumns, then turns row after row into
 * objects. The first bad cell ends the whole read with a failure that names its line and column,
 * and nothing partial is returned. The writers build every line in memory first, then WriteLines
 * writes them on a background task, sets progress to 100 and logs the response. ParseFlagColumn is
 * shared with the mine plan reader, so flag columns are named alike in both files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ALMACore.Core.DataTypes;
using ALMACore.HaulNet;
using ALMACore.HaulNet.Optimiser;
using ALMACore.UiHelper;
using static ALMACore.HaulNet.HaulSegmentProperties;
using static ALMACore.IO.CsvTable;

namespace ALMACore.IO
{
    /// <summary>
    /// Reads and writes the nodes and segments CSV files. The writers use the default mappings'
    /// columns, so what they write reads back as the same network.
    /// </summary>
    public static class AlmaTextFileImportExport
    {
        /// <summary>
        /// The locations of a nodes CSV text, coordinates rounded to roundDigits. Load and Dump are
        /// read as BenchExit and Crusher; an empty or unknown type is a Junction.
        /// </summary>
        public static (UiResponse Response, AlmaJunction[] locations) ReadAlmaNodesCsv(TextReader reader, NodeMappings map, int roundDigits)
        {
            var table = CsvTable.Read(reader);
            var error = map.FindColumns(table.Header, out int[] col);
            // Even on failure the caller gets an empty array rather than null.
            if (error != null)
                return (UiResponse.Failure(error), new AlmaJunction[0]);

            var nodes = new List<AlmaJunction>();
            foreach (var (line, cells) in table.Rows)
            {
                // As used here, col holds the mapped columns in the order name, type, x, y, z.
                error = ReadPoint(cells, line, table.Header, col[2], col[3], col[4], roundDigits, out var point);
                if (error != null)
                    return (UiResponse.Failure(error), new AlmaJunction[0]);
                nodes.Add(new AlmaJunction(point, Cell(cells, col[0]), ParseLocationType(Cell(cells, col[1]))));
            }
            return (UiResponse.Success($"{nodes.Count} nodes read"), nodes.ToArray());
        }

        /// <summary>
        /// The network of a segments CSV text: the rows of one id, in file order, are the points of
        /// one string; the names, flags, road type and optional columns come from its first row.
        /// Coordinates are rounded to roundDigits.
        /// </summary>
        public static (UiResponse Response, HaulNetwork network) ReadHaulNetworkCsv(TextReader reader, SegmentMappings map, int roundDigits)
        {
            var table = CsvTable.Read(reader);
            var header = table.Header;
            var error = map.FindColumns(header, out int[] col);
            if (error != null)
                return (UiResponse.Failure(error), null);

            // Optional columns: a negative index means the column is absent, and each use below
            // checks for that.
            int group = CsvTable.IndexOf(header, SegmentMappings.GroupColumn);
            int generatedBy = CsvTable.IndexOf(header, SegmentMappings.GeneratedByColumn);
            int rr = CsvTable.IndexOf(header, SegmentMappings.RollingResistanceColumn);
            // Absent optional columns add -1 entries to taken. The list keeps any required or
            // optional column from also being read as a flag or road type column.
            var taken = col.Concat(new[] { group, generatedBy, rr }).ToArray();

            var network = new HaulNetwork();
            var flagColumns = GenericCsvColumnMappings.FindPrefixColumns(header, map.FlagPrefix, taken);
            foreach (var c in flagColumns)
                network.GlobalFlags.Add(ParseFlagColumn(header[c].Trim().Substring(map.FlagPrefix.Length), network.GlobalFlags.Count));

            // Flag columns are excluded as well, so when the two prefixes overlap a column counts
            // as a flag.
            var roadColumns = GenericCsvColumnMappings.FindPrefixColumns(header, map.RoadTypePrefix, taken.Concat(flagColumns));
            var roadTypes = new SegmentRoadType[roadColumns.Length];
            for (int i = 0; i < roadColumns.Length; i++)
            {
                // Enum.TryParse also accepts numeric text. IsDefined then rejects any number that
                // is not a member, and any unknown name fails the whole read.
                if (!Enum.TryParse(header[roadColumns[i]].Trim().Substring(map.RoadTypePrefix.Length), true, out roadTypes[i]) || !Enum.IsDefined(typeof(SegmentRoadType), roadTypes[i]))
                    return (UiResponse.Failure($"Column '{header[roadColumns[i]]}' names no road type"), null);
            }

            var byId = new Dictionary<string, HaulSegment>();
            foreach (var (line, cells) in table.Rows)
            {
                error = ReadPoint(cells, line, header, col[2], col[3], col[4], roundDigits, out var point);
                if (error != null)
                    return (UiResponse.Failure(error), null);
                var id = Cell(cells, col[0]);
                // A repeated id only adds its point, and the other cells of that row are ignored.
                // Rows of one id need not be adjacent; their points keep file order.
                if (byId.TryGetValue(id, out var segment))
                {
                    segment.Points.Add(point);
                    continue;
                }

                // Without a group column the default segment name's group is used, and without a
                // generated-by column the segment is marked "CSV".
                segment = new HaulSegment
                {
                    OriginalID = id,
                    OriginalName = Cell(cells, col[1]),
                    GroupName = group < 0 ? AlmaNet.AlmaSegmentName.Default.GroupName : Cell(cells, group),
                    GeneratedBy = generatedBy < 0 ? "CSV" : Cell(cells, generatedBy)
                };
                segment.Points.Add(point);
                // An empty cell leaves RollingResistance unset; the writer then writes an empty
                // cell again.
                if (rr >= 0 && Cell(cells, rr) != "")
                {
                    if (!CsvTable.TryParseDouble(Cell(cells, rr), out double value))
                        return (UiResponse.Failure(NotA("number", line, header[rr], Cell(cells, rr))), null);
                    segment.RollingResistance = value;
                }
                for (int i = 0; i < flagColumns.Length; i++)
                {
                    if (!CsvTable.TryParseBool(Cell(cells, flagColumns[i]), out bool set))
                        return (UiResponse.Failure(NotA("true or false", line, header[flagColumns[i]], Cell(cells, flagColumns[i]))), null);
                    // Each segment gets its own clone of the global flag, not the shared object.
                    if (set)
                        segment.Flags.Add(network.GlobalFlags[i].Clone());
                }
                for (int i = 0; i < roadColumns.Length; i++)
                {
                    if (!CsvTable.TryParseBool(Cell(cells, roadColumns[i]), out bool set))
                        return (UiResponse.Failure(NotA("true or false", line, header[roadColumns[i]], Cell(cells, roadColumns[i]))), null);
                    // When several road type cells are true the last such column wins; when none
                    // is true RoadType keeps its initial value.
                    if (set)
                        segment.RoadType = roadTypes[i];
                }
                byId[id] = segment;
                network.Segments.Add(segment);
            }

            // This check waits until every row is read, because any later row may add a segment's
            // second point.
            var single = network.Segments.FirstOrDefault(s => s.Points.Count < 2);
            if (single != null)
                return (UiResponse.Failure($"Segment '{single.OriginalID}' has one row; a segment needs a start row and an end row"), null);
            return (UiResponse.Success($"{network.Segments.Count} segments read"), network);
        }

        /// <summary>
        /// Writes the locations of profile as a nodes CSV file.
        /// </summary>
        public static Task<UiResponse> WriteAlmaNodesCsvFile(string path, AlmaNet profile, ALMAProgressHelper progress, Logger log)
        {
            var map = new NodeMappings();
            // The header uses the default mapping's column names, so a default NodeMappings finds
            // them again when the file is read.
            var lines = new List<string> { CsvTable.JoinLine(new[] { map.Name, map.Type, map.X, map.Y, map.Z }) };
            // Type is written as its enum name. The Load and Dump aliases exist only on reading.
            foreach (var j in profile.Junctions)
                lines.Add(CsvTable.JoinLine(new[] { j.Name, j.Type.ToString(), CsvTable.Format(j.Point.X), CsvTable.Format(j.Point.Y), CsvTable.Format(j.Point.Z) }));
            return WriteLines(path, lines, "Save Nodes CSV", progress, log);
        }

        /// <summary>
        /// Writes the segments of profile as a segments CSV file: two rows a segment, with a flag
        /// column for every global flag and a road type column for every road type.
        /// </summary>
        public static Task<UiResponse> WriteAlmaSegmentsCsvFile(string path, AlmaNet profile, ALMAProgressHelper progress, Logger log)
        {
            var map = new SegmentMappings();
            var network = HaulNetwork.FromAlmaNet(profile);
            var roadTypes = (SegmentRoadType[])Enum.GetValues(typeof(SegmentRoadType));
            var header = new List<string> { map.ID, map.Name, map.X, map.Y, map.Z, SegmentMappings.GroupColumn, SegmentMappings.GeneratedByColumn, SegmentMappings.RollingResistanceColumn };
            // The header always carries ":" and the flag type, so ParseFlagColumn gets back both
            // the name and the type.
            header.AddRange(network.GlobalFlags.Select(f => map.FlagPrefix + f.FlagName + ":" + f.FlagType));
            // One column for every defined road type, in enum order.
            header.AddRange(roadTypes.Select(t => map.RoadTypePrefix + t));

            var lines = new List<string> { CsvTable.JoinLine(header) };
            foreach (var s in network.Segments)
            {
                foreach (var p in s.Points)
                {
                    // One row per point of the segment, each repeating the segment's cells; the
                    // reader takes those cells from the first row only.
                    var row = new List<string> { s.OriginalID, s.OriginalName, CsvTable.Format(p.X), CsvTable.Format(p.Y), CsvTable.Format(p.Z), s.GroupName, s.GeneratedBy, s.RollingResistance.HasValue ? CsvTable.Format(s.RollingResistance.Value) : "" };
                    row.AddRange(network.GlobalFlags.Select(f => s.Flags.HasFlag(f) ? "true" : "false"));
                    // Exactly one road type cell is true per row, the one matching the segment's
                    // RoadType.
                    row.AddRange(roadTypes.Select(t => s.RoadType == t ? "true" : "false"));
                    lines.Add(CsvTable.JoinLine(row));
                }
            }
            return WriteLines(path, lines, "Save Segments CSV", progress, log);
        }

        private static Task<UiResponse> WriteLines(string path, List<string> lines, string label, ALMAProgressHelper progress, Logger log)
        {
            return Task.Run(() =>
            {
                UiResponse resp;
                try
                {
                    File.WriteAllLines(path, lines);
                    // The count leaves out the header row.
                    resp = UiResponse.Success($"{lines.Count - 1} rows written to {path}");
                }
                catch (Exception e)
                {
                    // Any exception, such as a missing folder or denied access, becomes a failure
                    // response, so the task itself never faults on a write error.
                    resp = UiResponse.Failure($"Cannot write {path}: {e.Message}");
                }
                // Progress always ends at 100; the report type tells success from error.
                progress?.Report(100, resp.OK ? ALMAProgressType.Success : ALMAProgressType.Error);
                resp.Log(label, log);
                return resp;
            });
        }

        private static string ReadPoint(string[] cells, int line, string[] header, int x, int y, int z, int roundDigits, out AlmaPoint point)
        {
            // The point stays null whenever an error text is returned.
            point = null;
            var values = new double[3];
            var columns = new[] { x, y, z };
            for (int i = 0; i < 3; i++)
            {
                if (!CsvTable.TryParseDouble(Cell(cells, columns[i]), out values[i]))
                    return NotA("number", line, header[columns[i]], Cell(cells, columns[i]));
                // Math.Round allows only 0 to 15 digits, hence the clamp; with roundDigits 3,
                // 12.34567 becomes 12.346, and a negative roundDigits rounds to whole numbers.
                values[i] = Math.Round(values[i], Math.Max(0, Math.Min(15, roundDigits)));
            }
            point = new AlmaPoint(values[0], values[1], values[2]);
            return null;
        }

        private static LocationType ParseLocationType(string text)
        {
            if (string.Equals(text, "Load", StringComparison.OrdinalIgnoreCase))
                return LocationType.BenchExit;
            if (string.Equals(text, "Dump", StringComparison.OrdinalIgnoreCase))
                return LocationType.Crusher;
            // Numeric text counts only when it names a defined member. Anything else, including an
            // empty cell, becomes Junction rather than an error.
            return Enum.TryParse(text, true, out LocationType type) && Enum.IsDefined(typeof(LocationType), type) ? type : LocationType.Junction;
        }

        /// <summary>
        /// A flag column's name after the prefix: the flag name, then optionally ':' and its type
        /// (FullAccess when none is given). Segment and mine plan files name their flags alike.
        /// </summary>
        internal static HaulSegmentRestrictionFlag ParseFlagColumn(string text, int globalIndex)
        {
            var flag = new HaulSegmentRestrictionFlag { FlagName = text, FlagType = HaulSegmentGeneralAccessFlagType.FullAccess, GlobalIndex = globalIndex };
            // LastIndexOf lets a name contain colons: "A:B:FullAccess" gives the name "A:B". When
            // the text after the last colon is no type, the whole text stays the name, with
            // FullAccess.
            int colon = text.LastIndexOf(':');
            if (colon >= 0 && Enum.TryParse(text.Substring(colon + 1), true, out HaulSegmentGeneralAccessFlagType type) && Enum.IsDefined(typeof(HaulSegmentGeneralAccessFlagType), type))
            {
                flag.FlagName = text.Substring(0, colon);
                flag.FlagType = type;
            }
            return flag;
        }
    }
}
