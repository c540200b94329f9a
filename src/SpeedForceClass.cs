/*
 * Provides the rows and the editing panel for one rimpull profile's speed-force curve.
 * SpeedForceClass mirrors a SpeedForce point without scaling and orders rows by speed.
 * SingleRimpullTable copies a RimpullTable's points into list, and InitialiseSingleRimpullPanel
 * binds it to a panel inside an outer ListView of profiles, wiring the name field, the propulsion
 * dropdown and the row buttons and rebuilding the inner ListView of rows. Focus on the name, the
 * dropdown or the inner list selects the profile in the outer list, while focus on a row field
 * selects that row in the inner list. GetObject turns the panel state, the fuel table and the rows
 * into a new RimpullTable.
 */
using ALMACore.Equipment;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

public class SpeedForceClass : IComparable<SpeedForceClass>
{
    public double Speed;
    public double Force;

    public SpeedForceClass()
    {
    }

    public SpeedForceClass(SpeedForce data)
    {
        Speed = data.Speed;
        Force = data.Force;
    }

    public SpeedForce Data
    {
        get
        {
            return new SpeedForce()
            {
                Speed = Speed,
                Force = Force
            };
        }
    }



    /// <summary>
    /// Orders by speed ascending, and at equal speed by force descending: for rows (10, 50) and
    /// (10, 80) the force comparison gives -1, negated to 1, so (10, 80) sorts first.
    /// </summary>
    public int CompareTo(SpeedForceClass other)
    {
        int order = Speed.CompareTo(other.Speed);
        if (order == 0)
        {
            order = -Force.CompareTo(other.Force);
        }

        return order;
    }
}

public class SingleRimpullTable : ALMACore.UiHelper.IValidator
{
    /// <summary>
    /// Null until InitialiseSingleRimpullPanel runs; until then GetObject uses the table's own
    /// propulsion type.
    /// </summary>
    DropdownField propulsionTypes;


    const string uxmlTemplateSpeedForce = "UI/Main/MainBottom/EquipmentTab/Editor/RimpullRetardTab/Rimpull/RimpullTable/SpeedForce";

    const string listViewContainerName = "ListViewContainer";
    ListView rimpullListView;


    public RimpullTable table;
    public List<SpeedForceClass> list;
    public FuelTable fuelHelper;
    private TextField profileName;
    /// <summary>
    /// This profile's index in the outer ListView, selected when the panel gains focus.
    /// </summary>
    private int parentListIndex = -1;

    public string VisibleName = "<profile name>";
    public string NameToString = "..";


    /// <summary>
    /// Joins the profile name and the dropdown value, so name A with type B gives "A[B]"; it needs
    /// propulsionTypes, which the panel setup assigns before either change callback can fire.
    /// </summary>
    private void UpdateNameToString()
    {
        NameToString = VisibleName + "[" + propulsionTypes.value + "]";
    }

    public SingleRimpullTable(RimpullTable table, FuelTable fuelHelper)
    {
        this.table = table;
        this.fuelHelper = fuelHelper;
        list = new List<SpeedForceClass>();
        list.AddRange(table.GetSpeedForcePoints().Select(s => new SpeedForceClass(s)));
        VisibleName = table.VisibleName;

    }

    /// <summary>
    /// Button handlers are wired once per row the profile is bound to; the list view is rebuilt on every call so it
    /// always shows the current list.
    /// </summary>
    public void InitialiseSingleRimpullPanel(VisualElement root, int parentListIndex)
    {
        this.parentListIndex = parentListIndex;
        // A different TextField means a new panel; for the same panel the handlers are left as
        // they are so a click is not handled twice.
        if (profileName != root.Q<TextField>("profileName"))
        {
            profileName = root.Q<TextField>("profileName");
            profileName.RegisterValueChangedCallback(ProfileNameChanged);
            profileName.RegisterCallback<FocusEvent>(FocusChanged, TrickleDown.TrickleDown);

            // Keeps the current dropdown choice when moving to another panel, falling back to the
            // table's type on first setup.
            string chosen = propulsionTypes?.value ?? table.PropulsionType.ToString();
            propulsionTypes = root.Q<DropdownField>();
            var propulsionNames = Enum.GetNames(typeof(RimpullType)).ToList();
            if (propulsionNames.Count > 1)
            {
                // The first enum name is left out of the choices; GetObject adds one to the
                // dropdown index to make up for it.
                propulsionNames.RemoveAt(0);
            }
            propulsionTypes.choices = propulsionNames;
            int index = propulsionNames.IndexOf(chosen);
            // A name missing from the choices falls back to the first choice without raising a
            // change event.
            propulsionTypes.SetValueWithoutNotify(propulsionNames[index >= 0 ? index : 0]);
            propulsionTypes.RegisterValueChangedCallback(PropulsionTypeChanged);
            propulsionTypes.RegisterCallback<FocusEvent>(FocusChanged, TrickleDown.TrickleDown);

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
        }

        rimpullListView = SetupRimpullTableListView(root.Q<VisualElement>(listViewContainerName));
    }

    private void FocusChanged(FocusEvent evt)
    {
        // The inner ListView's nearest ListView ancestor is the outer list of profiles, whose
        // selection moves to this profile.
        var parentListView = rimpullListView.GetFirstAncestorOfType<ListView>();
        if (parentListView != null)
        {
            parentListView.selectedIndex = parentListIndex;
        }
    }

    private void ProfileNameChanged(ChangeEvent<string> evt)
    {
       VisibleName = evt.newValue;
       UpdateNameToString();
    }

    private void PropulsionTypeChanged(ChangeEvent<string> evt)
    {
        UpdateNameToString();
    }

    public ListView SetupRimpullTableListView(VisualElement listViewContainer)
    {
        VisualTreeAsset template = Resources.Load<VisualTreeAsset>(uxmlTemplateSpeedForce);

        void BindItem(VisualElement e, int i) => BindItemEvent(e, i);

        // Each row clones the template and, when a field gains focus, selects its own index in the
        // inner list, reading the index BindItemEvent stored in userData.
        VisualElement MakeItem()
        {
            var row = template.CloneTree();

            var speedField = row.Q<DoubleField>("SpeedField");
            var forceField = row.Q<DoubleField>("ForceField");

            speedField.RegisterCallback<FocusEvent>(evt =>
            {
                var parentListView = row.GetFirstAncestorOfType<ListView>();
                if (parentListView != null)
                {
                    int index = (int)row.userData;
                    parentListView.selectedIndex = index;
                }
            }, TrickleDown.TrickleDown);

            forceField.RegisterCallback<FocusEvent>(evt =>
            {
                var parentListView = row.GetFirstAncestorOfType<ListView>();
                if (parentListView != null)
                {
                    int index = (int)row.userData;
                    parentListView.selectedIndex = index;
                }
            }, TrickleDown.TrickleDown);


            return row;
        }

        var rimpullListView = new ListView()
        {
            virtualizationMethod = CollectionVirtualizationMethod.DynamicHeight,
            itemsSource = list,
            makeItem = MakeItem,
            bindItem = BindItem,
        };

        // Focus inside the rows also marks this profile as selected in the outer list.
        rimpullListView.RegisterCallback<FocusEvent>(evt =>
        {
            var parent = rimpullListView.GetFirstAncestorOfType<ListView>();
            if (parent!= null)
            {
                parent.selectedIndex = parentListIndex;
            }
        }, TrickleDown.TrickleDown);

        // Removes the ListView from a previous call so the container holds only one.
        var oldListView = listViewContainer.Q<ListView>();
        if (oldListView != null)
        {
            listViewContainer.Remove(oldListView);
        }
        listViewContainer.Add(rimpullListView);

        return rimpullListView;
    }

    public List<double[]> GetData()
    {
        List<double[]> rows = new List<double[]>();
        foreach (var item in list)
        {
            // Columns are speed then force, matching the order PasteBut_clicked reads.
            rows.Add(new[] { item.Speed, item.Force });
        }
        return rows;
    }

    private void PasteBut_clicked()
    {
        var clipboardRows = MainUI.HandleClipboardPaste();

        // All rows are replaced; short clipboard rows become zero rows and extra columns are
        // dropped.
        list.Clear();
        foreach (var item in clipboardRows)
        {
            if (item.Count < 2)
                list.Add(new SpeedForceClass());
            else
            {
                list.Add(new SpeedForceClass()
                {
                    Speed = item[0],
                    Force = item[1]
                });
            }
        }
        rimpullListView.RefreshItems();
    }

    private void CopyBut_clicked()
    {
        MainUI.HandleClipboardCopy(GetData());
    }

    private void SortBut_clicked()
    {
        // Uses CompareTo, so at equal speeds the larger force comes first.
        list.Sort((x, y) => x.CompareTo(y));
        rimpullListView.RefreshItems();
    }

    private void BindItemEvent(VisualElement element, int index)
    {
        // Clearing first drops bindings left from the item this reused row showed before.
        element.ClearBindings();

        element.userData = index;
        element.dataSource = list[index];
    }


    public ALMACore.Equipment.RimpullTable GetObject()
    {
        var fuel = fuelHelper.GetObject();


        var propulsionType = table.PropulsionType;
        if (propulsionTypes != null)
        {
            var index = propulsionTypes.index;
            // Dropdown index 0 maps to the second enum value, because the choices omit the first
            // name.
            propulsionType = Enum.GetValues(typeof(ALMACore.Equipment.RimpullType)).Cast<ALMACore.Equipment.RimpullType>().ToList<ALMACore.Equipment.RimpullType>()[index + 1];
        }



        // The road type is derived from the chosen propulsion type, and IsRetard is kept from the
        // source table.
        var rimpullTable = new ALMACore.Equipment.RimpullTable(VisibleName,
                                            propulsionType,
                                            ALMACore.HaulNet.HaulSegment.GetRoadType(propulsionType),
                                            fuel,
                                            table.IsRetard);

        rimpullTable.SetSpeedForcePoints(list.Select(s => s.Data).ToArray());
        return rimpullTable;
    }

    public (bool valid, string message) IsValid()
    {
        return GetObject().IsValid();
    }


    public void Insert(int index, SpeedForce data)
    {
        // Inserts and selects when the list is not empty and index is 0 to Count; an empty list or
        // any other index appends without selecting.
        if (index >= 0 && list.Count > 0 && index <= list.Count)
        {
            list.Insert(index, new SpeedForceClass(data));
            this.rimpullListView.selectedIndex = index;
        }
        else
        {
            list.Add(new SpeedForceClass(data));
        }
    }

    public void RemoveAt(int index)
    {
        if (list.Count == 0 || index < 0 || index >= list.Count)
        {
            return;
        }

        list.RemoveAt(index);
        // Selection moves up one row, staying at 0 when row 0 was removed.
        this.rimpullListView.selectedIndex--;
        if(rimpullListView.selectedIndex<0)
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
                rimpullListView.RefreshItems();
        }
    }

    private void AddBut_clicked()
    {
        if (rimpullListView.selectedIndex >= 0)
        {
            // New zero row goes below the selection, or at the end when nothing is selected.
            Insert(rimpullListView.selectedIndex + 1, new SpeedForce(0, 0, true));
        }
        else
        {
            Insert(list.Count, new SpeedForce(0, 0, true));
        }

        if (rimpullListView != null)
            rimpullListView.RefreshItems();
    }
}
