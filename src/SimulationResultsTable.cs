/*
 * Drives a simulation results panel. InitialiseSimulationPanel finds the dropdowns and buttons
 * under a UI root once and then builds a new MultiColumnListView over main.SimulationElements.
 * UI_RefreshDropDownLists loads junctions and trucks from the Alma manager into the source,
 * destination and truck dropdowns. The run button is enabled only while all three dropdown indexes
 * fall inside those cached collections, and a click passes the chosen items to RunSimulation.
 * InitialiseSimulationPanel must run before the UI_ methods, the selection methods or any handler,
 * since they all use the elements it stores.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ALMACore.Equipment;
using ALMACore.HaulNet.Optimiser;
using UnityEngine;
using UnityEngine.UIElements;
using Column = UnityEngine.UIElements.Column;

public class SimulationResultsTable
{
    
    public MainUI main;
    /// <summary>
    /// Rows shown and exported; the same reference as main.SimulationElements, re-read in
    /// UI_RebuildItems in case main has replaced it.
    /// </summary>
    public List<SimulationDataClass> list;
    /// <summary>
    /// Cached at each dropdown refresh; a dropdown index i maps to the item at position i here, so
    /// these must stay in step with the dropdown choices.
    /// </summary>
    public List<AlmaJunction> almaJunctions;
    public Truck[] trucks;

    private MultiColumnListView multiColumnListView;
    private Button exportButton;

    /// <summary>
    /// Guards the one-time lookup of elements and the handler registration in
    /// InitialiseSimulationPanel.
    /// </summary>
    private bool registerd = false;
    private DropdownField historyDropdown;
    private DropdownField srcDropdown;
    private DropdownField dstDropdown;
    private DropdownField truckDropdown;
    private Button runButton;

    /// <summary>
    /// Starts with empty junctions and trucks, so any validation before the first refresh sees
    /// counts of zero and keeps the run button disabled.
    /// </summary>
    public SimulationResultsTable(MainUI main)
    {
        this.main = main;
        list = main.SimulationElements;
        almaJunctions = new List<AlmaJunction>();
        trucks = new Truck[0];
    }
    
    public IEnumerable<int> GetSelectedIndicies()
    {
        // Returns the view's live selection; the view exists only after SetupSimulationListView
        // has run.
        return multiColumnListView.selectedIndices;
    }
    
    bool IsVisible(SurfaceDataClass s)
    {
        return true;
    }

    internal void UI_RefreshDropDownLists()
    {
        almaJunctions = main.GetAlmaManager().GetAlmaLocations();
        trucks = main.GetAlmaManager().GetTrucks(true);

        // Source and destination take their names from the same junction list, so the same index
        // in either dropdown means the same junction.
        srcDropdown.choices = almaJunctions.Select(x => x.Name).ToList();
        dstDropdown.choices = almaJunctions.Select(x => x.Name).ToList();
        truckDropdown.choices = trucks.Select(x => x.VisibleName).ToList();
    }

    public void UI_RebuildItems()
    {
        // Re-reads the row list before rebinding, then refreshes the dropdowns; Rebuild recreates
        // all cells, and export is enabled only when there are rows.
        list = main.SimulationElements;

        UI_RefreshDropDownLists();

        multiColumnListView.itemsSource = list;
        multiColumnListView.Rebuild();
        exportButton.SetEnabled(list.Count > 0);
    }
    
    public void UI_RefreshItems()
    {
        // Rebinds the visible cells without re-reading main.SimulationElements, for when the rows
        // of the current list changed but the list itself was not replaced.
        multiColumnListView.RefreshItems();
        exportButton.SetEnabled(list.Count > 0);
    }

    public void InitialiseSimulationPanel(VisualElement root)
    {
        if (!registerd)
        {
            // The history dropdown is found and disabled but gets no change handler.
            historyDropdown = root.Q<DropdownField>("HistoryDropdown");
            historyDropdown.SetEnabled(false);
            srcDropdown = root.Q<DropdownField>("SrcDropdown");
            // Removing a handler before adding it keeps each handler attached at most once to its
            // element.
            srcDropdown!.UnregisterValueChangedCallback(DropDownChanged);
            srcDropdown!.RegisterValueChangedCallback(DropDownChanged);
            dstDropdown = root.Q<DropdownField>("DstDropdown");
            dstDropdown!.UnregisterValueChangedCallback(DropDownChanged);
            dstDropdown!.RegisterValueChangedCallback(DropDownChanged);

            truckDropdown = root.Q<DropdownField>("TruckDropdown");
            truckDropdown!.UnregisterValueChangedCallback(DropDownChanged);
            truckDropdown!.RegisterValueChangedCallback(DropDownChanged);

            runButton = root.Q<Button>("RunButton");
            // Run stays disabled until DropDownChanged sees a full, in-range selection.
            runButton.SetEnabled(false);
            runButton!.clicked -= RunButton_clicked;
            runButton!.clicked += RunButton_clicked;
            
            exportButton = root.Q<Button>("ExportButton");
            exportButton.SetEnabled(false);
            exportButton!.clicked -= ExportButton_clicked;
            exportButton!.clicked += ExportButton_clicked;
            
            registerd = true;
        }
        // Runs on every call, even after registration, so each call replaces the table in the
        // container.
        VisualElement listViewContainer = root.Q<VisualElement>("ListViewContainer");
        SetupSimulationListView(listViewContainer);
    }

    private void ExportButton_clicked()
    {
        // With no rows, nothing is copied.
        if (list.Count > 0)
        {
            var data = new List<string[]>();
            // Header row of sixteen names in the same order as the per-row array below; the export
            // headers carry no units, unlike the column titles in the view.
            data.Add(new[]
            {
                "ID","Name","Travel Mode","Distance","Slope","RR","RoadType","StartSpeed","EndSpeed","MaxSpeed","AvgSpeed",
                "TravelTime", "DieselPropulsion", "DieselBraking","ElectricityPropulsion","ElectricityBraking"
            });

            foreach (SimulationDataClass row in list)
            {
                // new[] has to infer string[] for data.Add, so every field except Index is already
                // a string.
                data.Add(new[]
                {
                    row.Index.ToString(),
                    row.SegmentName,
                    row.LoadedEmpty,
                    row.Distance,
                    row.Slope,
                    row.RR,
                    row.RoadType,
                    row.StartSpeed,
                    row.EndSpeed,
                    row.MaxSpeed,
                    row.AvgSpeed,
                    row.TravelTime,
                    row.DieselPropulsion,
                    row.DieselBraking,
                    row.ElectricityPropulsion,
                    row.ElectricityBraking
                });
            }
            MainUI.HandleClipboardCopy(data);
        }
    }

    private void DropDownChanged(ChangeEvent<string> evt)
    {
        // Any change in the source, destination or truck dropdown re-checks the whole selection;
        // the event's own value is not used.
        runButton.SetEnabled(ValidateRunButtonEnabled());

    }

    private bool ValidateRunButtonEnabled()
    {
        var sourceIndex = srcDropdown.index;
        var destIndex = dstDropdown.index;
        var truckIndex = truckDropdown.index;

        // With 3 junctions and 2 trucks, src 2, dst 0 and truck 1 pass; truck 2, or -1 for no
        // selection in any dropdown, fails.
        if (sourceIndex>=0 && destIndex>=0 && truckIndex>=0 && sourceIndex < almaJunctions.Count && destIndex < almaJunctions.Count && truckIndex < trucks.Length)
        {
            return true;
        }
        return false;
    }

    private void RunButton_clicked()
    {
        // The bounds are checked again when the button is clicked, so a selection that no longer
        // fits the cached collections does nothing instead of throwing.
        var sourceIndex =  srcDropdown.index;
        var destIndex = dstDropdown.index;
        var truckIndex = truckDropdown.index;

        if (sourceIndex>=0 && destIndex>=0 && truckIndex>=0 && sourceIndex < almaJunctions.Count && destIndex < almaJunctions.Count && truckIndex < trucks.Length)
        {
            AlmaJunction src = almaJunctions[sourceIndex];
            AlmaJunction dest = almaJunctions[destIndex];
            Truck truck = trucks[truckIndex];
            
            // Source and destination can be the same junction; no check rejects that here.
            main.GetAlmaManager().RunSimulation(src,dest,truck);
        }
    }
    
    public void SetupSimulationListView(VisualElement listViewContainer)
    {
        // Cells are filled by the bindCell lambdas below rather than by binding paths;
        // DynamicHeight lets rows differ in height.
        multiColumnListView = new MultiColumnListView()
        {
            bindingPath = "list",
            showBoundCollectionSize = false,
            virtualizationMethod = CollectionVirtualizationMethod.DynamicHeight
        };

        multiColumnListView.columns.Add(new Column
        {
            bindingPath = "Index",
            title = "ID",
            width = new Length(75, LengthUnit.Pixel),
            stretchable = false,
            makeCell = () => new Label(),
            bindCell = (e, i) => ((Label)e).text = list[i].Index.ToString(),
        });
        multiColumnListView.columns.Add(new Column
        {
            bindingPath = "SegmentName",
            title = "Name",
            width = new Length(150, LengthUnit.Pixel),
            stretchable = false,
            makeCell = () => new Label(),
            bindCell = (e, i) => ((Label)e).text = list[i].SegmentName,
        });
        multiColumnListView.columns.Add(new Column
        {
            bindingPath = "LoadedEmpty",
            title = "Travel Mode",
            width = new Length(150, LengthUnit.Pixel),
            stretchable = false,
            makeCell = () => new Label(),
            bindCell = (e, i) => ((Label)e).text = list[i].LoadedEmpty,
        });
        // Column titles add units such as m, %, kph, mins, L and kWh to the text; the row values
        // are shown as given, with no conversion.
        multiColumnListView.columns.Add(new Column
        {
            bindingPath = "Distance",
            title = "Distance (m)",
            width = new Length(150, LengthUnit.Pixel),
            stretchable = false,
            makeCell = () => new Label(),
            bindCell = (e, i) => ((Label)e).text = list[i].Distance,
        });
        multiColumnListView.columns.Add(new Column
        {
            bindingPath = "Slope",
            title = "Slope (%)",
            width = new Length(150, LengthUnit.Pixel),
            stretchable = false,
            makeCell = () => new Label(),
            bindCell = (e, i) => ((Label)e).text = list[i].Slope,
        });
        multiColumnListView.columns.Add(new Column
        {
            bindingPath = "RR",
            title = "RR (%)",
            width = new Length(150, LengthUnit.Pixel),
            stretchable = false,
            makeCell = () => new Label(),
            bindCell = (e, i) => ((Label)e).text = list[i].RR,
        });
        multiColumnListView.columns.Add(new Column
        {
            bindingPath = "RoadType",
            title = "Road Type",
            width = new Length(150, LengthUnit.Pixel),
            stretchable = false,
            makeCell = () => new Label(),
            bindCell = (e, i) => ((Label)e).text = list[i].RoadType,
        }); 
        multiColumnListView.columns.Add(new Column
        {
            bindingPath = "StartSpeed",
            title = "Start (kph)",
            width = new Length(150, LengthUnit.Pixel),
            stretchable = false,
            makeCell = () => new Label(),
            bindCell = (e, i) => ((Label)e).text = list[i].StartSpeed,
        });
        multiColumnListView.columns.Add(new Column
        {
            bindingPath = "EndSpeed",
            title = "End (kph)",
            width = new Length(150, LengthUnit.Pixel),
            stretchable = false,
            makeCell = () => new Label(),
            bindCell = (e, i) => ((Label)e).text = list[i].EndSpeed,
        });
        multiColumnListView.columns.Add(new Column
        {
            bindingPath = "MaxSpeed",
            title = "Max (kph)",
            width = new Length(150, LengthUnit.Pixel),
            stretchable = false,
            makeCell = () => new Label(),
            bindCell = (e, i) => ((Label)e).text = list[i].MaxSpeed,
        }); 
        multiColumnListView.columns.Add(new Column
        {
            bindingPath = "AvgSpeed",
            title = "Avg (kph)",
            width = new Length(150, LengthUnit.Pixel),
            stretchable = false,
            makeCell = () => new Label(),
            bindCell = (e, i) => ((Label)e).text = list[i].AvgSpeed,
        });
        multiColumnListView.columns.Add(new Column
        {
            bindingPath = "TravelTime",
            title = "Time (mins)",
            width = new Length(150, LengthUnit.Pixel),
            stretchable = false,
            makeCell = () => new Label(),
            bindCell = (e, i) => ((Label)e).text = list[i].TravelTime,
        }); 
        multiColumnListView.columns.Add(new Column
        {
            bindingPath = "DieselPropulsion",
            title = "Diesel Prop. (L)",
            width = new Length(150, LengthUnit.Pixel),
            stretchable = false,
            makeCell = () => new Label(),
            bindCell = (e, i) => ((Label)e).text = list[i].DieselPropulsion,
        });
        multiColumnListView.columns.Add(new Column
        {
            bindingPath = "DieselBraking",
            title = "Diesel Brak. (L)",
            width = new Length(150, LengthUnit.Pixel),
            stretchable = false,
            makeCell = () => new Label(),
            bindCell = (e, i) => ((Label)e).text = list[i].DieselBraking,
        });
        multiColumnListView.columns.Add(new Column
        {
            bindingPath = "ElectricityPropulsion",
            title = "Trolley Prop. (kWh)",
            width = new Length(150, LengthUnit.Pixel),
            stretchable = false,
            makeCell = () => new Label(),
            bindCell = (e, i) => ((Label)e).text = list[i].ElectricityPropulsion,
        });
        multiColumnListView.columns.Add(new Column
        {
            bindingPath = "ElectricityBraking",
            title = "Trolley Brak. (kWh)",
            width = new Length(150, LengthUnit.Pixel),
            stretchable = false,
            makeCell = () => new Label(),
            bindCell = (e, i) => ((Label)e).text = list[i].ElectricityBraking,
        });
        // Each call creates a new view; a table from an earlier call is removed first, so the
        // container holds only one list view.
        multiColumnListView.itemsSource = list;
        // Pointer presses anywhere on the view are routed to HandleDoubleClickEdit.
        multiColumnListView.RegisterCallback<PointerDownEvent>(HandleDoubleClickEdit);
        // Q returns the first MultiColumnListView below the container, or null when there is none
        // yet.
        var oldTable = listViewContainer.Q<MultiColumnListView>();
        if (oldTable != null)
        {
            listViewContainer.Remove(oldTable);
        }
        listViewContainer.Add(multiColumnListView);
    }

    private void ToggleSurfaceVisibility(ChangeEvent<bool> evt, int selectedIndex = -1)
    {
        // The default of -1 stands for no row, and main is only called for a non-negative index.
        if (selectedIndex >= 0)
        {
            main.SetSurfaceVisibility(selectedIndex, evt.newValue);
        }
    }

    private void ChangeName(ChangeEvent<string> evt, int selectedIndex = -1)
    {
        // Calls main only when the index is inside the current row list; for example, an index of
        // 5 with 5 rows is ignored.
        if (selectedIndex >= 0 && list.Count>selectedIndex)
        {
            main.ChangeSurfaceName(selectedIndex, evt.newValue);
        }
    }

    private void ChangeGroupName(ChangeEvent<string> evt, int selectedIndex = -1)
    {
        // Uses the same bounds as ChangeName before passing the new group name to main.
        if (selectedIndex >= 0 && list.Count>selectedIndex)
        {
            main.ChangeSurfaceGroupName(selectedIndex, evt.newValue);
        }
    }

    private void HandleDoubleClickEdit(PointerDownEvent evt)
    {
    } 

    internal void SetDropDownSelection(AlmaJunction src, AlmaJunction dst, Truck truck)
    {
        // IndexOf gives -1 for an item not in the cached collections, which leaves that dropdown
        // with no selection.
        int srcIdx = almaJunctions.IndexOf(src);
        int dstIdx = almaJunctions.IndexOf(dst);
        // trucks is an array, so it is copied into a list only to use IndexOf.
        int truckIdx = trucks.ToList().IndexOf(truck);
        srcDropdown.index = srcIdx;
        dstDropdown.index = dstIdx;
        truckDropdown.index = truckIdx;
    }

    internal void ClearSelection()
    {
        // Resets all three indexes to no selection, then blanks the shown text with
        // SetValueWithoutNotify so the blanking raises no change event.
        srcDropdown.index = -1;
        dstDropdown.index = -1;
        truckDropdown.index = -1;
        srcDropdown.SetValueWithoutNotify("");
        dstDropdown.SetValueWithoutNotify("");
        truckDropdown.SetValueWithoutNotify("");

        // Clears only the choice lists made by ToList in UI_RefreshDropDownLists; almaJunctions
        // and trucks keep their items until the next refresh.
        srcDropdown.choices.Clear();
        dstDropdown.choices.Clear();
        truckDropdown.choices.Clear();
    }
}
