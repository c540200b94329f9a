/*
 * Wraps one UiHelper instance as the application's entry point for licensing, haul network loading
 * and editing, truck management and batch path queries. Nearly every method forwards to the
 * helper, logs the returned UiResponse, and sends failures to HandleErrorAsync. HandleErrorAsync
 * posts a license wizard or a warning dialog to the synchronization context captured when the type
 * is first initialized. Loading methods raise IsLoading for the duration of the load, and Status
 * reports Loading while it is set. LoadDefaultAsync must set the license path before it loads the
 * default network, and it is also what ValidateLicenseAsync and ResetLicensePath call.
 */
using ALMACore.UiHelper;
using ALMACore.UiHelper.Alma3Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ALMACore.HaulNet.Optimiser;
using ALMACore.MinePlanning;
using UI;
using ALMACore.IO;
using ALMACore.Core.DataTypes;
using SystemDebug = System.Diagnostics.Debug;
using UnityDebug = UnityEngine.Debug;
using ALMACore.Core;
using ALMACore.Parameters;
using ALMACore;
using ALMACore.HaulNet;
using static ALMACore.HaulNet.HaulSegmentProperties;
using ALMACore.Equipment;
using ALMACore.Core.Engine;

public class ALMA
{

    private const string LicenseFileName = "license.lic";
    /// <summary>
    /// Captured by the static initializer on the thread that first touches the type. Dialogs are
    /// posted here so they run on that thread rather than on the Task.Run worker inside
    /// HandleErrorAsync.
    /// </summary>
    private static SynchronizationContext UnityUiContext = SynchronizationContext.Current;
    /// <summary>
    /// Holds the message of the most recent license failure (expired, missing or void), set just
    /// before the import license wizard is posted.
    /// </summary>
    public static string Message = "";
    /// <summary>
    /// Resolves to the platform's persistent data folder joined to the license file name with the
    /// OS path separator.
    /// </summary>
    public static readonly string LicensePath = UnityEngine.Application.persistentDataPath + System.IO.Path.DirectorySeparatorChar + LicenseFileName;
    /// <summary>
    /// Raised only by the JSON and CSV loaders and LoadDefaultEngine, and lowered once their
    /// awaited call returns. While it is raised, Status reports Loading regardless of the helper's
    /// own status.
    /// </summary>
    public bool IsLoading = false;
    ALMACore.UiHelper.UiHelper uiHelper;
    /// <summary>
    /// Lets LoadDefaultAsync tell its first successful run ("AlmaCore loaded") apart from later
    /// reloads ("Alma Reset Successfully").
    /// </summary>
    private bool startup = true;
    public ALMA(ALMACore.UiHelper.Logger log, string filename = null)
    {
        uiHelper = new ALMACore.UiHelper.UiHelper();
        // With no file name, the constructor shows the licence blocker and starts the default load
        // without awaiting it, so construction returns before the license or network is ready.
        // With a file name, it only sets the license path, and that task is not awaited either.
        if (filename == null)
        {
            AlmaModelWizardSpawnerHelper.ShowLicenceValidationBlocker(null,log);
            LoadDefaultAsync(null, log);
        }
        else
        {
            uiHelper.UIHelper_License_SetLicensePath(LicensePath, null, null);
        }

    }

    /// <summary>
    /// Sends the heartbeat through the helper and logs the response under "Send Heartbeat".
    /// Failures are returned to the caller, not routed to the error dialogs.
    /// </summary>
    public async Task<UiResponse> UIHelper_License_SendHeartBeat(HeartbeatData data, ALMAProgressHelper almaProgress = null, Logger log = null)
    {

        UiResponse resp = await uiHelper.UIHelper_License_SendHeartBeat(data, almaProgress, log);
        resp.Log("Send Heartbeat", log);
        return resp;
    }

    /// <summary>
    /// The load flag is passed straight to the helper. Only the project is returned, so callers see
    /// the response only through the log.
    /// </summary>
    public async Task<ALMAProject> GetCurrentProject(bool load, Logger log)
    {
        var payload  = await uiHelper.UIHelper_GetCurrentProject(load);
        payload.Response.Log("Current Project", log);
        return payload.Project;
    }

    /// <summary>
    /// Blocks the calling thread on the async version. That task only logs and posts a dialog, so
    /// the wait ends once the dialog is queued, not when the user dismisses it.
    /// </summary>
    bool HandleError(UiResponse message, bool force, ALMAProgressHelper almaProgressHelper, Logger log)
    {
        return HandleErrorAsync(message, force, almaProgressHelper, log).Result;
    }

    Task<bool> HandleErrorAsync(UiResponse message, bool force, ALMAProgressHelper almaProgressHelper, Logger log)
    {
        // Logging happens on the caller's thread before the background task starts, so the error
        // is recorded even if the dialog is never shown.
        log?.Log("Error: " + message.Message, ALMAProgressType.Error);
        return Task.Run(() =>
        {
            // These three license statuses lead to the import license wizard. Every other status
            // gets a generic warning dialog. Both paths return true.
            if (message.Status == CoreStatus.LicenseExpired || message.Status == CoreStatus.NoLicenceFile || message.Status == CoreStatus.LicenceVoid)
            {
                Message = message.Message;
                UnityUiContext.Post(_ => AlmaModelWizardSpawnerHelper.ShowImportLicenseWizard(almaProgressHelper,log), message);
                return true;
            }

            // ValidateLicense is handed to the dialog as its callback, so acting on the warning
            // re-runs license validation and may raise another dialog through HandleError.
            var d = new WarningDialog("Error", message, ValidateLicense);
            UnityUiContext.Post(_ => AlmaModelWizardSpawnerHelper.ShowWarningDialog(d,almaProgressHelper,log), message);
            return true;
        });

    }

    private void ValidateLicense(Logger log)
    {
        // Runs synchronously. A failing result goes back through HandleError, which can post a
        // further warning dialog with this same method as its callback.
        var resp = uiHelper.UIHelper_License_ValidateLicense(null, log);
        if (!resp.OK)
        {
            HandleError(resp, false, null, log);
        }
    }

    private async Task ValidateLicenseAsync(ALMAProgressHelper almaProgressHelper, Logger log)
    {
        // Reloads the license path and default network first. A heartbeat is only sent once that
        // whole load has succeeded.
        var resp = await LoadDefaultAsync(almaProgressHelper, log);
        if (!resp.OK)
        {
            await HandleErrorAsync(resp, true, almaProgressHelper, log);
        }
        else
        {
            // Reports this machine's MAC address, user name and application version, with uptime
            // fixed at zero.
            HeartbeatData beat = new()
            {
                mac = MainUI.GetMacAddress(),
                username = MainUI.GetUserName,
                client_version = UnityEngine.Application.version,
                ip = "?ip?",
                uptime = 0d
            };
            // Only a successful heartbeat reply is written to the Unity console. A failed reply is
            // dropped without logging.
            var response = await UIHelper_License_SendHeartBeat(beat, null, null);
            if (response.OK)
            {
                UnityDebug.Log(response.Message);
            }
        }
    }

    public async Task<UiResponse> ResetLicensePath(ALMAProgressHelper progress, Logger log)
    {
        // Does the same work as the startup load. Because startup is already false by then, a
        // successful run logs as a reset.
        return await LoadDefaultAsync(progress, log);
    }


    public async Task<UiResponse> LoadDefaultAsync(ALMAProgressHelper progress, Logger log)
    {
        // The license path has to be set first. If it fails, the network load is skipped and the
        // path response is returned instead of a load response.
        var resp = await uiHelper.UIHelper_License_SetLicensePath(LicensePath, null, null);
        if (resp.OK)
        {
            var load = await uiHelper.UIHelper_Net_LoadDefaultHaulageNetwork_Async(progress, log);
            // Closes any open wizard (such as the licence blocker) whether or not the network load
            // succeeded.
            AlmaModalWizardManager.CloseWizard(true);
            if (!load.OK)
            {
                await HandleErrorAsync(load, false, progress, log);
            }
            if (startup)
            {
                startup = false;
                log?.Log("AlmaCore loaded", ALMAProgressType.Success);
            }
            else
            {
                // Startup and reset are both logged even after a failed load. The returned load
                // response still carries that failure.
                load.Log("Alma Reset Successfully", log);
            }
            return load;
        }
        else
        {
            // Uses the blocking HandleError inside this async method, so the caller's thread waits
            // until the dialog is posted.
            HandleError(resp, false, progress, log);
        }
        return resp;
    }

    static void LogToDebug(string msg)
    {
    }

    public void ReloadGUI(HaulNetwork haulnet)
    {
    }

    public CoreStatus Status()
    {
        // IsLoading takes priority. Otherwise the helper decides the status.
        if (IsLoading)
            return CoreStatus.Loading;
        return uiHelper.Status();
    }

    public string GetStatusMessage()
    {
        // Goes through Status(), so the text reflects Loading while this wrapper is loading even
        // if the helper reports otherwise.
        return ALMACore.UiHelper.UiHelper.GetStatusMessage(Status());
    }

    public async Task<bool> RemoveTruck(Truck truck, ALMAProgressHelper progress = null, Logger log = null)
    {
        // Yielding first hands an incomplete task back to the caller at once. The helper call that
        // follows is synchronous and runs in the continuation.
        await Task.Yield();
        var (resp, retval) =  uiHelper.UIHelper_Equipment_RemoveTruck(truck, log);
        // Progress reads 100% Success whatever the response says. Failure shows up only in the log
        // and in the returned flag, and no error dialog is raised.
        progress?.Report(100, ALMAProgressType.Success);
        resp.Log("Remove Truck", log);
        return retval;
    }
 
    public async Task<bool> AddTruck(Truck newTruck, int preferredIndex, ALMAProgressHelper progress = null, Logger log = null)
    {
        await Task.Yield();
        // preferredIndex is passed through unchanged. Where the truck actually lands is up to the
        // helper.
        var (resp, retval) = uiHelper.UIHelper_Equipment_AddTruck(newTruck, preferredIndex, log);
        progress?.Report(100, ALMAProgressType.Success);
        resp.Log("Add Truck", log);
        return retval;
    }

    public async Task<bool> UpdateTruck(Truck oldTruck, Truck newTruck, int preferredIndex, ALMAProgressHelper progress = null, Logger log = null)
    {
        await Task.Yield();
        // Replaces oldTruck with newTruck through the helper. The same yield, progress and log
        // pattern as AddTruck applies.
        var (resp, retval) = uiHelper.UIHelper_Equipment_UpdateTruck(oldTruck, newTruck, preferredIndex, log);
        progress?.Report(100, ALMAProgressType.Success);
        resp.Log("Update Truck", log);
        return retval;
    }

    public async Task SetTrucks(Truck[] trucks, ALMAProgressHelper progress = null, Logger log = null)
    {
        await Task.Yield();
        // Hands the whole array to the helper in one call. Nothing is returned, so the outcome is
        // visible only in the log.
        var resp = uiHelper.UIHelper_Equipment_SetTrucks(trucks, log);
        progress?.Report(100, ALMAProgressType.Success);
        resp.Log("Set Trucks", log);
    }

    public Truck[] GetTrucks(ALMAProgressHelper progress = null, Logger log = null)
    {
        // Unlike the other truck calls, the response is neither logged nor checked. The array is
        // returned as the helper produced it.
        var (resp, trucks) = uiHelper.UIHelper_Equipment_GetTrucks(log);
        progress?.Report(100, ALMAProgressType.Success);
        return trucks;
    }

    public async Task<Truck[]> GetTrucks_Async(ALMAProgressHelper progress = null, Logger log = null)
    {
        await Task.Yield();
        // Same as GetTrucks, except it yields first so the caller receives a task before the
        // helper runs.
        var (resp, trucks) = uiHelper.UIHelper_Equipment_GetTrucks(log);
        progress?.Report(100, ALMAProgressType.Success);
        return trucks;
    }

    public async Task<Truck> Get980Truck(ALMAProgressHelper progress, Logger log)
    {
        // Returns the payload's truck even when the response failed. The failure only appears in
        // the log.
        var resp = await uiHelper.UIHelper_Equipment_Get980Truck(progress, log);
        resp.Response.Log("Get 980 Truck", log);
        return resp.Truck;
    }

    public async Task<UiResponse> Batch_GetAlmaTravelTimeSummary(
        List<(List<SpeedTime>, List<SpeedTime>, List<AlmaPoint>, List<AlmaPoint>)> output,
        List<(AlmaJunction, AlmaJunction, HaulSegmentFlagList)> batch,
        Truck truck,
        OperatorBehaviour behaviour,
        ALMAProgressHelper progress,
        Logger log)
    {

        // The engine setting picks the path cost: true searches by Distance, false by TravelTime.
        // The chosen value applies to every pair in the batch.
        var cf = EngineProperties.PathFindingByDistance.Value ? AlmaNet.PathFindingCostFunction.Distance: AlmaNet.PathFindingCostFunction.TravelTime;
        // Calls the helper's detail variant. The caller supplies the output list and gets back
        // only the UiResponse, so any per-pair speed-time and point results reach it through that
        // list.
        var payload = await uiHelper.UIHelper_Net_Batch_GetAlmaTravelTimeDetailAsync(output, batch,cf, truck, behaviour, progress, log);
        if (!payload.OK)
        {
            await HandleErrorAsync(payload, false, progress, log);
        }
        return payload;
    }

    public async Task<UiResponse> Batch_GetAlmaTravelTimeSummary(
        List<(CycleActivity, CycleActivity)> output,
        List<(AlmaJunction, AlmaJunction, HaulSegmentFlagList)> batch,
        Truck truck,
        OperatorBehaviour behaviour,
        ALMAProgressHelper progress,
        Logger log)
    {
        // Uses the same cost function choice as the detail overload. This overload calls the
        // summary helper, whose output is a pair of cycle activities per batch entry.
        var cf = EngineProperties.PathFindingByDistance.Value ? AlmaNet.PathFindingCostFunction.Distance : AlmaNet.PathFindingCostFunction.TravelTime;
        var payload = await uiHelper.UIHelper_Net_Batch_GetAlmaTravelTimeSummaryAsync(output, batch, cf, truck, behaviour, progress, log);
        if (!payload.OK)
        {
            await HandleErrorAsync(payload, false, progress, log);
        }
        return payload;
    }

    public async Task<UiResponse> Batch_HasAlmaPath(
        List<(bool,bool)> output, 
        List<(AlmaJunction, AlmaJunction, HaulSegmentFlagList)> batch,
        Truck truck,
        OperatorBehaviour behaviour,
        ALMAProgressHelper progress,
        Logger log)
    {
        var cf = EngineProperties.PathFindingByDistance.Value ? AlmaNet.PathFindingCostFunction.Distance : AlmaNet.PathFindingCostFunction.TravelTime;
        // The cost function, truck and operator behaviour are passed along so path existence is
        // judged under the same rules as the travel time queries. Results come back through the
        // caller's bool-pair list.
        var payload = await uiHelper.UIHelper_Net_Batch_HasAlmaPathAsync(output, batch, cf, truck, behaviour, progress, log);
        if (!payload.OK)
        {
            await HandleErrorAsync(payload, false, progress, log);
        }

        return payload;
    }

    public async Task<AlmaJunction[]> GetAllAlmaNodes(ALMAProgressHelper progress, Logger log)
    {
        
        var payload = await uiHelper.UIHelper_Net_GetAllAlmaNodes_Async(log);
        if (!payload.Response.OK)
        {
            // Failure is reported as a 100% Warning carrying the response message, and then
            // handled. Success reports 100% Success.
            progress?.Report(payload.Response.Message, 100, ALMAProgressType.Warning);
            await HandleErrorAsync(payload.Response, false, progress, log);
        }
        else
        {
            progress?.Report(100, ALMAProgressType.Success);
        }
        // Converts payload.nodes to an array on both branches, so a failed call still returns
        // whatever node collection the payload holds.
        return payload.nodes.ToArray();
    }

    /// <summary>
    /// Each string's bounds give a minimum and a maximum corner. For example, bounds
    /// (0,5,1)-(10,20,3) and (-4,8,0)-(6,30,2) give (-4,5,0)-(10,30,3). An empty array returns an
    /// inverted box with minimum corner double.MaxValue and maximum corner double.MinValue on each
    /// axis.
    /// </summary>
    public (AlmaPoint min, AlmaPoint max) GetFullAlmaBounds(AlmaString[] strings)
    {

        double xmin = double.MaxValue;
        double ymin = double.MaxValue;
        double zmin = double.MaxValue;

        double xmax = double.MinValue;
        double ymax = double.MinValue;
        double zmax = double.MinValue;
        
        foreach (var str in strings)
        {
            // Each axis is compared separately, so the returned corners can mix coordinates from
            // different strings.
            var (min, max) = str.GetBounds();
            if (min.X < xmin) xmin = min.X;
            if (max.X > xmax) xmax = max.X;
            if (min.Y < ymin) ymin = min.Y;
            if (max.Y > ymax) ymax = max.Y;
            if (min.Z < zmin) zmin = min.Z;
            if (max.Z > zmax) zmax = max.Z;
        }

        return (new AlmaPoint(xmin, ymin,zmin), new AlmaPoint(xmax, ymax, zmax));

    }

    public async Task<AlmaString[]> GetAllAlmaSegments(
        ALMAProgressHelper progress, Logger log)
    {
        // Follows the same report-then-handle pattern as GetAllAlmaNodes. payload.strings is
        // returned unchanged on both branches.
        var payload = await uiHelper.UIHelper_Net_GetAllAlmaSegments(log);
        if (!payload.Response.OK)
        {
            progress?.Report(payload.Response.Message, 100, ALMAProgressType.Warning);
            await HandleErrorAsync(payload.Response, false, progress, log);
        }
        else
        {
            progress?.Report(100, ALMAProgressType.Success);
        }
        return payload.strings;
    }

    public async Task<bool> UIHelper_IO_LoadHaulageNetworkFromProject_Async(ALMAProject project, ALMAProgressHelper progress = null, Logger log = null)
    {
        var payload = await uiHelper.UIHelper_IO_LoadHaulageNetworkFromProject_Async(project, progress, log);
        // The response is logged before the error check, so failures appear both in the log and in
        // a dialog. Unlike the other loaders, this one does not raise IsLoading.
        payload.Log("Load From Project", log);
        if (!payload.OK)
        {
            await HandleErrorAsync(payload, false, progress, log);
        }
        return payload.OK;
    }

    public async Task<bool> LoadHaulageNetworkFromJSONAsync(string json, ALMAProgressHelper progress = null, Logger log = null)
    {
        // Raised before the await, so Status reports Loading for the whole parse.
        IsLoading = true;
        UiResponse payload = await uiHelper.UIHelper_IO_LoadHaulageNetworkFromJSON_Async(json, progress, log);
        if (payload.OK)
        {
            // On success, the helper's current haul network is passed to ReloadGUI.
            ReloadGUI(this.uiHelper.HaulNet);
        }
        else
        {
            await HandleErrorAsync(payload, false, progress, log);
        }
        IsLoading = false;
        return payload.OK;
    }

    public async Task<bool> LoadAlmaHaulageNetworkFromCSV_Async(AlmaJunction[] _rawNodes, AlmaNet _rawNetwork, ALMAProgressHelper progress = null, Logger log = null)
    {
        IsLoading = true;
        log?.Log("Starting network processing...", ALMAProgressType.Info);
        // Despite the CSV name, this takes nodes and a network that have already been built. The
        // log lines mark the start and end of processing.
        var payload = await uiHelper.UIHelper_IO_LoadAlmaHaulageNetworkAsync(_rawNodes, _rawNetwork, progress, log);
        log?.Log("...processing complete", ALMAProgressType.Info);
        if (!payload.OK)
        {
            await HandleErrorAsync(payload, false, progress, log);
        }
        IsLoading = false;
        return payload.OK;
    }

    public async Task<bool> LoadHaulageNetworkFromCSV_Async(string segments, string nodes, string licenseKey = null, ALMAProgressHelper progress = null, Logger log = null)
    {
        IsLoading = true;
        // Passes the segment and node texts to the helper's CSV loader. IsLoading is lowered after
        // any error has been handled.
        var payload = await uiHelper.UIHelper_IO_LoadHaulageNetworkFromCSV_Async(segments, nodes, progress, log);
        if (!payload.OK)
        {
            await HandleErrorAsync(payload, false, progress, log);
        }
        IsLoading = false;
        return payload.OK;

    }

    private async Task<bool> LoadDefaultEngine(ALMAProgressHelper progress = null, Logger log = null)
    {
        IsLoading = true;

        // Reloads the default network without touching the license path or closing a wizard,
        // unlike LoadDefaultAsync.
        var payload = await uiHelper.UIHelper_Net_LoadDefaultHaulageNetwork_Async(progress, log);
        if (!payload.OK)
        {
            await HandleErrorAsync(payload, false, progress, log);
        }
        IsLoading = false;
        return payload.OK;
    }
    public async Task<MinePlan> GetAlmaMinePlanFromFile(string path, MinePlanMappings map, ALMAProgressHelper progress, Logger log)
    {
        // Parses the file with the column mappings given. A failure reports a Warning and is
        // handled, and payload.minePlan is still returned.
        var payload = await uiHelper.UIHelper_IO_GetAlmaMinePlanFromFile(path, map, progress, log);
        if (!payload.Response.OK)
        {
            progress?.Report(payload.Response.Message, 100, ALMAProgressType.Warning);
            await HandleErrorAsync(payload.Response, false, progress, log);
        }
        else
        {
            progress?.Report(100, ALMAProgressType.Success);
        }
        return payload.minePlan;
    }
    public async Task<AlmaNet> GetAlmaNetworkFromFile(string path, SegmentMappings map, ALMAProgressHelper progress, Logger log)
    {

        // Same reporting pattern as the mine plan reader, returning the AlmaNet form of the
        // network.
        var payload = await uiHelper.UIHelper_IO_GetAlmaNetworkFromFile(path, map, progress, log);
        
        if (!payload.Response.OK)
        {
            progress?.Report(payload.Response.Message, 100, ALMAProgressType.Warning);
            await HandleErrorAsync(payload.Response, false, progress, log);
        }
        else
        {
            progress?.Report(100, ALMAProgressType.Success);
        }
        return payload.network;
    }

    public async Task<HaulNetwork> GetNetworkFromFile(string path, SegmentMappings map, ALMAProgressHelper progress, Logger log)
    {
        // Same as GetAlmaNetworkFromFile, but returns the network as a HaulNetwork.
        var payload = await uiHelper.UIHelper_IO_GetNetworkFromFile(path, map, progress, log);
        if (!payload.Response.OK)
        {
            progress?.Report(payload.Response.Message, 100, ALMAProgressType.Warning);
            await HandleErrorAsync(payload.Response, false, progress, log);
        }
        else
        {
            progress?.Report(100, ALMAProgressType.Success);
        }
        return payload.network;
    }

    public async Task<AlmaJunction[]> GetAlmaLocationsFromFile(string path, NodeMappings map, ALMAProgressHelper progress, Logger log)
    {

        // Unlike the other file readers, no progress is reported on either branch. Only failures
        // are handled.
        var payload = await uiHelper.UIHelper_IO_GetAlmaLocationsFromFile(path, map, progress, log);
        if (!payload.Response.OK)
        {
            await HandleErrorAsync(payload.Response, false, progress, log);
        }
        return payload.locations;
    }

    public void UIHelper_RemoveJoinedAlmaSegment(AlmaPoint from, AlmaPoint to, Logger log)
    {
        // The helper's response is discarded, so a failed removal goes unlogged and undialogued.
        uiHelper.UIHelper_RemoveJoinedAlmaSegment(from, to, log);
    }

    public void UIHelper_JoinAlmaSegment(AlmaPoint from, AlmaPoint to,
        AlmaNet.AlmaSegmentName name, Logger log)
    {
        // Forwards the structured name. The overload below takes the name, generator and surface
        // as separate strings. Neither overload checks or logs the result.
        uiHelper.UIHelper_JoinAlmaSegment(from, to, name, log);
    }

    public void UIHelper_JoinAlmaSegment(AlmaPoint from, AlmaPoint to,
        string name, string generatedBy, string surfaceName, Logger log)
    {
        uiHelper.UIHelper_JoinAlmaSegment(from, to, name, generatedBy,surfaceName,log);
    }


    public string UIHelper_GetNextUniqueSegmentID(Logger log)
    {
        // The id is returned even if the response failed. Callers only learn of a failure from the
        // log.
        var (resp, id) = uiHelper.UIHelper_GetNextUniqueSegmentID(log);
        resp.Log("Get Next Unique Segment ID", log);
        return id;
    }

    public HaulSegmentList UIHelper_GetNewHaulSegmentList(Logger log)
    {
        // Returns the new haul segment list as given, logged under "Get New Haul String".
        var (resp, str) = uiHelper.UIHelper_GetNewHaulSegmentList(log);
        resp.Log("Get New Haul String", log);
        return str;
    }

    public AlmaPoint[] UIHelper_GetAlmaSegmentsAt(AlmaPoint point, Logger log)
    {
        // Returns the points of the segments found at the given point, logged under "Get Segment
        // at Point".
        var (resp, segs) = uiHelper.UIHelper_GetAlmaSegmentsAt(point, log);
        resp.Log("Get Segment at Point", log);
        return segs;
    }

    public AlmaJunction UIHelper_GetAlmaJunctionOrNull(AlmaPoint p, Logger log)
    {
        // May return null, as the name suggests. A failure raises a dialog, and the response is
        // then logged under the "Add New Location" label.
        var (resp, junc) = uiHelper.UIHelper_GetJunctionAtPoint(p, log);
        if (!resp.OK)
            HandleError(resp, false, null, log);
        resp.Log("Add New Location", log);
        return junc;
    }

    public bool UIHelper_RemoveOrDowngradeAlmaLocation(AlmaPoint p, Logger log = null)
    {
        // The result depends only on resp.OK: true on success, otherwise a dialog is raised and
        // false is returned.
        var (resp, ok) = uiHelper.UIHelper_RemoveLocation(p, log);
        if (resp.OK)
            return true;
        HandleError(resp, false, null, log);
        return false;
    }


    public void UIHelper_PromoteAlmaPoint(AlmaPoint p, string name, LocationType type, Logger log)
    {
        // Promotes the point to a named location of the given type. The response is logged after
        // any error dialog.
        var resp = uiHelper.UIHelper_PromoteAlmaPoint(p, name, type,log);
        if (!resp.OK)
            HandleError(resp, false, null, log);
        resp.Log("Add New Location", log);
    }

    public async Task<HaulSegmentRestrictionFlag[]> GetGlobalAlmaFlags(ALMAProgressHelper progress,Logger log)
    {
        // A failed lookup returns an empty array with no dialog or log, so callers cannot tell a
        // failure from having no flags.
        var payload = await uiHelper.GetGlobalAlmaFlags(progress, log);
        if (payload.Response.OK)
        {
            return payload.list;
        }
        return Array.Empty<HaulSegmentRestrictionFlag>();
    }

    public int UIHelper_GetNextGlobalFlagIndex(Logger log)
    {
        // Failure returns -1, so callers must check for it before using the value as an index.
        var (resp,id) = uiHelper.UIHelper_GetNextGlobalFlagIndex(log);
        if (resp.OK)
        {
            return id;
        }
        return -1;
    }

    public bool UIHelper_AddGlobalFlag(HaulSegmentRestrictionFlag flag, Logger log)
    {
        // The helper's ok flag is returned. The response is logged whether or not it succeeded.
        var (resp, ok) = uiHelper.UIHelper_AddGlobalAlmaFlag(flag, log);
        if (!resp.OK)
        {
            HandleError(resp, false, null, log);
        }
        resp.Log($"Flag {flag} added ", log);
        return ok;
    }
    public bool UIHelper_RemoveGlobalFlag(HaulSegmentRestrictionFlag flag, Logger log)
    {
        // Logs the flag's type rather than the whole flag, unlike the add message.
        var (resp, ok) = uiHelper.UIHelper_RemoveAlmaGlobalFlag(flag, log);
        if (!resp.OK)
        {
            HandleError(resp, false, null, log);
        }
        resp.Log($"Flag {flag.FlagType} removed", log);
        return ok;
    }
    
    public int UIHelper_ChangeGlobalFlagType(HaulSegmentRestrictionFlag flag, HaulSegmentGeneralAccessFlagType type, Logger log)
    {
        // The helper returns three counts. Only the first, the number of flags replaced, is passed
        // back to the caller. The log message reads flag.FlagType as the old type.
        var (resp, (nFlags,nSegs, nNets)) = uiHelper.UIHelper_ChangeAlmaGlobalFlagType(flag, type,log);

        if (!resp.OK)
        {
            HandleError(resp, false, null, log);
        }
        resp.Log($"Flag type changed from {flag.FlagType} to {type}. Replaced {nFlags} of {nSegs} and {nNets} master records", log);
        return nFlags;
    }

    public int UIHelper_ChangeGlobalFlagName(HaulSegmentRestrictionFlag flag, string name, Logger log)
    {
        // Same shape as the type change: the first count is returned and all three are logged.
        // flag.FlagName supplies the old name in the message.
        var (resp, (nFlags, nSegs, nNets)) = uiHelper.UIHelper_ChangeAlmaGlobalFlagName(flag, name, log);

        if (!resp.OK)
        {
            HandleError(resp, false, null, log);
        }
        resp.Log($"Flag name changed from {flag.FlagName} to {name}. Replaced {nFlags} of {nSegs} and {nNets} master records", log);
        return nFlags;
    }

    public void UIHelper_SetAlmaSegmentFlag(
        (AlmaPoint, AlmaPoint) segment,
        HaulSegmentRestrictionFlag globalFlag,
        bool enabled,
        Logger log)
    {
        // Switches the global flag on or off for a single segment given by its two end points.
        // Only failures are acted on.
        var resp = uiHelper.UIHelper_SetAlmaFlag(segment, globalFlag, enabled, log);
        if (!resp.OK)
        {
            HandleError(resp, false, null, log);
        }
    }

    public bool[] UIHelper_GetAlmaSegmentFlagEnabledList((AlmaPoint, AlmaPoint)[] segments,
        HaulSegmentRestrictionFlag globalFlag,
        Logger log)
    {
        // On success, the helper's array is returned as is.
        var (resp,enabled) = uiHelper.UIHelper_GetAlmaSegmentFlagEnabledList(segments, globalFlag,log);
        if (resp.OK)
            return enabled;
        // On failure, every segment reads as disabled, one entry per input. For example, three
        // segments give [false, false, false].
        return segments.Select(s => false).ToArray();
    }

    public void UIHelper_SetAlmaSegmentName((AlmaPoint, AlmaPoint) segment, string name, Logger log)
    {
        // The same log text is used for all three name setters, so group name changes read as
        // "Name" in the log.
        var resp = uiHelper.UIHelper_SetAlmaSegmentName(segment, name, log);
        if (!resp.OK)
        {
            HandleError(resp, false, null, log);
        }
        resp.Log($"Set {segment.Item1},{segment.Item2} Name to {name}",log);
    }

    public void UIHelper_SetAlmaSegmentGroupName((AlmaPoint, AlmaPoint) segment, string name, Logger log)
    {
        var resp = uiHelper.UIHelper_SetAlmaSegmentGroupName(segment, name, log);
        if (!resp.OK)
        {
            HandleError(resp, false, null, log);
        }
        resp.Log($"Set {segment.Item1},{segment.Item2} Name to {name}", log);
    }

    public void UIHelper_SetAlmaSegmentName((AlmaPoint, AlmaPoint) segment, AlmaNet.AlmaSegmentName name, Logger log)
    {
        // Overload for a structured segment name. The log line formats the name object itself.
        var resp = uiHelper.UIHelper_SetAlmaSegmentName(segment, name, log);
        if (!resp.OK)
        {
            HandleError(resp, false, null, log);
        }
        resp.Log($"Set {segment.Item1},{segment.Item2} Name to {name}", log);
    }

    public AlmaNet.AlmaSegmentName UIHelper_GetAlmaSegmentName((AlmaPoint, AlmaPoint) segment, Logger log)
    {
        // On failure, a name made of three empty strings is returned rather than null.
        var (resp, name) = uiHelper.UIHelper_GetAlmaSegmentName(segment,log);
        if (resp.OK)
        {
            return name;
        }
        return new AlmaNet.AlmaSegmentName("", "","");
    }

    public AlmaNet.AlmaSegmentName[] UIHelper_GetAlmaSegmentNames((AlmaPoint, AlmaPoint)[] segments, Logger log)
    {
        // On failure, this returns an empty array rather than one entry per segment, so callers
        // indexing by segment must check the length.
        var (resp, names) = uiHelper.UIHelper_GetAlmaSegmentNames(segments,log);
        if (resp.OK)
        {
            return names;
        }
        return Array.Empty<AlmaNet.AlmaSegmentName>();
    }

    public UiResponse UIHelper_SetAlmaSegmentRoadType((AlmaPoint, AlmaPoint) segment, SegmentRoadType type, Logger log)
    {
        // Returns the response without logging or dialogs. Handling the result is up to the
        // caller.
        return uiHelper.UIHelper_SetAlmaSegmentRoadType(segment, type,log);
    }

    public SegmentRoadType[] UIHelper_GetAlmaSegmentRoadTypes((AlmaPoint, AlmaPoint)[] segments, Logger log)
    {
        var (resp, roadTypes) = uiHelper.UIHelper_GetAlmaSegmentRoadTypes(segments,log);
        if (resp.OK)
        {
            return roadTypes;
        }
        // On failure, every segment reads as Standard.
        return segments.Select(s => SegmentRoadType.Standard).ToArray();
    }

    public double[] UIHelper_GetAlmaSegmentRollingResistance((AlmaPoint, AlmaPoint)[] segments, Logger log)
    {
        var (resp, rollingResistances) = uiHelper.UIHelper_GetAlmaSegmentRollingResistance(segments, log);
        if (resp.OK)
        {
            return rollingResistances;
        }
        // On failure, each segment gets 0.0, one entry per input segment.
        return segments.Select(s => 0.0).ToArray();
    }

    public UiResponse UIHelper_SetRollingResistance((AlmaPoint, AlmaPoint) segment, double rr, Logger log)
    {
        // Like the road type setter, the raw response is returned with no error handling here.
        return uiHelper.UIHelper_SetAlmaSegmentRollingResistance(segment,rr,log);
    }

    public void UIHelper_SetAlmaLocationType(AlmaJunction loc, LocationType type, Logger log)
    {
        // Sets the type on the given junction through the helper. The response is logged after any
        // error dialog.
        var resp = uiHelper.UIHelper_SetAlmaLocationType(loc, type,log);
        if (!resp.OK)
        {
            HandleError(resp, false, null, log);
        }
        resp.Log("Set Location Type",log);
    }

    public void UIHelper_SetAlmaLocationName(AlmaJunction loc, string name, Logger log)
    {
        // Same pattern as the location type setter, applied to the junction's name.
        var resp = uiHelper.UIHelper_SetAlmaLocationName(loc, name, log);
        if (!resp.OK)
        {
            HandleError(resp, false, null, log);
        }
        resp.Log("Set Location Name",log);
    }

    public ReadOnlyAlmaNet UIHelper_Net_GetAlmaNetProperties(ALMAProgressHelper progress, Logger log)
    {
        // Returns the helper's read-only network view when the call succeeds.
        var (resp, net) =  uiHelper.UIHelper_Net_GetAlmaNetProperties(progress,log);
        if(resp.OK)
            return net;
        HandleError(resp, false, progress, log);
        // On failure, every collection is created empty, so callers can enumerate them without
        // null checks.
        return new ReadOnlyAlmaNet
        {
            AllJunctions = new(),
            AllStrings = new(),
            GlobalFlagList = new(),
            GlobalPropulsionOptions = new(),
            Names = new(),
            SegmentFlags = new(),
            SegmentPropulsionOptions = new(),
            RoadTypes = new(),
            RollingResistance = new(),
            StringLookup = new()
        };
    }

    internal async Task SetAlmaPropertiesCore(PropertiesCore properties, Logger log)
    {
        // Awaits the helper's core property update. Nothing here checks or logs the outcome.
        await uiHelper.UIHelper_Core_SetProperties_Async(properties,log);
    }


    internal async Task SetAlmaPropertiesHaulnet(PropertiesHaulnet netProperties, Logger log)
    {
        // Same as the core property setter, but for the haul network properties.
        await uiHelper.UIHelper_Net_SetProperties_Async(netProperties, log);
    }

    internal PropertiesHaulnet GetAlmaPropertiesHaulnet(Logger log)
    {
        var (resp, props) = uiHelper.UIHelper_Net_GetProperties(log);
        // On success, the props value is read. On failure, the defaults stand in with no dialog or
        // log.
        if (resp.OK)
            return props.Value;
        return PropertiesHaulnet.Default;
    }

    internal async Task<PropertiesHaulnet> GetAlmaPropertiesHaulnet_Async(Logger log)
    {
        // Async version of the same read, with the same fallback to the defaults.
        var (resp, props) = await uiHelper.UIHelper_Net_GetProperties_Async(log);
        if (resp.OK)
            return props.Value;
        return PropertiesHaulnet.Default;
    }

    internal PropertiesCore GetAlmaPropertiesCore(Logger log)
    {
        // Same success and default-fallback rule as the haul network properties, applied to the
        // core properties.
        var (resp, props) = uiHelper.UIHelper_Core_GetProperties(log);
        if (resp.OK)
            return props.Value;
        return PropertiesCore.Default;
    }

    internal async Task <PropertiesCore> GetAlmaPropertiesCore_Async(Logger log)
    {
        // Async version of the core property read.
        var (resp, props) = await uiHelper.UIHelper_Core_GetProperties_Async(log);
        if (resp.OK)
            return props.Value;
        return PropertiesCore.Default;
    }

    internal void SetDirtyNetwork(Logger log)
    {
        // Tells the helper that the network has changed. Only a failure is acted on, by raising an
        // error dialog.
        var resp = uiHelper.UIHelper_Net_SetDirtyAlmaNet(log);
        if (!resp.OK)
        {
            HandleError(resp, false, null, log);
        }
    }
}
