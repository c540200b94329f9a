/*
 * Edits a truck's set of rimpull tables, or its retard tables when isRetard is set, as a list of
 * rows that each hold a rimpull editor and a fuel table. list keeps the RimpullTable objects and
 * serves as the ListView's itemsSource. helperList keeps, at the same index, a SingleRimpullTable
 * wrapper with its own FuelTable, and the constructor, Insert and RemoveAt change both lists
 * together so they stay parallel. Binding a row rebuilds its contents and hands the row's elements
 * to the wrapper and its fuel table. GetObject and IsValid read from helperList, and
 * InitialiseMultipleRimpullPanel must run before the add and remove buttons, Insert or RemoveAt
 * touch the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ALMACore.Equipment;
using ALMACore.UiHelper;
using UnityEngine.UIElements;

public class MultiRimpullTable : IValidator
{
    const string uxmlTemplateRimpulTable = "UI/Main/MainBottom/EquipmentTab/Editor/RimpullRetardTab/Rimpull/SingleRimpullTable";
    const string listViewContainerName = "ListViewContainer";
    const string fuelListViewContainerName = "FuelListViewContainer";

    public UIDocument doc;
    DropdownField propulsionTypes;

    VisualElement root;
    ListView rimpullListView;

    List<RimpullTable> list;
    /// <summary>
    /// Parallel to list: entry i wraps list[i], owns its fuel editor, and is what row i binds to.
    /// </summary>
    List<SingleRimpullTable> helperList;

    private Truck truck;
    bool isRetard;

    /// <summary>
    /// Guards the dropdown setup and button wiring, so repeated initialisation does not attach the
    /// click handlers again.
    /// </summary>
    private bool registered = false;

    public MultiRimpullTable(Truck truck, bool isRetard)
    {
        this.list = new List<RimpullTable>();
        this.helperList = new List<SingleRimpullTable>();
        this.truck = truck;

        this.isRetard = isRetard;

        // Retard and rimpull tables come from different getters but are wrapped the same way, each
        // with a FuelTable built from its own energy consumption.
        if (isRetard)
        {
            foreach (var item in truck.GetRetardTables())
            {
                list.Add(item);
                var fuel = new FuelTable(item.GetEnergyConsumption());
                helperList.Add(new SingleRimpullTable(item, fuel));
            }
        }
        else
        {
            foreach (var item in truck.GetRimpullTables())
            {
                list.Add(item);
                var fuel = new FuelTable(item.GetEnergyConsumption());
                helperList.Add(new SingleRimpullTable(item, fuel));
            }
        }
    }

    #region UI build

    public void InitialiseMultipleRimpullPanel(VisualElement root)
    {
        if (!registered)
        {
            propulsionTypes = root.Q<DropdownField>();
            // The dropdown gets one choice per RimpullType name.
            propulsionTypes.choices = System.Enum.GetNames(typeof(RimpullType)).ToList();

            var addButton = root.Q<Button>("add");
            var removeButton = root.Q<Button>("remove");
            addButton.clicked += AddBut_clicked;
            removeButton.clicked += RemoveBut_clicked;

            registered = true;
        }

        // Unlike the one-time setup above, the list view is rebuilt into the named container on
        // every call.
        var listViewContainer = root.Q<VisualElement>(listViewContainerName);
        rimpullListView = SetupRimpullTableListView(listViewContainer);
    }

    private ListView SetupRimpullTableListView(VisualElement listViewContainer)
    {

        var template =
            UnityEngine.Resources.Load<VisualTreeAsset>(uxmlTemplateRimpulTable);
        // A pooled row gets fresh fields and buttons, so none stays wired to the profile it showed before.
        Action<VisualElement, int> bindItem = (e, i) => { e.Clear(); template.CloneTree(e); BindItem(e, i); };
        Func<VisualElement> makeItem = () =>
        {
            TemplateContainer element = template.CloneTree();
            // This is registered on the row container itself, so it outlives the Clear in
            // bindItem, which only removes children. The row index comes from the userData that
            // BindItem sets.
            element.RegisterCallback<FocusEvent>((evt) =>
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

        ListView returnValue = new ListView()
        {
            virtualizationMethod = CollectionVirtualizationMethod.DynamicHeight,
            itemsSource = list,
            makeItem = makeItem,
            bindItem = bindItem
        };

        // Removes a list view left from an earlier call, so rebuilding does not stack views in the
        // container.
        var oldListView = listViewContainer.Q<ListView>();
        if (oldListView != null)
        {
            listViewContainer.Remove(oldListView);
        }

        listViewContainer.Add(returnValue);
        return returnValue;
    }


    /// <summary>
    /// Row i binds to helperList[i] while the ListView counts rows from list, so both lists must
    /// have the same length.
    /// </summary>
    private void BindItem(VisualElement element, int index)
    {
        element.ClearBindings();
        element.dataSource = helperList[index];
        element.userData = index;

        var foldable = element.Q<Foldout>("Foldout"); //Keyboard navigation should instead trigger ScrollView navigation
        if (foldable != null)
        {
            foldable.focusable = false;
        }

        var rimpulllistViewContainer = element.Q<VisualElement>("Rimpull");
        var listViewContainer = rimpulllistViewContainer.Q<VisualElement>(listViewContainerName);
        if (listViewContainer != null)
        { listViewContainer.Clear(); }

        var singleHandler = helperList[index];
        // The wrapper receives the row element and its index and builds its own editor inside it.
        singleHandler.InitialiseSingleRimpullPanel(element, index);

        var fuelElement = element.Q<VisualElement>("Fuel");
        var fuelListViewContainer = fuelElement.Q<VisualElement>(fuelListViewContainerName);
        if (fuelListViewContainer != null)
        { fuelListViewContainer.Clear(); }

        var tablle = list[index].GetEnergyConsumption();
        // Passing index as the fuel table's parentListIndex makes focusing the fuel list select
        // this rimpull row. Because bindItem cloned a fresh template, fuelElement differs from the
        // old fuel list view's parent, so the fuel buttons in this clone get their handlers.
        singleHandler.fuelHelper.InitialiseFuelPanel(fuelElement, index);
    }

    /// <summary>
    /// Builds one RimpullTable per wrapper, in row order, from the wrapper's current edits.
    /// </summary>
    public RimpullTable[] GetObject()
    {
        List<RimpullTable> tables = new List<RimpullTable>();

        foreach (var item in helperList)
        {
            tables.Add(item.GetObject());
        }

        return tables.ToArray();
    }

    (bool, string) IValidator.IsValid()
    {
        // Reports only the first invalid table, prefixed with its 1-based position: if the second
        // table fails with message m, the result is "Rimpull: 2 => m".
        int i = 1;
        foreach (var item in GetObject())
        {
            var result = item.IsValid();
            if (!result.Item1)
            {
                result.Item2 = $"Rimpull: {i} => {result.Item2}";
                return result;
            }
            i++;
        }
        return (true, "All good");
    }

    /// <summary>
    /// A negative index, a past-the-end index or an empty list appends without touching the
    /// selection. Otherwise the table and its new wrapper go in at the same index in both lists and
    /// become selected.
    /// </summary>
    public void Insert(int index, RimpullTable data)
    {
        FuelTable fuel = new FuelTable(data.GetEnergyConsumption());
        SingleRimpullTable single = new SingleRimpullTable(data, fuel);
        if (index >= 0 && list.Count > 0 && index <= list.Count)
        {
            helperList.Insert(index, single);
            list.Insert(index, data);
            rimpullListView.selectedIndex = index;
        }
        else
        {
            helperList.Add(single);
            list.Add(data);
        }
    }

    /// <summary>
    /// Removes the entry from both lists, then the selection steps back one and is clamped at 0.
    /// </summary>
    public void RemoveAt(int index)
    {
        if (list.Count == 0 || index < 0 || index >= list.Count)
        { return; }
        helperList.RemoveAt(index);
        list.RemoveAt(index);
        rimpullListView.selectedIndex = rimpullListView.selectedIndex - 1;
        if (rimpullListView.selectedIndex < 0)
        {
            rimpullListView.selectedIndex = 0;
        }
    }

    private void RemoveBut_clicked()
    {
        if (rimpullListView.selectedIndex >= 0)
        {
            RemoveAt(rimpullListView.selectedIndex);
            if (rimpullListView != null)
            { rimpullListView.RefreshItems(); }
        }
    }

    private void AddBut_clicked()
    {
        if (rimpullListView.selectedIndex >= 0)
        {
            // The new table is a Default or DefaultRetard to match the kind this editor holds. Its
            // default energy consumption is set before Insert wraps it, so its FuelTable starts
            // from that curve.
            RimpullTable newTable = isRetard ? RimpullTable.DefaultRetard : RimpullTable.Default;
            newTable.SetEnergyConsumption(EnergyConsumption.Default);
            Insert(rimpullListView.selectedIndex + 1, newTable);
        }
        else
        {
            RimpullTable newTable = isRetard ? RimpullTable.DefaultRetard : RimpullTable.Default;
            newTable.SetEnergyConsumption(EnergyConsumption.Default);
            Insert(list.Count, newTable);
        }
        // Refreshing rebinds the rows, rebuilding their contents against the updated lists.
        if (rimpullListView != null)
        { rimpullListView.RefreshItems(); }
    }

    #endregion
}
