/*
 * Edits an energy consumption curve as a list of load factor and energy rows. LoadFactorEnrgyClass
 * holds one row in display units and converts to and from EnergyByLoadFactor. FuelTable keeps a
 * list of these rows, built from an EnergyConsumption, and shows them in a ListView cloned from a
 * UXML template. The add, remove, sort, copy and paste buttons change the list and then refresh
 * the view, and GetObject turns the rows back into a new EnergyConsumption, which IsValid checks.
 * InitialiseFuelPanel has to run before the button handlers, Insert or RemoveAt, since they set
 * the list view's selection.
 */
using System;
using System.Linq;
using ALMACore.Equipment;
using ALMACore.UiHelper;
using UnityEngine.UIElements;

/// <summary>
/// Row model for one point. LoadFactor is stored multiplied by scalar, so 0.75 from
/// EnergyByLoadFactor is held as 75, and Data divides it back to 0.75.
/// </summary>
public class LoadFactorEnrgyClass : System.IComparable<LoadFactorEnrgyClass>
{
    public double LoadFactor = 0;
    public double Energy = 0;

    private double scalar = 100;

    /// <summary>
    /// Leaves both values at 0. It is used for pasted rows, whose values are taken as already
    /// scaled.
    /// </summary>
    public LoadFactorEnrgyClass() { }
    public LoadFactorEnrgyClass(EnergyByLoadFactor dataFromAlma) 
    {
        LoadFactor = dataFromAlma.LoadFactor * scalar;
        Energy = dataFromAlma.Energy;
    }

    public EnergyByLoadFactor Data => new EnergyByLoadFactor(LoadFactor / scalar, Energy);

    /// <summary>
    /// Sorts by LoadFactor ascending, then by Energy descending on ties. For rows (50, 2) and (50,
    /// 3), LoadFactor compares equal, 2.CompareTo(3) is -1, negated to 1, so (50, 3) comes first.
    /// </summary>
    public int CompareTo(LoadFactorEnrgyClass other)
    {
        int order = LoadFactor.CompareTo(other.LoadFactor);
        if (order == 0)
        {
            order = -Energy.CompareTo(other.Energy); //minus for its descending order
        }
        return order;
    }
}

public class FuelTable : IValidator
{
    public EnergyConsumption table;

    ListView listView;

    public System.Collections.Generic.List<LoadFactorEnrgyClass> list = new System.Collections.Generic.List<LoadFactorEnrgyClass>();

    private string pathToLoadFactorFuelVisualTreeAsset = "UI/Main/MainBottom/EquipmentTab/Editor/RimpullRetardTab/Rimpull/FuelTable/LoadFactorFuel";

    /// <summary>
    /// Index of the row this fuel table sits in within an enclosing ListView; focusing the fuel
    /// list selects that row. It stays -1 until InitialiseFuelPanel sets it.
    /// </summary>
    private int parentListIndex = -1;
    /// <summary>
    /// When the list has rows and index is at most Count, this inserts at index and selects the new
    /// row. On an empty list, or past the end, the row is appended and the selection is left alone.
    /// With 3 rows and row 1 selected, Add calls Insert(2, ...), which places and selects the new
    /// row at 2.
    /// </summary>
    public void Insert(int index, EnergyByLoadFactor data)
    {
        if (list.Count > 0 && index <= list.Count)
        {
            list.Insert(index, new LoadFactorEnrgyClass(data));
            listView.selectedIndex = index;
        }
        else
        {
            list.Add(new LoadFactorEnrgyClass(data));
        }
    }

    /// <summary>
    /// Out-of-range indices are ignored. The selection steps back one row and is clamped at 0, so
    /// removing row 0 while it is selected leaves row 0 selected.
    /// </summary>
    public void RemoveAt(int index)
    {
        if (list.Count == 0 || index < 0 || index >= list.Count)
        { return; }
        list.RemoveAt(index);
        listView.selectedIndex = listView.selectedIndex - 1;
        if (listView.selectedIndex < 0)
        {
            listView.selectedIndex = 0;
        }
    }

    public FuelTable(EnergyConsumption table)
    {
        this.table = table;
        // Each stored point becomes a row with its load factor scaled up.
        list.AddRange(table.GetPoints().Select((s) => new LoadFactorEnrgyClass(s)));
    }

    /// <summary>
    /// Builds a fresh EnergyConsumption from the rows in their current list order, unscaling each
    /// load factor through Data.
    /// </summary>
    public EnergyConsumption GetObject()
    {
        return new EnergyConsumption(list.Select((s) => s.Data).ToArray());
    }

    public (bool, string) IsValid()
    {
        return GetObject().IsValid();
    }

    /// <summary>
    /// Button handlers are attached once per row the table is bound to, so repeated rebinds do not fire add or remove several
    /// times; the list view is rebuilt every call.
    /// </summary>
    public void InitialiseFuelPanel(VisualElement root, int parentListIndex)
    {
        this.parentListIndex = parentListIndex;
        // This is true on the first call, when listView is still null, and whenever the current
        // list view lives under a container other than root.
        if (listView?.parent != root)
        {
            // Add event handlers
            var addButton = root.Q<Button>("add");
            var removeButton = root.Q<Button>("remove");
            addButton.clicked += AddBut_clicked;
            removeButton.clicked += RemoveBut_clicked;

            var sortButton = root.Q<Button>("sort");
            var copyButton = root.Q<Button>("copy");
            var pasteButton = root.Q<Button>("paste");

            sortButton.clicked += SortBut_clicked;
            copyButton.clicked += CopyBut_clicked;
            pasteButton.clicked += PasteBut_clicked;
        }

        

        listView = SetupFuelTableListView(root); 
    }

    public ListView SetupFuelTableListView(VisualElement listViewContainer)
    {
        var template = 
            UnityEngine.Resources.Load<VisualTreeAsset>(pathToLoadFactorFuelVisualTreeAsset);
        Action<VisualElement, int> bindItem = (e, i) => BindItem(e, i);
        Func<VisualElement> makeItem = () =>
        {
            TemplateContainer element = template.CloneTree();
            var loadFactor = element.Q<DoubleField>("LoadFactorField");
            var energy = element.Q<DoubleField>("EnergyField");

            // Focusing either field selects its row. The index comes from userData, which BindItem
            // sets on each bind, so reused rows report their current index.
            loadFactor.RegisterCallback<FocusEvent>((evt) => 
            {
                var listViewParent = element.GetFirstAncestorOfType<ListView>();
                if (listViewParent != null)
                {
                    var index = (int)element.userData;
                    listViewParent.selectedIndex = index;
                }
            });
            energy.RegisterCallback<FocusEvent>((evt) =>
            {
                var listViewParent = element.GetFirstAncestorOfType<ListView>();
                if (listViewParent != null)
                {
                    var index = (int)element.userData;
                    listViewParent.selectedIndex = index;
                }
            });

            return element;
        };

        listView = new ListView()
        {
            virtualizationMethod = CollectionVirtualizationMethod.DynamicHeight,
            itemsSource = list,
            makeItem = makeItem,
            bindItem = bindItem
        };

        // Focusing the fuel list selects the row at parentListIndex in the nearest ListView above
        // it. The field is read when the event fires, so the latest InitialiseFuelPanel value is
        // used.
        this.listView.RegisterCallback<FocusEvent>((evt) =>
        {
            var listViewParent = listView.GetFirstAncestorOfType<ListView>();
            if (listViewParent != null)
            {
                listViewParent.selectedIndex = parentListIndex;
            }
        });

        // Removes a ListView built into this container by an earlier call, so rebuilding replaces
        // the view instead of stacking a second one.
        var oldListView = listViewContainer.Q<ListView>();
        if (oldListView != null)
        {
            listViewContainer.Remove(oldListView);
        }
        listViewContainer.Add(listView);
        return listView;
    }

    private void RemoveBut_clicked()
    {
        if (listView.selectedIndex >= 0)
        {
            RemoveAt(listView.selectedIndex);
            if (listView != null)
            { listView.RefreshItems(); }
        }
    }

    private void AddBut_clicked()
    {
        // A new zero row goes right after the selected row, or at the end when nothing is
        // selected.
        if (listView.selectedIndex >= 0)
        {
            Insert(listView.selectedIndex + 1, new EnergyByLoadFactor(0,0));
        }
        else
        {
            Insert(list.Count, new EnergyByLoadFactor(0, 0));
        }
        if (listView != null)
        { listView.RefreshItems(); }
    }

    /// <summary>
    /// Load factors are exported in their scaled form, the same form PasteBut_clicked reads back,
    /// so a copy followed by a paste keeps the values.
    /// </summary>
    public System.Collections.Generic.List<double[]> GetData()
    {
        System.Collections.Generic.List<double[]> fuelDat = new System.Collections.Generic.List<double[]>();

        foreach (var item in list)
        {
            fuelDat.Add(new double[] { item.LoadFactor, item.Energy });
        }

        return fuelDat;
    }

    void PasteBut_clicked()
    {
        var dat = MainUI.HandleClipboardPaste();
        // The existing rows are replaced, not merged. Entries with fewer than two values become a
        // (0, 0) row, and values beyond the second are ignored.
        this.list.Clear();

        foreach (var item in dat)
        {
            if (item.Count < 2)
            { list.Add(new LoadFactorEnrgyClass()); }
            else { list.Add(new LoadFactorEnrgyClass() { LoadFactor = item[0], Energy = item[1]}); }
        }

        listView.RefreshItems();
    }
    void CopyBut_clicked()
    {
        MainUI.HandleClipboardCopy(GetData());
    }
    void SortBut_clicked()
    {
        list.Sort((x, y) => x.CompareTo(y));
        listView.RefreshItems();
    }

    private void BindItem(VisualElement element, int index)
    {
        // Rows are reused as the list scrolls, so bindings left from the previous item are removed
        // before dataSource is pointed at the new row.
        element.ClearBindings();
        element.userData = index;
        element.dataSource = list[index];
    }
}
