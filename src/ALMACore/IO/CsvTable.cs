using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace ALMACore.IO
{
    /// <summary>
    /// A CSV text read whole: the header and the data rows with their line numbers. Fields may be
    /// quoted with double quotes (a doubled quote inside stands for one); blank lines are skipped.
    /// </summary>
    public class CsvTable
    {
        public string[] Header { get; private set; } = new string[0];
        public List<(int line, string[] cells)> Rows { get; } = new List<(int, string[])>();

        public static CsvTable Read(TextReader reader)
        {
            var table = new CsvTable();
            string text;
            int line = 0;
            bool first = true;
            while ((text = reader.ReadLine()) != null)
            {
                line++;
                if (text.Trim().Length == 0)
                    continue;
                var cells = SplitLine(text);
                if (first)
                {
                    table.Header = cells;
                    first = false;
                }
                else
                {
                    table.Rows.Add((line, cells));
                }
            }
            return table;
        }

        /// <summary>
        /// The position of a column in header, ignoring case and surrounding blanks; -1 when absent.
        /// </summary>
        public static int IndexOf(string[] header, string column)
        {
            return Array.FindIndex(header, h => string.Equals(h.Trim(), column.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        public static string[] SplitLine(string text)
        {
            var cells = new List<string>();
            var cell = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < text.Length && text[i + 1] == '"')
                    {
                        cell.Append('"');
                        i++;
                    }
                    else if (c == '"')
                        quoted = false;
                    else
                        cell.Append(c);
                }
                else if (c == '"')
                    quoted = true;
                else if (c == ',')
                {
                    cells.Add(cell.ToString().Trim());
                    cell.Clear();
                }
                else
                    cell.Append(c);
            }
            cells.Add(cell.ToString().Trim());
            return cells.ToArray();
        }

        public static string JoinLine(IEnumerable<string> cells)
        {
            return string.Join(",", cells.Select(c =>
                c != null && (c.IndexOfAny(new[] { ',', '"', '\n', '\r' }) >= 0 || c.Trim() != c)
                    ? "\"" + c.Replace("\"", "\"\"") + "\""
                    : c ?? ""));
        }

        public static bool TryParseDouble(string text, out double value)
        {
            return double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// true/false, yes/no, y/n, 1/0 in any case; an empty cell is false.
        /// </summary>
        public static bool TryParseBool(string text, out bool value)
        {
            switch ((text ?? "").Trim().ToLowerInvariant())
            {
                case "true": case "yes": case "y": case "1":
                    value = true;
                    return true;
                case "false": case "no": case "n": case "0": case "":
                    value = false;
                    return true;
                default:
                    value = false;
                    return false;
            }
        }

        /// <summary>
        /// The cell at index, or "" when the row is shorter or the column is absent (index -1).
        /// </summary>
        public static string Cell(string[] cells, int index)
        {
            return index >= 0 && index < cells.Length ? cells[index] : "";
        }

        /// <summary>
        /// The error for a cell that does not hold what its column needs.
        /// </summary>
        public static string NotA(string what, int line, string column, string value)
        {
            return $"Line {line}: '{value}' in column '{column}' is not a {what}";
        }

        public static string Format(double value)
        {
            return value.ToString("R", CultureInfo.InvariantCulture);
        }
    }
}
