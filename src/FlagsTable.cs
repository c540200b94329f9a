/*
 * Shows the main UI's flag rows in a four-column UI Toolkit table and sends edits back to MainUI.
 * The constructor shares MainUI's FlagsElements list, so both sides see the same row objects.
 * InitialiseFlagsPanel hooks the add and remove buttons, then SetupFlagsListView builds the view;
 * the view field is null until then, so the selection, refresh and button members need that call
 * first. In every column, bindCell keeps the cell's current change callback in userData so it can
 * be removed before the next one is added. Name, type and enabled edits go through MainUI, while
 * visibility changes are stored on the row and sent on as the full set of shown flags.
 */
using static ALMACore.HaulNet.HaulSegmentProperties;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

public class FlagsTable
{
    public MainUI main;
    /// <summary>
    /// Same List instance as main.FlagsElements, so row edits and sorting here show up in MainUI;
    /// if MainUI later swaps in a new list, this field still holds the old one.
    /// </summary>
    public List<FlagsDataClass> list;

    private MultiColumnListView multiColumnListView;

    /// <summary>
    /// Keeps button handlers from being added again when InitialiseFlagsPanel runs more than once,
    /// since each extra subscription would make one click run the handler several times.
    /// </summary>
    private bool registerd = false;

    public FlagsDataClass[] GetFilteredList
    {
        get
        {
            // Reads main.FlagsElements rather than the list field, and IsVisible returns true for
            // every row, so this yields an array copy of all rows.
            return main.FlagsElements.Where(s => IsVisible(s)).ToArray();
        }
    }

    public FlagsTable(MainUI main)
    {
        this.main = main;
        list = main.FlagsElements;
    }

    public int GetSelectedIndex()
    {
        // Returns -1 when no row is selected; the add and remove handlers pass that value straight
        // on.
        return multiColumnListView.selectedIndex;
    }

    private bool IsVisible(FlagsDataClass s)
    {
        return true;
    }

    public void UI_RebuildItems()
    {
        // Re-runs bindCell for the shown rows so cells pick up current list values.
        multiColumnListView.RefreshItems();
    }

    public void UI_RefreshItems()
    {
        multiColumnListView.RefreshItems();
    }

    public void InitialiseFlagsPanel(VisualElement root)
    {
        if (!registerd)
        {
            // Buttons are looked up by the names "add" and "remove" inside the given root.
            var addBut = root.Q<Button>("add");
            var removeBut = root.Q<Button>("remove");
            addBut.clicked += AddBut_clicked;
            removeBut.clicked += RemoveBut_clicked;
            registerd = true;
        }

        VisualElement listViewContainer = root.Q<VisualElement>("ListViewContainer");
        SetupFlagsListView(listViewContainer);
    }

    private void RemoveBut_clicked()
    {
        main.OnRemoveFlagClicked(multiColumnListView.selectedIndex);       
    }

    private void AddBut_clicked()
    {
        main.OnAddFlagClicked(multiColumnListView.selectedIndex);
    }
    public void SetupFlagsListView(VisualElement listViewContainer)
    {
        // Rows come from itemsSource, which is set further down; DynamicHeight lets each row have
        // its own height.
        multiColumnListView = new MultiColumnListView
        {
            bindingPath = "list",
            showBoundCollectionSize = false,
            virtualizationMethod = CollectionVirtualizationMethod.DynamicHeight
        };

        multiColumnListView.AddToClassList("almaMultiColumnListView");  // see main.uss

        // Alternating rows colors
        multiColumnListView.showAlternatingRowBackgrounds = AlternatingRowBackground.ContentOnly;

        //////////////////////////////////
        // Column 1: toggle + label
        multiColumnListView.columns.Add(new Column
        {
            bindingPath = "IsEnabled",
            title = "",
            width = new Length(30, LengthUnit.Pixel),
            stretchable = false,
            makeCell = () =>
            {
                var cell = new VisualElement();
                var toggle = new Toggle();
                cell.Add(toggle);

                var toggleLabel = new Label("Active");
                cell.Add(toggleLabel);
                return cell;
            },
            bindCell = (e, i) =>
            {
                e.RemoveFromClassList("almaToggleLabelCombo");
                e.AddToClassList("almaToggleLabelCombo");
                var toggle = e.Q<Toggle>();
                // Setting the value without notify keeps binding from raising a ChangeEvent and
                // calling back into MainUI.
                toggle.SetValueWithoutNotify(list[i].IsEnabled);

                toggle.AddToClassList("almaFlagToggle");

                // Cells are reused for different rows, so the callback bound to the previous row
                // is removed; without this, one toggle click would report every row the cell had
                // shown.
                if (toggle.userData is EventCallback<ChangeEvent<bool>> oldCb)
                    toggle.UnregisterValueChangedCallback(oldCb);

                // The lambda captures i, so a cell rebound from row 3 to row 7 now reports index
                // 7.
                EventCallback<ChangeEvent<bool>> cb = evt => ToggleEnabledDisabled(evt, i);
                toggle.RegisterValueChangedCallback(cb);
                toggle.userData = cb;
            }
        });


        //////////////////////////////////
        // Column 2: Name
        multiColumnListView.columns.Add(new Column
        {
            bindingPath = "Name",
            title = "Name",
            width = new Length(175, LengthUnit.Pixel),
            minWidth = new Length(175, LengthUnit.Pixel),
            stretchable = true,
            makeCell = () =>
                new TextField(string.Empty),
            bindCell = (e, i) =>
            {
                var tf = (TextField)e;
                tf.AddToClassList("almaFlagTextField");  // see main.uss
                tf.SetValueWithoutNotify(list[i].Name);
                // Same callback swap as the toggle column, for the name field.
                if (tf.userData is EventCallback<ChangeEvent<string>> oldCb)
                    tf.UnregisterValueChangedCallback(oldCb);

                EventCallback<ChangeEvent<string>> cb = evt => ChangeName(evt, i);
                tf.RegisterValueChangedCallback(cb);
                tf.userData = cb;
            }
        });

        //////////////////////////////////
        // Column 3: Type
        multiColumnListView.columns.Add(new Column
        {
            bindingPath = "Type",
            title = "Type",
            width = new Length(150, LengthUnit.Pixel),
            minWidth = new Length(150, LengthUnit.Pixel),
            stretchable = false,
            makeCell = () =>
                new DropdownField(Enum.GetNames(typeof(HaulSegmentGeneralAccessFlagType)).ToList(), 2),
            bindCell = (e, i) =>
            {
                var dropdown = (DropdownField)e;
                dropdown.SetValueWithoutNotify(list[i].Type.ToString());
                // Same callback swap as the other columns, for the type dropdown.
                if (dropdown.userData is EventCallback<ChangeEvent<string>> oldCb)
                    dropdown.UnregisterValueChangedCallback(oldCb);

                EventCallback<ChangeEvent<string>> cb = evt => ChangeType(evt, i);
                dropdown.RegisterValueChangedCallback(cb);
                dropdown.userData = cb;
            }
        });

        //////////////////////////////////
        // Column 4: Filter visibility
        multiColumnListView.columns.Add(new Column
        {
            bindingPath = "ShowSegments",
            title = "",
            width = new Length(32, LengthUnit.Pixel),
            minWidth = new Length(32, LengthUnit.Pixel),
            stretchable = false,
            makeCell = () => {
                // container for styling
                var container = new VisualElement();

                container.RemoveFromClassList("almaFlagVisibilityButton");
                container.AddToClassList("almaFlagVisibilityButton");

                var toggle = new Toggle();

                var icon = new VisualElement();
                icon.RemoveFromClassList("almaFlagVisibilityButtonIcon");
                icon.AddToClassList("almaFlagVisibilityButtonIcon");

                // The icon sits inside the toggle so the styled container, toggle and icon act as
                // one button.
                toggle.Add(icon);
                container.Add(toggle);

                return container;
            },
            bindCell = (e, i) =>
            {
                var toggle = e.Q<Toggle>();
                toggle.SetValueWithoutNotify(list[i].ShowSegments);
                // Same callback swap as the other columns, for the visibility toggle.
                if (toggle.userData is EventCallback<ChangeEvent<bool>> oldCb)
                    toggle.UnregisterValueChangedCallback(oldCb);

                EventCallback<ChangeEvent<bool>> cb = evt => ShowFlaggedSegmentsToggled(evt, i);
                toggle.RegisterValueChangedCallback(cb);
                toggle.userData = cb;
            }
        });

        multiColumnListView.itemsSource = list;

        // Add double-click edit logic
        multiColumnListView.RegisterCallback<PointerDownEvent>(HandleDoubleClickEdit);

        listViewContainer.Add(multiColumnListView);
    }

    private void ShowFlaggedSegmentsToggled(ChangeEvent<bool> evt, int index)
    {
        // The row is updated before the flags are collected, so the new value is included.
        // Example: rows 0 and 2 are shown and row 1 is switched on, so the flags of rows 0, 1 and
        // 2 are sent in list order.
        list[index].ShowSegments = evt.newValue;

        List<HaulSegmentRestrictionFlag> flags =
            list.Where(s => s.ShowSegments).Select(t => t.Flag).ToList();
        main.SetShowSegmentsWithFlag(flags);
    }

    void ToggleEnabledDisabled(ChangeEvent<bool> evt, int selectedIndex = -1)
    {
        // The default -1 means no row, so only non-negative indices reach MainUI; there is no
        // upper bound check here.
        if (selectedIndex >= 0)
        {
            main.SetFlagEnabled(selectedIndex, evt.newValue);
        }
    }

    void ChangeName(ChangeEvent<string> evt, int selectedIndex = -1)
    {
        // Indices outside the list are ignored.
        if (selectedIndex >= 0 && list.Count > selectedIndex )
        {
            main.ChangeFlagName(selectedIndex, evt.previousValue, evt.newValue);
            // The row's own flag object takes the name the main UI kept: the new one, or the old
            // one when the change was refused.
            list[selectedIndex].Flag.FlagName = list[selectedIndex].Name;
        }
    }

    void ChangeType(ChangeEvent<string> evt, int selectedIndex = -1)
    {
        if (selectedIndex >= 0 && list.Count > selectedIndex )
        {
            // Values that are not enum names are dropped without calling MainUI.
            if(Enum.TryParse(typeof(HaulSegmentGeneralAccessFlagType), evt.newValue, out object type))
            {
                HaulSegmentGeneralAccessFlagType flagType = (HaulSegmentGeneralAccessFlagType)type;
                main.ChangeFlagType(selectedIndex, flagType);
                // Re-reads the row's Type string after MainUI has handled the change, so the flag
                // object holds the type MainUI kept; Enum.Parse throws if that string is not an
                // enum name.
                list[selectedIndex].Flag.FlagType = (HaulSegmentGeneralAccessFlagType)Enum.Parse(typeof(HaulSegmentGeneralAccessFlagType), list[selectedIndex].Type);
            }        
        }
    }

    void HandleDoubleClickEdit(PointerDownEvent evt)
    {
        // Only a left-button press with a click count of two or more, while a row is selected,
        // toggles that row's enabled state through MainUI.
        if (multiColumnListView.selectedIndex >= 0 && evt.button == 0 && evt.clickCount >= 2)
        {
            main.ToggleFlagEnabled(multiColumnListView.selectedIndex);
        }
    }

    /// <summary>
    /// Sort the items
    /// </summary>
    public void Sort()
    {
        // Sorts the shared list in place with FlagsDataClass.CompareTo; List.Sort is not stable,
        // so rows that compare equal may swap places.
        list.Sort((x, y) => x.CompareTo(y));
        // Only a surface refresh is queued here; the list view itself is not refreshed by this
        // method.
        main.QueueSurfaceRefresh();
    }
}
