using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using ALMACore.IO;
using static ALMACore.IO.CsvTable;

public partial class ImportSegmentsWizard
{
    #region Validation Preview

    /// <summary>
    /// Fill the validation tab with the segments the mapped columns will import: a count line, then
    /// one row per segment with its ID, name, point count, start and end. The file is read as the
    /// core reads it: the rows of one ID, in file order, are the points of one segment, named by its
    /// first row. A segment with a row whose X, Y or Z is not a number, or with a single row, is
    /// marked, since the core stops the whole import at it.
    /// </summary>
    private void RenderValidationPreview()
    {
        if (validationSub == null) return;

        var (countLabel, list) = ValidationPreview.Begin(validationSub, "impSeg");

        try
        {
            CsvTable table;
            using (var reader = new System.IO.StreamReader(selectedFilePath))
            {
                table = CsvTable.Read(reader);
            }

            int Column(string dropZone) =>
                mappingAssignments.TryGetValue(dropZone, out var column) ? CsvTable.IndexOf(table.Header, column) : -1;

            int idIndex = Column(dropTargets[0]);
            int nameIndex = Column(dropTargets[1]);
            int[] pointIndexes = { Column(dropTargets[2]), Column(dropTargets[3]), Column(dropTargets[4]) };

            // Rows grouped by segment ID, in the order each ID first appears
            var segments = new List<(string id, List<(int line, string[] cells)> rows)>();
            var byId = new Dictionary<string, List<(int line, string[] cells)>>();
            foreach (var row in table.Rows)
            {
                var id = Cell(row.cells, idIndex);
                if (!byId.TryGetValue(id, out var rows))
                {
                    rows = new List<(int line, string[] cells)>();
                    byId[id] = rows;
                    segments.Add((id, rows));
                }
                rows.Add(row);
            }

            string Point(string[] cells) =>
                $"({Cell(cells, pointIndexes[0])}, {Cell(cells, pointIndexes[1])}, {Cell(cells, pointIndexes[2])})";

            int errorCount = 0;
            foreach (var (id, rows) in segments)
            {
                string error = null;
                foreach (var (line, cells) in rows)
                {
                    error = ValidationPreview.PointError(cells, pointIndexes);
                    if (error != null)
                    {
                        error = $"line {line}: {error}";
                        break;
                    }
                }
                if (error == null && rows.Count < 2)
                {
                    error = "one row only; a segment needs a start row and an end row";
                }

                var first = rows[0].cells;
                var text = $"{id}  {Cell(first, nameIndex)}  ({rows.Count} point{(rows.Count == 1 ? "" : "s")})  {Point(first)} \u2192 {Point(rows.Last().cells)}";
                if (ValidationPreview.AddRow(list, text, error))
                {
                    errorCount++;
                }
            }

            countLabel.text = errorCount == 0
                ? $"{segments.Count} segments ({table.Rows.Count} rows) will be imported"
                : $"{segments.Count} segments ({table.Rows.Count} rows), {errorCount} with errors: the import stops at the first error";
        }
        catch (Exception ex)
        {
            Debug.LogError($"ImportSegmentsWizard: Error creating validation preview: {ex.Message}");
            countLabel.text = $"Error reading file: {ex.Message}";
        }
    }

    #endregion
}
