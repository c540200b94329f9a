/*
 * Shows the main UI's truck entries in a multi-column list, with one text column per truck field,
 * and maps the list's selection back to trucks. The constructor takes the rows from
 * main.TruckElements. InitialiseTruckPanel must run before the selection or refresh methods, since
 * it builds the MultiColumnListView they read. Each cell bind reads list[i], the same collection
 * set as itemsSource, so a view row index is also an index into list. GetSelectedTruck and the
 * double-click handler both rely on that to get from the view's selectedIndex to a truck.
 */
using ALMACore.Equipment;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UIElements;

public class EquipmentTruckTable
{
    public MainUI main;
    /// <summary>
    /// Rows shown by the view. Its indices match the view's row indices because it is also the
    /// view's itemsSource.
    /// </summary>
    public List<TruckDataClass> list = new List<TruckDataClass>();
    private MultiColumnListView multiColumnListView;
    private ScrollView scroll;
    /// <summary>
    /// Set on the first InitialiseTruckPanel call, so the ScrollView is looked up only once even if
    /// the panel is initialised again.
    /// </summary>
    private bool registerd = false;

    public TruckDataClass[] GetFilteredList => main.TruckElements.Where(s => IsVisible(s)).ToArray();
    public EquipmentTruckTable(MainUI main)
    {
        this.main = main;
        list = main.TruckElements;
    }

    /// <summary>
    /// Returns -1 while nothing is selected. It throws if called before InitialiseTruckPanel,
    /// because the view does not exist yet.
    /// </summary>
    public int GetSelectedIndex()
    {
        return multiColumnListView.selectedIndex;
    }

    /// <summary>
    /// Returns null when the list is empty or the selection lies outside list, e.g. selectedIndex
    /// -1 with no row selected. Otherwise it returns the Truck wrapped by the selected row.
    /// </summary>
    public Truck GetSelectedTruck()
    {
        if (this.list.Count > 0)
        {
            if (this.multiColumnListView.selectedIndex < 0 || this.multiColumnListView.selectedIndex >= this.list.Count)
            { return null; }
            return this.list[this.multiColumnListView.selectedIndex].OriginalObject;
        }
        return null;
    }

    private bool IsVisible(TruckDataClass s)
    {
        return true;
    }

    public void UI_RebuildItems()
    {
        multiColumnListView.RefreshItems();
    }

    public void UI_RefreshItems()
    {
        multiColumnListView.RefreshItems();
    }

    void ResetScrollViewToEnd()
    {
        if (scroll != null)
        {
            scroll.schedule.Execute(() =>
            {
                scroll.schedule.Execute(() =>
                {
                    scroll.verticalScroller.value = scroll.verticalScroller.highValue;
                });
            });
        }
    }

    /// <summary>
    /// Builds a fresh list view into root on every call and hooks the double-click handler to it;
    /// only the ScrollView lookup is guarded by the flag.
    /// </summary>
    public void InitialiseTruckPanel(VisualElement root)
    {
        if (!registerd)
        {
            registerd = true;
            scroll = root.Q<ScrollView>();
        }
        SetupTruckListView(root);
        multiColumnListView.RegisterCallback<PointerDownEvent>(HandleDoubleClickEdit);
    }
    public void SetupTruckListView(VisualElement listViewContainer)
    {
        // Fixed-height virtualization gives every row the same height, which suits the single-line
        // label in each cell.
        multiColumnListView = new MultiColumnListView()
        {
            bindingPath = "list",
            showBoundCollectionSize = false,
            virtualizationMethod = CollectionVirtualizationMethod.FixedHeight,
        };

        // Each column makes a plain Label per visible cell and, on bind, writes the matching field
        // of list[i] into it. Cells are reused while scrolling, so bindCell overwrites the text on
        // every bind.
        multiColumnListView.columns.Add(new Column() { bindingPath = "Name", title = "Name", stretchable = true, makeCell = () => new Label(), bindCell = (e, i) => ((Label)e).text = list[i].Name });
        multiColumnListView.columns.Add(new Column() { bindingPath = "Payload", title = "Payload", stretchable = true, makeCell = () => new Label(), bindCell = (e, i) => ((Label)e).text = list[i].Payload });
        multiColumnListView.columns.Add(new Column() { bindingPath = "MaxSpeedForward", title = "MaxSpeedForward", stretchable = true, makeCell = () => new Label(), bindCell = (e, i) => ((Label)e).text = list[i].MaxSpeedForward });
        multiColumnListView.columns.Add(new Column() { bindingPath = "MaxSpeed10pcFwd", title = "MaxSpeed10pcFwd", stretchable = true, makeCell = () => new Label(), bindCell = (e, i) => ((Label)e).text = list[i].MaxSpeed10pcFwd });
        multiColumnListView.columns.Add(new Column() { bindingPath = "MaxSpeedReverse", title = "MaxSpeedReverse", stretchable = true, makeCell = () => new Label(), bindCell = (e, i) => ((Label)e).text = list[i].MaxSpeedReverse });
        multiColumnListView.columns.Add(new Column() { bindingPath = "MaxSpeed10pcRev", title = "MaxSpeed10pcRev", stretchable = true, makeCell = () => new Label(), bindCell = (e, i) => ((Label)e).text = list[i].MaxSpeed10pcRev });
        multiColumnListView.columns.Add(new Column() { bindingPath = "MaxSpeed45deg", title = "MaxSpeed45deg", stretchable = true, makeCell = () => new Label(), bindCell = (e, i) => ((Label)e).text = list[i].MaxSpeed45deg });
        multiColumnListView.columns.Add(new Column() { bindingPath = "MaxSpeed90deg", title = "MaxSpeed90deg", stretchable = true, makeCell = () => new Label(), bindCell = (e, i) => ((Label)e).text = list[i].MaxSpeed90deg });
        multiColumnListView.columns.Add(new Column() { bindingPath = "MaxSpeed135deg", title = "MaxSpeed135deg", stretchable = true, makeCell = () => new Label(), bindCell = (e, i) => ((Label)e).text = list[i].MaxSpeed135deg });

        multiColumnListView.itemsSource = list;

        listViewContainer.Add(multiColumnListView);
    }

    /// <summary>
    /// A pointer-down from button 0 with clickCount of 2 or more counts as a double-click. The row
    /// edited is whatever is selected when that press arrives, and nothing happens if no row is
    /// selected.
    /// </summary>
    private void HandleDoubleClickEdit(PointerDownEvent evt)
    {
        // Ensure there is a selected item
        if (multiColumnListView.selectedIndex >= 0)
        {
            // Check for left mouse button and double-click count
            if (evt.button == 0 && evt.clickCount >= 2)
            {
                // The view index is passed unchanged; it equals the index into list because list
                // is the itemsSource.
                main.EditTruck(multiColumnListView.selectedIndex);
            }
        }
    }
}
