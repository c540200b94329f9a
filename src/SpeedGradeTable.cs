/*
 * Backs an editable list of speed-by-grade points with a ListView, holding one SpeedGradeClass row
 * for each point copied from the source table. SetupTable must run before any button handler,
 * Insert or RemoveAt, since they all use the ListView it creates. It wires the add, remove, sort,
 * copy and paste buttons once and rebuilds the list view on each call. GetObject turns the current
 * rows back into a new points object, which IsValid checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALMACore.Equipment;
using ALMACore.UiHelper;
using UnityEngine;
using UnityEngine.UIElements;

//This is a class for data binding with speed table for rimpull speed method
public class SpeedGradeTable : IValidator
{
    public SpeedByGradePoints table;
    private ListView listView;
    public List<SpeedGradeClass> list = new();
    public string Label;
    /// <summary>
    /// Set once the toolbar buttons are wired, so repeated SetupTable calls do not attach the
    /// handlers again.
    /// </summary>
    private bool registered;
    private readonly string pathToSpeedGradeVisualTreeAsset = "UI/Main/MainBottom/EquipmentTab/Editor/SpeedGradeTab/SpeedGrade";


    public SpeedGradeTable(SpeedByGradePoints table, bool isLoaded)
    {
        this.table = table;
        list.AddRange(table.GetPoints()
            .Select(s => new SpeedGradeClass(s)));
        Label = isLoaded ? "Loaded" : "Empty";
    }

    public SpeedByGradePoints GetObject()
    {
        SpeedByGradePoints speedByGradePoints = new SpeedByGradePoints();
        speedByGradePoints.SetPoints(list.Select(s => s.Data).ToArray());
        return speedByGradePoints;
    }

    public (bool, string) IsValid()
    {
        return GetObject().IsValid();
    }

    public ListView SetupTable(VisualElement root)
    {
        if (!registered)
        {
            Button addBut = root.Q<Button>("add");
            Button rmBut = root.Q<Button>("remove");

            addBut.clicked += AddBut_clicked;
            rmBut.clicked += RemoveBut_clicked;

            Button sortBut = root.Q<Button>("sort");
            Button copyBut = root.Q<Button>("copy");
            Button pasteBut = root.Q<Button>("paste");

            sortBut.clicked += SortBut_clicked;
            copyBut.clicked += CopyBut_clicked;
            pasteBut.clicked += PasteBut_clicked;
            registered = true;
        }


        VisualTreeAsset template = Resources.Load<VisualTreeAsset>(pathToSpeedGradeVisualTreeAsset);
        Action<VisualElement, int> bindItem = (e, i) => { BindItem(e, i); };
        Func<VisualElement> makeItem = (() =>
        {
            TemplateContainer templateContainer = template.CloneTree();
            DoubleField speedField = templateContainer.Q<DoubleField>("SpeedField");
            DoubleField keyValueField = templateContainer.Q<DoubleField>("KeyValueField");

            // Focusing either field selects the row whose index BindItem stored in userData, so
            // Add and Remove act on the row being edited rather than an earlier selection.
            speedField.RegisterCallback<FocusEvent>(delegate(FocusEvent evt)
            {
                ListView view = templateContainer.GetFirstAncestorOfType<ListView>();
                if (view != null)
                {
                    int index = (int)templateContainer.userData;
                    view.selectedIndex = index;
                }
            });
            keyValueField.RegisterCallback<FocusEvent>(delegate(FocusEvent evt)
            {
                ListView view = templateContainer.GetFirstAncestorOfType<ListView>();
                if (view != null)
                {
                    int index = (int)templateContainer.userData;
                    view.selectedIndex = index;
                }
            });
            speedField.formatString = "0.0#";
            keyValueField.formatString = "##0.0#";
            return templateContainer;
        });


        ListView listView = new ListView
        {
            virtualizationMethod = CollectionVirtualizationMethod.DynamicHeight,
            itemsSource = list,
            makeItem = makeItem,
            bindItem = bindItem
        };
        // Any ListView already in root is removed, so repeated setup leaves a single list bound to
        // the current rows.
        ListView oldListView = root.Q<ListView>();

        if (oldListView != null)
        {
            root.Remove(oldListView);
        }

        root.Add(listView);
        this.listView = listView;
        return listView;
    }

    /// <summary>
    /// Each row is emitted as [KeyValue, Speed], the same column order PasteBut_clicked reads back,
    /// so a copy followed by a paste restores the rows.
    /// </summary>
    public List<double[]> GetData()
    {
        List<double[]> data = new List<double[]>();
        foreach (SpeedGradeClass d in list)
        {
            data.Add(new[] { d.KeyValue, d.Speed });
        }

        return data;
    }

    private void PasteBut_clicked()
    {
        List<List<double>> data = MainUI.HandleClipboardPaste();
        // Paste replaces all rows; a clipboard line with fewer than two numbers becomes a default
        // row instead of being skipped, so the row count matches the line count.
        list.Clear();
        foreach (List<double> d in data)
        {
            if (d.Count < 2)
                list.Add(new SpeedGradeClass());
            else
                list.Add(new SpeedGradeClass { KeyValue = d[0], Speed = d[1] });
        }

        listView.RefreshItems();
    }

    private void CopyBut_clicked()
    {
        MainUI.HandleClipboardCopy(GetData());
    }

    private void SortBut_clicked()
    {
        list.Sort((x, y) => x.KeyValue.CompareTo(y.KeyValue));
        listView.RefreshItems();
    }

    private void BindItem(VisualElement element, int index)
    {
        // The index stored here is what the focus callbacks read to select this row.
        element.userData = index;
        element.dataSource = list[index];
    }


    private void RemoveBut_clicked()
    {
        if (listView.selectedIndex >= 0)
        {
            RemoveAt(listView.selectedIndex);
            if (listView != null)
            {
                listView.RefreshItems();
            }
        }
    }

    public void Insert(int index, SpeedByValue data)
    {
        // Only a non-empty list with an index from 0 to Count inserts in place and moves the
        // selection to the new row; otherwise the row is appended and the selection is left as it
        // was.
        if (index >= 0 && list.Count > 0 && index <= list.Count)
        {
            list.Insert(index, new SpeedGradeClass(data));
            listView.selectedIndex = index;
        }
        else
        {
            list.Add(new SpeedGradeClass(data));
        }
    }

    public void RemoveAt(int index)
    {
        // Out-of-range indices are ignored. After removal the selection moves up one and is
        // clamped at 0, so removing row 0 while it is selected leaves row 0 selected.
        if (list.Count == 0 || index < 0 || index >= list.Count)
            return;
        list.RemoveAt(index);
        listView.selectedIndex--;
        if (listView.selectedIndex < 0)
        {
            listView.selectedIndex = 0;
        }
    }

    private void AddBut_clicked()
    {
        // With row 1 of 3 selected, the new zero row is inserted at 2 and selected; with nothing
        // selected it goes to the end.
        if (listView.selectedIndex >= 0)
        {
            Insert(listView.selectedIndex + 1, new SpeedByValue(0, 0));
        }
        else
        {
            Insert(list.Count, new SpeedByValue(0, 0));
        }

        if (listView != null)
        {
            listView.RefreshItems();
        }
    }
}
