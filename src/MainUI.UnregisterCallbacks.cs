/*
 * Detaches the main screen's UI Toolkit handlers, keeps a hover tooltip inside its parent panel,
 * forwards Ctrl key input to almaManager, and makes the selection tool toggles act as a group. The
 * tooltip works in two steps. OnCheckForTooltipPointerMoveEvent hides it on every pointer move
 * and, when the element under the pointer has tooltip text, fills TooltipLabel and sets the shared
 * TooltipShowToolTip, TooltipQueueShowToolTip, TooltipTimeSet and TooltipDesiredPosition fields.
 * TooltipGeometryChanged then reads TooltipShowToolTip and shifts the tooltip back inside its
 * parent when its new layout crosses the right or bottom edge. Delegate removal only takes effect
 * when each entry names the same element, event type and method that was used to register it.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.Video;
using Ookii.Dialogs;
using System;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using static UnityEngine.UIElements.VisualElement;
using XCharts.Runtime;
using System.Linq;
using UnityEngine.InputSystem;
using UnityEditor;
using SFB;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;

public partial class MainUI : MonoBehaviour
{
    /// <summary>
    /// Removes each handler listed below from its element or event. The awake flag only decides
    /// whether almaManager is also handed null through SetMain at the end; passing true skips that
    /// step.
    /// </summary>
    private void UnregisterCallbacks(bool awake = false)
    {
        // These two lines remove the two tooltip hooks: the layout check on the tooltip itself and
        // the pointer-move check on the root that picks the hovered element.
        Tooltip.UnregisterCallback<GeometryChangedEvent>(TooltipGeometryChanged);

        root.UnregisterCallback<PointerMoveEvent>(OnCheckForTooltipPointerMoveEvent);

        // The middle element has separate press, move, release and wheel handlers, and each one
        // has to be removed on its own.
        MainMiddleElement.UnregisterCallback<PointerDownEvent>(OnMainMiddleMousePressed);
        MainMiddleElement.UnregisterCallback<PointerMoveEvent>(OnMainMiddleMouseMoved);
        MainMiddleElement.UnregisterCallback<PointerUpEvent>(OnMainMiddleMouseReleased);
        MainMiddleElement.UnregisterCallback<WheelEvent>(OnMainMiddleMouseWheel);

        MainLeftParentHomeToggle.UnregisterValueChangedCallback(MainLeftHomeToggled);
        MainLeftParentSimulatorToggle.UnregisterValueChangedCallback(MainLeftSimulatorToggled);
        MainLeftParentMineplanToggle.UnregisterValueChangedCallback(MainLeftMineplanToggled);
        MainLeftParentTcoToggle.UnregisterValueChangedCallback(MainLeftTcoToggled);
        MainLeftParentDigitaltwinToggle.UnregisterValueChangedCallback(MainLeftDigitaltwinToggled);

        MainLeftHomeFileButton.clicked -= MainLeftHomeFileButton_clicked;

        MainBottomResizer.UnregisterCallback<PointerDownEvent>(OnMainBottomResizedClicked);
        MainBottomResizer.UnregisterCallback<PointerMoveEvent>(OnMainBottomResizedMoved);
        MainBottomResizer.UnregisterCallback<PointerUpEvent>(OnMainBottomResizedReleased);

        // MainRightResizer is looked up again by name from root before its handlers are removed,
        // so the removal applies to the element that currently has that name in the tree.
        MainRightResizer = root.Q<VisualElement>("MainRightResizer");
        MainRightResizer.UnregisterCallback<PointerDownEvent>(OnMainRightResizedClicked);
        MainRightResizer.UnregisterCallback<PointerMoveEvent>(OnMainRightResizedMoved);
        MainRightResizer.UnregisterCallback<PointerUpEvent>(OnMainRightResizedReleased);

        MainBottomElement.UnregisterCallback<GeometryChangedEvent>(OnMainBottomResized);
        MainRightElement.UnregisterCallback<GeometryChangedEvent>(OnMainRightResized);

        MainBottomElement.UnregisterCallback<PointerDownEvent>(OnMainBottomClicked);
        MainBottomElement.UnregisterCallback<PointerMoveEvent>(OnMainBottomMoved);

        MainRightElement.UnregisterCallback<PointerDownEvent>(OnMainRightClicked);
        MainRightElement.UnregisterCallback<PointerMoveEvent>(OnMainRightMoved);

        // The left panel and its empty space share the same move and release handlers. Removing
        // them from one element leaves them attached to the other, so both are listed.
        MainLeftElement.UnregisterCallback<PointerMoveEvent>(OnMainLeftEmptySpaceMoved);
        MainLeftElement.UnregisterCallback<PointerUpEvent>(OnMainLeftEmptySpaceReleased);

        MainLeftEmptySpace.UnregisterCallback<PointerDownEvent>(OnMainLeftEmptySpaceClicked);
        MainLeftEmptySpace.UnregisterCallback<PointerMoveEvent>(OnMainLeftEmptySpaceMoved);
        MainLeftEmptySpace.UnregisterCallback<PointerUpEvent>(OnMainLeftEmptySpaceReleased);
        MainLeftEmptySpace.UnregisterCallback<WheelEvent>(OnMainLeftEmptySpaceWheel);

        MainBottomTabView.activeTabChanged -= MainBottomTabView_activeTabChanged;

        // Tab headers are found by the UI Toolkit class name rather than by stored fields, so
        // every header currently in the tab view loses its PointerDown handler. ToList takes a
        // snapshot of the query before the loop runs.
        var tabHeaders = MainBottomTabView.Query<VisualElement>(className: "unity-tab__header").ToList();
        foreach (VisualElement tabHeader in tabHeaders)
        {
            tabHeader.UnregisterCallback<PointerDownEvent>(MainBottomTabClicked);
        }

        MainBottomAnalyticsTab.UnregisterCallback<MouseMoveEvent>(OnMainBottomAnalyticsTabMouseMoved);
        MainBottomAnalyticsChartContainer.UnregisterCallback<GeometryChangedEvent>(ResizeChart);

        MainBottomEquipmentTruckSectionAddTruckButton.clicked -= MainBottomEquipmentTruckSectionAddTruckButton_clicked;
        MainBottomEquipmentTruckSectionDuplicateTruckButton.clicked -= MainBottomEquipmentTruckSectionDuplicateTruckButton_clicked;
        MainBottomEquipmentTruckSectionRemoveTruckButton.clicked -= MainBottomEquipmentTruckSectionRemoveTruckButton_clicked;

        collapseMainLeftButton.clicked -= ToggleCollapseMainLeft;
        shrinkMainLeftButton.clicked -= ToggleShrinkMainLeft;

        MainBottomNodeSegmentsImportNodesButtom.clicked -= ImportNodesButtom_clicked;
        MainBottomNodesSegmentsImportSegmentsButtom.clicked -= ImportSegmentsButtom_clicked;

        MainBottomNetworkExportNodesButtom.clicked -= ExportNodesButtom_clicked;
        MainBottomNetworkExportSegmentsButtom.clicked -= ExportSegmentsButtom_clicked;

        MainBottomSurfaceImportSurfaceButton.clicked -= ImportSurfaceButton_clicked;

        MainBottomNetworkSurfaceSectionRemoveSurfaceButton.clicked -= RemoveSurfaceButton_clicked;

        MainBottomSurfaceSortSurfaceButton.clicked -= SortSurfaceButton_clicked;

        MainRightPropertiesToggle.UnregisterValueChangedCallback(ShowPropertiesPanel);
        MainRightFlagsToggle.UnregisterValueChangedCallback(ShowFlagsPanel);
        MainRightSegmentVisibilityToggle.UnregisterValueChangedCallback(ShowSegmentsVisibilityPanel);
        MainRightSurfaceVisibilityToggle.UnregisterValueChangedCallback(ShowSurfaceVisibilityPanel);
        MainRightCameraPropertiesToggle.UnregisterValueChangedCallback(ShowCameraPropertiesPanel);
        MainRightEnginePropertiesToggle.UnregisterValueChangedCallback(ShowEnginePropertiesPanel);


        ToolsSelectToggle.UnregisterValueChangedCallback(ToolsSelectToggled);
        ToolsSelectZoomInToggle.UnregisterValueChangedCallback(ToolsSelectZoomInToggled);
        ToolsSelectZoomOutToggle.UnregisterValueChangedCallback(ToolsSelectZoomOutToggled);
        ToolsSelectRotateToggle.UnregisterValueChangedCallback(ToolsSelectRotateToggled);
        ToolsSelectPanToggle.UnregisterValueChangedCallback(ToolsSelectPanToggled);

        ToolsUndoButton.clicked -= ToolsUndoButton_clicked;
        ToolsRedoButton.clicked -= ToolsRedoButton_clicked;

        ToolsDrawToggle.UnregisterValueChangedCallback(ToolsDrawToggled);
        ToolsDrawConnectToggle.UnregisterValueChangedCallback(ToolsDrawConnectToggled);
        ToolsDrawSurfaceToggle.UnregisterValueChangedCallback(ToolsDrawSurfaceToggled);
        ToolsDrawZToggle.UnregisterValueChangedCallback(ToolsDrawZToggled);
        ToolsDeleteToggle.UnregisterValueChangedCallback(ToolsDeleteToggled);


        ctxPromoteToBenchExit.clicked -= CtxPromoteToBenchExit_clicked;
        ctxPromoteToStockpile.clicked -= CtxPromoteToStockpile_clicked;
        ctxPromoteToCrusher.clicked -= CtxPromoteToCrusher_clicked;
        ctxPointDelete.clicked -= CtxPointDelete_clicked;
        ctxSegmentNameOKBtn.clicked -= CtxSegmentNameOKBtn_clicked;
        ctxSegmentRROKBtn.clicked -= CtxSegmentRROKBtn_clicked;
        ctxSegmentTrolleyToggle.UnregisterValueChangedCallback(CtxSegmentTrolley_toggled);
        ctxSegmentDeleteBtn.clicked -= CtxSegmentDeleteBtn_clicked;
        ctxLocationNameOKButton.clicked -= CtxLocationNameOKButton_clicked;
        ctxLocationBenchExitBtn.UnregisterValueChangedCallback(CtxLocationBenchExitChanged);
        ctxLocationStockpileBtn.UnregisterValueChangedCallback(CtxLocationStockpileChanged);
        ctxLocationCrusherBtn.UnregisterValueChangedCallback(CtxLocationCrusherChanged);
        ctxLocationDeleteBtn.clicked -= CtxLocationDeleteBtn_clicked;


        // All four context menus share the same three handlers, so each menu is unregistered
        // separately.
        pointContextMenu.UnregisterCallback<PointerDownEvent>(ContextPointerDownEvent);
        pointContextMenu.UnregisterCallback<PointerUpEvent>(ContextPointerUpEvent);
        pointContextMenu.UnregisterCallback<GeometryChangedEvent>(ContextGeometryChanged);

        segmentContextMenu.UnregisterCallback<PointerDownEvent>(ContextPointerDownEvent);
        segmentContextMenu.UnregisterCallback<PointerUpEvent>(ContextPointerUpEvent);
        segmentContextMenu.UnregisterCallback<GeometryChangedEvent>(ContextGeometryChanged);

        locationContextMenu.UnregisterCallback<PointerDownEvent>(ContextPointerDownEvent);
        locationContextMenu.UnregisterCallback<PointerUpEvent>(ContextPointerUpEvent);
        locationContextMenu.UnregisterCallback<GeometryChangedEvent>(ContextGeometryChanged);

        worldContextMenu.UnregisterCallback<PointerDownEvent>(ContextPointerDownEvent);
        worldContextMenu.UnregisterCallback<PointerUpEvent>(ContextPointerUpEvent);
        worldContextMenu.UnregisterCallback<GeometryChangedEvent>(ContextGeometryChanged);

        MainMiddleElementGizmoPanel.UnregisterCallback<MouseEnterEvent>(OnGizmoMouseEnter);
        MainMiddleElementGizmoPanel.UnregisterCallback<MouseLeaveEvent>(OnGizmoMouseLeave);
        MainMiddleElementGizmoPanel.UnregisterCallback<MouseMoveEvent>(OnGizmoMouseMove);
        MainMiddleElementGizmoPanel.UnregisterCallback<ClickEvent>(OnGizmoClicked);

        MaionExitButton.clicked -= ExitButton_clicked;
        MainMaximiseButton.clicked -= MaximumButton_clicked;
        MainMinimiseButton.clicked -= MinimiseButton_clicked;

        // With the default awake value of false, almaManager receives null through SetMain. A call
        // with awake set to true leaves almaManager untouched.
        if (awake == false)
        {
            almaManager.SetMain(null);
        }
    }

    /// <summary>
    /// Runs when the tooltip's layout changes. While TooltipShowToolTip is set, it moves the
    /// tooltip left or up by the distance its world bounds pass the parent's right or bottom edge,
    /// plus one pixel.
    /// </summary>
    private void TooltipGeometryChanged(GeometryChangedEvent evt)
    {
        if (TooltipShowToolTip == true)
        {
            // Determine which VisualElement triggered the event.
            VisualElement triggeredBy = (VisualElement)evt.target;

            // Determine the position of the triggering VisualElement in the panel.
            Rect worldBoundingBox = triggeredBy.worldBound;

            // Determine the position/size of the panel.
            Rect panelBoundingBox = triggeredBy.parent.worldBound;
            float panelXMax = panelBoundingBox.xMax;
            float panelYMax = panelBoundingBox.yMax;

            // Determine if the tool tip details window has become offscreen.
            float yOffScreenBy = -1f;
            // Both offsets start at -1, so an edge that is not crossed fails the greater-than-zero
            // checks below and that axis is left alone.
            float xOffScreenBy = -1f;

            if (worldBoundingBox.yMax >= panelYMax)
            {
                // Example: a tooltip bottom at 612 and a panel bottom at 600 give 612 - 600 + 1 =
                // 13. Bounds that exactly touch the edge still give 1.
                yOffScreenBy = (worldBoundingBox.yMax - panelYMax + 1);
            }
            if (worldBoundingBox.xMax >= panelXMax)
            {
                xOffScreenBy = (worldBoundingBox.xMax - panelXMax + 1);
            }

            // Need to check if VisualElement position has changed once re-positioned offscreen.
            if (xOffScreenBy > 0)
            {
                // Example: a left of 790 with an offset of 11 becomes 779. Math.Max stops left
                // from going below 0 when the tooltip is wider than the room to its left.
                triggeredBy.style.left = Math.Max(0, triggeredBy.style.left.value.value - xOffScreenBy);
            }
            if (yOffScreenBy > 0)
            {
                triggeredBy.style.top = Math.Max(0, triggeredBy.style.top.value.value - yOffScreenBy);
            }
        }
    }

    /// <summary>
    /// Every pointer move first hides the tooltip and clears both flags. A tooltip shown for one
    /// element therefore disappears as soon as the pointer moves, and it is set up again only if
    /// the element now under the pointer has text.
    /// </summary>
    private void OnCheckForTooltipPointerMoveEvent(PointerMoveEvent evt)
    {
        TooltipQueueShowToolTip = false;
        TooltipShowToolTip = false;
        Tooltip.style.display = DisplayStyle.None;

        Vector2 pos = evt.position;
        // panel.Pick returns the topmost element at that panel position, or null over empty space.
        // When it returns null, the tooltip stays hidden.
        VisualElement hit = root.panel.Pick(pos);
        if (hit != null)
        {
            string tip = hit.tooltip;
            // A null tooltip and an empty tooltip string are handled the same way: neither one
            // sets up the tooltip.
            if (tip != null && tip != string.Empty)
            {
                TooltipLabel.text = tip;

                // TooltipTimeSet records the time of this move, and TooltipDesiredPosition puts
                // the tooltip 21 units below the pointer at the same x. Both flags are set
                // together here.
                TooltipTimeSet = Time.time;
                TooltipDesiredPosition = new Vector2(pos.x, pos.y + 21);
                TooltipQueueShowToolTip = true;
                TooltipShowToolTip = true;

            }
        }
    }

    /// <summary>
    /// Both Ctrl handlers ignore the input context and only pass the press or release on to
    /// almaManager.
    /// </summary>
    void OnCtrlReleased(InputAction.CallbackContext context)
    {
        almaManager.OnCtrlReleased();
    }
    void OnCtrlPressed(InputAction.CallbackContext context)
    {
        almaManager.OnCtrlPressed();
    }

    /// <summary>
    /// Turns off every selection tool toggle except the one passed in. SetValueWithoutNotify clears
    /// them without raising change events, so their handlers do not run. Passing null clears all
    /// five.
    /// </summary>
    void ToolsSelectPanelDisableAllExcept(Toggle toggle)
    {
        if (toggle != ToolsSelectToggle)
        {
            ToolsSelectToggle.SetValueWithoutNotify(value: false);
        }
        if (toggle != ToolsSelectZoomInToggle)
        {
            ToolsSelectZoomInToggle.SetValueWithoutNotify(value: false);
        }
        if (toggle != ToolsSelectZoomOutToggle)
        {
            ToolsSelectZoomOutToggle.SetValueWithoutNotify(value: false);
        }
        if (toggle != ToolsSelectRotateToggle)
        {
            ToolsSelectRotateToggle.SetValueWithoutNotify(value: false);
        }
        if (toggle != ToolsSelectPanToggle)
        {
            ToolsSelectPanToggle.SetValueWithoutNotify(value: false);
        }
    }

    /// <summary>
    /// Takes the toggle from currentTarget, which is the element the handler is registered on. A
    /// change to false is set back to true, so clicking the active tool leaves it on. A change to
    /// true clears the other four.
    /// </summary>
    void ToolsSelectEnsureSingleToggle(ChangeEvent<bool> evt)
    {
        var toggle = evt.currentTarget as Toggle;
        if (evt.newValue == false)
        {
            toggle.SetValueWithoutNotify(value: true);
        }
        else
        {
            ToolsSelectPanelDisableAllExcept(toggle);
        }
    }
    /// <summary>
    /// Sets CurrentMouse1Mode to Select once the toggle group is settled. This also runs when the
    /// user tried to turn Select off, because that change is set back to on.
    /// </summary>
    void ToolsSelectToggled(ChangeEvent<bool> evt)
    {
        ToolsSelectEnsureSingleToggle(evt);
        CurrentMouse1Mode = Mouse1AlternativeMode.Select;
    }
}
