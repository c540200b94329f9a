/*
 * Edits a speed-by-deflection-angle table as rows shown in a UI Toolkit ListView. The constructor
 * copies the table's points into list, the buttons wired by SetupTable add, remove, sort, copy and
 * paste rows, and GetObject turns the rows back into a new SpeedByDeflectionAnglePoints. The
 * handlers, and Insert when it inserts, read or set the ListView that SetupTable stores, so
 * SetupTable must run first. The add, remove, sort and paste handlers refresh the view after
 * changing list.
 */
using ALMACore.Equipment;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UIElements;

public class SpeedDeflectionTable : ALMACore.UiHelper.IValidator
{
    public SpeedByDeflectionAnglePoints table;
    public List<SpeedDeflectionClass> list = new List<SpeedDeflectionClass>();

    private string pathToSpeedDeflectionVisualTreeAsset = "UI/Main/MainBottom/EquipmentTab/Editor/SpeedDeflectionTab/SpeedDeflection";
    private ListView listView;
    public string Label;
    /// <summary>
    /// Set after the first SetupTable, so later calls do not attach the button handlers again,
    /// which would run each click more than once.
    /// </summary>
    private bool registered = false;

    public SpeedDeflectionTable(SpeedByDeflectionAnglePoints table, bool isLoaded)
    {
        this.table = table;
        // Each point becomes a row with its speed scaled up by 3.6 for display.
        this.list.AddRange(table.GetPoints().Select(s => new SpeedDeflectionClass(s)));
        this.Label = isLoaded ? "Loaded" : "Empty";
    }

    /// <summary>
    /// Builds a new points object from the current rows; Data divides each speed back by 3.6, so
    /// unsaved edits are included.
    /// </summary>
    public SpeedByDeflectionAnglePoints GetObject()
    {
        SpeedByDeflectionAnglePoints speedByDeflectionAnglePoints = new SpeedByDeflectionAnglePoints();
        speedByDeflectionAnglePoints.SetPoints(list.Select(s => s.Data).ToArray());
        return speedByDeflectionAnglePoints;
    }

    public (bool valid, string message) IsValid()
    {
        return GetObject().IsValid();
    }



    public ListView SetupTable(VisualElement root)
    {
        if (!registered)
        {
            Button addBut = root.Q<Button>("add");
            Button removeBut = root.Q<Button>("remove");
            removeBut.clicked += RemoveBut_clicked;
            addBut.clicked += AddBut_clicked;


            Button sortBut = root.Q<Button>("sort");
            Button copyBut = root.Q<Button>("copy");
            Button pasteBut = root.Q<Button>("paste");
            sortBut.clicked += SortBut_clicked;
            copyBut.clicked += CopyBut_clicked;
            pasteBut.clicked += PasteBut_clicked;

            registered = true;
        }


        // The row template is loaded on each call, and MakeItem clones it for every row the
        // ListView creates.
        VisualTreeAsset template = UnityEngine.Resources.Load<VisualTreeAsset>(pathToSpeedDeflectionVisualTreeAsset);


        void BindItem(VisualElement e, int i) => BindItemEvent(e, i);

        VisualElement MakeItem()
        {
            var row = template.CloneTree();

            var speedField = row.Q<DoubleField>("SpeedField");
            var keyValueField = row.Q<DoubleField>("KeyValueField");

            // Focusing either field selects this row, so remove and add act on the row being
            // edited; userData holds the index BindItemEvent stored.
            keyValueField.RegisterCallback<FocusEvent>(evt =>
            {
                var parent = row.GetFirstAncestorOfType<ListView>();
                if (parent != null)
                {
                    int index = (int)row.userData;
                    parent.selectedIndex = index;
                }
            }, TrickleDown.TrickleDown);

            speedField.RegisterCallback<FocusEvent>(evt =>
            {
                var parent = row.GetFirstAncestorOfType<ListView>();
                if (parent != null)
                {
                    int index = (int)row.userData;
                    parent.selectedIndex = index;
                }
            }, TrickleDown.TrickleDown);

            speedField.formatString = "0.0#";
            keyValueField.formatString = "##0.0#";

            return row;
        }

        ListView deflectionListView = new ListView()
        {
            virtualizationMethod = CollectionVirtualizationMethod.DynamicHeight,
            itemsSource = list,
            makeItem = MakeItem,
            bindItem = BindItem,
        };

        // Replaces a ListView left from an earlier call so the root holds only one.
        var oldListView = root.Q<ListView>();
        if (oldListView != null)
        {
            root.Remove(oldListView);
        }
        root.Add(deflectionListView);
        this.listView = deflectionListView;
        return deflectionListView;
    }

    public List<double[]> GetData()
    {
        List<double[]> rows = new List<double[]>();
        foreach (var item in list)
        {
            // Columns are key value then speed, the order PasteBut_clicked reads, so copied rows
            // paste back unchanged.
            rows.Add(new[] { item.KeyValue, item.Speed });
        }
        return rows;
    }


    private void PasteBut_clicked()
    {
        var clipboardRows = MainUI.HandleClipboardPaste();

        // Pasting replaces every row; a clipboard row with fewer than two values becomes a zero
        // row, extra values are ignored, and values are stored as shown, without the 3.6 scaling.
        list.Clear();
        foreach (var item in clipboardRows)
        {
            if (item.Count < 2)
                list.Add(new SpeedDeflectionClass());
            else
            {
                list.Add(new SpeedDeflectionClass()
                {
                    KeyValue = item[0],
                    Speed = item[1]
                });
            }
        }
        listView.RefreshItems();
    }

    private void CopyBut_clicked()
    {
        MainUI.HandleClipboardCopy(GetData());
    }

    private void SortBut_clicked()
    {
        // Ascending by key value only; speed does not affect the order.
        list.Sort((x, y) => x.KeyValue.CompareTo(y.KeyValue));
        listView.RefreshItems();
    }

    private void BindItemEvent(VisualElement element, int index)
    {
        element.dataSource = list[index];
        element.userData = index;
    }

    private void RemoveBut_clicked()
    {
        if (listView.selectedIndex >= 0)
        {
            RemoveAt(listView.selectedIndex);
            if (listView != null)
                listView.RefreshItems();
        }
    }

    private void AddBut_clicked()
    {
        // With a row selected the new zero row goes just below it, otherwise at the end.
        if (listView.selectedIndex >= 0)
        {
            Insert(listView.selectedIndex + 1, new SpeedByValue(0, 0));
        }
        else
        {
            Insert(list.Count, new SpeedByValue(0, 0));
        }

        if (listView != null)
            listView.RefreshItems();
    }


    public void Insert(int index, SpeedByValue data)
    {
        // Inserts and selects the new row when the list is not empty and index is 0 to Count;
        // otherwise it appends without changing the selection. For example, with three rows and
        // row 1 selected, AddBut_clicked calls Insert(2, ...) and row 2 becomes selected.
        if (index >= 0 && list.Count > 0 && index <= list.Count)
        {
            list.Insert(index, new SpeedDeflectionClass(data));
            this.listView.selectedIndex = index;
        }
        else
        {
            list.Add(new SpeedDeflectionClass(data));
        }
    }

    public void RemoveAt(int index)
    {
        if (list.Count == 0 || index < 0 || index >= list.Count)
        {
            return;
        }

        list.RemoveAt(index);
        // Selection moves to the previous row; removing row 0 takes it to -1, which is then
        // clamped to 0.
        this.listView.selectedIndex--;
        if (listView.selectedIndex < 0)
        {
            listView.selectedIndex = 0;
        }
    }
}
