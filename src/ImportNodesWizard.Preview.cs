using System;
using System.IO;

using UnityEngine;
using UnityEngine.UIElements;

using ALMACore.IO;
using static ALMACore.IO.CsvTable;

public partial class ImportNodesWizard
{
    #region Validation Preview

    /// <summary>
    /// Fill the validation tab with the nodes the mapped columns will import: a count line, then one
    /// row per node with its name, coordinates and type. The file is read as the core reads it
    /// (quoted fields, blank lines skipped), and a row whose X, Y or Z is not a number is marked,
    /// since the core stops the whole import at such a row.
    /// </summary>
    private void RenderValidationPreview()
    {
        if (validationSub == null) return;

        var (countLabel, list) = ValidationPreview.Begin(validationSub, "impNod");

        try
        {
            CsvTable table;
            using (var reader = new StreamReader(selectedFilePath))
            {
                table = CsvTable.Read(reader);
            }

            // The columns as mapped; an unmapped optional type column reads as -1 and shows nothing.
            int Column(string dropZone) =>
                mappingAssignments.TryGetValue(dropZone, out var column) ? CsvTable.IndexOf(table.Header, column) : -1;

            int nameIndex = Column(dropTargets[0]);
            int[] pointIndexes = { Column(dropTargets[1]), Column(dropTargets[2]), Column(dropTargets[3]) };
            int typeIndex = Column(dropTargets[4]);

            int errorCount = 0;
            foreach (var (line, cells) in table.Rows)
            {
                string error = ValidationPreview.PointError(cells, pointIndexes);
                var type = Cell(cells, typeIndex);
                var text = $"{Cell(cells, nameIndex)}  ({Cell(cells, pointIndexes[0])}, {Cell(cells, pointIndexes[1])}, {Cell(cells, pointIndexes[2])})"
                         + (type.Length > 0 ? $"  {type}" : "");
                if (ValidationPreview.AddRow(list, error != null ? $"Line {line}: {text}" : text, error))
                {
                    errorCount++;
                }
            }

            int nodeCount = table.Rows.Count;
            countLabel.text = errorCount == 0
                ? $"{nodeCount} nodes will be imported"
                : $"{nodeCount} nodes, {errorCount} with errors: the import stops at the first error";
        }
        catch (Exception ex)
        {
            Debug.LogError($"ImportNodesWizard: Error creating validation preview: {ex.Message}");
            countLabel.text = $"Error reading file: {ex.Message}";
        }
    }

    #endregion
}
