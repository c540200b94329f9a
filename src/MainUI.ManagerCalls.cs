using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using ALMACore.Core.DataTypes;
using ALMACore.Equipment;
using ALMACore.HaulNet;
using static ALMACore.HaulNet.HaulSegmentProperties;
using ALMACore.HaulNet.Optimiser;
using ALMACore.MinePlanning;
using SelviNix;
using Ookii.Dialogs;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UIElements;
using Label = UnityEngine.UIElements.Label;
using Toggle = UnityEngine.UIElements.Toggle;

public partial class MainUI : MonoBehaviour {
    public int somenumber = 5;

    private bool collapsedMainBottom = true;
    public enum ContextMenuWorldSelectType
    {
        None,
        Node,
        Segment,
        Location,
        Surface
    }

    public enum DrawOptions
    {
        None,
        OnSurface,
        OnZ,
        OnConnect
    }
    public enum OnSelectOptions
    {
        None,
        Draw,
        Delete
    }
    #region Gizmo Camera Setup
    [Header("3D World Configuration")]
    [SerializeField] private string gizmoLayerName = "GizmoLayer";

    [SerializeField] private Vector2 gizmoSize = new Vector2(128, 128);
    [SerializeField] private Vector2 gizmoOffset = new Vector2(0, 0);
    
    private bool debugMode = true;
    
    private void OnGizmoClicked(ClickEvent evt)
    {
        // Clicks are ignored while the camera is rotating, so a drag that ends over the gizmo does
        // not snap the view.
        if (CameraController.IsRotating) return;
        LogDebug("Gizmo clicked");
        
        // With no gizmo camera or render texture there is nothing to raycast against.
        if (gizmoCamera == null || GizmoRenderTexture == null)
            return;
            
        // Get the click position relative to the gizmo area
        Vector2 localPosition = evt.localPosition;
        
        // Convert to texture coordinates
        Vector2 textureCoords = ConvertUIToolkitToGizmoTexture(localPosition);
        
        // Perform raycast
        PerformGizmoClickRaycast(textureCoords);
        
        // Set cursor as inside gizmo for subsequent mouse events
        cursorInsideGizmo = true;
        
        // Stop event propagation to prevent camera movement
        evt.StopPropagation();
    }

    // Converts UI Toolkit local coordinates to the 3D world space
    private Vector2 ConvertUIToolkitToGizmoTexture(Vector2 localPosition)
    {
        if (MainMiddleElementGizmoPanel == null || GizmoRenderTexture == null)
            return Vector2.zero;

        // The panel layout size must match the rendered gizmo area. A zero width or height gives
        // non-finite ratios before clamping.
        var panelRect = MainMiddleElementGizmoPanel.layout;
        
        // UI Toolkit measures y downward from the top-left, while the camera's screen space
        // measures y upward from the bottom-left, so y is flipped. For example, a click at (32,
        // 32) on a 128×128 panel gives (0.25, 0.75), which on a 256×256 texture is (64, 192).
        Vector2 normalizedPoints = new Vector2(localPosition.x / panelRect.width, 
            1f - (localPosition.y / panelRect.height));
        // Clamping keeps clicks on the panel border inside the texture, so the ray never starts
        // outside the gizmo camera's view.
        normalizedPoints.x = Mathf.Clamp01(normalizedPoints.x);
        normalizedPoints.y = Mathf.Clamp01(normalizedPoints.y);

        return new Vector2(normalizedPoints.x * GizmoRenderTexture.width, normalizedPoints.y * GizmoRenderTexture.height);
    }

    /// <summary>
    /// Raycast from gizmo camera to detect hover over interactive objects
    /// </summary>
    private bool PerformGizmoHoverRaycast(Vector2 textureCoords)
    {
        // Create ray from gizmo camera through screen point
        Ray ray = gizmoCamera.ScreenPointToRay(textureCoords);
        
        // Visualize the ray in the Scene view and Game view
        Debug.DrawRay(ray.origin, ray.direction * 10f, Color.green, 0.1f);
        
        // Perform raycast with layer mask for performance
        LayerMask gizmoMask = 1 << gizmoLayer;
        
        if (Physics.Raycast(ray, out RaycastHit hit, 100f, gizmoMask))
        {
            GameObject hitObject = hit.collider.gameObject;
            
            // Clear previous hover if different object
            if (hitObject != lastHoveredGizmoObject)
            {
                ClearGizmoHover();
                lastHoveredGizmoObject = hitObject;
                
                LogDebug($"Gizmo hover changed to: {hitObject.name}");
                
                // Set hover on new object
                GizmoInteractor interactor = lastHoveredGizmoObject.GetComponent<GizmoInteractor>();
                // An object without a GizmoInteractor is still remembered as hovered, so the next
                // change clears it.
                if (interactor != null)
                {
                    interactor.OnHover();
                    return true;
                }
            }
        }
        else
        {
            // No hit, clear current hover
            if (lastHoveredGizmoObject != null)
            {
                LogDebug("Gizmo raycast hit nothing. Clearing hover.");
                ClearGizmoHover();
            }
        }
    
        return false;
    }

    /// <summary>
    /// Raycast from gizmo camera to detect clicks on interactive objects
    /// </summary>
    private void PerformGizmoClickRaycast(Vector2 textureCoords)
    {
        // Create ray from gizmo camera through screen point
        Ray ray = gizmoCamera.ScreenPointToRay(textureCoords);
        
        // Perform raycast with layer mask
        LayerMask gizmoMask = 1 << gizmoLayer;
        
        if (Physics.Raycast(ray, out RaycastHit hit, 100f, gizmoMask))
        {
            GameObject hitObject = hit.collider.gameObject;
            LogDebug($"Gizmo clicked on: {hitObject.name}");
            
            // Trigger click on the interactor
            GizmoInteractor interactor = hitObject.GetComponent<GizmoInteractor>();
            if (interactor != null)
            {
                // The controller may be null when no camera is assigned, and it is passed on as
                // null.
                var controller = AssignedCamera?.GetComponent<CameraRigController>();
                interactor.OnClick(controller);
            }
        }
        else
        {
            LogDebug("Gizmo click hit nothing");
        }
    }
    
    /// <summary>
    /// Clear hover state from last hovered object
    /// </summary>
    private void ClearGizmoHover()
    {
        if (lastHoveredGizmoObject != null)
        {
            GizmoInteractor interactor = lastHoveredGizmoObject.GetComponent<GizmoInteractor>();
            if (interactor != null)
            {
                // The reference is dropped even when the object has no interactor.
                interactor.OnHoverExit();
            }
            lastHoveredGizmoObject = null;
        }
    }
    #endregion

    #region Mouse & Keyboard Movement
    public float minMouse0DragForRectangleEnable = 20;
    public Color SelectionRectangleInside_Fill = new Color(0.3f, 0.8f, 1.0f, 0.1f);
    public Color SelectionRectangleInside_Border = new Color(0.3f, 0.8f, 1.0f, 0.3f);
    public Color SelectionRectangleTouching_Fill = new Color(0.2f, 0.8f, 0.8f, 0.1f);
    public Color SelectionRectangleTouching_Border = new Color(0.2f, 0.8f, 0.8f, 0.3f);
    #endregion

    private float MainBottomElementHeight = 350f;
    private DateTime startTime = DateTime.Now;

    #region ShowHelper
    
    /// <summary>
    /// Retrieves an ALMAProgressHelper instance for tracking progress of a specific task.
    /// </summary>
    /// <param name="taskName">The name of the task to track progress for</param>
    /// <param name="progressType">The type of progress to track (Information, Warning, Error, or Successful)</param>
    /// <returns>An ALMAProgressHelper instance configured with the specified task name and progress type</returns>
    public ALMAProgressHelper GetProgressHelper(String taskName, ALMAProgressType progressType = ALMAProgressType.Information)
    {
        // Each call creates a new helper bound to the same progress component.
        return new ALMAProgressHelper(uiProgress, taskName, progressType);
    }
    
    /// <summary>
    /// Retrieves the logging helper instance for UI operations
    /// </summary>
    /// <param name="type">The log level to use (default: Log)</param>
    /// <returns>An instance of UiHelper.Logger</returns>
    public ALMACore.UiHelper.Logger GetLogHelper(LogType type = LogType.Log)
    {
        // The type argument is not used. The same logger is returned every time.
        return uiLogger;
    }
    #endregion

    #region ALMAManagerCalls
    
    #region Flags
    /// <summary>
    /// Handles the removal of a restriction flag from the application
    /// </summary>
    /// <param name="selectedIndex">Index of the selected flag to remove. Must be between 0 and FlagsElements.Count-1</param>
    /// <remarks>
    /// This method:
    /// 1. Validates the selected index is within bounds
    /// 2. Removes the flag from the AlmaManager via callRemovedFlag()
    /// 3. If successful, removes the flag from FlagsElements list
    /// 4. Updates the segment context menu flag list
    /// 5. Queues a refresh of flag displays
    /// </remarks>
    public void OnRemoveFlagClicked(int selectedIndex)
    {
        if (selectedIndex >= 0 && selectedIndex < FlagsElements.Count)
        {
            var flag = FlagsElements[selectedIndex].Flag;
            // The flag is dropped from the list only if the manager removed it. The menu and the
            // display are refreshed either way.
            if(almaManager.callRemovedFlag(flag))
                FlagsElements.RemoveAt(selectedIndex);
            UpdateSegmentContextMenuFlagList();
            QueueFlagsRefresh();
        }
    }
    
    /// <summary>
    /// Handles the addition of a new haul segment restriction flag
    /// </summary>
    /// <param name="selectedIndex">The index of the currently selected flag (not used in this method)</param>
    /// <remarks>
    /// Creates a new HaulSegmentRestrictionFlag with default values and attempts to add it via the AlmaManager.
    /// If the flag is successfully added (GlobalIndex >= 0), adds the flag to FlagsElements collection.
    /// Updates segment context menu and queues flag list refresh afterwards.
    /// </remarks>
    public void OnAddFlagClicked(int selectedIndex)
    {
        HaulSegmentRestrictionFlag haulSegmentFlag = new HaulSegmentRestrictionFlag()
        {
            FlagName = "New Flag",
            FlagType = HaulSegmentGeneralAccessFlagType.FullAccess,
            GlobalIndex = -1
        };
        int newFlagIndex = almaManager.callAddFlag(haulSegmentFlag);
        // A negative index means the manager rejected the flag, so it is not added to the list.
        if(newFlagIndex >= 0)
        {
            // The flag keeps the index assigned by the manager, which SetShowSegmentsWithFlag
            // later passes on.
            haulSegmentFlag.GlobalIndex = newFlagIndex;
            FlagsElements.Add(new FlagsDataClass(haulSegmentFlag, false));
        }
        UpdateSegmentContextMenuFlagList();
        QueueFlagsRefresh();
    }
    
    
    /// <summary>
    /// Gets a list of currently active segment flags
    /// </summary>
    /// <returns>A HaulSegmentFlagList containing all flags that are marked as enabled</returns>
    public HaulSegmentFlagList GetActiveSegmentFlagsList()
    {
        // Only flags whose IsEnabled is true are included. With none enabled, the list is empty.
        return new HaulSegmentFlagList(
            FlagsElements
                .Where(s => s.IsEnabled)
                .Select(s => s.Flag)
                .ToArray()
        );
    }

    /// <summary>
    /// Sets the flags of the application and updates UI accordingly
    /// </summary>
    /// <param name="list">Array of HaulSegmentRestrictionFlag objects to be set</param>
    /// <remarks>
    /// This method:
    /// 1. Stores the currently enabled flag names to preserve selection state
    /// 2. Converts the provided array into FlagsDataClass objects
    /// 3. Updates the FlagsElements collection with new flags while maintaining enabled state
    /// 4. Updates the UI to reflect changes by:
    ///    - Updating the segment context menu flag list
    ///    - Queuing a rebuild of the flags display
    /// </remarks>
    public void SetFlags(HaulSegmentRestrictionFlag[] list)
    {
        // Enabled state is carried across the reload by flag name, not by position. Flags that
        // share a name are all re-enabled together.
        List<string> previouslyEnabledList = FlagsElements.Where(s =>s.IsEnabled).Select(s =>s.Name).ToList();
        FlagsElements.Clear();
        FlagsElements.AddRange(list.Select(s => new FlagsDataClass(s, previouslyEnabledList.Contains(s.FlagName))));
        UpdateSegmentContextMenuFlagList();
        QueueFlagsRebuild();
    }
    
    /// <summary>
    /// Updates the segment context menu by refreshing its flag list to reflect the latest flags data.
    /// </summary>
    /// <remarks>
    /// Updates the segment context menu by refreshing its flag list. Clears the existing container,
    /// creates a toggle element for each flag in FlagsElements, and adds them to the container.
    /// Each toggle displays its corresponding flag name in a label.
    /// </remarks>
    private void UpdateSegmentContextMenuFlagList()
    {
        int index = 0;
        var toggles = ctxSegmentFlagContainer.Query<Toggle>().ToList();

        foreach (var toggle in toggles)
        {
            // Callbacks are detached before the container is cleared, so the discarded toggles can
            // no longer change segment flags.
            toggle.UnregisterValueChangedCallback(CallFlagAddedRemoved);
        }
        ctxSegmentFlagContainer.Clear();
        foreach (var flag in FlagsElements)
        {
            var toggle = new Toggle();
            var label = new Label();
            label.AddToClassList("ctxToggleLabel");
            label.text = flag.Name;
            toggle.Add(label);
            toggle.name = "flag";
            toggle.AddToClassList("ctxToggle");
            // userData stores the toggle's position in FlagsElements. Any change to that list must
            // rebuild these toggles, or the indices point at the wrong flags.
            toggle.userData = index;
            toggle.RegisterValueChangedCallback(CallFlagAddedRemoved);
            index++;
            ctxSegmentFlagContainer.Add(toggle);
        }
    }

    /// <summary>
    /// Handles flag state changes initiated by user interaction with the UI
    /// </summary>
    /// <param name="evt">The change event containing the new toggle state</param>
    /// <remarks>
    /// Extracts the index from the event source's userData, retrieves the corresponding flag,
    /// and updates the selected segments via almaManager. This method responds to UI toggle changes
    /// rather than programmatic flag state updates.
    /// </remarks>
    private void CallFlagAddedRemoved(ChangeEvent<bool> evt)
    {
        // Assumes userData was set to an int index by UpdateSegmentContextMenuFlagList.
        int index = (int)((Toggle)evt.target).userData;
        HaulSegmentRestrictionFlag flag = FlagsElements[index].Flag;
        almaManager?.callSetSelectedSegmentsSetFlag(flag, evt.newValue);
    }

    /// <summary>
    /// Sets the enabled state of a flag at the specified index.
    /// </summary>
    /// <param name="selectedIndex">The index of the flag to modify. Must be greater than or equal to 0 and less than FlagsElements.Count.</param>
    /// <param name="enabled">The desired enabled state of the flag.</param>
    /// <remarks>
    /// This method unconditionally sets the flag's enabled state to the provided value,
    /// regardless of the current state. Returns without modification if the index is invalid.
    /// </remarks>
    public void SetFlagEnabled(int selectedIndex, bool enabled)
    {
        if (selectedIndex < 0 || selectedIndex >= FlagsElements.Count) return;
        FlagsElements[selectedIndex].IsEnabled = enabled;
    }
    
    /// <summary>
    /// Toggles the enabled state of a flag at the specified index.
    /// </summary>
    /// <param name="selectedIndex">The index of the flag to toggle. Must be greater than or equal to 0 and less than FlagsElements.Count.</param>
    public void ToggleFlagEnabled(int selectedIndex)
    {
        if (selectedIndex < 0 || selectedIndex >= FlagsElements.Count) return;
        FlagsElements[selectedIndex].IsEnabled = !FlagsElements[selectedIndex].IsEnabled;
        QueueFlagsRefresh();
    }
    
    /// <summary>
    /// Changes the name of a flag at the specified index.
    /// </summary>
    /// <param name="selectedIndex">The index of the flag to modify. Must be greater than or equal to 0 and less than FlagsElements.Count.</param>
    /// <param name="previousName">The original name of the flag. Used for rollback if the name change fails.</param>
    /// <param name="proposedName">The new name to assign to the flag.</param>
    /// <remarks>
    /// Updates the FlagsElements entry with the new name if successful.
    /// Triggers UI updates for both the segment context menu and flag visualization.
    /// Restores the previous name if the name change operation fails.
    /// </remarks>
    public void ChangeFlagName(int selectedIndex, string previousName, string proposedName)
    {
        if (selectedIndex < 0 || selectedIndex >= FlagsElements.Count) return;
        var flag = FlagsElements[selectedIndex].Flag;
        // The flag object is passed to the manager still carrying the previous name. The manager
        // alone decides whether proposedName is applied.
        flag.FlagName = previousName;
        if(almaManager.callChangeFlagName(flag, proposedName))
        {
            FlagsElements[selectedIndex].Name = proposedName;
            QueueFlagsRefresh();
            UpdateSegmentContextMenuFlagList();
        }
        else
        {
            // On failure, the displayed name is reset to previousName so it matches the manager.
            FlagsElements[selectedIndex].Name = previousName;
            QueueFlagsRefresh();
            UpdateSegmentContextMenuFlagList();
        }
    }
    
    /// <summary>
    /// Changes the access type of a haul segment restriction flag at the specified index.
    /// </summary>
    /// <param name="selectedIndex">The index of the flag to modify. Must be greater than or equal to 0 and less than FlagsElements.Count.</param>
    /// <param name="type">The new access type to assign to the flag.</param>
    /// <remarks>
    /// Updates the FlagsElements entry with the new type if successful.
    /// Triggers UI updates for both the segment context menu and flag visualization.
    /// </remarks>
    public void ChangeFlagType(int selectedIndex, HaulSegmentGeneralAccessFlagType type)
    {
        if (selectedIndex < 0 || selectedIndex >= FlagsElements.Count) return;
        var flag = FlagsElements[selectedIndex].Flag;
        if (almaManager.callChangeFlagType(flag, type))
        {
            // Type is stored for display as the enum's name text.
            FlagsElements[selectedIndex].Type = type.ToString();
            QueueFlagsRefresh();
            UpdateSegmentContextMenuFlagList();
        }
        else
            QueueFlagsRefresh();
    }

    /// <summary>
    /// Queues an update of the flags list.
    /// </summary>
    public void QueueFlagsRefresh()
    {
        pendingFlagsListRefresh = true;
    }

    /// <summary>
    /// Queues a rebuild of the flags list.
    /// </summary>
    public void QueueFlagsRebuild()
    {
        pendingFlagsListRebuild = true;
    }
    #endregion

    #region SegmentVisibility
    /// <summary>
    /// Builds the segment tree from the given segments and queues a rebuild of the surface visibility panel.
    /// </summary>
    /// <param name="segments">Segments keyed by their game objects</param>
    public void SetSurfaceVisibility(Dictionary<GameObject, HaulSegment> segments)
    {
        SegmentVisibilityElement = SegmentTreeClass.SpawnTree(segments);
        QueueSurfaceVisibilityPanelRebuild();
    }

    /// <summary>
    /// Queues a rebuild of the surface visibility panel.
    /// </summary>
    public void QueueSurfaceVisibilityPanelRebuild()
    {
        pendingSurfaceVisibilityListRebuild = true;
    }

    /// <summary>
    /// Queues a refresh of the surface visibility panel.
    /// </summary>
    public void QueueSurfaceVisibilityPanelRefresh()
    {
        pendingSurfaceVisibilityListRefresh = true;
    }

    /// <summary>
    /// Builds the segment tree from point pairs and updates the export buttons.
    /// </summary>
    /// <param name="segments">Segment end points keyed by their game objects</param>
    /// <param name="net">Read-only representation of the Alma haulage network</param>
    /// <param name="temporary">When true, the export buttons are disabled</param>
    public void SetSegmentsVisibility(Dictionary<GameObject, (AlmaPoint, AlmaPoint)> segments, ReadOnlyAlmaNet net, bool temporary)
    {
        // Exports are enabled only for a permanent network that has at least one segment.
        if (!temporary)
        {
            bool hasSegments = segments.Count > 0;
            MainBottomNetworkExportNodesButtom.SetEnabled(hasSegments);
            MainBottomNetworkExportSegmentsButtom.SetEnabled(hasSegments);
        }
        else
        {
            MainBottomNetworkExportNodesButtom.SetEnabled(false);
            MainBottomNetworkExportSegmentsButtom.SetEnabled(false);
        }
        SegmentVisibilityElement = SegmentTreeClass.SpawnTree(segments, net);
        QueueSegmentsVisibilityPanelRebuild();
    }

    /// <summary>
    /// Builds the segment tree from haul segments and updates the export buttons.
    /// </summary>
    /// <param name="segments">Segments keyed by their game objects</param>
    /// <param name="temporary">When true, the export buttons are disabled</param>
    public void SetSegmentsVisibility(Dictionary<GameObject, HaulSegment> segments, bool temporary)
    {
        if (!temporary)
        {
            bool hasSegments = segments.Count > 0;
            MainBottomNetworkExportNodesButtom.SetEnabled(hasSegments);
            MainBottomNetworkExportSegmentsButtom.SetEnabled(hasSegments);
        }
        else
        {
            MainBottomNetworkExportNodesButtom.SetEnabled(false);
            MainBottomNetworkExportSegmentsButtom.SetEnabled(false);
        }
        SegmentVisibilityElement = SegmentTreeClass.SpawnTree(segments);
        QueueSegmentsVisibilityPanelRebuild();
    }

    /// <summary>
    /// Queues a rebuild of the segments visibility panel.
    /// </summary>
    public void QueueSegmentsVisibilityPanelRebuild()
    {
        pendingSegmentsVisibilityListRebuild = true;
    }

    /// <summary>
    /// Queues a refresh of the segments visibility panel.
    /// </summary>
    public void QueueSegmentsVisibilityPanelRefresh()
    {
        pendingSegmentsVisibilityListRefresh = true;
    }

    internal void SetSelectedSegments(List<GameObject> selectedSegments)
    {
        almaManager.SetSelectedSegments(selectedSegments);
    }

    internal void SetShowSegmentsWithFlag(List<HaulSegmentRestrictionFlag> flags)
    {
        // Flags are identified to the manager by GlobalIndex only.
        almaManager.SetShowSegmentsWithFlag(flags.Select(s => s.GlobalIndex).ToList());
    }
    #endregion

    #region MinePlanning

    /// <summary>
    /// Queues a refresh of the mine plan result for scheduling changes.
    /// </summary>
    /// <remarks>
    /// This method sets the pendingMinePlanListRefresh flag to true, which indicates
    /// that a refresh of the mine plan result is needed.
    /// </remarks>
    public void QueueMinePlanResultRefresh()
    {
        pendingMinePlanListRefresh = true;
    }
    
    /// <summary>
    /// Triggers a rebuild of the Mine Plan Result
    /// </summary>
    /// <remarks>
    /// This method sets a flag that indicates a rebuild operation is pending for the Mine Plan Result.
    /// </remarks>
    public void QueueMinePlanResultRebuild()
    {
        pendingMinePlanListRebuild = true;
    }
    
    /// <summary>
    /// Clears the current mine plan results and updates the UI accordingly.
    /// </summary>
    /// <remarks>
    /// This method performs the following operations:
    /// 1. Clears the mine plan helper results
    /// 2. Clears the MinePlanElements collection if it exists
    /// 3. Queues a rebuild of the mine plan result display
    /// </remarks>
    public void ClearMinePlanResults()
    {
        MinePlanHelper.ClearResults();
        // Results in the helper are cleared even when there is no element list. With a null list,
        // no rebuild is queued.
        if(MinePlanElements == null) return;
        MinePlanElements = new List<MinePlanDataClass>();
        QueueMinePlanResultRebuild();
    }
    
    /// <summary>
    /// Sets the mine plan results by processing the provided mining plan with the network
    /// </summary>
    /// <param name="plan">The mining plan containing production and operational schedules</param>
    /// <param name="net">The read-only Alma network data structure</param>
    /// <remarks>
    /// This method:
    /// 1. Spawns mine plan data class objects from the provided plan and network
    /// 2. Sets up the mine plan list view
    /// 3. Queues a rebuild of the mine plan result display
    /// </remarks>
    public void SetMinePlanResults(MinePlan plan, ReadOnlyAlmaNet net)
    {
        MinePlanElements = MinePlanDataClass.Spawn(plan, net);
        MinePlanHelper.SetupMinePlanListView();
        QueueMinePlanResultRebuild();
    }
    #endregion

    #region SimulationPlanning

    /// <summary>
    /// Queues a rebuild of the simulation dropdown list by setting the pending flag to true.
    /// </summary>
    public void QueueSimulationDropDownListRebuild()
    {
        pendingSimulationDropDownListRefresh = true;
    }
    
    /// <summary>
    /// Triggers a refresh of the simulation result by setting the pendingSimulationListRefresh flag.
    /// </summary>
    public void QueueSimulationResultRefresh()
    {
        pendingSimulationListRefresh = true;
    }
    
    /// <summary>
    /// Triggers a rebuild of the simulation result by setting the pending rebuild flag.
    /// </summary>
    public void QueueSimulationResultRebuild()
    {
        pendingSimulationListRebuild = true;
    }
    
    /// <summary>
    /// Clears the current simulation results and updates the UI accordingly.
    /// </summary>
    /// <remarks>
    /// This method performs the following operations:
    /// 1. Clears the simulation helper selection
    /// 2. Clears the current simulation elements if any exist
    /// 3. Queues a result rebuild to update the UI
    /// </remarks>
    public void ClearSimulationResults()
    {
        simulationHelper.ClearSelection();
        QueueSimulationDropDownListRebuild();
        // The selection is cleared and the lists rebuilt every time. A results rebuild is queued
        // only when there were results to remove.
        if(SimulationElements == null || SimulationElements.Count == 0) return;
        SimulationElements = new List<SimulationDataClass>();
        QueueSimulationResultRebuild();
    }
    
    /// <summary>
    /// Stores the simulation results that are used in the plot of the selected results.
    /// </summary>
    /// <param name="loadedResults">List of speed-time data points for the loaded phase of haulage</param>
    /// <param name="emptyResults">List of speed-time data points for the empty return phase</param>
    /// <param name="loadedPath">List of AlmaPoints representing the route for loaded trips</param>
    /// <param name="emptyPath">List of AlmaPoints representing the route for empty return trips</param>
    /// <param name="truck">The truck equipment used in this simulation</param>
    /// <param name="net">Read-only representation of the Alma haulage network</param>
    public void SetSimulationResults(List<SpeedTime> loadedResults, List<SpeedTime> emptyResults, List<AlmaPoint> loadedPath, List<AlmaPoint> emptyPath, Truck truck, ReadOnlyAlmaNet net)
    {
        SimulationElements = SimulationDataClass.Spawn(loadedResults, emptyResults, loadedPath, emptyPath, truck, net);
        QueueSimulationResultRebuild();
    }

    /// <summary>
    /// Sets the simulation dropdown selection based on the provided source, destination, and truck
    /// </summary>
    /// <param name="src">The source junction of the simulation</param>
    /// <param name="dst">The destination junction of the simulation</param>
    /// <param name="truck">The truck to be used in the simulation</param>
    /// <remarks>
    /// This method delegates the selection to the SimulationHelper which configures the appropriate dropdown values
    /// based on the provided simulation parameters.
    /// </remarks>
    public void SetSimulationDropDownSelection(AlmaJunction src, AlmaJunction dst, Truck truck)
    {
        simulationHelper.SetDropDownSelection(src,dst, truck);
    }
    #endregion

    #region SurfaceVisualiser
    /// <summary>
    /// Queues a refresh of the surface data
    /// </summary>
    public void QueueSurfaceRefresh()
    {
        pendingSurfaceListRefresh = true;
    }
    
    /// <summary>
    /// Queues a surface rebuild operation
    /// </summary>
    public void QueueSurfaceRebuild()
    {
        pendingSurfaceListRebuild = true;
    }
    
    /// <summary>
    /// Removes selected surface(s) from the display
    /// </summary>
    /// <remarks>
    /// Removes the currently selected surface(s) from the surface list. 
    /// Returns immediately if no valid surfaces are selected. After removal, 
    /// queues a refresh of the surface data.
    /// </remarks>
    public void RemoveSurface()
    {
        int[] indexes = surfaceHelper.GetSelectedIndicies().ToArray();
        // Returns when nothing is selected or when the first index is negative.
        if(indexes.Length == 0 || indexes[0] < 0)
            return;
        
        bool removed = false;
        // Indices are removed from the highest down, so each removal leaves the lower indices
        // still valid. For example, a selection of {1, 3} removes 3 first, then 1.
        foreach (int index in indexes.OrderByDescending(s => s))
        {
            // SurfaceElements loses an entry only when the manager confirms the removal, so the
            // two lists stay aligned by index.
            if (almaManager?.RemoveSurface(index) == true)
            {
                SurfaceElements.RemoveAt(index);
                removed = true;
            }
        }
        if(removed)
            QueueSurfaceRefresh();
    }
    
    /// <summary>
    /// Sorts all surfaces by their names
    /// </summary>
    /// <remarks>
    /// Calls the SortSurfaces method of the AlmaManager.
    /// </remarks>
    public void SortSurfaces()
    {
        almaManager.SortSurfaces();
    }

    /// <summary>
    /// Updates the surface visualization with new surface data
    /// </summary>
    /// <param name="surfaces">Dictionary containing surface visualization data to be displayed</param>
    public void SetSurfaces(Dictionary<GameObject, DXFTriangulation> surfaces)
    {
        SurfaceElements.Clear();
        if (surfaces.Count > 0)
        {
            // Initial visibility is taken from each surface object's activeInHierarchy.
            SurfaceElements.AddRange(surfaces.Select(s => new SurfaceDataClass(s.Value, s.Key.activeInHierarchy)));
        }
        QueueSurfaceRefresh();
        SurfaceVisibilityElement = SurfaceTreeClass.SpawnTree(surfaces);
        QueueSurfaceVisibilityPanelRebuild();
    }
    
    /// <summary>
    /// Changes the name of a surface at the specified index
    /// </summary>
    /// <param name="selectedIndex">The index of the surface to rename</param>
    /// <param name="newName">The new name to assign to the surface</param>
    /// <remarks>
    /// This method calls the AlmaManager's SetSurfaceName function.
    /// </remarks>
    public void ChangeSurfaceName(int selectedIndex, string newName)
    {
        almaManager?.SetSurfaceName(selectedIndex, newName);
    }
    
    /// <summary>
    /// Changes the name of a surface group at the specified index
    /// </summary>
    /// <param name="selectedIndex">The index of the surface group to rename</param>
    /// <param name="newName">The new name to assign to the surface group</param>
    public void ChangeSurfaceGroupName(int selectedIndex, string newName)
    {
        almaManager?.SetSurfaceGroupName(selectedIndex, newName);
    }
    
    /// <summary>
    /// Toggles the visibility of a surface at the specified index.
    /// </summary>
    /// <param name="selectedIndex">The index of the surface whose visibility to toggle.
    /// Must be greater than or equal to 0.</param>
    /// <remarks>
    /// This method performs the following operations:
    /// 1. Validates the selected index
    /// 2. Toggles the visibility state of the surface element
    /// 3. Updates the surface visibility in the Alma manager
    /// 4. Queues a refresh of the surface display
    /// </remarks>
    public void ToggleSurfaceVisibility(int selectedIndex)
    {
        if (selectedIndex >= 0)
        {
            // The local state is flipped first, and the new value is then pushed to the manager.
            SurfaceElements[selectedIndex].IsVisible = !SurfaceElements[selectedIndex].IsVisible;
            almaManager?.SetSurfaceVisibility(selectedIndex, SurfaceElements[selectedIndex].IsVisible);
            QueueSurfaceRefresh();
        }
    }
    
    /// <summary>
    /// Sets the visibility of a surface at the specified index
    /// </summary>
    /// <param name="selectedIndex">The index of the surface to modify</param>
    /// <param name="isVisible">The desired visibility state of the surface</param>
    /// <remarks>
    /// Updates the surface visibility through the Alma manager if the index is valid (greater than or equal to 0)
    /// </remarks>
    public void SetSurfaceVisibility(int selectedIndex, bool isVisible)
    {
        if (selectedIndex >= 0)
        {
            almaManager?.SetSurfaceVisibility(selectedIndex, isVisible);
        }
    }

    /// <summary>
    /// Asynchronously removes a specified truck from the ALMA manager using the provided progress and logging helpers
    /// </summary>
    /// <param name="truckSelected">The truck instance to be removed. If null, the operation is skipped.</param>
    public async void RemoveTruck(Truck truckSelected)
    {
        if (truckSelected != null)
            await almaManager.RemoveTruck(truckSelected, GetProgressHelper("Remove Truck"), GetLogHelper());
    }
    
    /// <summary>
    /// Duplicates the currently selected truck and adds the clone to the ALMA manager asynchronously
    /// </summary>
    public async void DuplicateTruck()
    {
        var selectedTruck = truckHelper.GetSelectedTruck();
        if (selectedTruck != null)
        {
            // The clone is added at the index of the currently selected truck.
            var clonedTruck = selectedTruck.Clone();
            int index = truckHelper.GetSelectedIndex();
            
            await almaManager.AddTruck(clonedTruck, index, GetProgressHelper("Duplicate Truck"), GetLogHelper());
        }
    }

    /// <summary>
    /// Sets the trucks that the almaManager has in memory
    /// </summary>
    /// <param name="trucks">Array of trucks</param>
    public void SetTrucks(Truck[] trucks)
    {
        TruckElements.Clear();
        TruckElements.AddRange(trucks.Select(s => new TruckDataClass(s)));
        QueueTruckListRebuild();
        QueueSimulationDropDownListRebuild();
    }

    /// <summary>
    /// Queues a rebuild operation for the truck list UI element.
    /// Sets a flag to indicate that the truck list needs to be rebuilt.
    /// </summary>
    public void QueueTruckListRebuild()
    {
        pendingTruckListRebuild = true;
    }
    
    /// <summary>
    /// Queues a refresh operation for the truck list UI element.
    /// Sets a flag to indicate that the truck list needs to be refreshed.
    /// </summary>
    public void QueueTruckListRefresh()
    {
        pendingTruckListRefresh = true;
    }
    
    /// <summary>
    /// Edits the truck at the specified index, or creates a new truck if index is negative.
    /// </summary>
    /// <param name="selectedIndex">Index of the truck to edit. If negative, creates a new truck.</param>
    public void EditTruck(int selectedIndex)
    {
        // A negative index opens the wizard on a new truck built from defaults. An index at or
        // past the count does nothing.
        if (selectedIndex < 0)
        {
            if (ALMAInstance.GetInstance() == null)
                return;
            
            var rimpullTables = new RimpullTable[] { RimpullTable.Default };
            // Each rimpull table gets default energy consumption before the truck is built.
            rimpullTables[0].SetEnergyConsumption(EnergyConsumption.Default);
            var rimpullRetardTables = new RimpullTable[] { RimpullTable.DefaultRetard };
            rimpullRetardTables[0].SetEnergyConsumption(EnergyConsumption.Default);
            var loadedSpeedTable = SpeedByGradePoints.Default;
            var emptySpeedTable = SpeedByGradePoints.Default;
            var loadedCornerSpeedTable = SpeedByDeflectionAnglePoints.Default;
            var emptyCornerSpeedTable = SpeedByDeflectionAnglePoints.Default;
            var truck = new Truck("Default Truck", EquipmentWeight.Default, rimpullTables, rimpullRetardTables, emptySpeedTable, loadedSpeedTable, emptyCornerSpeedTable, loadedCornerSpeedTable);
            AlmaModelWizardSpawnerHelper.ShowTruckCreationWizard(truck, GetProgressHelper("Truck Wizard"), GetLogHelper());
        }else if(selectedIndex < TruckElements.Count)
        {
            if (ALMAInstance.GetInstance() == null)
                return;
            
            AlmaModelWizardSpawnerHelper.ShowTruckCreationWizard(TruckElements[selectedIndex].OriginalObject, GetProgressHelper("Truck Wizard"), GetLogHelper());
        }
    }
    #endregion
    #endregion
    #region UsefulMethods
    #region ProgressUpdates
    /// <summary>
    /// Sends a status message to the progress component with the specified message and progress type.
    /// </summary>
    /// <param name="message">The status message to display</param>
    /// <param name="type">The type of progress to associate with the message</param>
    public void SendStatusMessage(string message, ALMAProgressType type)
    {
        if (uiProgressObject != null)
        {
            uiProgressObject.uiStage = message;
            uiProgressObject.uiProgressType = type;
        }
    }
    #endregion
    #region Logging
    /// <summary>
    /// Goes only to the Unity log, and only while debugMode is set.
    /// </summary>
    private void LogDebug(string message)
    {
        if (debugMode)
            Debug.Log($"[MainUI] {message}");
    }
    private void LogWarning(string message)
    {
        LogToConsole(message, ALMAProgressType.Warning);
        Debug.LogWarning($"[MainUI] {message}");
    }

    private void LogError(string message)
    {
        LogToConsole(message, ALMAProgressType.Error);
        Debug.LogError($"[MainUI] {message}");
    }
    /// <summary>
    /// Logs a message to the console with a timestamp.
    /// </summary>
    /// <param name="message">The message text to display in the console</param>
    /// <param name="type">The type of console message (Information)</param>
    private void LogToConsole(string message, ALMAProgressType type = ALMAProgressType.Information)
    {
        if (consoleHelper == null) return;
        // Information messages are dropped while the consoleIgnoreInfo setting is on.
        if(type == ALMAProgressType.Information && CameraUiProperties.consoleIgnoreInfo.Value) return;

        // Entries are prefixed with a 24-hour time, for example "14:05:09 | message".
        ConsoleDataClass newObject = new ConsoleDataClass(DateTime.Now.ToString("HH:mm:ss") + " | " + message, type);
        ConsoleElements.Add(newObject);
        // The helper is told of each new item directly, without a queued refresh.
        consoleHelper.ItemAdded(newObject);
    }
    internal void QueueConsoleRefresh()
    {
        pendingConsoleRefresh = true;
    }
    internal void QueueConsoleRebuild()
    {
        pendingConsoleRebuild = true;
    }
    #endregion
    #region ClipboardManagement
    public static void HandleClipboardCopy(List<string[]> data)
    {
        StringBuilder sb = new StringBuilder();
            
            foreach (var cellArray in data)
            {
                string line = "";
                bool isFirst = true;
            
                foreach (string cellValue in cellArray)
                {
                    // Cells are joined with tabs and rows end with AppendLine, which is the
                    // tab-separated layout spreadsheets accept on paste.
                    if (!isFirst)
                        line += "\t";
                
                    isFirst = false;
                    line += cellValue;
                }
            
                sb.AppendLine(line);
            }
            
            GUIUtility.systemCopyBuffer = sb.ToString();
        }

    public static void HandleClipboardCopy(List<double[]> data)
    {
        StringBuilder sb = new StringBuilder();
        
        foreach (var cellArray in data)
        {
            string line = "";
            bool isFirst = true;
        
            foreach (double cellValue in cellArray)
            {
                if (!isFirst)
                    line += "\t";
            
                isFirst = false;
                // Doubles are turned into text with the current culture, so ParseCSV on the same
                // machine reads them back.
                line += cellValue;
            }
        
            sb.AppendLine(line);
        }
        
        GUIUtility.systemCopyBuffer = sb.ToString();
    }

    public static List<List<double>> HandleClipboardPaste()
    {
        return ParseCSV(GUIUtility.systemCopyBuffer);
    }

    /// <summary>
    /// Convert clipboard text into grid of doubles to update the graph data.
    /// </summary>
    /// <param name="clipboard">Text given by the operating system</param>
    /// <returns>List of lists of doubles</returns>
    public static List<List<double>> ParseCSV(string clipboard)
    {
        List<List<double>> csv = new List<List<double>>();
        
        // Rows are split on "\r\n" or "\n" (AppendLine writes "\n" on Linux and macOS). Empty rows
        // are dropped, so the trailing newline written by HandleClipboardCopy adds
        // no extra row.
        string[] rows = clipboard.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        
        foreach (string row in rows)
        {
            // Empty cells are kept, so each row keeps its column positions. For example, "1\t\t3"
            // yields three cells.
            List<string> rowData = new List<string>(row.Split('\t', StringSplitOptions.None));
            List<double> csvRow = new List<double>();
            foreach (string data in rowData)
            {
                // Parsing uses the current culture, matching how HandleClipboardCopy formats
                // doubles. Data copied under a different decimal separator may not parse.
                if (double.TryParse(data, out double value))
                {
                    csvRow.Add(value);
                }
                else
                {
                    // A cell that is not a number becomes -1. This keeps the row's width, but it
                    // cannot be told apart from a real -1.
                    csvRow.Add(-1);
                }
            }
            csv.Add(csvRow);
        }
        
        return csv;
    }
    #endregion
    #endregion
}
