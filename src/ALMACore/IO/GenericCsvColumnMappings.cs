using System;
using System.Collections.Generic;
using System.Linq;

namespace ALMACore.IO
{
    /// <summary>
    /// The type of a CSV column, from the narrowest to the widest: a column's type only ever widens
    /// to a later member.
    /// </summary>
    public enum GenericCsvColumnMappingsColumnType
    {
        Boolean,
        Integer,
        Double,
        Time,
        String
    }

    /// <summary>
    /// Which CSV column holds each field a reader needs, and the prefixes that pick out families of
    /// columns (flag columns, for example). Column names are matched ignoring case.
    /// </summary>
    public abstract class GenericCsvColumnMappings
    {
        /// <summary>
        /// The column name of a field nobody mapped.
        /// </summary>
        public const string Unmapped = "<drag & drop>";

        private readonly string[] labels;
        private readonly GenericCsvColumnMappingsColumnType[] types;
        private readonly string[] columns;
        private readonly string[] prefixLabels;
        private readonly string[] prefixes;

        protected GenericCsvColumnMappings(string[] labels, GenericCsvColumnMappingsColumnType[] types, string[] columns, string[] prefixLabels, string[] prefixes)
        {
            this.labels = labels;
            this.types = types;
            this.columns = columns;
            this.prefixLabels = prefixLabels;
            this.prefixes = prefixes;
        }

        /// <summary>
        /// The fields, in order.
        /// </summary>
        public string[] ColumnsLabels()
        {
            return (string[])labels.Clone();
        }

        /// <summary>
        /// The type of each field, in the order of ColumnsLabels.
        /// </summary>
        public GenericCsvColumnMappingsColumnType[] GetColumnMapTypes()
        {
            return (GenericCsvColumnMappingsColumnType[])types.Clone();
        }

        public string[] PrefixLabels()
        {
            return (string[])prefixLabels.Clone();
        }

        public string[] PrefixValues()
        {
            return (string[])prefixes.Clone();
        }

        /// <summary>
        /// The column names of the fields, in the order of ColumnsLabels.
        /// </summary>
        public void SetColumnMap(string[] columnNames)
        {
            if (columnNames == null || columnNames.Length != columns.Length)
                throw new ArgumentException($"{columns.Length} column names are needed");
            Array.Copy(columnNames, columns, columns.Length);
        }

        /// <summary>
        /// The prefixes, in the order of PrefixLabels.
        /// </summary>
        public void SetPrefixMap(string[] prefixValues)
        {
            if (prefixValues == null || prefixValues.Length != prefixes.Length)
                throw new ArgumentException($"{prefixes.Length} prefixes are needed");
            Array.Copy(prefixValues, prefixes, prefixes.Length);
        }

        protected string Column(int field)
        {
            return columns[field];
        }

        protected string Prefix(int index)
        {
            return prefixes[index];
        }

        /// <summary>
        /// The position in header of each field's column (-1 for a field given no column, null).
        /// Gives null when all are there, else a message naming the fields whose column is
        /// unmapped or not in the header.
        /// </summary>
        public string FindColumns(string[] header, out int[] indices)
        {
            indices = new int[columns.Length];
            var missing = new List<string>();
            for (int i = 0; i < columns.Length; i++)
            {
                indices[i] = string.IsNullOrEmpty(columns[i]) || columns[i] == Unmapped ? -1 : CsvTable.IndexOf(header, columns[i]);
                if (indices[i] < 0 && columns[i] != null)
                    missing.Add($"{labels[i]} ('{columns[i]}')");
            }
            return missing.Count == 0 ? null : "Columns not found: " + string.Join(", ", missing);
        }

        /// <summary>
        /// The positions in header of the columns that start with a prefix (ignoring case), leaving
        /// out the given positions; none for an empty prefix.
        /// </summary>
        public static int[] FindPrefixColumns(string[] header, string prefix, IEnumerable<int> except)
        {
            if (string.IsNullOrEmpty(prefix))
                return new int[0];
            var skip = new HashSet<int>(except);
            return Enumerable.Range(0, header.Length)
                .Where(i => !skip.Contains(i) && header[i].StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                .ToArray();
        }
    }
}
