/*
 * Shows mine plan rows in a multi-column list view and runs staged checks over them. Location
 * names are matched to known locations to fill each row's points, those point pairs are tested for
 * haul paths, and then loaded and empty travel times are computed. The results can be copied to
 * the clipboard as rows. The state shared by every method is originalList (read from
 * main.MinePlanElements), filteredList (the list the view binds and indexes), the flag column
 * list, the hide-valid toggle and currentStage. InitialiseMinePlanPanel must run first, because
 * the stage and rebuild methods use the buttons and view it creates. Each stage handler enables
 * the next button only after it succeeds.
 */
using ALMACore.Core.DataTypes;
using ALMACore.Core.Data;
using ALMACore.Data.Cables;
using ALMACore.Equipment;
using ALMACore.FileReader;
using ALMACore.FileReader.XMLReader;
using static ALMACore.HaulNet.HaulSegmentProperties;
using ALMACore.HaulNet.Optimiser;
using ALMACore.Maths.FloatArrays;
using ALMACore.MinePlanning;
using ALMACore.Physics.Tyres;
using ALMACore.Physics.Turbulence;
using ALMACore.RFID;
using ALMACore.RFID.Base_Classes;
using ALMACore.Simulation;
using ALMACore.Simulation.TimeManager;
using ALMACore.SimulationTesting;
using ALMACore.StringFormat;
using ALMACore.UiHelper;
using SFB;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;
using Debug = UnityEngine.Debug;

/// <summary>
/// Drives the mine plan table, where each stage (load, validate locations, validate paths,
/// simulate, export) unlocks the next. Row validity flags set by one stage decide which rows later
/// stages process and which rows stay visible while valid rows are hidden.
/// </summary>
public class MinePlanResultsTable
{
    /// <summary>
    /// Owner that supplies MinePlanElements, progress and log helpers, and the queued rebuild and
    /// refresh of this table.
    /// </summary>
    public MainUI main;

    /// <summary>
    /// Holds the list last read from main.MinePlanElements, not a copy, so changes made here are
    /// seen by main. The path and simulate runs rely on its order, because their junction lists are
    /// indexed in parallel with it.
    /// </summary>
    public List<MinePlanDataClass> originalList;
    /// <summary>
    /// Source of the view's rows; every bindCell reads filteredList[i], so it must be the same list
    /// given to itemsSource. It is either originalList itself or a new list of rows still invalid
    /// for the current stage.
    /// </summary>
    public List<MinePlanDataClass> filteredList;

    /// <summary>
    /// One entry per distinct restriction flag. It drives one view column each and the export
    /// header order, and each flag column's bindCell indexes into it by position.
    /// </summary>
    public List<HaulSegmentRestrictionFlag> flags;

    #region Buttons
    private MultiColumnListView multiColumnListView;
    Button loadMinePlanButton;
    Button validateLocationButton;
    Button validatePathButton;
    Button runSimulationsButton;
    Toggle hideValidElementsToggle;
    Button exportButton;
    /// <summary>
    /// Makes the button lookups and handler wiring happen once, while the list view itself is
    /// rebuilt on every InitialiseMinePlanPanel call.
    /// </summary>
    private bool registerd = false;
    /// <summary>
    /// Mirrors the hide-valid toggle; it decides both which rows are shown and which rows the path
    /// and simulate loops skip.
    /// </summary>
    private bool filtered = false;
    #endregion

    /// <summary>
    /// Stages in workflow order; the current stage picks the highlighted button and the validity
    /// flag used for hiding.
    /// </summary>
    private enum Stage
    {
        None, 
        Load,
        ValidateLocation,
        ValidatePath,
        ValidateSimulation,
        Export
    }

    private Stage currentStage = Stage.None;
    /// <summary>
    /// Takes the active-stage style off all five buttons and puts it on the one matching the stage,
    /// so exactly one is highlighted. Re-setting the current stage is a no-op. The buttons must
    /// already be queried, so this needs InitialiseMinePlanPanel to have run.
    /// </summary>
    private void SetCurrentStage(Stage stage)
    {
        if (stage == currentStage)
        {
            return;
        }

        loadMinePlanButton.RemoveFromClassList("almaStageActive");
        validateLocationButton.RemoveFromClassList("almaStageActive");
        validatePathButton.RemoveFromClassList("almaStageActive");
        runSimulationsButton.RemoveFromClassList("almaStageActive");
        exportButton.RemoveFromClassList("almaStageActive");

        // None and Load share the load button, since nothing has been validated yet.
        if (stage == Stage.None || stage == Stage.Load)
        {
            loadMinePlanButton.AddToClassList("almaStageActive");
        }
        else if (stage == Stage.ValidateLocation)
        {
            validateLocationButton.AddToClassList("almaStageActive");
        }
        else if (stage == Stage.ValidatePath)
        {
            validatePathButton.AddToClassList("almaStageActive");
        }
        else if (stage == Stage.ValidateSimulation)
        {
            runSimulationsButton.AddToClassList("almaStageActive");
        }
        else if (stage == Stage.Export)
        {
            exportButton.AddToClassList("almaStageActive");
        }

        currentStage = stage;
    }

    /// <summary>
    /// Only stores references here; the view and buttons do not exist until InitialiseMinePlanPanel
    /// runs.
    /// </summary>
    public MinePlanResultsTable(MainUI main)
    {
        this.main = main;

        this.originalList = main.MinePlanElements;

        filteredList = new List<MinePlanDataClass>();
        flags = new List<HaulSegmentRestrictionFlag>();
    }

    /// <summary>
    /// Returns true for a row that is already valid for the given stage while hiding is on. The
    /// path and simulation loops skip such rows, so with hiding on only the rows still shown as
    /// invalid are computed again.
    /// </summary>
    private bool Filtered(MinePlanDataClass data, Stage stage)
    {
        // With hiding off nothing is skipped, so every eligible row is computed again.
        if (filtered)
        {
            switch (stage)
            {
                case Stage.None:
                case Stage.Load:
                    return false;
                case Stage.ValidateLocation:
                    return data.ValidLocation;
                case Stage.ValidatePath:
                    return data.ValidPathBool;
                case Stage.ValidateSimulation:
                    // A row counts as done only when both travel times are valid; one valid time
                    // is not enough to skip it.
                    return data.ValidTravelTimeLoaded && data.ValidTravelTimeEmpty;
                case Stage.Export:
                    return data.ValidTravelTimeLoaded && data.ValidTravelTimeEmpty;
                default:
                    return false;
            }
        }

        return false;
    }

    /// <summary>
    /// Rebuilds filteredList for currentStage using the opposite of each test in Filtered, so the
    /// shown rows are exactly the ones the loops will recompute. For example, with 10 rows of which
    /// 3 have ValidLocation false, the location stage shows those 3. For None and Load, and with
    /// hiding off, filteredList becomes the same object as originalList. Other stages make a new
    /// list, which does not pick up later flag changes until it is regenerated.
    /// </summary>
    private void GenerateFilteredList()
    {
        if (filtered) //generate a list of invalid locations
        {
            switch (currentStage)
            {
                case Stage.None:
                case Stage.Load:
                    filteredList = originalList;
                    break;
                case Stage.ValidateLocation:
                    filteredList = originalList.Where(s => !s.ValidLocation).ToList();
                    break;
                case Stage.ValidatePath:
                    filteredList = originalList.Where(s => !s.ValidPathBool).ToList();
                    break;
                case Stage.ValidateSimulation:
                    filteredList = originalList.Where(s => !s.ValidTravelTimeLoaded || !s.ValidTravelTimeEmpty).ToList();
                    break;
                case Stage.Export:
                    filteredList = originalList.Where(s => !s.ValidTravelTimeLoaded || !s.ValidTravelTimeEmpty).ToList();
                    break;
                default:
                    filteredList = originalList;
                    break;
            }
        }
        else //default to whole list
        {
            filteredList = originalList;
        }
    }

    /// <summary>
    /// With hiding on these indices point into filteredList, not originalList.
    /// </summary>
    public IEnumerable<int> GetSelectedIndicies()
    {
        return multiColumnListView.selectedIndices;
    }

    /// <summary>
    /// Accepts every surface; the argument is never examined.
    /// </summary>
    private bool IsVisible(SurfaceDataClass s)
    {
        return true;
    }

    /// <summary>
    /// Re-reads main.MinePlanElements, because main may hold a different list than before, and then
    /// regenerates the filtered rows. Button states are reset only before any validation has run,
    /// so later stages keep their progress. Export is enabled whenever any row exists.
    /// </summary>
    public void UI_RebuildItems()
    {
        originalList = main.MinePlanElements;
        GenerateFilteredList();

        if (currentStage == Stage.None || currentStage == Stage.Load)
        {
            // A non-empty plan enables only location validation, since the path and simulate
            // stages depend on its results.
            if (this.originalList.Count > 0)
            {
                SetCurrentStage(Stage.Load);
                this.validateLocationButton.SetEnabled(true);
                this.validatePathButton.SetEnabled(false);
                this.runSimulationsButton.SetEnabled(false);
            }
            else
            {
                this.validateLocationButton.SetEnabled(false);
                this.validatePathButton.SetEnabled(false);
                this.runSimulationsButton.SetEnabled(false);
            }
        }

        this.exportButton.SetEnabled(this.originalList.Count > 0);

        // The source is reassigned before Rebuild because GenerateFilteredList may have produced a
        // new list object with a different row count.
        multiColumnListView.itemsSource = filteredList;
        multiColumnListView.Rebuild();

    }

    /// <summary>
    /// Collects the distinct flags across all rows in order of first appearance, using the flag
    /// type's own equality. Rows flagged [A,B] and [B,C] give [A,B,C]. An empty plan gives an empty
    /// list, and so no flag columns.
    /// </summary>
    private List<HaulSegmentRestrictionFlag> GenerateUniqueFlagList(List<MinePlanDataClass> minePlanElements)
    {
        var seenFlags = new HashSet<HaulSegmentRestrictionFlag>();
        var uniqueFlagsSegmentList = new List<HaulSegmentRestrictionFlag>();

        foreach (var item in minePlanElements)
        {
            IEnumerable<HaulSegmentRestrictionFlag> flags = item.Flags.GetFlags();
            foreach (var flag in flags)
            {
                // HashSet.Add returns false for a flag already seen, which keeps the later
                // duplicate out of the ordered list.
                if (seenFlags.Add(flag)) // Returns true if the flag was added (i.e., unique)
                {
                    uniqueFlagsSegmentList.Add(flag);
                }
            }
        }
        return uniqueFlagsSegmentList;
    }
    /// <summary>
    /// Rebinds the visible cells without replacing itemsSource, so it only suits changes made in
    /// place while the shown row set stays the same.
    /// </summary>
    public void UI_RefreshItems()
    {
        multiColumnListView.RefreshItems();
        this.exportButton.SetEnabled(this.originalList.Count > 0);
    }

    VisualElement listViewContainer;
    /// <summary>
    /// Each call builds a fresh list view, which picks up the flag columns of the current plan. The
    /// buttons and toggle are looked up and wired only on the first call. The root must contain the
    /// named container and controls.
    /// </summary>
    public void InitialiseMinePlanPanel(VisualElement root)
    {
        listViewContainer = root.Q<VisualElement>("ListViewContainer");

        SetupMinePlanListView();

        if(!registerd)
        {
            
                loadMinePlanButton = root.Q<Button>("loadMinePlanButton");
                validateLocationButton = root.Q<Button>("validateLocationsButton");
                validatePathButton = root.Q<Button>("validatePathsButton");
                runSimulationsButton = root.Q<Button>("RunSimulationsButton");
                hideValidElementsToggle = root.Q<Toggle>("hideValidToggle");

                // Removing the handler before adding it keeps a single subscription even if this
                // block ever runs again.
                loadMinePlanButton.clicked -= LoadMinePlanButton_clicked;
                loadMinePlanButton.clicked += LoadMinePlanButton_clicked;

                validateLocationButton.clicked -= ValidateLocationButton_clicked;
                validateLocationButton.clicked += ValidateLocationButton_clicked;

                validatePathButton.clicked -= ValidatePathButton_clicked;
                validatePathButton.clicked += ValidatePathButton_clicked;

                runSimulationsButton.clicked -= RunSimulationsButton_clicked;
                runSimulationsButton.clicked += RunSimulationsButton_clicked;

                exportButton = root.Q<Button>("ExportButton");
                // Export starts disabled until UI_RebuildItems sees rows or a simulation succeeds.
                exportButton.SetEnabled(false);
                exportButton.clicked -= ExportButton_clicked;
                exportButton.clicked += ExportButton_clicked;

                hideValidElementsToggle.UnregisterValueChangedCallback(OnHideValidElementChanged);
                hideValidElementsToggle.RegisterValueChangedCallback(OnHideValidElementChanged);
                registerd = true;
        }
    }

    /// <summary>
    /// Regenerates the shown rows for the current stage and queues a full rebuild rather than a
    /// refresh, because the item list object and its count may change.
    /// </summary>
    private void OnHideValidElementChanged(ChangeEvent<bool> evt)
    {
        filtered = evt.newValue;
        GenerateFilteredList();

        main?.QueueMinePlanResultRebuild();
    }

    /// <summary>
    /// Async void event handler that runs the travel time pass over all eligible rows. On success
    /// it rebuilds when hiding is on, because rows that became valid must disappear. Otherwise it
    /// only refreshes cells changed in place. It then enables export and marks the simulation
    /// stage.
    /// </summary>
    private async void RunSimulationsButton_clicked()
    {
        CancellationTokenSource cts = new CancellationTokenSource();
        ParallelOptions parallelOptions = new ParallelOptions
        {
            MaxDegreeOfParallelism = Environment.ProcessorCount,
            CancellationToken = cts.Token
        };

        var success = await RunSimulateSummary(cts, parallelOptions);

        if (success)
        {
            //after calculation
            if (filtered)
            {
                main.QueueMinePlanResultRebuild();
            }
            else
            {
                main.QueueMinePlanResultRefresh();
            }

            exportButton.SetEnabled(true);
            SetCurrentStage(Stage.ValidateSimulation);
        }
    }

    /// <summary>
    /// Returns false when there is no manager instance or it has no trucks, leaving all rows
    /// untouched. Only the first truck is used. Core properties, haul network properties and the
    /// truck are prepared in that order before any query. Rows that pass the checks are sent in one
    /// batch. The indicies list records each sent row's position in originalList, so output j
    /// belongs to row indicies[j].
    /// </summary>
    private async Task<bool> RunSimulateSummary(CancellationTokenSource cts, ParallelOptions parallelOptions)
    {
        ALMAManagerV2 almaInstance = ALMAInstance.GetInstance();
        if (almaInstance == null)
        {
            return false;
        }

        var truckArray = almaInstance.GetTrucks();
        Truck truck;
        if (truckArray.Length > 0)
        {
            truck = truckArray[0];
        }
        else
        {
            return false; //exit
        }

        await almaInstance.SetAlmaPropertiesCore();
        await almaInstance.SetAlmaPropertiesHaulnet();
        await truck.Prepare_Async();

        var operatorBehaviour = OperatorBehaviour.Default;
        var progress = main.GetProgressHelper("Mine Plan Simulate", ALMAProgressType.Percent);

        List<(AlmaJunction, AlmaJunction, HaulSegmentFlagList)> inputVec = new();
        List<int> indicies = new();

        // One lookup per row in originalList order, so startJunctions[i] and endJunctions[i]
        // belong to originalList[i].
        var startJunctions = almaInstance.GetAlmaLocationsFromPoints(originalList.Select(s => s.SourcePoint).ToList());
        var endJunctions = almaInstance.GetAlmaLocationsFromPoints(originalList.Select(s => s.DestinationPoint).ToList());
        
        // Resolves the plan's distinct flags to the manager's flag objects once, instead of once
        // per row.
        var globalFlags = almaInstance.GetAlmaFlags(GenerateUniqueFlagList(main.MinePlanElements));

        for (int i = 0; i < originalList.Count; i++)
        {
            var item = originalList[i];
            // Rows skipped here keep their previous travel time text and validity.
            if (Filtered(item, Stage.ValidateSimulation))
            {
                continue;
            }

            // A row needs a found source, a found destination and a found path from the earlier
            // stages. Rows that fail keep their old time values.
            if (item.ValidSource && item.ValidDestination && item.ValidPathBool)
            {
                var startJunction = startJunctions[i];
                var endJunction = endJunctions[i];

                if (startJunction != null && endJunction != null)
                {
                    item.ValidSource = true;
                    item.ValidDestination = true;
                    // Swaps the row's parsed flags for the manager's matching flag objects before
                    // the query.
                    var flags = GetFlagList(item.Flags.GetFlags(), globalFlags);
                    inputVec.Add((startJunction, endJunction, flags));
                    indicies.Add(i);
                }

            }
        }
        progress?.Report(0, ALMAProgressType.binaryStatus);

        List<(CycleActivity, CycleActivity)> output = new(filteredList.Count);
        // Fills output with one pair of loaded and empty cycle activities per entry of inputVec,
        // in the same order.
        await almaInstance.GetAlmaTravelTimeSummary(output, inputVec, operatorBehaviour, truck, false, progress);

        var count = output.Count;

        for (int j = 0; j < count; j++)
        {
            var calcResult = output[j];
            var inputIndex = indicies[j];

            var inputResult = originalList[inputIndex];
            // Durations are summed as seconds; for example 750 loaded seconds is displayed as
            // 12.5000 minutes.
            var loadedSeconds = calcResult.Item1.Duration.Times.Sum();
            var emptySeconds = calcResult.Item2.Duration.Times.Sum();

            // The N4 format gives four decimals, with group and decimal separators taken from the
            // current culture.
            inputResult.TravelTimeLoaded = (loadedSeconds / 60.0).ToString("N4");
            inputResult.TravelTimeEmpty = (emptySeconds / 60.0).ToString("N4");
            // A time counts as valid only when its total is strictly between 0 and 1,000,000
            // seconds; zero, negative or larger totals are marked invalid.
            inputResult.ValidTravelTimeLoaded = loadedSeconds > 0 && loadedSeconds < 1000000;
            inputResult.ValidTravelTimeEmpty = emptySeconds > 0 && emptySeconds < 1000000;
        }

        return true;
    }

    /// <summary>
    /// For each of the row's flags, in order, this picks the first global flag whose FlagName
    /// matches ignoring case. Row flags with no match are dropped. For example, row flags [wet,
    /// Night] against global [WET, DAY] give [WET].
    /// </summary>
    private HaulSegmentFlagList GetFlagList(List<HaulSegmentRestrictionFlag> minePlanList, HaulSegmentRestrictionFlag[] globalList)
    {
        List<HaulSegmentRestrictionFlag> resultList = new List<HaulSegmentRestrictionFlag>();

        for (int i = 0; i < minePlanList.Count; i++)
        {
            for(int j = 0; j < globalList.Length; j++)
            {
                if (string.Equals(globalList[j].FlagName, minePlanList[i].FlagName, StringComparison.OrdinalIgnoreCase))
                {
                    resultList.Add(globalList[j]);
                    break;
                }
            }
        }

        return new HaulSegmentFlagList(resultList);
    }

    /// <summary>
    /// Simulation is disabled while paths are checked and re-enabled only on success. After a
    /// failed run it stays off until paths are validated again.
    /// </summary>
    private async void ValidatePathButton_clicked()
    {
        runSimulationsButton.SetEnabled(false);
        CancellationTokenSource cts = new CancellationTokenSource();
        ParallelOptions parallelOptions = new ParallelOptions
        {
            MaxDegreeOfParallelism = Environment.ProcessorCount,
            CancellationToken = cts.Token
        };

        var success = await RunValidatePaths(cts, parallelOptions);

        if (success)
        {
            //after calculation
            if (filtered)
            {
                main.QueueMinePlanResultRebuild();
            }
            else
            {
                main.QueueMinePlanResultRefresh();
            }

            runSimulationsButton.SetEnabled(true);
            SetCurrentStage(Stage.ValidatePath);
        }
    }

    /// <summary>
    /// Uses the same setup and first-truck rule as the simulation pass. It sends each row's own
    /// parsed flags rather than the manager-resolved ones. Only rows with both locations found and
    /// both junctions resolved are checked. The indicies list maps each result back to its row.
    /// </summary>
    private async Task<bool> RunValidatePaths(CancellationTokenSource cts, ParallelOptions parallelOptions)
    {
        ALMAManagerV2 almaInstance = ALMAInstance.GetInstance();
        if (almaInstance == null)
        {
            return false;
        }

        var truckArray = almaInstance.GetTrucks();
        Truck truck;
        if (truckArray.Length > 0)
        {
            truck = truckArray[0];
        }
        else
        {
            return false; //exit
        }

        await almaInstance.SetAlmaPropertiesCore();
        await almaInstance.SetAlmaPropertiesHaulnet();
        await truck.Prepare_Async();

        var operatorBehaviour = OperatorBehaviour.Default;
        var progress = main.GetProgressHelper("Mine Plan Path Validation", ALMAProgressType.Percent);

        progress?.Report(0, ALMAProgressType.binaryStatus);

        List<(AlmaJunction, AlmaJunction, HaulSegmentFlagList)> inputVec = new();
        List<int> indicies = new();

        var startJunctions = almaInstance.GetAlmaLocationsFromPoints(originalList.Select(s => s.SourcePoint).ToList());
        var endJunctions = almaInstance.GetAlmaLocationsFromPoints(originalList.Select(s => s.DestinationPoint).ToList());

        for (int i = 0; i < originalList.Count; i++)
        {
            var item = originalList[i];
            if (Filtered(item, Stage.ValidatePath))
            {
                continue;
            }

            // Needs the source and destination found by the location stage, whose points were
            // stored on the row.
            if (item.ValidSource && item.ValidDestination)
            {
                var startJunction = startJunctions[i];
                var endJunction = endJunctions[i];

                if (startJunction != null && endJunction != null)
                {
                    item.ValidSource = true;
                    item.ValidDestination = true;
                    inputVec.Add((startJunction, endJunction, item.Flags));
                    indicies.Add(i);
                }

            }
        }

        List<(bool, bool)> output = new(filteredList.Count);
        // Fills output with one pair of booleans per entry of inputVec, in the same order.
        await almaInstance.HasAlmaPath(output, inputVec, operatorBehaviour, truck, false, progress);

        var count = output.Count;
        for (int i = 0; i < count; i++)
        {
            var calcResult = output[i];
            var inputIndex = indicies[i];

            var inputResult = originalList[inputIndex];

            // Every checked row has its travel times reset, so a time computed for an older path
            // result cannot remain shown as valid.
            inputResult.TravelTimeLoaded = "...";
            inputResult.TravelTimeEmpty = "...";
            inputResult.ValidTravelTimeLoaded = false;
            inputResult.ValidTravelTimeEmpty = false;

            // The path counts as found only when both returned values are true; the text becomes
            // "True" or "not found".
            if (calcResult.Item1 && calcResult.Item2)
            {
                inputResult.PathValid = true.ToString();
                inputResult.ValidPathBool = true;
            }
            else
            {
                inputResult.PathValid = "not found";
                inputResult.ValidPathBool = false;
            }
        }

        return true;
    }

    /// <summary>
    /// Both later stages are disabled first, because new locations make earlier path and time
    /// results stale.
    /// </summary>
    private async void ValidateLocationButton_clicked()
    {
        runSimulationsButton.SetEnabled(false);
        validatePathButton.SetEnabled(false);
        CancellationTokenSource cts = new CancellationTokenSource();
        ParallelOptions parallelOptions = new ParallelOptions
        {
            MaxDegreeOfParallelism = Environment.ProcessorCount,
            CancellationToken = cts.Token
        };

        var success = await RunValidateLocationNames(cts, parallelOptions);

        if (success)
        {
            if (filtered)
            {
                main.QueueMinePlanResultRebuild();
            }
            else
            {
                main.QueueMinePlanResultRefresh();
            }
            validatePathButton.SetEnabled(true);
            SetCurrentStage(Stage.ValidateLocation);
        }
    }

    /// <summary>
    /// Matches each shown row's source and destination names to the manager's locations. With
    /// hiding on, only the rows currently listed as invalid are checked. Each row runs as its own
    /// thread-pool task and writes only to its own row. A match stores the location's point on the
    /// row, and the later stages query with those points. Every processed row has its path and time
    /// fields reset.
    /// </summary>
    private async Task<bool> RunValidateLocationNames(CancellationTokenSource cts, ParallelOptions parallelOptions)
    {
        ALMAManagerV2 almaInstance = ALMAInstance.GetInstance();
        if (almaInstance == null)
        {
            return false;
        }

        var truckArray = almaInstance.GetTrucks();
        Truck truck;
        if (truckArray.Length > 0)
        {
            truck = truckArray[0];
        }
        else
        {
            return false; //exit
        }

        await almaInstance.SetAlmaPropertiesCore();
        await almaInstance.SetAlmaPropertiesHaulnet();
        await truck.Prepare_Async();

        // Fetched once and only read by the tasks.
        var locations = almaInstance.GetAlmaLocations();
        var progress = main.GetProgressHelper("Main Plan Path Validation", ALMAProgressType.Percent);

        progress.Report(0, ALMAProgressType.binaryStatus);//property is calculating

        int completedCount = 0;
        int total = filteredList.Count;
        // Reports about every 1% of rows. For example, with 250 rows the interval is 250/100+1 =
        // 3. The +1 keeps the interval at least 1 when there are fewer than 100 rows and avoids a
        // modulo by zero.
        int progressUpdateInterval = total / 100 + 1;

        List<Task> tasks = new List<Task>();

        foreach (var item in filteredList)
        {
            Task task = Task.Run(async () =>
            {
                // The first location whose name matches ignoring case wins; no match leaves the
                // row marked invalid and its point unchanged.
                var sourceLocation = locations.FirstOrDefault(s => string.Equals(s.Name, item.Source, StringComparison.OrdinalIgnoreCase));
                var destinationLocation = locations.FirstOrDefault(s => string.Equals(s.Name, item.Destination, StringComparison.OrdinalIgnoreCase));

                // The row's previous path and time results are cleared, because they belonged to
                // the old locations.
                item.PathValid = "...";
                item.ValidPathBool = false;
                item.TravelTimeLoaded = "...";
                item.TravelTimeEmpty = "...";
                item.ValidTravelTimeLoaded = false;
                item.ValidTravelTimeEmpty = false;

                if (sourceLocation != null)
                {
                    item.ValidSource = true;
                    item.SourcePoint = sourceLocation.Point;
                }
                else
                {
                    item.ValidSource = false;
                }

                if (destinationLocation != null)
                {
                    item.ValidDestination = true;
                    item.DestinationPoint = destinationLocation.Point;
                }
                else
                {
                    item.ValidDestination = false;
                }

                // Progress update
                int currentCompleted = Interlocked.Increment(ref completedCount);
                // The interlocked counter gives each task a unique completion number. For example,
                // completion 150 of 250 reports 60 percent.
                if (currentCompleted % progressUpdateInterval == 0)
                {
                    progress?.Report(100 * currentCompleted / total, ALMAProgressType.binaryStatus);
                }

            }, cts.Token);
            tasks.Add(task);
        }
        await Task.WhenAll(tasks);
        // The final 100% is reported separately because the interval can skip the last completion.
        progress?.Report(100, ALMAProgressType.binaryStatus);
        return true;
    }

    /// <summary>
    /// Disables all three validation stages and marks the load stage before the file dialog opens.
    /// If the dialog is cancelled, those stages stay disabled. Importing itself is done by the
    /// wizard, which receives the chosen path.
    /// </summary>
    private void LoadMinePlanButton_clicked()
    {
        runSimulationsButton.SetEnabled(false);
        validatePathButton.SetEnabled(false);
        validateLocationButton.SetEnabled(false);
        SetCurrentStage(Stage.Load);

        // The false argument allows only one file to be picked.
        var paths = StandaloneFileBrowser.OpenFilePanel("Select MinePlan CSV File", "", "csv", false);
        var path = paths.Length > 0 ? paths[0] : null;

        if (path == null || path == string.Empty || path.Count() < 1)
        {
            return;
        }
        //create and show wizard
        AlmaModelWizardSpawnerHelper.ShowImportMinePlanWizard(path, main.GetProgressHelper("Load Mine Plan", ALMAProgressType.Percent), main.GetLogHelper(LogType.Log));
    }

    /// <summary>
    /// Copies a header row and one row per entry of originalList to the clipboard; hidden valid
    /// rows are included. Flag columns follow the flags list, in the same order as the view. With
    /// flags [A,B] the header is ID, Date, Tonnes, Source, Destination, A, B, ValidPath,
    /// LoadedTime, EmptyTime, which is ten columns.
    /// </summary>
    private void ExportButton_clicked()
    {
        if (originalList.Count > 0)
        {
            var data = new List<string[]>();

            var headers = new string[] { "ID", "Date", "Tonnes", "Source", "Destination" };
            var additional = new string[] { "ValidPath", "LoadedTime", "EmptyTime" };

            var combinedHeaders = new List<string>();
            combinedHeaders.AddRange(headers);
            // Header cells use the flag's ToString, while the view's column titles use FlagName.
            combinedHeaders.AddRange(flags.Select(s => s.ToString()));
            combinedHeaders.AddRange(additional);
            data.Add(combinedHeaders.ToArray());

            foreach (var item in originalList)
            {
                var componentsA = new string[] { item.Index.ToString(), item.Date, item.Tonnes, item.Source, item.Destination };
                var componentsB = new List<string>();

                foreach (var flag in flags)
                {
                    // Each flag cell holds "True" or "False" for whether the row carries that
                    // flag.
                    var has = item.Flags.HasFlag(flag);
                    componentsB.Add(has.ToString());
                }
                var componentsC = new string[] { item.PathValid, item.TravelTimeLoaded, item.TravelTimeEmpty };

                var combinedComponents = new List<string>();
                combinedComponents.AddRange(componentsA);
                combinedComponents.AddRange(componentsB);
                combinedComponents.AddRange(componentsC);

                data.Add(combinedComponents.ToArray());
            }

             MainUI.HandleClipboardCopy (data);

            SetCurrentStage(Stage.Export);

        }
    }

    /// <summary>
    /// Builds a new view with five fixed columns, one column per distinct flag, then the path and
    /// two travel time columns. Each bindCell reads the filteredList field when it runs, so a later
    /// reassignment of that field is followed automatically. The new view replaces any earlier one
    /// in the container.
    /// </summary>
    public void SetupMinePlanListView()
    {
        // Create a multi-column ListView instance
        multiColumnListView = new MultiColumnListView();

        multiColumnListView.bindingPath = "list";
        multiColumnListView.showBoundCollectionSize = false;
        // Dynamic height virtualization lets rows size to their content while off-screen rows are
        // not built.
        multiColumnListView.virtualizationMethod = CollectionVirtualizationMethod.DynamicHeight;

        // Define the columns for the ListView
        multiColumnListView.columns.Add(new Column
        {
            bindingPath = "Index",
            title = "ID",
            width = new Length(75, LengthUnit.Pixel),
            stretchable = false,
            makeCell = () => new Label(), // Create a VisualElement for each row
            bindCell = (e, i) => ((Label)e).text = filteredList[i].Index.ToString(), // Bind the text element to the data
        });
        multiColumnListView.columns.Add(new Column
        {
            bindingPath = "Date",
            title = "Date",
            width = new Length(150, LengthUnit.Pixel),
            stretchable = false,
            makeCell = () => new Label(), // Create a VisualElement for each row
            bindCell = (e, i) => ((Label)e).text = filteredList[i].Date, // Bind the text element to the data
        });
        multiColumnListView.columns.Add(new Column
        {
            bindingPath = "Tonnes",
            title = "Tonnes",
            width = new Length(150, LengthUnit.Pixel),
            stretchable = false,
            makeCell = () => new Label(), // Create a VisualElement for each row
            bindCell = (e, i) => ((Label)e).text = filteredList[i].Tonnes, // Bind the text element to the data
        });
        multiColumnListView.columns.Add(new Column
        {
            bindingPath = "Source",
            title = "Source",
            width = new Length(150, LengthUnit.Pixel),
            stretchable = false,
            makeCell = () => new Label(), // Create a VisualElement for each row
            bindCell = (e, i) =>
            {
                ((Label)e).text = filteredList[i].Source;
                // Cells are reused when rows scroll, so the validity column binders set one style
                // class and remove the other on every bind.
                if (filteredList[i].ValidSource)
                {
                    ((Label)e).RemoveFromClassList("almaInvalid");
                    ((Label)e).AddToClassList("almaValid");
                }
                else
                {
                    ((Label)e).RemoveFromClassList("almaValid");
                    ((Label)e).AddToClassList("almaInvalid");
                }
            } // Bind the text element to the data
        });
        multiColumnListView.columns.Add(new Column
        {
            bindingPath = "Destination",
            title = "Destination",
            width = new Length(150, LengthUnit.Pixel),
            stretchable = false,
            makeCell = () => new Label(), // Create a VisualElement for each row
            bindCell = (e, i) =>
            {
                ((Label)e).text = filteredList[i].Destination;
                if (filteredList[i].ValidDestination)
                {
                    ((Label)e).RemoveFromClassList("almaInvalid");
                    ((Label)e).AddToClassList("almaValid");
                }
                else
                {
                    ((Label)e).RemoveFromClassList("almaValid");
                    ((Label)e).AddToClassList("almaInvalid");
                }
            } // Bind the text element to the data
        });

        var index = 0;

        // Regenerates the flag list from the current plan, so the flag columns match the plan as
        // it is when the view is built.
        flags = GenerateUniqueFlagList(main.MinePlanElements);

        foreach (var flag in flags)
        {
            // The index is copied per column because index itself is shared by every lambda and
            // would read its final value at bind time.
            int columnFlagIndex = index;
            // Width is the name length times 7, clamped to 70–150 pixels. For example, 3
            // characters give 21 so 70, 15 give 105, and 30 give 210 so 150.
            multiColumnListView.columns.Add(new Column
            {
                bindingPath = flag.FlagName,
                title = flag.FlagName,
                width = new Length(Math.Min(Math.Max(70f, flag.FlagName.Length * 7), 150), LengthUnit.Pixel),
                stretchable = false,
                makeCell = () => new Label(), // Create a VisualElement for each row
                bindCell = (e, i) =>
                {
                    var label = (Label)e;
                    label.userData = columnFlagIndex;
                    var thisFlag = flags[columnFlagIndex];
                    if (filteredList[i].Flags.HasFlag(thisFlag))
                    {
                        label.text = true.ToString();
                    }
                    else
                    {
                        label.text = false.ToString();
                    }

                } // Bind the text element to the data
            });
            ++index;
        }

        multiColumnListView.columns.Add(new Column
        {
            bindingPath = "PathValid",
            title = "Path Valid",
            width = new Length(150, LengthUnit.Pixel),
            stretchable = false,
            makeCell = () => new Label(), // Create a VisualElement for each row
            bindCell = (e, i) =>
            {
                ((Label)e).text = filteredList[i].PathValid;
                if (filteredList[i].ValidPathBool)
                {
                    ((Label)e).RemoveFromClassList("almaInvalid");
                    ((Label)e).AddToClassList("almaValid");
                }
                else
                {
                    ((Label)e).RemoveFromClassList("almaValid");
                    ((Label)e).AddToClassList("almaInvalid");
                }
            } // Bind the text element to the data
        });
        multiColumnListView.columns.Add(new Column
        {
            bindingPath = "LoadedTT",
            title = "Loaded (mins)",
            width = new Length(150, LengthUnit.Pixel),
            stretchable = false,
            makeCell = () => new Label(), // Create a VisualElement for each row
            bindCell = (e, i) => {
                ((Label)e).text = filteredList[i].TravelTimeLoaded;
                if (filteredList[i].ValidTravelTimeLoaded)
                {
                    ((Label)e).RemoveFromClassList("almaInvalid");
                    ((Label)e).AddToClassList("almaValid");
                }
                else
                {
                    ((Label)e).RemoveFromClassList("almaValid");
                    ((Label)e).AddToClassList("almaInvalid");
                }
            } // Bind the text element to the data
        });
        multiColumnListView.columns.Add(new Column
        {
            bindingPath = "EmptyTT",
            title = "Empty (mins)",
            width = new Length(150, LengthUnit.Pixel),
            stretchable = false,
            makeCell = () => new Label(), // Create a VisualElement for each row
            bindCell = (e, i) => {
                ((Label)e).text = filteredList[i].TravelTimeEmpty;
                if (filteredList[i].ValidTravelTimeEmpty)
                {
                    ((Label)e).RemoveFromClassList("almaInvalid");
                    ((Label)e).AddToClassList("almaValid");
                }
                else
                {
                    ((Label)e).RemoveFromClassList("almaValid");
                    ((Label)e).AddToClassList("almaInvalid");
                }
            } // Bind the text element to the data
        });
        

        multiColumnListView.itemsSource = filteredList;

        // Unregistering first keeps a single pointer callback on the view.
        multiColumnListView.UnregisterCallback<PointerDownEvent>(HandleDoubleClickEdit);
        multiColumnListView.RegisterCallback<PointerDownEvent>(HandleDoubleClickEdit);

        // Removing the previous table keeps repeated initialisation from stacking several views in
        // the container.
        var oldTable = listViewContainer.Q<MultiColumnListView>();
        if (oldTable != null)
        {
            listViewContainer.Remove(oldTable);
        }
        //add it to the ux
        listViewContainer.Add(multiColumnListView);
    }

    /// <summary>
    /// On a left double click with a row selected, this asks the manager to draw the route between
    /// that row's source and destination points. The selected index is read against filteredList,
    /// matching what the view shows. The points come from location validation.
    /// </summary>
    private void HandleDoubleClickEdit(PointerDownEvent evt)
    {
        if (multiColumnListView.selectedIndex >= 0)
        {
            if (evt.button == (int)MouseButton.LeftMouse && evt.clickCount >= 2)
            {
                //clicked twice

                var item = filteredList[multiColumnListView.selectedIndex];

                AlmaPoint from = item.SourcePoint;
                AlmaPoint to = item.DestinationPoint;

                ALMAInstance.GetInstance()?.callDrawPath(from, to);
            }
        }
    }

    /// <summary>
    /// Empties the shared list in place, so main's MinePlanElements is emptied too when it is still
    /// the same object. When filteredList is that same object, its own Clear does nothing further.
    /// The buttons are disabled with null checks, so this also works before
    /// InitialiseMinePlanPanel. The view is not rebuilt here.
    /// </summary>
    internal void ClearResults()
    {
        originalList?.Clear();
        filteredList?.Clear();

        exportButton?.SetEnabled(false);
        runSimulationsButton?.SetEnabled(false);
        validatePathButton?.SetEnabled(false);
        validateLocationButton?.SetEnabled(false);
    }
}
