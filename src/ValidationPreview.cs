using UnityEngine;
using UnityEngine.UIElements;

using ALMACore.IO;

/// <summary>
/// The validation tab's preview that the node and segment import wizards share: a count line over
/// a list with one row for each item the import will make, marked where it will fail.
/// </summary>
public static class ValidationPreview
{
    /// <summary>
    /// Empties the tab and puts in the count line and the list, named with the wizard's prefix.
    /// </summary>
    public static (Label count, ScrollView list) Begin(VisualElement validationSub, string prefix)
    {
        validationSub.Clear();

        var countLabel = new Label { name = prefix + "_validationPreview_count" };
        countLabel.style.unityFontStyleAndWeight = FontStyle.Bold;
        countLabel.style.marginBottom = 4;
        validationSub.Add(countLabel);

        var list = new ScrollView { name = prefix + "_validationPreview_list" };
        list.style.flexGrow = 1;
        validationSub.Add(list);
        return (countLabel, list);
    }

    /// <summary>
    /// The first of the row's X, Y and Z cells that is not a number, as an error; null when all are.
    /// </summary>
    public static string PointError(string[] cells, int[] pointIndexes)
    {
        for (int i = 0; i < pointIndexes.Length; i++)
        {
            var value = CsvTable.Cell(cells, pointIndexes[i]);
            if (!CsvTable.TryParseDouble(value, out _))
            {
                return $"'{value}' in {"XYZ"[i]} is not a number";
            }
        }
        return null;
    }

    /// <summary>
    /// Adds a row: ticked, or crossed and red with its error. True when it has an error.
    /// </summary>
    public static bool AddRow(ScrollView list, string text, string error)
    {
        var row = new Label();
        row.AddToClassList("validation-preview-row");
        if (error != null)
        {
            row.text = $"\u2717 {text}: {error}";
            row.AddToClassList("validation-preview-error");
            row.style.color = Color.red;
        }
        else
        {
            row.text = $"\u2713 {text}";
        }
        list.Add(row);
        return error != null;
    }
}
