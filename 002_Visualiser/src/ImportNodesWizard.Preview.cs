using System;
using System.IO;

using UnityEngine;
using UnityEngine.UIElements;

using ALMACore.IO;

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

        validationSub.Clear();

        var countLabel = new Label { name = "impNod_validationPreview_count" };
        countLabel.style.unityFontStyleAndWeight = FontStyle.Bold;
        countLabel.style.marginBottom = 4;
        validationSub.Add(countLabel);

        var list = new ScrollView { name = "impNod_validationPreview_list" };
        list.style.flexGrow = 1;
        validationSub.Add(list);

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
            string Cell(string[] cells, int index) => index >= 0 && index < cells.Length ? cells[index] : "";

            int nameIndex = Column(dropTargets[0]);
            int[] pointIndexes = { Column(dropTargets[1]), Column(dropTargets[2]), Column(dropTargets[3]) };
            int typeIndex = Column(dropTargets[4]);

            int errorCount = 0;
            foreach (var (line, cells) in table.Rows)
            {
                string error = null;
                for (int i = 0; i < pointIndexes.Length && error == null; i++)
                {
                    var value = Cell(cells, pointIndexes[i]);
                    if (!CsvTable.TryParseDouble(value, out _))
                    {
                        error = $"'{value}' in {"XYZ"[i]} is not a number";
                    }
                }

                var type = Cell(cells, typeIndex);
                var text = $"{Cell(cells, nameIndex)}  ({Cell(cells, pointIndexes[0])}, {Cell(cells, pointIndexes[1])}, {Cell(cells, pointIndexes[2])})"
                         + (type.Length > 0 ? $"  {type}" : "");

                var row = new Label();
                row.AddToClassList("validation-preview-row");
                if (error != null)
                {
                    errorCount++;
                    row.text = $"\u2717 Line {line}: {text}: {error}";
                    row.AddToClassList("validation-preview-error");
                    row.style.color = Color.red;
                }
                else
                {
                    row.text = $"\u2713 {text}";
                }
                list.Add(row);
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
