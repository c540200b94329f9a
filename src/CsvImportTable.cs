/*
 * Samples the head of a comma-separated file, infers a type for each column, and builds UI Toolkit
 * list views in which the user drags input columns onto the fields a GenericCsvColumnMappings
 * defines and types prefixes for its prefix labels. The call order is the constructor, then
 * InitialRead to fill inputColumnHeaders and inputColumnSample, then InitialiseCsvImportPanel,
 * which finds the host panels, seeds one unmapped placeholder per field and the prefix rows, and
 * calls SetupCsvImportListView to build and attach the four views. Drops on the mapping view
 * update outputMappedColumns and report through the callback whether every field is mapped, while
 * prefix edits update outputColumnPrefix and its validity icons. GetMap writes the choices back
 * into the map, and Cancel empties the lists and views.
 */
using TMPro;
using System;
using System.Collections.Generic;
using System.IO;
using ALMACore.IO;
using B3;
using ALMACore.Core.DataTypes;
using XCharts.Runtime;
using UnityEngine.UIElements;
using UnityEngine;
using static UnityEngine.InputSystem.Controls.AxisControl;
using System.Linq;

public class CsvImportTable
{
    private VisualElement root;
    public enum CsvImportType
    {
        NodesCsv,
        SegmentsCsv,
        MineplanCsv
    }

    private string Filename;
    /// <summary>
    /// One entry per field of the map, in the same order as map.ColumnsLabels(): the input column's
    /// name, its zero-based position in the file and its inferred type. A position of -1 with the
    /// "&lt;drag &amp; drop&gt;" name marks a field nobody has mapped yet.
    /// </summary>
    public List<(string, int, GenericCsvColumnMappingsColumnType)> outputMappedColumns;
    /// <summary>
    /// One entry per prefix label of the map: the label and the prefix text the user has typed,
    /// seeded from map.PrefixValues().
    /// </summary>
    public List<(string, string)> outputColumnPrefix;
    /// <summary>
    /// Header name, zero-based column position and inferred type for each column of the first data
    /// row; InitialRead widens the type as later rows are read.
    /// </summary>
    public List<(string, int, GenericCsvColumnMappingsColumnType)> inputColumnHeaders;
    /// <summary>
    /// Raw fields of each sampled data row, split on commas, shown in the sample view and used when
    /// inferring types.
    /// </summary>
    public List<string[]> inputColumnSample;
    private ListView inputColumnsListview;
    private MultiColumnListView mappedColumnsListview;
    private MultiColumnListView prefixColumnsListview;
    private MultiColumnListView multiColumnSampleListView;
    /// <summary>
    /// Set after the first InitialiseCsvImportPanel call so the four host panels are looked up only
    /// once.
    /// </summary>
    private bool registerd;
    private GenericCsvColumnMappings map;
    private ALMAProgressHelper progressHelper;
    private Action<bool> callBack;
    private VisualElement outputPrefixMapPanel;
    private VisualElement outputColumnMapPanel;
    private VisualElement inputColumnsPanel;
    private VisualElement samplePanel;
    public int Completion { get; private set; }
    /// <summary>
    /// Empties the data lists and removes the children of any list view already built; the views
    /// are not detached from their panels.
    /// </summary>
    public void Cancel()
    {
        outputMappedColumns?.Clear();
        outputColumnPrefix?.Clear();
        inputColumnHeaders?.Clear();
        inputColumnSample?.Clear();
        multiColumnSampleListView?.Clear();
        prefixColumnsListview?.Clear();
        mappedColumnsListview?.Clear();
        inputColumnsListview?.Clear();
    }
    /// <summary>
    /// Only stores its arguments and creates empty lists; no file access happens until InitialRead.
    /// </summary>
    public CsvImportTable(string file, GenericCsvColumnMappings map, Action<bool> callBack, ALMAProgressHelper progress)
    {
        this.Filename = file;
        this.map = map;
        this.callBack = callBack;
        outputMappedColumns = new();
        outputColumnPrefix = new();
        inputColumnHeaders = new();
        inputColumnSample = new();
        progressHelper = progress;
    }


    /// <summary>
    /// Writes the name of the input column chosen for each field, in field order, into the map;
    /// unmapped fields pass the "&lt;drag &amp; drop&gt;" placeholder. The prefix map is only set
    /// when prefix rows exist, so a map with no prefix labels keeps its prefix map unchanged.
    /// </summary>
    public GenericCsvColumnMappings GetMap()
    {
        map.SetColumnMap(outputMappedColumns.Select(s=>s.Item1).ToArray());
        if (outputColumnPrefix.Count > 0)
        {
            map.SetPrefixMap(outputColumnPrefix.Select(s=>s.Item2).ToArray());
        }
        return map;
    }
    /// <summary>
    /// Reads the header line and up to 50 data rows. Any exception while opening or reading,
    /// including an index past the end of the header or of the first row's types, makes it return
    /// false; an empty file or a file with only a header returns true with no columns.
    /// </summary>
    public bool InitialRead()
    {
        try
        {


            bool first = true;
            bool sampleFirst = true;
            // The header is read at index 0, so rows at index 1 to 50 are data: at most 50 sample
            // rows.
            int maxRows = 50;

            string[] columnNames = new string[0];
            int index = 0;

            using (var sr = new StreamReader(Filename))
            {
                string line;
                while ((line = sr.ReadLine()) != null && index <= maxRows)
                {
                    if (first)
                    {
                        // Headers are split on a plain comma, with no handling of quoted fields.
                        columnNames = line.Split(',');
                        first = false;
                    }
                    else
                    {
                        string[] columns = line.Split(",");
                        inputColumnSample.Add(columns);
                        if (sampleFirst)
                        {
                            for (int i = 0; i < columns.Length; i++)
                            {
                                // The first data row fixes the column count and initial types; a
                                // header with fewer names than this row has fields throws here and
                                // the read returns false.
                                inputColumnHeaders.Add((columnNames[i], i, GetType(columns[i])));
                            }

                            sampleFirst = false;
                        }
                        else
                        {
                            // If a later row has more fields than the first data row,
                            // inputColumnHeaders[i] throws and the read fails. Shorter rows only
                            // update the columns they have, and are counted as lacking the others.
                            for (int i = 0; i < columns.Length; i++)
                            {
                                GenericCsvColumnMappingsColumnType type = GetType(columns[i]);
                                // When a later value parses as a different type, the column keeps
                                // whichever of the two compares higher in the enum's declared
                                // order, so a type can only move up that order across rows.
                                if (inputColumnHeaders[i].Item3 != type)
                                {
                                    if (type > inputColumnHeaders[i].Item3)
                                    {
                                        inputColumnHeaders[i] = (inputColumnHeaders[i].Item1, inputColumnHeaders[i].Item2, type);
                                    }

                                }
                                else
                                {
                                    // When the type agrees and is Integer, the column becomes
                                    // Double if the value appears in this column more than twice
                                    // among the rows read so far; the current row is already in
                                    // inputColumnSample, so a third "5" in a column switches it to
                                    // Double.
                                    if (type == GenericCsvColumnMappingsColumnType.Integer)
                                    {
                                        if (inputColumnSample.Select(s => s.ElementAtOrDefault(i)).Where(t => t == columns[i]).Count() > 2)
                                        {
                                            inputColumnHeaders[i] = (inputColumnHeaders[i].Item1, inputColumnHeaders[i].Item2, GenericCsvColumnMappingsColumnType.Double);
                                        }
                                    }
                                }
                            }
                        }

                    }

                    // Returning at index 50 stops after the 50th data row without reading another
                    // line.
                    if (index >= maxRows)
                    {
                        return true;
                    }
                    index++;

                }
            }
        }
        catch { return false; }
        return true;

    }

    /// <summary>
    /// Tries the parsers in a fixed order and returns the first that succeeds, so "true" is
    /// Boolean, "42" Integer, "2.5" or "3e2" Double, then a value DateTime accepts is Time, and
    /// anything else String.
    /// </summary>
    private static GenericCsvColumnMappingsColumnType GetType(string value)
    {
        var isBool = bool.TryParse(value, out bool result);
        if (isBool)
        {
            return GenericCsvColumnMappingsColumnType.Boolean;
        }
        // Integer and Double parsing use the invariant culture, so the decimal separator is always
        // a period whatever the machine's locale.
        var isInt = int.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out int iresult);
        if (isInt)
        {
            return GenericCsvColumnMappingsColumnType.Integer;
        }
        var isDouble = double.TryParse(value, System.Globalization.NumberStyles.AllowExponent | System.Globalization.NumberStyles.AllowThousands | System.Globalization.NumberStyles.AllowDecimalPoint | System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out double dresult);
        if (isDouble)
        {
            return GenericCsvColumnMappingsColumnType.Double;
        }
        // DateTime.TryParse here uses the current culture, unlike the numeric checks above.
        var isDate = DateTime.TryParse(value, out DateTime dtResult);
        if (isDate)
        {
            return GenericCsvColumnMappingsColumnType.Time;
        }
        return GenericCsvColumnMappingsColumnType.String;
    }
    /// <summary>
    /// Must run after InitialRead, since the view built at the end creates its sample columns from
    /// inputColumnHeaders as they stand at that moment.
    /// </summary>
    public void InitialiseCsvImportPanel(VisualElement root)
    {
        this.root = root;

        // The named panels are queried from the root passed on the first call only; later calls
        // reuse them even if a different root is given.
        if (!registerd)
        {
            registerd = true;

            outputPrefixMapPanel = root.Q<VisualElement>("outputPrefixListview");
            outputColumnMapPanel = root.Q<VisualElement>("outputColumnListview");
            inputColumnsPanel = root.Q<VisualElement>("inputListview");
            samplePanel = root.Q<VisualElement>("listViewSample");
        }


        // Replaces the list with one unmapped placeholder per field; SetupCsvImportListView then
        // binds the mapping view to this new list.
        outputMappedColumns = map.ColumnsLabels().Select(s => ("<drag & drop>", -1, GenericCsvColumnMappingsColumnType.String)).ToList();

        var prefixLen = map.PrefixLabels().Length;

        // With no prefix labels the prefix panel is hidden, though the empty prefix view is still
        // built and added to it.
        if (prefixLen == 0)
        {
            outputPrefixMapPanel.style.display = DisplayStyle.None;
        }
        else
        {
            for (int i = 0; i < prefixLen; i++)
            {
                // Rows are appended, not replaced, so the list must be empty beforehand for each
                // label to appear once.
                outputColumnPrefix.Add((map.PrefixLabels()[i], map.PrefixValues()[i]));
            }
        }
        SetupCsvImportListView(root);

    }

    /// <summary>
    /// Expects the host panels found by InitialiseCsvImportPanel; each call builds four new views
    /// and adds them to those panels.
    /// </summary>
    public void SetupCsvImportListView(VisualElement root)
    {
        inputColumnsListview = new ListView();
        inputColumnsListview.bindingPath = nameof(inputColumnHeaders);
        inputColumnsListview.headerTitle = "Columns Available";
        inputColumnsListview.virtualizationMethod = CollectionVirtualizationMethod.FixedHeight;

        inputColumnsListview.style.width = Length.Percent(100);
        inputColumnsListview.style.flexGrow = 1.0f;

        inputColumnsListview.makeItem += () => new Label();
        // Each input column is drawn as a label whose style class follows its inferred type, the
        // same class names the other views use.
        inputColumnsListview.bindItem += (e, i) =>
        {
            Label cb = (e as Label);
            cb.text = inputColumnHeaders[i].Item1;
            cb.ClearClassList();
            cb.AddToClassList("almaCell");
            if (inputColumnHeaders[i].Item3 == GenericCsvColumnMappingsColumnType.Boolean)
            {
                cb.AddToClassList("almaBoolCell");
            }
            else if (inputColumnHeaders[i].Item3 == GenericCsvColumnMappingsColumnType.Double)
            {
                cb.AddToClassList("almaDblCell");
            }
            else if (inputColumnHeaders[i].Item3 == GenericCsvColumnMappingsColumnType.Integer)
            {
                cb.AddToClassList("almaIntCell");
            }
            else if (inputColumnHeaders[i].Item3 == GenericCsvColumnMappingsColumnType.Time)
            {
                cb.AddToClassList("almaDateCell");
            }
            else if (inputColumnHeaders[i].Item3 == GenericCsvColumnMappingsColumnType.String)
            {
                cb.AddToClassList("almaStrCell");
            }
        };
        inputColumnsListview.canStartDrag += e => { return true; };
        // Dragging starts from the input list, and the drop handlers read the dragged column from
        // this list's selected index.
        inputColumnsListview.setupDragAndDrop += e => InputColumnsListview_setupDragAndDrop(e);


        inputColumnsListview.itemsSource = inputColumnHeaders;


        mappedColumnsListview = new MultiColumnListView();
        mappedColumnsListview.style.width = Length.Percent(100);
        mappedColumnsListview.style.flexGrow = 1.0f;


        // Key column: the field's label, styled by the type the map expects for that field.
        mappedColumnsListview.columns.Add(new()
        {
            bindingPath = "Name",
            title = "Key",
            minWidth = 100,
            stretchable = true,
            makeCell = () => new Label(),
            bindCell = (e, i) =>
            {
                var cb = (e as Label);
                cb.text = map.ColumnsLabels()[i];
                cb.ClearClassList();
                cb.AddToClassList("almaCell");
                var type = map.GetColumnMapTypes()[i];
                if (type == GenericCsvColumnMappingsColumnType.Boolean)
                {
                    cb.AddToClassList("almaBoolCell");
                }
                else if (type == GenericCsvColumnMappingsColumnType.Double)
                {
                    cb.AddToClassList("almaDblCell");
                }
                else if (type == GenericCsvColumnMappingsColumnType.Integer)
                {
                    cb.AddToClassList("almaIntCell");
                }
                else if (type == GenericCsvColumnMappingsColumnType.Time)
                {
                    cb.AddToClassList("almaDateCell");
                }
                else if (type == GenericCsvColumnMappingsColumnType.String)
                {
                    cb.AddToClassList("almaStrCell");
                }
            }
        });
        // Shows the mapped input column's name, but styles it by the field's expected type rather
        // than the input's inferred type.
        mappedColumnsListview.columns.Add(new()
        {
            title = "Column",
            minWidth = 100,
            stretchable = true,
            makeCell = () => new Label(),
            bindCell = (e, i) =>
            {
                var cb = (e as Label);
                cb.text = outputMappedColumns[i].Item1;
                cb.ClearClassList();
                cb.AddToClassList("almaCell");
                var type = map.GetColumnMapTypes()[i];
                if (type == GenericCsvColumnMappingsColumnType.Boolean)
                {
                    cb.AddToClassList("almaBoolCell");
                }
                else if (type == GenericCsvColumnMappingsColumnType.Double)
                {
                    cb.AddToClassList("almaDblCell");
                }
                else if (type == GenericCsvColumnMappingsColumnType.Integer)
                {
                    cb.AddToClassList("almaIntCell");
                }
                else if (type == GenericCsvColumnMappingsColumnType.Time)
                {
                    cb.AddToClassList("almaDateCell");
                }
                else if (type == GenericCsvColumnMappingsColumnType.String)
                {
                    cb.AddToClassList("almaStrCell");
                }
            }
        });
        mappedColumnsListview.columns.Add(new()
        {
            title = "",
            minWidth = 50,
            stretchable = false,
            makeCell = () => new VisualElement(),
            bindCell = (e, i) =>
            {
                // Validity icon: an unmapped field is always marked invalid.
                if (outputMappedColumns[i].Item2 < 0)
                {
                    e.RemoveFromClassList("almaMappingValid");
                    e.AddToClassList("almaMappingInvalid");
                    return;
                }
                var mappedType = map.GetColumnMapTypes()[i];
                var inputType = outputMappedColumns[i].Item3;
                // A mapped field is marked invalid only when it expects Double and the input is
                // neither Double nor Integer; other type differences, such as any input on a
                // String field, show as valid.
                if (mappedType != inputType
                    && mappedType == GenericCsvColumnMappingsColumnType.Double && inputType != GenericCsvColumnMappingsColumnType.Integer)
                {
                    e.RemoveFromClassList("almaMappingValid");
                    e.AddToClassList("almaMappingInvalid");
                    return;
                }
                e.RemoveFromClassList("almaMappingInvalid");
                e.AddToClassList("almaMappingValid");
            }
        });

        // Both drag handlers apply the same type rule, so the cursor shown during the drag matches
        // what the drop will accept.
        mappedColumnsListview.dragAndDropUpdate += e => { return MappedColumnsListview_dragAndDropUpdate(e); };
        mappedColumnsListview.handleDrop += e => MappedColumnsListview_handleDrop(e);

        mappedColumnsListview.itemsSource = outputMappedColumns;

        prefixColumnsListview = new();
        prefixColumnsListview.selectionType = SelectionType.None;
        prefixColumnsListview.style.width = Length.Percent(100);
        prefixColumnsListview.style.flexGrow = 1.0f;

        prefixColumnsListview.columns.Add(new()
        {

            bindingPath = "Name",
            title = "Key",
            minWidth = 100,
            stretchable = true,
            makeCell = () => new Label(),
            bindCell = (e, i) =>
            {
                Label cb = (e as Label);
                cb.text = outputColumnPrefix[i].Item1;
                cb.ClearClassList();
                cb.AddToClassList("almaCell");
                cb.AddToClassList("almaBoolCell");
            }
        });
        // Prefix column: an editable text field per prefix row.
        prefixColumnsListview.columns.Add(new()
        {
            title = "Prefix",
            minWidth = 100,
            stretchable = false,
            makeCell = () => new TextField(),
            bindCell = (e, i) =>
            {
                TextField cb = (e as TextField);
                int capturedIndex = i;

                // Cells are reused for different rows, so the handler stored in userData on the
                // last bind is removed first; without this, editing a reused field would also
                // write to the row it showed before.
                var previousCallback = cb.userData as EventCallback<ChangeEvent<string>>;

                if (previousCallback != null)
                {
                    cb.UnregisterValueChangedCallback(previousCallback);
                }


                // Setting the value without notification keeps binding from firing
                // TextFieldChanged.
                cb.SetValueWithoutNotify(outputColumnPrefix[capturedIndex].Item2);

                cb.ClearClassList();
                cb.AddToClassList("almaCell");
                cb.AddToClassList("almaTextField");

                // The row index is captured per bind, so each registered handler writes to the row
                // the cell currently shows.
                var txtFieldCall = new EventCallback<ChangeEvent<string>>(evt =>
                {
                    TextFieldChanged(capturedIndex, evt);
                });

                cb.RegisterCallback<ChangeEvent<string>>(txtFieldCall, TrickleDown.NoTrickleDown);
                cb.userData = txtFieldCall;

            }
        });
        // The element is named "validityIcon" so TextFieldChanged can find it inside a row and
        // update it without rebinding the whole view.
        prefixColumnsListview.columns.Add(new()
        {
            title = "",
            minWidth = 50,
            stretchable = false,
            makeCell = () => new VisualElement() { name = "validityIcon" },
            bindCell = (e, i) =>
            {
                if (IsValidPrefixMapping(i))
                {
                    e.RemoveFromClassList("almaMappingInvalid");
                    e.AddToClassList("almaMappingValid");
                }
                else
                {
                    e.RemoveFromClassList("almaMappingValid");
                    e.AddToClassList("almaMappingInvalid");
                }
            }
        });

        prefixColumnsListview.itemsSource = outputColumnPrefix;

        multiColumnSampleListView = new MultiColumnListView();


        multiColumnSampleListView.bindingPath = nameof(inputColumnSample);
        multiColumnSampleListView.showBoundCollectionSize = false;
        multiColumnSampleListView.virtualizationMethod = CollectionVirtualizationMethod.FixedHeight;

        multiColumnSampleListView.style.width = Length.Percent(100);
        multiColumnSampleListView.style.flexGrow = 1.0f;
        multiColumnSampleListView.selectionType = SelectionType.None;

        // One sample column per input header, built once here; headers added later do not get a
        // column until the view is built again.
        var colIndex = 0;
        foreach (var col in inputColumnHeaders)
        {
            var currentIndex = colIndex;
            multiColumnSampleListView.columns.Add(new()
            {
                bindingPath = col.Item1,
                title = col.Item1,
                minWidth = 75,
                stretchable = true,
                makeCell = () => new Label(),
                bindCell = (e, i) =>
                {
                    var cb = (e as Label);
                    // The captured column index is stored in userData and read back through the
                    // pattern match.
                    cb.userData = currentIndex;
                    if (cb.userData is int index)
                    {
                        // A sampled row shorter than the header-derived column count shows its
                        // missing fields blank.
                        cb.text = inputColumnSample[i].ElementAtOrDefault(index);
                        cb.ClearClassList();
                        cb.AddToClassList("almaCell");
                        if (inputColumnHeaders[index].Item3 == GenericCsvColumnMappingsColumnType.Boolean)
                        {
                            cb.AddToClassList("almaBoolCell");
                        }
                        else if (inputColumnHeaders[index].Item3 == GenericCsvColumnMappingsColumnType.Double)
                        {
                            cb.AddToClassList("almaDblCell");
                        }
                        else if (inputColumnHeaders[index].Item3 == GenericCsvColumnMappingsColumnType.Integer)
                        {
                            cb.AddToClassList("almaIntCell");
                        }
                        else if (inputColumnHeaders[index].Item3 == GenericCsvColumnMappingsColumnType.Time)
                        {
                            cb.AddToClassList("almaDateCell");
                        }
                        else if (inputColumnHeaders[index].Item3 == GenericCsvColumnMappingsColumnType.String)
                        {
                            cb.AddToClassList("almaStrCell");
                        }

                    }
                }
            });
            colIndex++;
        }
        multiColumnSampleListView.itemsSource = inputColumnSample;
        // Rebuild makes the view draw the sample columns added above.
        multiColumnSampleListView.Rebuild();


        // The views go into panels that are part of the root given to InitialiseCsvImportPanel.
        outputPrefixMapPanel.Add(prefixColumnsListview);
        outputColumnMapPanel.Add(mappedColumnsListview);
        inputColumnsPanel.Add(inputColumnsListview);
        samplePanel.Add(multiColumnSampleListView);
    }

    /// <summary>
    /// Accepts a drop when the target is a real field and the type rule allows it, then moves the
    /// input column there, refreshes the mapping view and reports validity through the callback.
    /// </summary>
    private DragVisualMode MappedColumnsListview_handleDrop(HandleDragAndDropArgs arg)
    {
        // The dragged column is taken to be the input list's current selection, not read from the
        // drag arguments.
        int selectedInput = inputColumnsListview.selectedIndex;
        var inputTuple = inputColumnHeaders[selectedInput];

        int output = arg.insertAtIndex;
        // A drop past the field list is refused, as the drag update refuses it.
        if (output < 0 || output >= map.GetColumnMapTypes().Length)
            return DragVisualMode.Rejected;

        // A drop is accepted when the types match exactly, when the target field is String or
        // Time, which take any input type, or when an Integer column goes on a Double field. The
        // same rule is checked in the drag update so the drop cursor agrees with the result.
        if (map.GetColumnMapTypes()[output] == inputTuple.Item3
            || map.GetColumnMapTypes()[output] == GenericCsvColumnMappingsColumnType.String
            || map.GetColumnMapTypes()[output] == GenericCsvColumnMappingsColumnType.Time
            || map.GetColumnMapTypes()[output] == GenericCsvColumnMappingsColumnType.Double && inputTuple.Item3 == GenericCsvColumnMappingsColumnType.Integer)

        {
            // Any field already holding this input column is reset to the placeholder, so one
            // input column maps to at most one field; moving column 3 from field 1 to field 4
            // leaves field 1 unmapped.
            for (int i = 0, cnt = outputMappedColumns.Count; i < cnt; i++)
            {
                if (outputMappedColumns[i].Item2 == inputTuple.Item2)
                {
                    outputMappedColumns[i] = ("<drag & drop>", -1, GenericCsvColumnMappingsColumnType.String);
                }
            }
            // The whole tuple is copied, so the field keeps the input's name, position and
            // inferred type.
            outputMappedColumns[output] = inputTuple;
            mappedColumnsListview.RefreshItems();
            Validate();
            return DragVisualMode.Move;
        }

        return DragVisualMode.Rejected;
    }


    /// <summary>
    /// Runs while dragging over the mapping view: when the drop would be accepted, it selects the
    /// target row to highlight it and shows the move cursor, else the rejected cursor.
    /// </summary>
    private DragVisualMode MappedColumnsListview_dragAndDropUpdate(HandleDragAndDropArgs arg)
    {

        int selectedInput = inputColumnsListview.selectedIndex;
        var inputTuple = inputColumnHeaders[selectedInput];

        int output = arg.insertAtIndex;
        if (output >= 0 && output < map.GetColumnMapTypes().Length)
        {
            if (map.GetColumnMapTypes()[output] == inputTuple.Item3
                || map.GetColumnMapTypes()[output] == GenericCsvColumnMappingsColumnType.String
                || map.GetColumnMapTypes()[output] == GenericCsvColumnMappingsColumnType.Time
                || map.GetColumnMapTypes()[output] == GenericCsvColumnMappingsColumnType.Double && inputTuple.Item3 == GenericCsvColumnMappingsColumnType.Integer)
            {
                mappedColumnsListview.SetSelection(output);
                return DragVisualMode.Move;
            }
        }
        return DragVisualMode.Rejected;
    }


    private StartDragArgs InputColumnsListview_setupDragAndDrop(SetupDragAndDropArgs arg)
    {
        //This hijacks the dragging functionality in the underlying listview
        return new StartDragArgs("-->", DragVisualMode.Move);

    }
    /// <summary>
    /// Reports the result of IsValid to the owner after each accepted drop; prefix edits do not
    /// call it.
    /// </summary>
    private void Validate()
    {
        callBack(IsValid());
    }

    /// <summary>
    /// True only when every field has an input column; prefix rows play no part, and a map with no
    /// fields counts as valid.
    /// </summary>
    private bool IsValid()
    {
        foreach (var key in outputMappedColumns)
        {
            if (key.Item2 < 0)
            {
                //If any of the keys are missing return false
                return false;
            }

        }
        return true;
    }
    /// <summary>
    /// Stores the edited prefix and, when its validity changes, updates that row's icon directly
    /// instead of refreshing the view.
    /// </summary>
    private void TextFieldChanged(int capturedIndex, ChangeEvent<string> evt)
    {
        // The tuple is a value copy, so changing Item2 leaves the list unchanged until it is
        // written back.
        var prefixEntry = outputColumnPrefix[capturedIndex];
        prefixEntry.Item2 = evt.newValue;

        // Evaluated before the write-back, so it sees the old prefix; the call after the
        // write-back sees the new one.
        bool prev = IsValidPrefixMapping(capturedIndex);

        outputColumnPrefix[capturedIndex] = prefixEntry;

        bool next = IsValidPrefixMapping(capturedIndex);

        if (prev != next)
        {

            // A row with no element found is left alone; its icon is set again by the validity
            // column's bind when the row is next drawn.
            var element = prefixColumnsListview.GetRootElementForIndex(capturedIndex);


            if (element == null) return;

            {
                var validityIcon = element.Q<VisualElement>("validityIcon");

                if (validityIcon == null) return;

                if (next)
                {
                    validityIcon.RemoveFromClassList("almaMappingInvalid");
                    validityIcon.AddToClassList("almaMappingValid");
                }
                else
                {
                    validityIcon.RemoveFromClassList("almaMappingValid");
                    validityIcon.AddToClassList("almaMappingInvalid");
                }

            }


        }
    }

    /// <summary>
    /// Validates a prefix is correctly associated with a cell value
    /// </summary>
    /// <param name="index"></param>
    /// <returns> True if the prefix has a match with the column</returns>
    private bool IsValidPrefixMapping(int index)
    {
        var prefixInput = outputColumnPrefix[index].Item2;
        // An empty prefix matches nothing; otherwise the prefix must start at least one input
        // header name, ignoring case, so "ore" matches "Ore_Grade" but not "HighOre".
        var matchCount = prefixInput == "" ? 0 : inputColumnHeaders.Where(s => s.Item1.StartsWith(prefixInput, StringComparison.OrdinalIgnoreCase)).Count();

        if (matchCount == 0)
        {
            return false;
        }
        return true;

    }
}
