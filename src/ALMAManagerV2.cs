using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ALMACore.Core.DataTypes;
using ALMACore.Equipment;
using ALMACore.HaulNet.Optimiser;
using ALMACore.IO;
using ALMACore.MinePlanning;
using ALMACore.UiHelper;
using UnityEngine;
using static ALMACore.HaulNet.HaulSegmentProperties;

/// <summary>
/// The manager between the screen (MainUI and its wizards) and the core: it owns the one ALMA and
/// the one undo history, and pushes what the core holds back into the screen. This part holds the
/// core side (licence, project, trucks, flags, imports, mine plan, single trip); the scene part
/// (ALMAManagerV2.Scene.cs) draws the network and handles the selection.
/// </summary>
public partial class ALMAManagerV2 : MonoBehaviour
{
    [Header("Network materials")]
    public Material pointMaterial;
    public Material selectedPointMaterial;
    public Material segmentMaterial;
    public Material steepSegmentMaterial;
    public Material selectedSegmentMaterial;
    public Material locationLoadMaterial;
    public Material locationDumpMaterial;
    public Material locationStockpileMaterial;
    public Material locationJunctionMaterial;
    public Material selectedLocationMaterial;
    public Material surfaceMaterial;

    /// <summary>
    /// The screen; null while the manager has none, and then nothing is pushed back.
    /// </summary>
    private MainUI main;
    /// <summary>
    /// The core; made once, by the first SetMain with a path argument.
    /// </summary>
    private ALMA alma;
    private readonly UndoRedoManager undoRedoManager = new UndoRedoManager();

    /// <summary>
    /// The screen's console logger, or null while the manager has no screen.
    /// </summary>
    private Logger log => main?.GetLogHelper();

    /// <summary>
    /// Runs before MainUI.Awake (the host makes this object first), which reaches the manager
    /// through ALMAInstance.
    /// </summary>
    private void Awake()
    {
        if (!ALMAInstance.SetExperimentalInstance(this))
        {
            Debug.LogWarning("ALMAManagerV2: another manager is already registered");
        }
    }

    #region Screen and licence

    /// <summary>
    /// Hands the manager the screen; null takes it away, so that it stops calling into it.
    /// </summary>
    public void SetMain(MainUI main)
    {
        this.main = main;
    }

    /// <summary>
    /// Hands the manager the screen and starts the core: the ALMA constructor without a file name
    /// shows the validating-licence blocker and runs the licence check. The project at path (from
    /// the command line) is opened only once the core reports OK, that is once the check has
    /// passed and the default network is loaded.
    /// </summary>
    public void SetMain(MainUI main, string path)
    {
        SetMain(main);
        bool started = alma == null;
        if (started)
        {
            alma = new ALMA(log);
        }

        if (started || path != null)
        {
            StartCoroutine(WhenCoreReady(path));
        }
    }

    /// <summary>
    /// Waits for the core's OK, then shows what it holds and opens the project at path, if any.
    /// While the licence is refused the core never reports OK, and nothing is opened.
    /// </summary>
    private IEnumerator WhenCoreReady(string path)
    {
        while (alma.Status() != CoreStatus.OK)
        {
            yield return null;
        }

        ShowCoreProject(path);
    }

    private async void ShowCoreProject(string path)
    {
        await ShowProject();
        if (path != null)
        {
            await OpenProjectFile(path);
        }
    }

    private async Task OpenProjectFile(string path)
    {
        ALMAProject project = ALMAProject.LoadFromFile(path);
        if (project == null)
        {
            log?.Log("Error opening project " + path, ALMAProgressType.Error);
            return;
        }

        if (await callNewProject(project, main?.GetProgressHelper("Open Project", ALMAProgressType.None)))
        {
            log?.Log("Project loaded successfully: " + path, ALMAProgressType.Completed);
        }
    }

    /// <summary>
    /// True once the core has been started and while it is not loading a network.
    /// </summary>
    public bool ALMA_OK => alma != null && alma.Status() != CoreStatus.Loading;

    /// <summary>
    /// Checks the licence file at ALMA.LicensePath again and, when it is accepted, reloads the
    /// default network, which the screen then shows.
    /// </summary>
    public async Task<UiResponse> ResetAlmaCoreLicense()
    {
        if (alma == null)
        {
            return UiResponse.Failure("AlmaCore is not started");
        }

        var resp = await alma.ResetLicensePath(main?.GetProgressHelper("Licence", ALMAProgressType.None), log);
        if (resp.OK)
        {
            ClearHistory();
            await ShowProject();
        }
        return resp;
    }

    /// <summary>
    /// Sends a usage heartbeat to the licence server through the core, which logs the answer.
    /// </summary>
    public async Task SendHeartBeat(string version, double uptimeSeconds, string ip, string mac, string userName)
    {
        if (alma == null)
        {
            return;
        }

        HeartbeatData beat = new()
        {
            client_version = version,
            uptime = uptimeSeconds,
            ip = ip,
            mac = mac,
            username = userName
        };
        await alma.UIHelper_License_SendHeartBeat(beat, null, log);
    }

    #endregion

    #region Undo and redo

    public bool CanUndo => undoRedoManager.CanUndo;

    public bool CanRedo => undoRedoManager.CanRedo;

    /// <summary>
    /// Brings the screen's undo and redo buttons in line with the history.
    /// </summary>
    public void UpdateUndoRedoStatus()
    {
        main?.UpdateUndoRedoStatus();
    }

    public async Task OnUndo()
    {
        if (undoRedoManager.Undo())
        {
            await ShowNetwork();
        }
        UpdateUndoRedoStatus();
    }

    public async Task OnRedo()
    {
        if (undoRedoManager.Redo())
        {
            await ShowNetwork();
        }
        UpdateUndoRedoStatus();
    }

    /// <summary>
    /// Runs the edit, and puts it on the history only when taken says the core took it: a refused
    /// edit changed nothing, so it has nothing to undo.
    /// </summary>
    private bool ExecuteIfTaken(IUndoableAction action, Func<bool> taken)
    {
        action.Do();
        if (!taken())
            return false;
        // the history's first Do is the run above
        bool ran = true;
        undoRedoManager.ExecuteAction(new ActionCommand(() => { if (!ran) action.Do(); ran = false; }, action.Undo));
        return true;
    }

    /// <summary>
    /// A replaced network starts a new history: the old actions name points it may not have.
    /// </summary>
    private void ClearHistory()
    {
        undoRedoManager.Clear();
        UpdateUndoRedoStatus();
    }

    #endregion

    #region Project

    /// <summary>
    /// The core's current project: its network profiles and trucks.
    /// </summary>
    public async Task<ALMAProject> GetCurrentProject(bool readFromCache, Logger log)
    {
        if (alma == null)
        {
            return null;
        }
        return await alma.GetCurrentProject(readFromCache, log);
    }

    /// <summary>
    /// Makes project the current one (null starts a new, empty project) and shows it: the scene,
    /// the trees, the flags and the trucks; results of the old project are cleared. False when the
    /// core refused it.
    /// </summary>
    public async Task<bool> callNewProject(ALMAProject project, ALMAProgressHelper progress, Logger log = null)
    {
        if (alma == null)
        {
            return false;
        }

        if (!await alma.UIHelper_IO_LoadHaulageNetworkFromProject_Async(project, progress, log ?? this.log))
        {
            return false;
        }

        ClearHistory();
        if (main != null)
        {
            main.ClearMinePlanResults();
            main.ClearSimulationResults();
            main.ClearDataForChart();
        }
        await ShowProject();
        return true;
    }

    /// <summary>
    /// Shows the live network (RedrawNetwork, which also gives the segment tree), its flags, and
    /// its locations in the single trip's lists.
    /// </summary>
    private async Task ShowNetwork()
    {
        await RedrawNetwork();
        if (main != null)
        {
            main.SetFlags(ReadGlobalFlags());
            main.QueueSimulationDropDownListRebuild();
        }
    }

    private async Task ShowProject()
    {
        await ShowNetwork();
        PushTrucks();
    }

    #endregion

    #region Engine properties

    /// <summary>
    /// Sends the Engine panel's core settings to the core.
    /// </summary>
    public async Task SetAlmaPropertiesCore(Logger log = null)
    {
        if (alma != null)
        {
            await alma.SetAlmaPropertiesCore(EngineProperties.GetPropertiesCore(), log ?? this.log);
        }
    }

    /// <summary>
    /// Sends the Engine panel's haul network settings (rolling resistance, CSV rounding, ...) to
    /// the core.
    /// </summary>
    public async Task SetAlmaPropertiesHaulnet(Logger log = null)
    {
        if (alma != null)
        {
            await alma.SetAlmaPropertiesHaulnet(EngineProperties.GetPropertiesHaulnet(), log ?? this.log);
        }
    }

    #endregion

    #region Trucks

    /// <summary>
    /// The core's trucks, in order. With prepared, their rimpull and retard curves are ready for the
    /// speed look-ups (the single trip runs them as they are; the mine plan prepares its own).
    /// </summary>
    public Truck[] GetTrucks(bool prepared = false)
    {
        if (alma == null)
        {
            return new Truck[0];
        }

        var trucks = alma.GetTrucks(null, log);
        if (prepared)
        {
            Task.WaitAll(trucks.Select(t => t.Prepare_Async()).ToArray());
        }
        return trucks;
    }

    public async Task AddTruck(Truck truck, int index, ALMAProgressHelper progress, Logger log)
    {
        if (alma != null && await alma.AddTruck(truck, index, progress, log ?? this.log))
        {
            PushTrucks();
        }
    }

    public async Task RemoveTruck(Truck truck, ALMAProgressHelper progress, Logger log)
    {
        if (alma != null && await alma.RemoveTruck(truck, progress, log ?? this.log))
        {
            PushTrucks();
        }
    }

    /// <summary>
    /// Puts newTruck in oldTruck's place; the core adds it when it does not hold oldTruck (a new
    /// truck from the editor).
    /// </summary>
    public async Task UpdateTruck(Truck oldTruck, Truck newTruck, int preferredIndex, ALMAProgressHelper progress, Logger log)
    {
        if (alma != null && await alma.UpdateTruck(oldTruck, newTruck, preferredIndex, progress, log ?? this.log))
        {
            PushTrucks();
        }
    }

    /// <summary>
    /// The truck table and, through it, the single trip's truck list show the core's trucks.
    /// </summary>
    private void PushTrucks()
    {
        main?.SetTrucks(alma.GetTrucks(null, log));
    }

    #endregion

    #region Flags

    /// <summary>
    /// Adds flag as a new global flag, with undo; gives its global index, or -1 when the core
    /// refused it (or holds no network).
    /// </summary>
    public int callAddFlag(HaulSegmentRestrictionFlag flag)
    {
        if (alma == null || flag == null)
        {
            return -1;
        }

        int index = alma.UIHelper_GetNextGlobalFlagIndex(log);
        if (index < 0)
        {
            return -1;
        }

        undoRedoManager.ExecuteAction(ALMAActionList.AddGlobalFlag(flag, index, alma, log));
        return FindGlobalFlag(index, flag.FlagName, flag.FlagType) != null ? index : -1;
    }

    /// <summary>
    /// Removes the global flag, and so takes it off every segment, with undo.
    /// </summary>
    public bool callRemovedFlag(HaulSegmentRestrictionFlag flag)
    {
        if (flag == null || FindGlobalFlag(flag.GlobalIndex, flag.FlagName, flag.FlagType) == null)
        {
            return false;
        }

        // A copy: the screen's flag object may change before an undo or a redo runs.
        var removed = flag.Clone();
        // The segments carrying it lose it first, so an undo gives it back to them once the flag is back.
        var carriers = ReadNetwork(null, log).SegmentFlags.Where(s => s.Value.HasFlag(removed)).Select(s => s.Key).ToArray();
        undoRedoManager.ExecuteAction(CombineSceneActions(new List<IUndoableAction> { ALMAActionList.SetAlmaSegmentFlag(carriers, removed, false, alma, log), ALMAActionList.RemoveGlobalFlag(removed, alma, log) }));
        return FindGlobalFlag(removed.GlobalIndex, removed.FlagName, removed.FlagType) == null;
    }

    /// <summary>
    /// Renames the global flag, with undo; true when the core holds it under the new name.
    /// </summary>
    public bool callChangeFlagName(HaulSegmentRestrictionFlag flag, string name)
    {
        if (flag == null || FindGlobalFlag(flag.GlobalIndex, flag.FlagName, flag.FlagType) == null)
        {
            return false;
        }

        var original = flag.Clone();
        return ExecuteIfTaken(ALMAActionList.ChangeGlobalFlagName(original, name, alma, log), () => FindGlobalFlag(original.GlobalIndex, name, original.FlagType) != null);
    }

    /// <summary>
    /// Retypes the global flag, with undo; true when the core holds it with the new type.
    /// </summary>
    public bool callChangeFlagType(HaulSegmentRestrictionFlag flag, HaulSegmentGeneralAccessFlagType type)
    {
        if (flag == null || FindGlobalFlag(flag.GlobalIndex, flag.FlagName, flag.FlagType) == null)
        {
            return false;
        }

        var original = flag.Clone();
        return ExecuteIfTaken(ALMAActionList.ChangeGlobalFlagType(original, type, alma, log), () => FindGlobalFlag(original.GlobalIndex, original.FlagName, type) != null);
    }

    /// <summary>
    /// The network's global flags named like one of flags (the case ignored).
    /// </summary>
    public HaulSegmentRestrictionFlag[] GetAlmaFlags(List<HaulSegmentRestrictionFlag> flags)
    {
        var names = new HashSet<string>((flags ?? new List<HaulSegmentRestrictionFlag>()).Where(f => f?.FlagName != null).Select(f => f.FlagName), StringComparer.OrdinalIgnoreCase);
        return ReadGlobalFlags().Where(f => f.FlagName != null && names.Contains(f.FlagName)).ToArray();
    }

    private HaulSegmentRestrictionFlag FindGlobalFlag(int globalIndex, string name, HaulSegmentGeneralAccessFlagType type)
    {
        return ReadGlobalFlags().FirstOrDefault(f => f.GlobalIndex == globalIndex && f.FlagName == name && f.FlagType == type);
    }

    /// <summary>
    /// The live network's global flags by global index; none when there is no network.
    /// </summary>
    private HaulSegmentRestrictionFlag[] ReadGlobalFlags()
    {
        return ReadNetwork(null, log).GlobalFlagList.OrderBy(f => f.GlobalIndex).ToArray();
    }

    #endregion

    #region Network

    /// <summary>
    /// The core hands out a global flag index only while it holds a live network; without one it
    /// answers -1 and shows nothing, so this asks without raising an error dialog.
    /// </summary>
    private bool HasNetwork()
    {
        return alma != null && alma.UIHelper_GetNextGlobalFlagIndex(null) >= 0;
    }

    /// <summary>
    /// The read-out of the live network; an empty one when there is none.
    /// </summary>
    private ReadOnlyAlmaNet ReadNetwork(ALMAProgressHelper progress, Logger log)
    {
        if (HasNetwork())
        {
            return alma.UIHelper_Net_GetAlmaNetProperties(progress, log);
        }

        return new ReadOnlyAlmaNet();
    }

    /// <summary>
    /// The network's locations.
    /// </summary>
    public List<AlmaJunction> GetAlmaLocations()
    {
        return ReadNetwork(null, log).AllJunctions;
    }

    /// <summary>
    /// The location at each point, in the points' order; null where a point is no location.
    /// </summary>
    public IList<AlmaJunction> GetAlmaLocationsFromPoints(List<AlmaPoint> points)
    {
        var byPoint = GetAlmaLocations().ToDictionary(j => j.Point);
        return points.Select(p => p != null && byPoint.TryGetValue(p, out var junction) ? junction : null).ToList();
    }

    /// <summary>
    /// Reads the nodes CSV file and puts its nodes in the live network (a new one when there is
    /// none) as locations; gives the nodes read.
    /// </summary>
    public async Task<AlmaJunction[]> callGetAlmaLocationsFromFile(string path, NodeMappings map, ALMAProgressHelper progress, Logger log)
    {
        if (alma == null)
        {
            return new AlmaJunction[0];
        }

        log = log ?? this.log;
        await SetAlmaPropertiesHaulnet(log);
        var nodes = await alma.GetAlmaLocationsFromFile(path, map, progress, log) ?? new AlmaJunction[0];
        if (nodes.Length > 0 && await alma.LoadAlmaHaulageNetworkFromCSV_Async(nodes, null, progress, log))
        {
            await ShowNetwork();
        }
        return nodes;
    }

    /// <summary>
    /// Reads the segments CSV file; its network becomes the live one, keeping the locations the
    /// live network had. Gives the network read (null when the file could not be read).
    /// </summary>
    public async Task<AlmaNet> callGetNetworkFromFile(string path, SegmentMappings map, ALMAProgressHelper progress, Logger log)
    {
        if (alma == null)
        {
            return null;
        }

        log = log ?? this.log;
        await SetAlmaPropertiesHaulnet(log);
        var network = await alma.GetAlmaNetworkFromFile(path, map, progress, log);
        if (network != null && await alma.LoadAlmaHaulageNetworkFromCSV_Async(GetAlmaLocations().ToArray(), network, progress, log))
        {
            ClearHistory();
            await ShowNetwork();
        }
        return network;
    }

    #endregion

    #region Mine plan

    /// <summary>
    /// Reads the mine plan CSV file into the Mine Plan table.
    /// </summary>
    public async Task callGetMinePlanFromFile(string path, MinePlanMappings map, ALMAProgressHelper progress, Logger log)
    {
        if (alma == null)
        {
            return;
        }

        log = log ?? this.log;
        MinePlan plan = await alma.GetAlmaMinePlanFromFile(path, map, progress, log);
        if (plan != null)
        {
            main?.SetMinePlanResults(plan, ReadNetwork(progress, log));
        }
    }

    /// <summary>
    /// Appends to output, per trip of batch and in its order, whether it has a loaded and an empty
    /// route; clearOutput empties output first.
    /// </summary>
    public async Task HasAlmaPath(List<(bool, bool)> output, List<(AlmaJunction, AlmaJunction, HaulSegmentFlagList)> batch,
        OperatorBehaviour behaviour, Truck truck, bool clearOutput, ALMAProgressHelper progress)
    {
        if (clearOutput)
        {
            output.Clear();
        }

        if (alma != null)
        {
            await alma.Batch_HasAlmaPath(output, batch, truck, behaviour, progress, log);
        }
    }

    /// <summary>
    /// Appends to output, per trip of batch and in its order, the loaded and the empty travel
    /// times; clearOutput empties output first.
    /// </summary>
    public async Task GetAlmaTravelTimeSummary(List<(CycleActivity, CycleActivity)> output, List<(AlmaJunction, AlmaJunction, HaulSegmentFlagList)> batch,
        OperatorBehaviour behaviour, Truck truck, bool clearOutput, ALMAProgressHelper progress)
    {
        if (clearOutput)
        {
            output.Clear();
        }

        if (alma != null)
        {
            await alma.Batch_GetAlmaTravelTimeSummary(output, batch, truck, behaviour, progress, log);
        }
    }

    #endregion

    #region Single trip

    /// <summary>
    /// Runs the loaded trip from source to destination and the empty trip back with truck, under
    /// the engine settings and the enabled flags, and shows it: the segment rows, the chosen
    /// source, destination and truck, and the speed and elevation chart. Without a route both ways
    /// it says so and lists nothing.
    /// </summary>
    public async void RunSimulation(AlmaJunction source, AlmaJunction destination, Truck truck)
    {
        if (alma == null || source == null || destination == null || truck == null)
        {
            return;
        }

        var log = this.log;
        var progress = main?.GetProgressHelper("Simulation", ALMAProgressType.Percent);
        await SetAlmaPropertiesCore(log);
        await SetAlmaPropertiesHaulnet(log);
        await truck.Prepare_Async();

        var flags = main?.GetActiveSegmentFlagsList() ?? new HaulSegmentFlagList();
        var batch = new List<(AlmaJunction, AlmaJunction, HaulSegmentFlagList)> { (source, destination, flags) };
        var output = new List<(List<SpeedTime>, List<SpeedTime>, List<AlmaPoint>, List<AlmaPoint>)>();
        var resp = await alma.Batch_GetAlmaTravelTimeSummary(output, batch, truck, OperatorBehaviour.Default, progress, log);
        if (!resp.OK || output.Count == 0 || main == null)
        {
            return;
        }

        var (loaded, empty, loadedPath, emptyPath) = output[0];
        if (loadedPath.Count == 0 || emptyPath.Count == 0)
        {
            log?.Log($"No route from {source.Name} to {destination.Name} and back for {truck.VisibleName}", ALMAProgressType.Warning);
            main.ClearSimulationResults();
            main.ClearDataForChart();
            return;
        }

        main.SetSimulationResults(loaded, empty, loadedPath, emptyPath, truck, ReadNetwork(progress, log));
        main.SetSimulationDropDownSelection(source, destination, truck);
        main.SetDataForCharts(new[] { (truck.VisibleName, loaded, empty) }, ElevationProfile(loadedPath, emptyPath));
    }

    #endregion
}
