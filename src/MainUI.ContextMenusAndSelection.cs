/*
 * Handles the right-click menus for locations, segments and points, picks world objects under the
 * pointer, and runs the per-frame UI and camera work. The Prepare methods copy the current
 * selection from almaManager into the menu controls without raising change events. The Ctx
 * handlers send the user's edits back to almaManager and then close the menus with
 * disableContextMenus. Update shows a queued tooltip once its delay has passed, then turns pending
 * rebuild and refresh flags into single helper calls, and finally handles keys and camera drags
 * unless the UI is uninitialised or a wizard is open. For selection, PerformWorldObjectSelection
 * raycasts from AssignedCamera, FindBestHitObject picks the nearest hit whose tag the current mode
 * allows, and ProcessNetworkObjectHit passes it to almaManager according to its tag.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;
using System;
using System.Runtime.CompilerServices;
using ALMACore.HaulNet;
using ALMACore.HaulNet.Optimiser;
using ALMACore.Configuration;
using TMPro;
using System.Xml.Schema;
using UnityEngine.Rendering;
using System.Diagnostics;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using Color = UnityEngine.Color;
using UnityEngine.Serialization;

public partial class MainUI : MonoBehaviour
{
    /// <summary>
    /// Keeps a shown menu inside its parent by moving it back over the right and bottom edges.
    /// Overshoot is the distance past the edge plus 1, and the result is clamped at 0. Example:
    /// menu yMax 610, parent yMax 600 gives overshootY 11, so a top of 500 becomes 489 and the menu
    /// ends one unit inside the edge; a later geometry pass then finds nothing to move. The left
    /// and top edges are never checked.
    /// </summary>
    private void ContextGeometryChanged(GeometryChangedEvent evt)
    {
        if (showContextMenu)
        {
            var menu = (VisualElement)evt.target;
            Rect rect = menu.worldBound;
            Rect parentRect = menu.parent.worldBound;
            // A value of -1 means no overshoot. The >= test means a menu exactly touching an edge
            // is still moved by 1.
            float overshootY = -1f;
            float overshootX = -1f;

            if (rect.yMax >= parentRect.yMax)
            {
                overshootY = rect.yMax - parentRect.yMax + 1f; // relative to parent
            }
            if (rect.xMax >= parentRect.xMax)
            {
                overshootX = rect.xMax - parentRect.xMax + 1f;
            }
            if (overshootX > 0)
            {
                menu.style.left = Math.Max(0.0f, menu.style.left.value.value - overshootX);
            }

            if (overshootY > 0)
            {
                menu.style.top = Math.Max(0.0f, menu.style.top.value.value - overshootY);
            }
        }
    }

    /// <summary>
    /// Stops pointer releases inside the menu from reaching handlers on the elements behind it.
    /// </summary>
    private void ContextPointerUpEvent(PointerUpEvent evt) => evt.StopPropagation();
        
    /// <summary>
    /// Stops pointer presses inside the menu from reaching handlers on the elements behind it.
    /// </summary>
    private void ContextPointerDownEvent(PointerDownEvent evt) => evt.StopPropagation();

    /// <summary>
    /// Waits for the whole selection to be deleted before the menus close.
    /// </summary>
    private async void CtxLocationDeleteBtn_clicked()
    {
        await almaManager.callDeleteSelectedObjects();
        disableContextMenus();
    }

    /// <summary>
    /// Only a toggle switching on changes the type; switching one off just closes the menu. The
    /// Stockpile and BenchExit handlers below follow the same rule.
    /// </summary>
    private void CtxLocationCrusherChanged(ChangeEvent<bool> evt)
    {
        if (evt.newValue)
        {
          almaManager.callSetLocationType(LocationType.Crusher);  
        }
        disableContextMenus();
    }

    private void CtxLocationStockpileChanged(ChangeEvent<bool> evt)
    {
        if (evt.newValue)
        {
          almaManager.callSetLocationType(LocationType.Stockpile);  
        }
        disableContextMenus();
    }

    private void CtxLocationBenchExitChanged(ChangeEvent<bool> evt)
    {
         if (evt.newValue)
        { 
          almaManager.callSetLocationType(LocationType.BenchExit);  
        }
        disableContextMenus();
    }

    /// <summary>
    /// An empty name is ignored, but the menu still closes. This differs from the segment name
    /// handlers, which keep the menu open on empty input.
    /// </summary>
    private void CtxLocationNameOKButton_clicked()
    {
        string newName = ctxLocationNameLabel.text;
        if (newName != "")
        {
            almaManager.callSetLocationNameChanged(newName);
        }

        disableContextMenus();
    }

    private async void CtxSegmentDeleteBtn_clicked()
    {
        await almaManager.callDeleteSelectedObjects();
        disableContextMenus();
    }

    private void CtxPointDelete_clicked()
    {
       almaManager.callDeleteSelectedObjects();
       disableContextMenus();
    }

    /// <summary>
    /// Fills the location menu from the selection. With nothing selected it returns and leaves the
    /// controls as they were. With one location it enables renaming and turns on only the toggle
    /// that matches its type.
    /// </summary>
    private void PrepareLocationContextMenu()
    {
        AlmaJunction[] locations = almaManager.GetSelectedLocations();

        if (locations.Length == 0)
        { 
            return;
            
        }
        else if (locations.Length == 1)
        {
            ctxLocationNameLabel.SetEnabled(true);
            ctxLocationNameOKButton.SetEnabled(true);
            
            // SetValueWithoutNotify does not raise ChangeEvent, so filling the controls does not
            // fire the Ctx…Changed handlers. Without it, opening the menu would set a type and
            // close the menu straight away.
            ctxLocationNameLabel.SetValueWithoutNotify(locations[0].Name);
            LocationType lt = locations[0].Type;
            ctxLocationBenchExitBtn.SetValueWithoutNotify( lt == LocationType.BenchExit);
            ctxLocationStockpileBtn.SetValueWithoutNotify( lt == LocationType.Stockpile);
            ctxLocationCrusherBtn.SetValueWithoutNotify(   lt == LocationType.Crusher);
        }
        else
        {
            // With several locations, renaming is disabled, the field shows the first location's
            // name, and all type toggles are cleared because no single type is shown.
            ctxLocationNameLabel.SetEnabled(false);
            ctxLocationNameOKButton.SetEnabled(false);
            ctxLocationNameLabel.SetValueWithoutNotify("");
            ctxLocationNameLabel.SetValueWithoutNotify(locations[0].Name);
            
            ctxLocationBenchExitBtn.SetValueWithoutNotify(false);
            ctxLocationStockpileBtn.SetValueWithoutNotify(false);
            ctxLocationCrusherBtn.SetValueWithoutNotify(false);
        }
    }

    /// <summary>
    /// Fills the segment menu from the combined properties of the selected segments. Any property
    /// that differs across the selection is shown as "&lt;multiple&gt;" or as a mixed-value toggle.
    /// </summary>
    private void PrepareSegmentContextMenu()
    {
        UiSegmentProperties selections = almaManager.SelectedSegmentProperties;

        // With no segments selected, only the RR field is reset to its placeholder. The name
        // fields keep their earlier text.
        if (almaManager.GetSelectedSegments().Length == 0)
        {
            ctxSegmentRRLabel.SetValueWithoutNotify("<X.Y%");
            return;
        }

        SegmentRoadType rt = selections.RoadType;
        double rr = selections.RR;

        ctxSegmentNameLabel.SetValueWithoutNotify(selections.MultipleSegmentName ? "<multiple>" : selections.SegmentNameStr);
        ctxSegmentGroupNameLabel.SetValueWithoutNotify(selections.MultipleGroupName ? "<multiple>" : selections.GroupNameStr);
        // RR is stored as a fraction and shown as a percent with two decimals. Example: 0.025 is
        // shown as "2.50%".
        ctxSegmentRRLabel.SetValueWithoutNotify(selections.MultipleRR ? "<multiple>%" : (rr * 100f).ToString("F2") + "%" );

        // A mixed road type clears the toggle's value and adds the USS mixed-value class, so the
        // trolley toggle shows neither on nor off.
        if (selections.MultipleRoadTypes)
        {
            ctxSegmentTrolleyToggle.SetValueWithoutNotify(false);
            ctxSegmentTrolleyToggle.AddToClassList(Toggle.mixedValuesUssClassName);
            ctxSegmentTrolleyToggle.showMixedValue = true;
        }
        else
        {
            ctxSegmentTrolleyToggle.SetValueWithoutNotify(rt == SegmentRoadType.Trolley);
            ctxSegmentTrolleyToggle.RemoveFromClassList(Toggle.mixedValuesUssClassName);
            ctxSegmentTrolleyToggle.showMixedValue = false;
        }

       // The toggles are matched to FlagsElements by position. FlagsElements must be in the same
       // order and have at least as many entries as there are "flag" toggles, or the indexing
       // throws. Flags missing from selections.flagList keep their current display.
       var flags = ctxSegmentFlagContainer.Query<Toggle>("flag").ToList(); // query on flags
       for (var i = 0; i < flags.Count; i++)
       {
            HaulSegmentProperties.HaulSegmentRestrictionFlag flag = FlagsElements[i].Flag;
            if (selections.flagList.ContainsKey(flag.GlobalIndex))
            {
                (bool state, bool isMixed) = selections.flagList[flag.GlobalIndex];
                if (isMixed)
                {
                    flags[i].SetValueWithoutNotify(false);
                    flags[i].AddToClassList(Toggle.mixedValuesUssClassName);
                    flags[i].showMixedValue = true;
                }
                else
                {
                    flags[i].SetValueWithoutNotify(state);
                    flags[i].RemoveFromClassList(Toggle.mixedValuesUssClassName);
                    flags[i].showMixedValue = false;
                }
            }
       }
    }

    /// <summary>
    /// Clears the point menu's text field, so a promotion takes whatever name the user types there.
    /// </summary>
    private void PreparePointContextMenu()
    {
        List<GameObject> nodes = almaManager.GetSelectedPoints();
        ctxNodeLabel.SetValueWithoutNotify(string.Empty);
    }

    /// <summary>
    /// On sets every selected segment to Trolley and off sets them to Standard. When almaManager is
    /// null, the null-conditional call does nothing, but the menu still closes.
    /// </summary>
    private void CtxSegmentTrolley_toggled(ChangeEvent<bool> evt)
    {
        almaManager?.callSetSelectedSegmentsRoadType(evt.newValue ? SegmentRoadType.Trolley : SegmentRoadType.Standard);
        disableContextMenus();
    }

    /// <summary>
    /// The menu closes only after a non-empty name has been sent. Empty input leaves it open.
    /// </summary>
    private void CtxSegmentNameOKBtn_clicked()
    {
        string value = ctxSegmentNameLabel.value;
        if (value.Length > 0)
        {
            almaManager?.callSetSelectedSegmentsName(value);
            disableContextMenus();
        }
    }

    /// <summary>
    /// Same rule as the segment name: empty input keeps the menu open and sends nothing.
    /// </summary>
    private void CtxSegmentGroupNameOkBtn_clicked()
    {
        string value = ctxSegmentGroupNameLabel.value;
        if (value.Length > 0)
        {
            almaManager?.callSetSelectedSegmentsGroupName(value);
            disableContextMenus();
        }
    }

    /// <summary>
    /// Removes whitespace and '%' and reads the rest as a percent. Example: "2.5%" gives 2.5, which
    /// is stored as 0.025. Text that does not parse (such as the "&lt;multiple&gt;%" or "&lt;X.Y%"
    /// placeholders), zero or a negative value leaves the menu open and sends nothing.
    /// </summary>
    private void CtxSegmentRROKBtn_clicked()
    {
        if (Double.TryParse(ctxSegmentRRLabel.text.Trim().Trim('%'), out double value) && value > 0)
        {
            double RR = value / 100f;
            
            almaManager.callSetSelectedSegmentsRollingResistance(RR);
            disableContextMenus();
        }
    }

    /// <summary>
    /// Uses the point menu's text, which may be empty, as the new location's name. The Stockpile
    /// and BenchExit versions differ only in the type they pass.
    /// </summary>
    private void CtxPromoteToCrusher_clicked()
    {
        string value = ctxNodeLabel.text;
        almaManager.callPromoteSelectedPointsToLocation(LocationType.Crusher, value);
        disableContextMenus();
    }

    private void CtxPromoteToStockpile_clicked()
    {
        string value = ctxNodeLabel.text;
        almaManager.callPromoteSelectedPointsToLocation(LocationType.Stockpile, value);
        disableContextMenus();
    }

    private void CtxPromoteToBenchExit_clicked()
    {
        string value = ctxNodeLabel.text;
        almaManager.callPromoteSelectedPointsToLocation(LocationType.BenchExit, value);
        disableContextMenus();
    }

    /// <summary>
    /// Removes points through removeSelectedPoints rather than callDeleteSelectedObjects, then
    /// closes the menus.
    /// </summary>
    private void OnDeletePoint()
    {
        almaManager.removeSelectedPoints();
        disableContextMenus();
    }

    // Helper method to setup context menu elements
    private TemplateContainer SetupContextMenu(VisualTreeAsset element)
    {
        // Clones the template into root with absolute positioning, so its left and top styles
        // place it within root, which ContextGeometryChanged then corrects. It starts hidden. A
        // null asset only logs an error and returns null, so callers must check the result.
        if (element != null)
        {
            TemplateContainer contextUI = element.CloneTree();
            root.Add(contextUI);

            contextUI.style.position = Position.Absolute;
            contextUI.style.display = DisplayStyle.None; // Initially hidden
            return contextUI;
        }
        else
        {
            Debug.LogError($"Failed to load ContextMenu...");
        }
        return null;
    }

    /// <summary>
    /// Only logs; no grid state changes here.
    /// </summary>
    private void EnableGridSystem()
    {
        LogDebug("Grid system enabled");
    }

    /// <summary>
    /// Only logs; no grid state changes here.
    /// </summary>
    private void DisableGridSystem()
    {
        LogDebug("Grid system disabled");
    }

    /// <summary>
    /// Moves the grid under the camera on the horizontal plane and keeps its own height. Nothing
    /// happens if either transform is missing.
    /// </summary>
    private void UpdateGridPosition()
    {
        if (gridTransform != null && CameraTransformToFollow != null)
        {
            Vector3 gridPos = gridTransform.position;
            gridPos.x = CameraTransformToFollow.position.x;
            gridPos.z = CameraTransformToFollow.position.z;
            gridTransform.position = gridPos;
        }
    }

    /// <summary>
    /// The tooltip is shown once more than TooltipTimeSetTimeTipDelay has passed since
    /// TooltipTimeSet.
    /// </summary>
    void Update()
    {
        if (TooltipQueueShowToolTip && Time.time - TooltipTimeSet > TooltipTimeSetTimeTipDelay)
        {
            var rect = root.worldBound;

            // TooltipDesiredPosition is in panel space, so root's origin is subtracted. Example:
            // desired (300,200) with root at (0,40) places the tooltip at left 300, top 160.
            // Clearing the queue flag makes this placement happen once per request.
            Vector2 localPos = new Vector2(TooltipDesiredPosition.x - rect.x, TooltipDesiredPosition.y - rect.y);
            Tooltip.style.position = Position.Absolute;
            Tooltip.style.left = localPos.x;
            Tooltip.style.top  = localPos.y;

            Tooltip.style.display = DisplayStyle.Flex;
            TooltipQueueShowToolTip = false;
        }

        // Process console item refreshes
        if (pendingConsoleRebuild)
        {
            // Each rebuild is checked before its refresh and also clears that refresh, since a
            // rebuild makes the refresh redundant. Any number of requests in one frame becomes a
            // single helper call.
            consoleHelper.UI_RebuildItems();
            pendingConsoleRebuild = false;
            pendingConsoleRefresh = false; // Clear refresh if rebuilding
        }

        if (pendingConsoleRefresh)
        {
            consoleHelper.UI_RefreshItems();
            pendingConsoleRefresh = false;
        }

        // Process truck list refreshes
        if (pendingTruckListRebuild)
        {
            truckHelper.UI_RebuildItems();
            pendingTruckListRebuild = false;
            pendingTruckListRefresh = false; // Clear refresh if rebuilding
        }

        if (pendingTruckListRefresh)
        {
            truckHelper.UI_RefreshItems();
            pendingTruckListRefresh = false;
        }

        // Process surface list refreshes
        if (pendingSurfaceListRebuild)
        {
            surfaceHelper.UI_RebuildItems();
            pendingSurfaceListRebuild = false;
            pendingSurfaceListRefresh = false; // Clear refresh if rebuilding
        }

        if (pendingSurfaceListRefresh)
        {
            surfaceHelper.UI_RefreshItems();
            pendingSurfaceListRefresh = false;
        }

        // Process simulation list refreshes
        if (pendingSimulationListRebuild)
        {
            // A simulation rebuild also clears the pending drop-down refresh. A refresh alone
            // leaves the drop-downs to their own flag.
            simulationHelper.UI_RebuildItems();
            pendingSimulationListRebuild = false;
            pendingSimulationListRefresh = false;
            pendingSimulationDropDownListRefresh = false;
        }

        if (pendingSimulationListRefresh)
        {
            simulationHelper.UI_RefreshItems();
            pendingSimulationListRefresh = false;
        }

        if (pendingSimulationDropDownListRefresh)
        {
            simulationHelper.UI_RefreshDropDownLists();
            pendingSimulationDropDownListRefresh = false;
        }

        // Process mine plan list refreshes
        if (pendingMinePlanListRebuild)
        {
            MinePlanHelper.UI_RebuildItems();
            pendingMinePlanListRebuild = false;
            pendingMinePlanListRefresh = false;
        }

        if (pendingMinePlanListRefresh)
        {
            MinePlanHelper.UI_RefreshItems();
            pendingMinePlanListRefresh = false;
        }

        // The segment visibility, surface visibility and flag lists follow the same rule: a
        // rebuild clears the matching refresh.
        if (pendingSegmentsVisibilityListRebuild)
        {
            segmentVisibilityTreeViewHelper.UI_RebuildItems();
            pendingSegmentsVisibilityListRebuild = false;
            pendingSegmentsVisibilityListRefresh = false;
        }

        if (pendingSegmentsVisibilityListRefresh)
        {
            segmentVisibilityTreeViewHelper.UI_RefreshItems();
            pendingSegmentsVisibilityListRefresh = false;
        }

        if (pendingSurfaceVisibilityListRebuild)
        {
            surfaceVisibilityTreeViewHelper.UI_RebuildItems();
            pendingSurfaceVisibilityListRebuild = false;
            pendingSurfaceVisibilityListRefresh = false;
        }
        
        if (pendingSurfaceVisibilityListRefresh)
        {
            surfaceVisibilityTreeViewHelper.UI_RefreshItems();
            pendingSurfaceVisibilityListRefresh = false;
        }

        if (pendingFlagsListRebuild)
        {
            flagsHelper.UI_RebuildItems();
            pendingFlagsListRebuild = false;
            pendingFlagsListRefresh = false;
        }

        if (pendingFlagsListRefresh)
        {
            flagsHelper.UI_RefreshItems();
            pendingFlagsListRefresh = false;
        }
        
        // update pending chart, just to make it less laggy
        if (resizeXChartsPending)
        {
            // The flag is not cleared here: ResizeChart clears it once the chart container's layout
            // has resolved, so until then it runs every frame.
            ResizeChart();
        }
        

        // Don't process input if wizard is open or not initialized
        if (!isInitialized || AlmaModalWizardManager.IsWizardOpen) return;

        // Handle keyboard input
        HandleKeyPresses();

        // Handle 3D scene camera controls (drag handling)
        if ((canMainMiddleMouse1Drag && isMainMiddleMouse1Dragging)
            || (canMainMiddleMouse2Drag && isMainMiddleMouse2Dragging))
        {
            // Input.mousePosition has its origin at the bottom left, so y is flipped before
            // converting to panel space. Example: on a 1080-high screen, y 100 becomes 980.
            Vector2 currentFullMousePos = Input.mousePosition;
            currentFullMousePos.y = Screen.height - currentFullMousePos.y;
            Vector2 currentMouseSetPosition = RuntimePanelUtils.ScreenToPanel(root.panel, currentFullMousePos);

            // While the pointer lies inside root's world bounds, this frame moves no camera and
            // the drag state is left unchanged.
            if (root.worldBound.Contains(currentMouseSetPosition))
            {
                return;
            }

            // A rotate drag continues while the right button, or the left button in Rotate mode,
            // is held. The delta is last minus current and the last position updates every frame,
            // so each call gets only this frame's movement. The return means a rotate drag stops a
            // pan from running in the same frame.
            if (canMainMiddleMouse1Drag && isMainMiddleMouse1Dragging)
            {
                if ((Input.GetMouseButton(1))
                    || (Input.GetMouseButton(0) && CurrentMouse1Mode == Mouse1AlternativeMode.Rotate))
                {
                    Vector2 delta = lastMouse1PositionDuringDrag - currentMouseSetPosition;
                    CameraController.RotateByMouse(delta);
                    lastMouse1PositionDuringDrag = currentMouseSetPosition;
                }
                else
                {
                    // Button no longer held, cancel the drag
                    canMainMiddleMouse1Drag = false;
                    isMainMiddleMouse1Dragging = false;
                }
                return;
            }

            // A pan drag continues while the middle button, or the left button in Pan mode, is
            // held. Otherwise both pan flags are cleared so the drag ends.
            if (canMainMiddleMouse2Drag && isMainMiddleMouse2Dragging)
            {
                if ((Input.GetMouseButton(2))
                    || (Input.GetMouseButton(0) && CurrentMouse1Mode == Mouse1AlternativeMode.Pan))
                {
                    Vector2 delta = lastMouse2PositionDuringDrag - currentMouseSetPosition;
                    CameraController.PanByMouse(delta);
                    lastMouse2PositionDuringDrag = currentMouseSetPosition;
                }
                else
                {
                    // Button no longer held, cancel the drag
                    canMainMiddleMouse2Drag = false;
                    isMainMiddleMouse2Dragging = false;
                }
            }
        }
    }

    /// <summary>
    /// Only logs; no resources are released here.
    /// </summary>
    void OnDestroy()
    {
        LogDebug("UpperPanelController cleaned up successfully");
    }

    /// <summary>
    /// Called every frame from Update, so a held key keeps moving the camera. In each pair, if/else
    /// means the first key wins when both are held (W over S, A over D, Q over E). Space and
    /// LeftShift are checked separately, so holding both calls MoveUp(1) and then MoveUp(-1).
    /// </summary>
    void HandleKeyPresses()
    {
        // Camera panning (North/South)
        if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
        {
            CameraController.PanNSByKey(Vector2.down);
        }
        else if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow))
        {
            CameraController.PanNSByKey(Vector2.up);
        }

        // Camera panning (East/West)
        if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
        {
            CameraController.PanEWByKey(Vector2.left);
        }
        else if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
        {
            CameraController.PanEWByKey(Vector2.right);
        }

        // Camera rotation
        if (Input.GetKey(KeyCode.Q))
        {
            CameraController.RotateByKey(Vector2.right);
        }
        else if (Input.GetKey(KeyCode.E))
        {
            CameraController.RotateByKey(Vector2.left);
        }

        // Camera height
        if (Input.GetKey(KeyCode.Space))
        {
            CameraController.MoveUp(1.0f);
        }

        if (Input.GetKey(KeyCode.LeftShift))
        {
            CameraController.MoveUp(-1.0f);
        }
    }

    // UI Toolkit event handlers
    private void OnScene3DClicked(ClickEvent evt)
    {
        // Prevent interactions when modal overlay is open
        if (AlmaModalWizardManager.IsWizardOpen)
        {
            // The handler takes no action beyond this log, whether or not a wizard is open.
            LogDebug("Click blocked by modal overlay");
            return;
        }
    }
    private void OnMainMiddleMousePressed(PointerDownEvent evt)
    {
        HandleMousePressed(evt);
    }

    private void OnMainMiddleMouseMoved(PointerMoveEvent evt)
    {
        // Every pointer move over the main area calls EnableMouseToChartCanvas(false) before the
        // move is handled.
        EnableMouseToChartCanvas(false);
        HandleMouseMoved(evt);
    }

    private void OnMainMiddleMouseReleased(PointerUpEvent evt)
    {
        HandleMouseReleased(evt);
    }

    private void OnMainMiddleMouseWheel(WheelEvent evt)
    {
        HandleMouseWheel(evt);
    }

    // Method to check for surface hits - returns hit info if found
    private (RaycastHit[] hits, Ray ray) GetSurfaceHits(Vector2 screenPoint)
    {

        // Returns a null array when the camera or manager is missing, and an empty array when no
        // Surface is hit, so callers must check for both. RaycastAll does not sort its results, so
        // the "Surface" hit returned is the first one in the array, not the nearest.
        if (AssignedCamera == null || almaManager == null)
        {
            LogWarning(
                $"Camera or ALMAManager missing - cannot perform selection. Camera= {AssignedCamera} | AlmaManager= {almaManager}");
            return (null, new Ray());
        }

        // Convert the screen point to a world ray
        Ray ray = AssignedCamera.ScreenPointToRay(screenPoint);

        // Perform raycast and return the first Surface hit
        RaycastHit[] hits = Physics.RaycastAll(ray, 100f);
        foreach (RaycastHit hit in hits)
        {
            if (hit.collider.gameObject.CompareTag("Surface"))
            {
                return (new[] { hit }, ray);
            }
        }
        return (Array.Empty<RaycastHit>(), ray);
    }

    /// <summary>
    /// Selects the object under a screen point. Hits that exist but none of which can be selected
    /// clear the selection. A ray that hits nothing only logs nearby colliders and keeps the
    /// current selection.
    /// </summary>
    private void PerformWorldObjectSelection(Vector2 screenPoint)
    {
        if (AssignedCamera == null || almaManager == null)
        {
            LogWarning(
                $"Camera or ALMAManager missing - cannot perform selection. Camera= {AssignedCamera} | AlmaManager= {almaManager}");
            return;
        }

        // Convert the screen point to a world ray
        Ray ray = AssignedCamera.ScreenPointToRay(screenPoint);
        LogDebug($"RenderTexture coords: {screenPoint}");
        LogDebug($"Camera info: FOV={AssignedCamera.fieldOfView}, Aspect={AssignedCamera.aspect}, RT size={MainMiddleElementScenePanel.worldBound.width}x{MainMiddleElementScenePanel.worldBound.height}");
        LogDebug($"Performing raycast: Origin={ray.origin}, Direction={ray.direction}");

        // Check if draw mode with Surface layer - use spherecast for surface selection
        bool isDrawModeWithSurface = (almaManager.CurrentSelectOptions == OnSelectOptions.Draw &&
                                      (almaManager.CurrentDrawOptions == DrawOptions.OnSurface ||
                                       almaManager.CurrentDrawOptions == DrawOptions.OnConnect));
        // Perform raycast
        RaycastHit[] hits = Physics.RaycastAll(ray, 100f);

        Debug.DrawRay(ray.origin, ray.direction * 100f, Color.red, 2f);

        LogDebug($"Total objects hit by raycast: {hits.Length}");

        if (hits.Length > 0)
        {
            // Find the nearest selectable object
            (GameObject nearestTaggedObject, RaycastHit taggedHit) = FindBestHitObject(hits);

            if (nearestTaggedObject != null)
            {
                LogDebug($"Selected best object: {nearestTaggedObject.name}");

                // If we hit a Surface object in draw mode, use SphereCast to look for nodes near the ray
                if (nearestTaggedObject.CompareTag("Surface") & isDrawModeWithSurface)
                {
                    // Only nodes and locations are accepted from the sphere cast (onlyNodes). If
                    // none is found, the surface hit is used instead.
                    RaycastHit[] sphereHits = Physics.SphereCastAll(ray, 0.0050000004f, 100f);
                    // Find best node hit
                    (GameObject newTaggedObject, RaycastHit newTaggedHit) = FindBestHitObject(sphereHits, true);

                    if (newTaggedObject != null)
                    {
                        ProcessNetworkObjectHit(newTaggedObject, newTaggedHit);
                        return;
                    }

                    ProcessNetworkObjectHit(nearestTaggedObject, taggedHit);

                    return;
                }
                else
                {
                    ProcessNetworkObjectHit(nearestTaggedObject, taggedHit);
                    return;
                }
            }
            else
            {
                LogDebug("No suitable object found in hits");
                almaManager.clearAllCurrentSelections();
                return;
            }
        }
        else
        {
            // If no precise hit found, check what's nearby for debugging
            LogDebug("Raycast missed all objects");
            LogDebug("Checking for nearby objects...");

            // Find objects within 10 units of ray origin
            Collider[] nearby = Physics.OverlapSphere(ray.origin, 10f);
            LogDebug($"Found {nearby.Length} colliders within 10 units of ray origin");

            foreach (var collider in nearby)
            {
                LogDebug($"Nearby: {collider.gameObject.name} (Tag: {collider.tag}, HasCollider: {collider != null})");
            }
        }
    }

    // Helper method to find the nearest object selectable in the current mode
    private (GameObject priorityHitObject, RaycastHit priorityHit) FindBestHitObject(RaycastHit[] hits, bool onlyNodes = false)
    {
        // Returns the nearest hit whose tag the current mode allows, or null with a default hit.
        // Segments are allowed outside Draw, or in Draw only with DrawOptions.None. Nodes and
        // locations are allowed outside Draw, or in Draw with None, OnConnect or OnSurface.
        // Surfaces are allowed in every select option except None. onlyNodes limits the choice to
        // nodes and locations.
        GameObject nearestTaggedObject = null;
        RaycastHit nearestTaggedHit = new RaycastHit();

        // Add distance tracking for nearest object selection
        float nearestTaggedDist = float.MaxValue;


        // Which object kinds are selectable in the current mode
        bool isSelectModeSegments = !onlyNodes && ((almaManager.CurrentSelectOptions == OnSelectOptions.Draw)
                                    ? almaManager.CurrentDrawOptions == DrawOptions.None
                                    : true);
        bool isSelectModeNodes =
            onlyNodes || ((almaManager.CurrentSelectOptions == OnSelectOptions.Draw)
                              ? (almaManager.CurrentDrawOptions == DrawOptions.None)
                              || almaManager.CurrentDrawOptions == DrawOptions.OnConnect
                              || almaManager.CurrentDrawOptions == DrawOptions.OnSurface
                              : true);
        // Surfaces are selectable in every select option except None.
        bool isSelectModeSurface =
            !onlyNodes && almaManager.CurrentSelectOptions != OnSelectOptions.None;

        // Example in Draw with None: a Segment at 12 and a Surface at 8 are both allowed, so the
        // Surface is chosen.
        foreach (var hit in hits)
        {
            GameObject hitObject = hit.collider.gameObject;

            // In Delete mode, the first Node in array order is returned at once, ahead of any
            // nearer object.
            if (almaManager.CurrentSelectOptions == OnSelectOptions.Delete)
            {
                if (isSelectModeNodes && hitObject.CompareTag("Node"))
                {
                    return (hitObject, hit); // nodes are priority during deletion
                }
            }

            // Tagged object found - prioritize by distance
            if ((isSelectModeNodes && hitObject.CompareTag("Location"))
                || (isSelectModeSegments && hitObject.CompareTag("Segment"))
                || (isSelectModeNodes && hitObject.CompareTag("Node"))
                || ((isSelectModeSurface) && hitObject.CompareTag("Surface")))
            {
                // Only consider this tagged object if it's closer than previous ones
                if (nearestTaggedObject == null || hit.distance < nearestTaggedDist)
                {
                    // The strict < means that on equal distances the hit that comes first is kept.
                    nearestTaggedObject = hitObject;
                    nearestTaggedDist = hit.distance;
                    nearestTaggedHit = hit;
                }
            }
        }

        if (nearestTaggedObject != null)
        {
            LogDebug($"Found tagged object: {nearestTaggedObject.name}");
            return (nearestTaggedObject, nearestTaggedHit);
        }

        return (null, default(RaycastHit));
    }

    /// <summary>
    /// Sends the hit to almaManager by tag. Location and segment selection are not awaited; point
    /// and surface selection are. Surface selection also gets the RaycastHit. An unrecognised tag
    /// clears all selections.
    /// </summary>
    async Task ProcessNetworkObjectHit(GameObject hitObject, RaycastHit hit)
    {

        if (almaManager == null)
        {
            LogWarning("ALMAManager is null - cannot process object selection");
            return;
        }

        // Process selection based on tag and current selection mode
        if (hitObject.CompareTag("Location"))
        {
            LogDebug($"Selected Location: {hitObject.name}");
            almaManager.locationSelected(hitObject, GetLogHelper(LogType.Log));
        }
        else if (hitObject.CompareTag("Segment"))
        {
            LogDebug($"Selected Segment: {hitObject.name}");
            // Segment selection logic
            almaManager.segmentSelected(hitObject, GetLogHelper(LogType.Log));
        }
        else if (hitObject.CompareTag("Node"))
        {
            LogDebug($"Selected Node: {hitObject.name}");
            // Node selection logic
            await almaManager.pointSelected(hitObject, GetLogHelper(LogType.Log));
        }
        else if (hitObject.CompareTag("Surface"))
        {
            LogDebug($"Selected Node: {hitObject.name}");
            // surface selection logic
            await almaManager.surfaceSelected(hitObject, hit, GetLogHelper(LogType.Log));
        }
        else
        {
            almaManager.clearAllCurrentSelections();
            LogDebug($"Object has unrecognized tag '{hitObject.tag}', trying fallback detection...");
        }
    }

        // Gizmo UI event handlers
        private void OnGizmoMouseEnter(MouseEnterEvent evt)
        {
            // Marks the cursor as over the gizmo and stops the event reaching the scene beneath.
            LogDebug("Mouse entered gizmo area");
            cursorInsideGizmo = true;
            evt.StopPropagation();
        }

        private void OnGizmoMouseLeave(MouseLeaveEvent evt)
        {
            // Hover highlighting is cleared before the flag is reset.
            LogDebug("Mouse left gizmo area");
            ClearGizmoHover();
            cursorInsideGizmo = false;
            evt.StopPropagation();
        }

        private void OnGizmoMouseMove(MouseMoveEvent evt)
        {
            // Hover is not updated when the gizmo camera or texture is missing, or while
            // CameraController reports a rotation.
            if (gizmoCamera == null || GizmoRenderTexture == null) return;

            if (CameraController.IsRotating) return;

            Debug.Log($"Cursor moving {evt.mousePosition}");

            // Convert UI Toolkit coordinates to RenderTexture coordinates
            Vector2 rtCoords = ConvertUIToolkitToGizmoTexture(evt.localMousePosition);

            // Perform hover raycast and update visual feedback
            if (PerformGizmoHoverRaycast(rtCoords))
            {
                // The flag is set and the event stopped only when the hover raycast hits.
                // Otherwise the event reaches elements below and the flag stays as it was.
                cursorInsideGizmo = true;
                evt.StopPropagation();
            }
        }

}
