/*
 * Handles the main window's UI events: tool toggles, undo and redo, switching the right-hand
 * panels, sizing the chart, import and export buttons, removing trucks and surfaces, the window
 * buttons and the left menu foldouts, plus a periodic heartbeat. Many handlers forward to the
 * ALMAManagerV2 held in the almaManager field or fetched from ALMAInstance.GetInstance(), and open
 * wizards or confirm dialogs through AlmaModelWizardSpawnerHelper with progress and log helpers
 * from GetProgressHelper and GetLogHelper. Toggle groups use SetValueWithoutNotify to stay
 * mutually exclusive, so clearing a sibling does not re-enter that sibling's handler. The right
 * header label doubles as state: when it is empty the right column is collapsed.
 * resizeXChartsPending and MainBottomTabViewTabChanged are each set in one handler and read in
 * another, so the order of events matters.
 */
using ALMACore.Core.DataTypes;
using ALMACore.Equipment;
using ALMACore.Graph;
using ALMACore.IO;
using ALMACore.Network;
using ALMACore.Surfaces;
using ALMACore.UiHelper;
using SelviNix;
using SFB;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.EnhancedTouch;
using UnityEngine.UIElements;
using Logger = ALMACore.UiHelper.Logger;
using Object = UnityEngine.Object;
using Rect = UnityEngine.Rect;
using String = System.String;

public partial class MainUI : MonoBehaviour
{
    /// <summary>
    /// Each of these four handlers runs the shared single-toggle check and then assigns its mouse
    /// mode. The mode is assigned whether the event turned the toggle on or off.
    /// </summary>
    private void ToolsSelectZoomInToggled(ChangeEvent<bool> evt)
    {
        ToolsSelectEnsureSingleToggle(evt);
        CurrentMouse1Mode = Mouse1AlternativeMode.ZoomIn;
    }

    private void ToolsSelectZoomOutToggled(ChangeEvent<bool> evt)
    {
        ToolsSelectEnsureSingleToggle(evt);
        CurrentMouse1Mode = Mouse1AlternativeMode.ZoomOut;
    }

    private void ToolsSelectRotateToggled(ChangeEvent<bool> evt)
    {
        ToolsSelectEnsureSingleToggle(evt);
        CurrentMouse1Mode = Mouse1AlternativeMode.Rotate;
    }

    private void ToolsSelectPanToggled(ChangeEvent<bool> evt)
    {
        ToolsSelectEnsureSingleToggle(evt);
        CurrentMouse1Mode = Mouse1AlternativeMode.Pan;
    }

    /// <summary>
    /// Keyboard input actions and the toolbar buttons both call the same OnRedo and OnUndo on the
    /// manager. These handlers are async void, so each returns to its caller at the first await.
    /// </summary>
    private async void OnRedo(InputAction.CallbackContext context)
    {
        await almaManager.OnRedo();
    }

    private async void OnUndo(InputAction.CallbackContext context)
    {
        await almaManager.OnUndo();
    }

    private async void ToolsRedoButton_clicked()
    {
        await almaManager.OnRedo();
    }

    private async void ToolsUndoButton_clicked()
    {
        await almaManager.OnUndo();
    }

    private void ToolsDeleteToggled(ChangeEvent<bool> evt)
    {
        // Delete and draw are exclusive select modes. Turning delete on clears the draw toggle and
        // disables the draw sub-toggles while deleting.
        if (evt.newValue)
        {
            almaManager.SetSelectOption(OnSelectOptions.Delete);
            // The toggle is cleared without notify, so ToolsDrawToggled does not run. The select
            // option set just above is what leaves draw mode.
            ToolsDrawToggle.SetValueWithoutNotify(false);
            ToolsDrawSurfaceToggle.SetEnabled(false);
            ToolsDrawZToggle.SetEnabled(false);
            ToolsDrawConnectToggle.SetEnabled(false);
        }
        else
        {
            // Turning delete off leaves the draw sub-toggles disabled. They are enabled again only
            // when the draw toggle is switched on.
            almaManager.SetSelectOption(OnSelectOptions.None);
        }
    }

    private void ToolsDrawToggled(ChangeEvent<bool> evt)
    {
        if (evt.newValue)
        {
            ToolsDeleteToggle.SetValueWithoutNotify(false);
            ToolsDrawSurfaceToggle.SetEnabled(true);
            // The Z sub-toggle is disabled in both branches, so its value can only be one set
            // earlier. It still counts in the check below.
            ToolsDrawZToggle.SetEnabled(false);
            ToolsDrawConnectToggle.SetEnabled(true);
            almaManager.SetSelectOption(OnSelectOptions.Draw);

            // Restores the draw option from whichever sub-toggle is still checked, tested in the
            // order surface, Z, connect. For example, surface off with Z and connect on gives OnZ.
            // If none is checked, the option is None.
            if (ToolsDrawSurfaceToggle.value == true)
            {
                almaManager.SetDrawOption(DrawOptions.OnSurface);
            }
            else if (ToolsDrawZToggle.value == true)
            {
                almaManager.SetDrawOption(DrawOptions.OnZ);
            }
            else if (ToolsDrawConnectToggle.value == true)
            {
                almaManager.SetDrawOption(DrawOptions.OnConnect);
            }
            else
            {
                almaManager.SetDrawOption(DrawOptions.None);
            }
        }
        else
        {
            ToolsDrawSurfaceToggle.SetEnabled(false);
            ToolsDrawZToggle.SetEnabled(false);
            ToolsDrawConnectToggle.SetEnabled(false);
            almaManager.SetSelectOption(OnSelectOptions.None);
            almaManager.SetDrawOption(DrawOptions.None);
        }
    }

    /// <summary>
    /// The three sub-toggle handlers act only when their toggle is switched on. Each sets its
    /// option and silently clears the other two, so at most one stays checked. Switching one off
    /// leaves the draw option unchanged.
    /// </summary>
    private void ToolsDrawConnectToggled(ChangeEvent<bool> evt)
    {
        if (evt.newValue)
        {
            almaManager.SetDrawOption(DrawOptions.OnConnect);
            ToolsDrawSurfaceToggle.SetValueWithoutNotify(false);
            ToolsDrawZToggle.SetValueWithoutNotify(false);
        }
    }

    private void ToolsDrawSurfaceToggled(ChangeEvent<bool> evt)
    {
        if (evt.newValue)
        {
            almaManager.SetDrawOption(DrawOptions.OnSurface);
            ToolsDrawZToggle.SetValueWithoutNotify(false);
            ToolsDrawConnectToggle.SetValueWithoutNotify(false);
        }
    }

    private void ToolsDrawZToggled(ChangeEvent<bool> evt)
    {
        if (evt.newValue)
        {
            almaManager.SetDrawOption(DrawOptions.OnZ);
            ToolsDrawSurfaceToggle.SetValueWithoutNotify(false);
            ToolsDrawConnectToggle.SetValueWithoutNotify(false);
        }
    }

    private void ShowEnginePropertiesPanel(ChangeEvent<bool> evt)
    {
        // All six right-panel handlers follow this sequence. HideAllMainRightPanels hides every
        // panel and silently unchecks every other toggle, so at most one panel is visible
        // afterwards.
        HideAllMainRightPanels((Toggle)evt.target);

        MainRightEnginePropertiesPanel.style.display = evt.newValue ? DisplayStyle.Flex : DisplayStyle.None;

        // switching is true only when a panel is already open and another one is being opened.
        // Opening Engine while Camera shows gives true, so the column keeps its width. Opening
        // Engine from the collapsed state gives false, so the column widens. Unchecking gives
        // false and collapses the column.
        bool switching = true;

        // The header text is the only record of whether the right column is open; an empty string
        // marks it as collapsed.
        if (MainRightHeaderLabel.text == "" && evt.newValue)
        {
            switching = false;
        }
        else if (!evt.newValue)
        {
            switching = false;
            // The header is cleared so that the next opening is treated as coming from the
            // collapsed state.
            MainRightHeaderLabel.text = "";
        }

        if (evt.newValue)
        {
            MainRightHeaderLabel.text = "Engine";
        }

        CollapseMainRight(!evt.newValue, switching);
    }

    private void ShowCameraPropertiesPanel(ChangeEvent<bool> evt)
    {
        // Same sequence as ShowEnginePropertiesPanel, applied to the camera panel.
        HideAllMainRightPanels((Toggle)evt.target);

        MainRightCameraPropertiesPanel.style.display = evt.newValue ? DisplayStyle.Flex : DisplayStyle.None;

        bool switching = true;

        if (MainRightHeaderLabel.text == "" && evt.newValue)
        {
            switching = false;
        }
        else if (!evt.newValue)
        {
            switching = false;
            MainRightHeaderLabel.text = "";
        }

        if (evt.newValue)
        {
            MainRightHeaderLabel.text = "Camera";
        }

        CollapseMainRight(!evt.newValue, switching);
    }

    private void ShowSurfaceVisibilityPanel(ChangeEvent<bool> evt)
    {
        // Same sequence as ShowEnginePropertiesPanel, applied to the surface visibility panel.
        HideAllMainRightPanels((Toggle)evt.target);

        MainRightSurfaceVisibilityPanel.style.display = evt.newValue ? DisplayStyle.Flex : DisplayStyle.None;

        bool switching = true;

        if (MainRightHeaderLabel.text == "" && evt.newValue)
        {
            switching = false;
        }
        else if (!evt.newValue)
        {
            switching = false;
            MainRightHeaderLabel.text = "";
        }

        if (evt.newValue)
        {
            // Any non-empty header works for the collapsed check; this string is only what the
            // user sees.
            MainRightHeaderLabel.text = "SurfaceVisibility";
        }

        CollapseMainRight(!evt.newValue, switching);
    }

    private void ShowSegmentsVisibilityPanel(ChangeEvent<bool> evt)
    {
        // Same sequence as ShowEnginePropertiesPanel, applied to the segments visibility panel.
        HideAllMainRightPanels((Toggle)evt.target);

        MainRightSegmentsVisibilityPanel.style.display = evt.newValue ? DisplayStyle.Flex : DisplayStyle.None;

        bool switching = true;

        if (MainRightHeaderLabel.text == "" && evt.newValue)
        {
            switching = false;
        }
        else if (!evt.newValue)
        {
            switching = false;
            MainRightHeaderLabel.text = "";
        }

        if (evt.newValue)
        {
            MainRightHeaderLabel.text = "SegmentsVisibility";
        }

        CollapseMainRight(!evt.newValue, switching);
    }

    private void ShowFlagsPanel(ChangeEvent<bool> evt)
    {
        // Same sequence as ShowEnginePropertiesPanel, applied to the flags panel.
        HideAllMainRightPanels((Toggle)evt.target);

        MainRightFlagsPanel.style.display = evt.newValue ? DisplayStyle.Flex : DisplayStyle.None;

        bool switching = true;

        if (MainRightHeaderLabel.text == "" && evt.newValue)
        {
            switching = false;
        }
        else if (!evt.newValue)
        {
            switching = false;
            MainRightHeaderLabel.text = "";
        }

        if (evt.newValue)
        {
            MainRightHeaderLabel.text = "Flags";
        }

        CollapseMainRight(!evt.newValue, switching);
    }

    private void ShowPropertiesPanel(ChangeEvent<bool> evt)
    {
        // Same sequence as ShowEnginePropertiesPanel; the properties toggle shows
        // MainRightInfoPanel.
        HideAllMainRightPanels((Toggle)evt.target);

        MainRightInfoPanel.style.display = evt.newValue ? DisplayStyle.Flex : DisplayStyle.None;

        bool switching = true;

        if (MainRightHeaderLabel.text == "" && evt.newValue)
        {
            switching = false;
        }
        else if (!evt.newValue)
        {
            switching = false;
            MainRightHeaderLabel.text = "";
        }

        if (evt.newValue)
        {
            MainRightHeaderLabel.text = "Properties";
        }

        CollapseMainRight(!evt.newValue, switching);
    }

    /// <summary>
    /// Hides all the Main Right panels and Toggles
    /// </summary>
    /// <param name="exception">Activated Toggle will not be reset</param>
    private void HideAllMainRightPanels(Toggle exception)
    {
        MainRightFlagsPanel.style.display = DisplayStyle.None;
        MainRightSegmentsVisibilityPanel.style.display = DisplayStyle.None;
        MainRightSurfaceVisibilityPanel.style.display = DisplayStyle.None;
        MainRightInfoPanel.style.display = DisplayStyle.None;
        MainRightCameraPropertiesPanel.style.display = DisplayStyle.None;
        MainRightEnginePropertiesPanel.style.display = DisplayStyle.None;

        // The exception toggle is skipped so that the toggle which raised the event keeps its new
        // value. SetValueWithoutNotify stops the other toggles from running their own Show
        // handlers and re-entering this method.
        if (MainRightPropertiesToggle != exception) MainRightPropertiesToggle.SetValueWithoutNotify(false);
        if (MainRightFlagsToggle != exception) MainRightFlagsToggle.SetValueWithoutNotify(false);
        if (MainRightSegmentVisibilityToggle != exception) MainRightSegmentVisibilityToggle.SetValueWithoutNotify(false);
        if (MainRightSurfaceVisibilityToggle != exception) MainRightSurfaceVisibilityToggle.SetValueWithoutNotify(false);
        if (MainRightCameraPropertiesToggle != exception) MainRightCameraPropertiesToggle.SetValueWithoutNotify(false);
        if (MainRightEnginePropertiesToggle != exception) MainRightEnginePropertiesToggle.SetValueWithoutNotify(false);
    }

    public void ClearDataForChart()
    {
        // Empties the chart controller's data; SetDataForCharts fills it again.
        chartController.ClearData();
    }

    public void SetDataForCharts((string truckName, List<SpeedTime> speedToStart, List<SpeedTime> speedToEnd)[] dataPerTruck, Vector2[] secondYAxis)
    {
        // Each tuple holds one truck's name and two SpeedTime lists. Both arrays are passed to the
        // chart controller unchanged.
        chartController.SetData(dataPerTruck, secondYAxis);
    }

    private void OnMainBottomAnalyticsTabMouseMoved(MouseMoveEvent evt)
    {
        // The chart canvas receives mouse input only after the pointer moves over the analytics
        // tab, and not while either resizer is being dragged, so a drag that crosses the chart
        // does not lose its events.
        if(!chartCanvasRayCasterForMouse.enabled 
            && !mainBottomResizerDragging
            && !mainRightResizerDragging)
        {
            EnableMouseToChartCanvas(true);
        }
    }

    private void EnableMouseToChartCanvas(bool enabled)
    {
        // The raycaster is written only when its state changes, because this runs on every mouse
        // move.
        if (chartCanvasRayCasterForMouse.enabled != enabled)
        {
            chartCanvasRayCasterForMouse.enabled = enabled;
        }
    }

    /// <summary>
    /// When switching from one open panel to another, neither branch below runs, so the column
    /// width and resizer stay as the user left them. Only the child elements are collapsed or
    /// expanded.
    /// </summary>
    private void CollapseMainRight(bool collapseChildren, bool switching)
    {
        // Collapse Middle Right Children
        ToggleCollapseChildElements(MainRightElement, collapseChildren);

        // Return from Switching to Expanded Right Panel 
        if (!switching & collapseChildren == true)
        {
            // The single & is a logical and without short-circuit, and == binds tighter than &, so
            // this means not switching and collapsing. Closing the last panel shrinks the column
            // to 32 px and hides the resizer.
            MainRightElement.style.width = new StyleLength(new Length(32, LengthUnit.Pixel));  // Required so the middle window expands
            MainRightResizer.style.display = DisplayStyle.None;
        }

        else if (!switching && collapseChildren == false)
        {
            // Opening from the collapsed state lets the column size itself again and shows the
            // resizer so it can be dragged.
            MainRightElement.style.width = StyleKeyword.Auto;
            MainRightResizer.style.display = DisplayStyle.Flex;
        }
    }

    /// <summary>
    /// Returns the first IPv4 address of this host
    /// </summary>
    public static string GetLocalIPv4()
    {
        // Resolves this machine's own host name through DNS and takes the first InterNetwork
        // (IPv4) entry. First throws InvalidOperationException when the list holds no IPv4
        // address.
        return Dns.GetHostEntry(Dns.GetHostName()).AddressList.First(
            ip => ip.AddressFamily == AddressFamily.InterNetwork).ToString();
    }

    /// <summary>
    /// Returns the first physical (network card) MAC address
    /// </summary>
    public static string GetMacAddress()
    {
        // Interfaces are checked in the order the system returns them. PhysicalAddress.ToString
        // gives the bytes as hex digits without separators. An interface with no hardware address
        // gives an empty string and is skipped.
        foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
        {
            var macInBytes = nic.GetPhysicalAddress().ToString();
            if (!String.IsNullOrEmpty(macInBytes))
            {
                return macInBytes;
            }
        }

        return "Unknown";
    }

    /// <summary>
    /// Gets the current Logged in user's name
    /// </summary>
    public static string GetUserName => Environment.UserName;

    /// <summary>
    /// Gets the current Logged in user device's name
    /// </summary>
    public static string GetDeviceName => SystemInfo.deviceName;

    /// <summary>
    /// The remove handler reads the worldBound of the remove button to place its confirm dialog.
    /// </summary>
    public Button MainBottomEquipmentTruckSectionDuplicateTruckButton { get; private set; }

    public Button MainBottomEquipmentTruckSectionRemoveTruckButton { get; private set; }

    private void InitialiseHandshakeTimer()
    {
        // The flag must start true, or SendHeartBeat would skip every tick.
        resetHandshakeTimer = true;
        StartCoroutine(HeartBeatCoRoutine());
    }

    IEnumerator HeartBeatCoRoutine()
    {
        while (true)
        {
            // The first heartbeat goes out 120 s after start, not at once. The loop runs until the
            // coroutine is stopped or its GameObject is deactivated or destroyed.
            yield return new WaitForSeconds(120);   // send a heartbeat every 2 minutes
            SendHeartBeat();
        }
    }

    async  void SendHeartBeat()
    {
        // resetHandshakeTimer marks a send in progress. Because async void returns to the
        // coroutine at the first await, a tick that arrives while a send is still pending finds
        // the flag false and sends nothing.
        if (resetHandshakeTimer)
        {
            resetHandshakeTimer = false;

            // This local hides the almaManager field and is looked up again on every tick. If
            // there is no instance, no heartbeat is sent but the flag is still set back to true.
            var almaManager = ALMAInstance.GetInstance();
            if (almaManager != null)
            {
                // Uptime in seconds since startTime, measured in local time; 10 minutes after
                // startTime gives 600.
                var seconds = (DateTime.Now - startTime).TotalSeconds;

                await almaManager.SendHeartBeat
                    (Application.version, seconds, GetLocalIPv4(), GetMacAddress(), GetUserName);
            }
            resetHandshakeTimer = true;
        }
    }
      
    private async void MainLeftHomeFileButton_clicked()
    {
        // The current project is read with readFromCache true, and the wizard opens only after
        // that await completes.
        ALMAManagerV2 almaManager = ALMAInstance.GetInstance();

        if (almaManager != null)
        {
            AlmaModelWizardSpawnerHelper.ShowProjectFileWizard(
                await almaManager.GetCurrentProject(readFromCache: true, GetLogHelper(LogType.Warning)),
                GetProgressHelper("Project Wizard", ALMAProgressType.None),
                GetLogHelper(LogType.Warning));
        }
    }

    private void MainBottomEquipmentTruckSectionAddTruckButton_clicked()
    {
        EditTruck(-1);
    }

    private void MainBottomEquipmentTruckSectionRemoveTruckButton_clicked()
    {
        Rect worldBound = MainBottomEquipmentTruckSectionRemoveTruckButton.worldBound;
        // UI Toolkit's y axis grows downward, so xMin with yMax is the button's bottom-left
        // corner, where the confirm dialog is anchored.
        Vector2 bl = new Vector2(worldBound.xMin, worldBound.yMax);

        Truck selected = truckHelper.GetSelectedTruck();
        // With no truck selected the click does nothing. The selected truck is captured now, so
        // the callback removes that truck even if the selection changes before the user confirms.
        if(selected != null)
        {
            AlmaModelWizardSpawnerHelper.ShowConfirmDialog(
                new ConfirmDialog("Confirm Delete Truck", $"Are you sure you want to delete the {selected.VisibleName} truck ?",
                    () =>
                    {
                        RemoveTruck(selected);
                    }), bl, GetLogHelper(LogType.Warning));
        }

    }

    private void MainBottomEquipmentTruckSectionDuplicateTruckButton_clicked()
    {
        DuplicateTruck();
    }

    private void SortSurfaceButton_clicked()
    {
        SortSurfaces();
    }

    private void RemoveSurfaceButton_clicked()
    {
        Rect worldBound = MainBottomNetworkSurfaceSectionRemoveSurfaceButton.worldBound;
        Vector2 bl = new Vector2(worldBound.xMin, worldBound.yMax);

        // Only the first index is checked against SurfaceElements. An empty selection, or a first
        // index out of range, shows no dialog.
        int[] indicies = surfaceHelper.GetSelectedIndicies().ToArray();

        if (indicies.Length > 0 && indicies[0] >= 0 && indicies[0] < SurfaceElements.Count)
        {
            // One surface is named in the message; several are counted instead, so three selected
            // gives "the 3 selected surfaces". Both callbacks call RemoveSurface with no
            // arguments.
            if(indicies.Length == 1)
            {
                var name = SurfaceElements[indicies[0]].Name;


                AlmaModelWizardSpawnerHelper.ShowConfirmDialog(
                    new ConfirmDialog("Confirm Delete Surface", $"Are you sure you want to delete the {name} surface?",
                        () =>
                        {
                            RemoveSurface();
                        }), bl, GetLogHelper(LogType.Warning));
            }
            else
            {

                AlmaModelWizardSpawnerHelper.ShowConfirmDialog(
                    new ConfirmDialog("Confirm Delete Surfaces", $"Are you sure you want to delete the {indicies.Length} selected surfaces?",
                        () =>
                        {
                            RemoveSurface();
                        }), bl, GetLogHelper(LogType.Warning));
            }

        }
    }

    private async void ImportSurfaceButton_clicked()
    {
        var importPathArray = StandaloneFileBrowser.OpenFilePanel("Select DXF (ASCII) File(s)", "", "dxf", multiselect:true);
        // Cancelling gives either null or an empty array, and neither imports anything.
        if (importPathArray == null) return;

        if (importPathArray.Length > 1) 
        {// do multiple import wizard
            // Several files go to the import wizard rather than straight to
            // AddAndProcessSurfaceFile.
            AlmaModelWizardSpawnerHelper.ShowImportSurfaceWizard(importPathArray, GetProgressHelper("Import Surfaces", ALMAProgressType.None), GetLogHelper(LogType.Warning));
        } 
        else if (importPathArray.Length == 1) 
        {
            string importPath = importPathArray[0];

            string surfaceName = Path.GetFileNameWithoutExtension(importPath);
            if (surfaceName == null || surfaceName == "")
                surfaceName = "New Surface";

            // A single file skips the wizard and is read and added directly.
            await AddAndProcessSurfaceFile(importPath, 0.000001f);
        }      
    }

    private async Task AddAndProcessSurfaceFile(string path, float resolution, bool sharedVerticies = false)
    {
        // The surface object is built before any reading. Initialise must succeed before ReadFile
        // is tried.
        SelviNix.DXFTriangulation surface = new SelviNix.DXFTriangulation(path, resolution, int.MaxValue);
        Logger log = GetLogHelper(LogType.Warning);
        ALMAProgressHelper progress = GetProgressHelper("Surface Import", ALMAProgressType.None);
        // Because of the null-conditional calls, both child helpers are null if GetProgressHelper
        // returns null.
        ALMAProgressHelper progress_file = progress?.CreateChild("Read DXF", 10, ALMAProgressType.Percent);
        ALMAProgressHelper progress_process = progress?.CreateChild("Process DXF", 10, ALMAProgressType.Percent);

        bool read = await surface.Initialise();
        log.Log($"File: {surface.FileName}");
        log.Log($"File type: {surface.Type}");

        // || short-circuits, so ReadFile runs only after a successful Initialise. Either failure
        // logs an error and returns before the manager sees the surface. The lambda only writes
        // percent progress to the Unity console.
        if (!read || !await surface.ReadFile(
        (int i) => { Debug.Log($"Read Surface: {i}%"); }
        , progress_file, log))
        {
            log.Log($"{surface.FileName} is not an ASCII DXF of polylines or 3DFACEs: no surface added", ALMAProgressType.Error);
            return;
        }

        var almaManager = ALMAInstance.GetInstance();
        if (almaManager != null)
        {
            // Without a manager instance the file is read but not added, and nothing is logged.
            await almaManager.AddSurface(surface, true, true, progress_process, log);
        }
    }

    private async void ExportSegmentsButtom_clicked()
    {
        ALMAManagerV2 almaManager = ALMAInstance.GetInstance();

        // Export needs a manager whose ALMA_OK is true and a project with at least one network
        // profile. Only the first profile, index 0, is written.
        if (almaManager != null && almaManager.ALMA_OK == true)
        {
            ALMAProject project = await almaManager.GetCurrentProject(true, GetLogHelper(LogType.Warning));

            ALMAProgressHelper progress = GetProgressHelper("Save Segments CSV", ALMAProgressType.None);
            
            Logger log = GetLogHelper(LogType.Warning);

            if (project is not null && project.Data.AlmaNetworkProfiles.Count > 0)
            {
                string path = StandaloneFileBrowser.SaveFilePanel("Save Segments to CSV", "", "segments", "csv");

                // An empty path means the user cancelled the save dialog.
                if (!string.IsNullOrEmpty(path))
                    await AlmaTextFileImportExport.WriteAlmaSegmentsCsvFile(path, project.Data.AlmaNetworkProfiles[0], progress, log);
            }
        }
    }

    private async void ExportNodesButtom_clicked()
    {
        ALMAManagerV2 almaManager = ALMAInstance.GetInstance();
     
        // Same checks as the segments export: ALMA_OK, a non-null project and at least one network
        // profile, of which only index 0 is written. An empty path from the dialog writes nothing.
        if (almaManager != null && almaManager.ALMA_OK == true)
        {
            ALMAProject project = await almaManager.GetCurrentProject(true, GetLogHelper(LogType.Warning));
        
            ALMAProgressHelper progress = GetProgressHelper("Save Nodes CSV", ALMAProgressType.None);
            
            Logger log = GetLogHelper(LogType.Warning);
        
            if (project is not null && project.Data.AlmaNetworkProfiles.Count > 0)
            {
                string path = StandaloneFileBrowser.SaveFilePanel("Save Nodes to CSV", "", "nodes", "csv");

                if (!string.IsNullOrEmpty(path))
                    await AlmaTextFileImportExport.WriteAlmaNodesCsvFile(
                        path, 
                        project.Data.AlmaNetworkProfiles[0], 
                        progress, 
                        log
                        );
            }
        }
    }

    private void ImportSegmentsButtom_clicked()
    {
        // The step wizard asks for the file itself.
        AlmaModelWizardSpawnerHelper.ShowImportSegmentsWizard(GetProgressHelper("Segment Import Wizard", ALMAProgressType.None), GetLogHelper(LogType.Warning));
    }

    private void ImportNodesButtom_clicked()
    {
        // The step wizard asks for the file itself.
        AlmaModelWizardSpawnerHelper.ShowImportNodesWizard(GetProgressHelper("Node Import Wizard", ALMAProgressType.None), GetLogHelper(LogType.Warning));
    }

    private void MainBottomTabClicked(PointerDownEvent evt)
    {
        // A collapsed bottom panel always expands on a tab click. An expanded panel collapses only
        // if the click did not change tabs, so clicking the active tab folds it away while picking
        // another tab keeps it open. This relies on activeTabChanged setting the flag before this
        // pointer-down handler runs.
        if (collapsedMainBottom)
        {
            ToggleCollapseMainBottom();
        }  
        else
        {
            if (!MainBottomTabViewTabChanged)
                ToggleCollapseMainBottom();
        }

        // The flag is reset after every click so that it covers only the click that changed the
        // tab.
        MainBottomTabViewTabChanged = false;
    }

    /// <summary>
    /// Leaving Analytics turns the chart off, and entering it turns the chart on.
    /// </summary>
    private void MainBottomTabView_activeTabChanged(Tab previousTab, Tab newTab)
    {
        // Labels are compared ignoring case. Because of the else, moving from Analytics to any tab
        // only switches the chart off, and entering Analytics from another tab switches it on.
        if (string.Equals(previousTab.label, "Analytics", StringComparison.OrdinalIgnoreCase))
        {
            SetChartActive(false);
        }
        else if (string.Equals(newTab.label, "Analytics", StringComparison.OrdinalIgnoreCase))
        {
            SetChartActive(true);
        }

        MainBottomTabViewTabChanged = true;
    }

    private void SetChartActive(bool active)
    {
        if(chartController != null)
        {
            chartController.SetActive(active);
            if (active == true)
            {
                // Only activation marks a resize as pending; ResizeChart clears the flag once it
                // has given the chart a rect.
                resizeXChartsPending = true;
            }
        }
    }

    private void ResizeChart(GeometryChangedEvent evt)
    {
        // The event's own data is not used; the container's current worldBound is read instead.
        ResizeChart();
    }

    private void ResizeChart()
    {
        if(chartController != null)
        {
            int ScrHeight = Screen.height;
            Rect containerRect = MainBottomAnalyticsChartContainer.worldBound;
            // Sizes are NaN before the element has been laid out. In that case nothing changes and
            // the pending flag stays as it was.
            if (float.IsNaN(containerRect.width) || float.IsNaN(containerRect.height))
                return;

            // A container with zero height disables the controller and gives it an empty rect.
            if(containerRect.height == 0)
            {
                chartController.enabled = false;
                chartController.SetChartRect(new Rect());
                resizeXChartsPending = false;
                return;
            }

            // Converts from panel coordinates, where y runs down from the top, to a bottom-left
            // origin, treating panel units as screen pixels. With Screen.height 1080 and a
            // container spanning y 780 to 1000, the bottom-left y is 80 and the height is 220.
            Vector2 screenBottomLeft = 
                new Vector2(containerRect.xMin, 
                            ScrHeight - containerRect.yMax);

            Vector2 dimensions = new Vector2(containerRect.width, containerRect.height);

            chartController.SetChartRect(new Rect(
                screenBottomLeft, dimensions));

            resizeXChartsPending = false;
        }
    }

    public static XChartsController FindInactiveByType(string gameObjectName)
    {
        // FindObjectsOfTypeAll also returns components on inactive GameObjects and can include
        // prefab assets. The first one whose GameObject name matches exactly is returned, or null
        // if none matches.
        XChartsController[] controllers = Resources.FindObjectsOfTypeAll<XChartsController>();
        for (int i = 0; i < controllers.Length; i++)
        {
            if (controllers[i].gameObject.name == gameObjectName)
            {
                return controllers[i];
            }
        }

        return null;
    }

    void MinimiseButton_clicked()
    {
        // 6 is SW_MINIMIZE; the window carries the title SetWindowTitle gave it in Awake.
        ShowWindow(FindWindow(null, "AlmaSim " + Application.version), 6);
    }

    void MaximumButton_clicked()
    {
        // 3 is SW_MAXIMIZE.
        ShowWindow(FindWindow(null, "AlmaSim " + Application.version), 3);
    }

    void ExitButton_clicked()
    {
        // Application.Quit has no effect when running inside the Unity editor.
        Application.Quit();
    }

    private void MainLeftDigitaltwinToggled(ChangeEvent<bool> evt)
    {
        // All five left-menu handlers take the same two steps. Each passes its own parent toggle
        // to the unchecking call and gives ToggleVisibility the opposite of the new toggle value.
        MainLeftUncheckParentFoldouts(MainLeftParentDigitaltwinToggle);
        ToggleVisibility(MainLeftChildrenElementDigitalPanel, !evt.newValue);
    }

    private void MainLeftTcoToggled(ChangeEvent<bool> evt)
    {
        MainLeftUncheckParentFoldouts(MainLeftParentTcoToggle);
        ToggleVisibility(MainLeftChildrenElementTCOPanel, !evt.newValue);
    }

    private void MainLeftMineplanToggled(ChangeEvent<bool> evt)
    {
        MainLeftUncheckParentFoldouts(MainLeftParentMineplanToggle);
        ToggleVisibility(MainLeftChildrenElementMinePlanPanel, !evt.newValue);
    }

    private void MainLeftHomeToggled(ChangeEvent<bool> evt)
    {
        MainLeftUncheckParentFoldouts(MainLeftParentHomeToggle);
        ToggleVisibility(MainLeftChildrenElementHomePanel, !evt.newValue);
    }

    private void MainLeftSimulatorToggled(ChangeEvent<bool> evt)
    {
        MainLeftUncheckParentFoldouts(MainLeftParentSimulatorToggle);
        ToggleVisibility(MainLeftChildrenElementSimulatorPanel, !evt.newValue);
    }
}
