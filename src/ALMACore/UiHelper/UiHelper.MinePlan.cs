/*
 * Reads a mine plan CSV on a worker task, with ReadMinePlanCsv as the parser handed to ReadFile.
 * The parser finds each field's column from the MinePlanMappings, turns each data row into a
 * MinePlanMovement with its flags, and groups the movements by start date. The first row that
 * fails to parse stops the read, giving an empty plan and an error naming its line and column.
 * Progress is reported as complete and the response is logged when the read ends.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ALMACore.Core.DataTypes;
using ALMACore.IO;
using ALMACore.MinePlanning;
using static ALMACore.HaulNet.HaulSegmentProperties;

namespace ALMACore.UiHelper
{
    /// <summary>
    /// Reading a mine plan.
    /// </summary>
    public partial class UiHelper
    {
        /// <summary>
        /// Reads a mine plan CSV file with the columns of the mapping. A row that does not parse fails
        /// the read, with its line; the plan is then empty.
        /// </summary>
        public Task<(UiResponse Response, MinePlan minePlan)> UIHelper_IO_GetAlmaMinePlanFromFile(string path, MinePlanMappings map, ALMAProgressHelper progress, Logger log)
        {
            return Task.Run(() =>
            {
                var result = ReadFile(path, reader => ReadMinePlanCsv(reader, map));
                // Callers always get a plan, never null.
                result.Item2 = result.Item2 ?? new MinePlan();
                progress?.Report(100, result.Item1.OK ? ALMAProgressType.Success : ALMAProgressType.Error);
                result.Item1.Log("Read Mine Plan", log);
                return (result.Item1, result.Item2);
            });
        }

        /// <summary>
        /// The movements of a mine plan CSV text. A flag column is named by the prefix, the flag's
        /// name and optionally ':' and its type; a true cell puts that flag on the row's movement.
        /// </summary>
        private static (UiResponse Response, MinePlan minePlan) ReadMinePlanCsv(TextReader reader, MinePlanMappings map)
        {
            var table = CsvTable.Read(reader);
            var header = table.Header;
            // col holds header positions in field order: 0 source, 1 destination, 2 start date, 3
            // end date, 4 dry tonnes. A mapped column missing from the header fails the read
            // before any row is looked at.
            var error = map.FindColumns(header, out int[] col);
            if (error != null)
                return (UiResponse.Failure(error), new MinePlan());

            // Passing col leaves out the field columns, so a field column whose name starts with
            // the flag prefix is not read as a flag.
            var flagColumns = GenericCsvColumnMappings.FindPrefixColumns(header, map.FlagPrefix, col);
            // The rest of the header after the prefix is parsed into the flag, and i is its
            // position among the flag columns. flags[i] therefore lines up with flagColumns[i].
            var flags = flagColumns.Select((c, i) => AlmaTextFileImportExport.ParseFlagColumn(header[c].Trim().Substring(map.FlagPrefix.Length), i)).ToArray();

            var movements = new List<MinePlanMovement>();
            foreach (var (line, cells) in table.Rows)
            {
                // A short row yields "" for its missing cells, so a missing date or number fails
                // as a parse error.
                string Cell(int index) => CsvTable.Cell(cells, index);
                string NotA(string what, int index) => CsvTable.NotA(what, line, header[index], Cell(index));

                if (!TryParseDate(Cell(col[2]), out var start))
                    return (UiResponse.Failure(NotA("date", col[2])), new MinePlan());
                if (!TryParseDate(Cell(col[3]), out var end))
                    return (UiResponse.Failure(NotA("date", col[3])), new MinePlan());
                if (!CsvTable.TryParseDouble(Cell(col[4]), out double tonnes))
                    return (UiResponse.Failure(NotA("number", col[4])), new MinePlan());

                var movement = new MinePlanMovement
                {
                    Source = Cell(col[0]),
                    Destination = Cell(col[1]),
                    StartDate = start,
                    EndDate = end,
                    DryTonnes = tonnes
                };
                for (int i = 0; i < flagColumns.Length; i++)
                {
                    // A blank flag cell counts as false, so rows may leave flags empty;
                    // unrecognised text fails the read.
                    if (!CsvTable.TryParseBool(Cell(flagColumns[i]), out bool set))
                        return (UiResponse.Failure(NotA("true or false", flagColumns[i])), new MinePlan());
                    if (set)
                        movement.Flags.Add(flags[i].Clone());
                }
                movements.Add(movement);
            }

            var plan = new MinePlan();
            // Movements are grouped by the full DateTime, so the same day at two times gives two
            // keys. Keys are inserted in ascending order.
            foreach (var day in movements.GroupBy(m => m.StartDate).OrderBy(g => g.Key))
                plan.MinePlanMovements[day.Key] = day.ToList();
            return (UiResponse.Success($"{movements.Count} movements read"), plan);
        }

        private static bool TryParseDate(string text, out DateTime date)
        {
            // The invariant culture is tried first, so the formats it accepts parse the same on
            // every machine. The current culture is a fallback for local formats.
            return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
                || DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out date);
        }
    }
}
