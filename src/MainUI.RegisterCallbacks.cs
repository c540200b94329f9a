/*
 * Connects every control of the MainUI document to its handler in one place: tooltip tracking,
 * viewport pointer and wheel input, navigation toggles, panel resizers, bottom tabs, import/export
 * and equipment buttons, tool toggles, context menus, the gizmo panel and window buttons. Almost
 * all element fields must already hold live elements before this runs; only MainRightResizer is
 * looked up here. Button handlers are attached with +=, a plain C# event subscription, so each
 * extra call to this method adds another subscription to those events. The awake flag only decides
 * whether the final hand-off to almaManager happens.
 */
using Assets.Scripts.Dijkstra.Model;
using Ookii.Dialogs;
using System.Linq;
using System.Numerics;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.UIElements;
using XCharts.Runtime;

public partial class MainUI : MonoBehaviour
{
    /// <summary>
    /// Pass awake as true to register the handlers without calling almaManager.SetMain; the default
    /// false does both.
    /// </summary>
    private void RegisterCallbacks(bool awake = false)
    {
        // GeometryChangedEvent fires after layout, so the tooltip handler sees the tooltip's
        // resolved size whenever its content or position changes it.
        Tooltip.RegisterCallback<GeometryChangedEvent>(TooltipGeometryChanged);
        // PointerMoveEvent bubbles, so registering on root lets the tooltip check run for pointer
        // moves over any descendant whose handlers do not stop propagation.
        root.RegisterCallback<PointerMoveEvent>(OnCheckForTooltipPointerMoveEvent);

        // Press, move, release and wheel on the viewport element all reach this class through
        // these four handlers.
        MainMiddleElement.RegisterCallback<PointerDownEvent>(OnMainMiddleMousePressed);
        MainMiddleElement.RegisterCallback<PointerMoveEvent>(OnMainMiddleMouseMoved);
        MainMiddleElement.RegisterCallback<PointerUpEvent>(OnMainMiddleMouseReleased);
        MainMiddleElement.RegisterCallback<WheelEvent>(OnMainMiddleMouseWheel);

        // Each navigation toggle has its own handler, which receives a ChangeEvent<bool> carrying
        // both the previous and the new state.
        MainLeftParentHomeToggle.RegisterValueChangedCallback(MainLeftHomeToggled);
        MainLeftParentSimulatorToggle.RegisterValueChangedCallback(MainLeftSimulatorToggled);
        MainLeftParentMineplanToggle.RegisterValueChangedCallback(MainLeftMineplanToggled);
        MainLeftParentTcoToggle.RegisterValueChangedCallback(MainLeftTcoToggled);
        MainLeftParentDigitaltwinToggle.RegisterValueChangedCallback(MainLeftDigitaltwinToggled);
        MainLeftHomeFileButton.clicked += MainLeftHomeFileButton_clicked;


        // The bottom grip's press, move and release all go to this class from the same element.
        MainBottomResizer.RegisterCallback<PointerDownEvent>(OnMainBottomResizedClicked);
        MainBottomResizer.RegisterCallback<PointerMoveEvent>(OnMainBottomResizedMoved);
        MainBottomResizer.RegisterCallback<PointerUpEvent>(OnMainBottomResizedReleased);

        // Q returns null when the tree has no element named MainRightResizer, and the next line
        // would then throw a NullReferenceException.
        MainRightResizer = root.Q<VisualElement>("MainRightResizer");
        MainRightResizer.RegisterCallback<PointerDownEvent>(OnMainRightResizedClicked);
        MainRightResizer.RegisterCallback<PointerMoveEvent>(OnMainRightResizedMoved);
        MainRightResizer.RegisterCallback<PointerUpEvent>(OnMainRightResizedReleased);

        // These fire after every layout change of the panels, including the size changes produced
        // by dragging the resizers above.
        MainBottomElement.RegisterCallback<GeometryChangedEvent>(OnMainBottomResized);
        MainRightElement.RegisterCallback<GeometryChangedEvent>(OnMainRightResized);

        // Only press and move are registered on these panels; no release handler is attached to
        // them.
        MainBottomElement.RegisterCallback<PointerDownEvent>(OnMainBottomClicked);
        MainBottomElement.RegisterCallback<PointerMoveEvent>(OnMainBottomMoved);
        MainRightElement.RegisterCallback<PointerDownEvent>(OnMainRightClicked);
        MainRightElement.RegisterCallback<PointerMoveEvent>(OnMainRightMoved);

        // The left panel and its empty space share the same move and release handlers, so those
        // handlers run for events from either element.
        MainLeftElement.RegisterCallback<PointerMoveEvent>(OnMainLeftEmptySpaceMoved);
        MainLeftElement.RegisterCallback<PointerUpEvent>(OnMainLeftEmptySpaceReleased);

        MainLeftEmptySpace.RegisterCallback<PointerDownEvent>(OnMainLeftEmptySpaceClicked);
        MainLeftEmptySpace.RegisterCallback<PointerMoveEvent>(OnMainLeftEmptySpaceMoved);
        MainLeftEmptySpace.RegisterCallback<PointerUpEvent>(OnMainLeftEmptySpaceReleased);
        MainLeftEmptySpace.RegisterCallback<WheelEvent>(OnMainLeftEmptySpaceWheel);

        // Tab headers are collected by the built-in class name at this moment, so headers of tabs
        // added after registration get no MainBottomTabClicked handler.
        MainBottomTabView.activeTabChanged += MainBottomTabView_activeTabChanged;
        var tabHeaders = MainBottomTabView.Query<VisualElement>(className: "unity-tab__header").ToList();
        foreach (var tabHeader in tabHeaders)
        {
            tabHeader.RegisterCallback<PointerDownEvent>(MainBottomTabClicked);
        }


        // This uses the mouse-specific MouseMoveEvent rather than the PointerMoveEvent used
        // elsewhere.
        MainBottomAnalyticsTab.RegisterCallback<MouseMoveEvent>(OnMainBottomAnalyticsTabMouseMoved);


        // The chart is resized whenever its container's layout size changes.
        MainBottomAnalyticsChartContainer.RegisterCallback<GeometryChangedEvent>(ResizeChart);

        // Add, duplicate and remove act on the truck list in the equipment section.
        MainBottomEquipmentTruckSectionAddTruckButton.clicked += MainBottomEquipmentTruckSectionAddTruckButton_clicked;
        MainBottomEquipmentTruckSectionDuplicateTruckButton.clicked += MainBottomEquipmentTruckSectionDuplicateTruckButton_clicked;
        MainBottomEquipmentTruckSectionRemoveTruckButton.clicked += MainBottomEquipmentTruckSectionRemoveTruckButton_clicked;

        // One button collapses and the other shrinks the left panel, each through its own toggle
        // method.
        collapseMainLeftButton.clicked += ToggleCollapseMainLeft;
        shrinkMainLeftButton.clicked += ToggleShrinkMainLeft;

        // Node and segment imports have separate buttons and handlers, as do the two exports
        // below.
        MainBottomNodeSegmentsImportNodesButtom.clicked += ImportNodesButtom_clicked;
        MainBottomNodesSegmentsImportSegmentsButtom.clicked += ImportSegmentsButtom_clicked;

        MainBottomNetworkExportNodesButtom.clicked += ExportNodesButtom_clicked;
        MainBottomNetworkExportSegmentsButtom.clicked += ExportSegmentsButtom_clicked;

        MainBottomSurfaceImportSurfaceButton.clicked += ImportSurfaceButton_clicked;

        MainBottomNetworkSurfaceSectionRemoveSurfaceButton.clicked += RemoveSurfaceButton_clicked;

        MainBottomSurfaceSortSurfaceButton.clicked += SortSurfaceButton_clicked;

        // Each right-panel toggle controls the visibility of one panel through its own handler.
        MainRightPropertiesToggle.RegisterValueChangedCallback(ShowPropertiesPanel);
        MainRightFlagsToggle.RegisterValueChangedCallback(ShowFlagsPanel);
        MainRightSegmentVisibilityToggle.RegisterValueChangedCallback(ShowSegmentsVisibilityPanel);
        MainRightSurfaceVisibilityToggle.RegisterValueChangedCallback(ShowSurfaceVisibilityPanel);
        MainRightCameraPropertiesToggle.RegisterValueChangedCallback(ShowCameraPropertiesPanel);
        MainRightEnginePropertiesToggle.RegisterValueChangedCallback(ShowEnginePropertiesPanel);

        // Every selection and view tool is a toggle with its own change handler.
        ToolsSelectToggle.RegisterValueChangedCallback(ToolsSelectToggled);
        ToolsSelectZoomInToggle.RegisterValueChangedCallback(ToolsSelectZoomInToggled);
        ToolsSelectZoomOutToggle.RegisterValueChangedCallback(ToolsSelectZoomOutToggled);
        ToolsSelectRotateToggle.RegisterValueChangedCallback(ToolsSelectRotateToggled);
        ToolsSelectPanToggle.RegisterValueChangedCallback(ToolsSelectPanToggled);

        ToolsUndoButton.clicked += ToolsUndoButton_clicked;
        ToolsRedoButton.clicked += ToolsRedoButton_clicked;

        // Drawing, connecting, surface, Z and delete modes are also toggles, each with a separate
        // handler.
        ToolsDrawToggle.RegisterValueChangedCallback(ToolsDrawToggled);
        ToolsDrawConnectToggle.RegisterValueChangedCallback(ToolsDrawConnectToggled);
        ToolsDrawSurfaceToggle.RegisterValueChangedCallback(ToolsDrawSurfaceToggled);
        ToolsDrawZToggle.RegisterValueChangedCallback(ToolsDrawZToggled);
        ToolsDeleteToggle.RegisterValueChangedCallback(ToolsDeleteToggled);

        // These context-menu entries promote a point to a bench exit, stockpile or crusher, or
        // delete it.
        ctxPromoteToBenchExit.clicked += CtxPromoteToBenchExit_clicked;
        ctxPromoteToStockpile.clicked += CtxPromoteToStockpile_clicked;
        ctxPromoteToCrusher.clicked += CtxPromoteToCrusher_clicked;
        ctxPointDelete.clicked += CtxPointDelete_clicked;

        ctxSegmentNameOKBtn.clicked += CtxSegmentNameOKBtn_clicked;
        ctxSegmentGroupNameOkBtn.clicked += CtxSegmentGroupNameOkBtn_clicked;
        ctxSegmentRROKBtn.clicked += CtxSegmentRROKBtn_clicked;
        ctxSegmentTrolleyToggle.RegisterValueChangedCallback(CtxSegmentTrolley_toggled);
        ctxSegmentDeleteBtn.clicked += CtxSegmentDeleteBtn_clicked;

        ctxLocationNameOKButton.clicked += CtxLocationNameOKButton_clicked;
        // The location type choices are value-changed callbacks, not clicks.
        ctxLocationBenchExitBtn.RegisterValueChangedCallback(CtxLocationBenchExitChanged);
        ctxLocationStockpileBtn.RegisterValueChangedCallback(CtxLocationStockpileChanged);
        ctxLocationCrusherBtn.RegisterValueChangedCallback(CtxLocationCrusherChanged);
        ctxLocationDeleteBtn.clicked += CtxLocationDeleteBtn_clicked;

        // The same three handlers serve all four context menus, so changing them affects the
        // point, segment, location and world menus alike.
        pointContextMenu.RegisterCallback<PointerDownEvent>(ContextPointerDownEvent);
        pointContextMenu.RegisterCallback<PointerUpEvent>(ContextPointerUpEvent);
        pointContextMenu.RegisterCallback<GeometryChangedEvent>(ContextGeometryChanged);
        segmentContextMenu.RegisterCallback<PointerDownEvent>(ContextPointerDownEvent);
        segmentContextMenu.RegisterCallback<PointerUpEvent>(ContextPointerUpEvent);
        segmentContextMenu.RegisterCallback<GeometryChangedEvent>(ContextGeometryChanged);
        locationContextMenu.RegisterCallback<PointerDownEvent>(ContextPointerDownEvent);
        locationContextMenu.RegisterCallback<PointerUpEvent>(ContextPointerUpEvent);
        locationContextMenu.RegisterCallback<GeometryChangedEvent>(ContextGeometryChanged);
        worldContextMenu.RegisterCallback<PointerDownEvent>(ContextPointerDownEvent);
        worldContextMenu.RegisterCallback<PointerUpEvent>(ContextPointerUpEvent);
        worldContextMenu.RegisterCallback<GeometryChangedEvent>(ContextGeometryChanged);

        // MouseEnterEvent and MouseLeaveEvent do not bubble, so enter and leave fire only for the
        // gizmo panel and its children crossing its boundary.
        MainMiddleElementGizmoPanel.RegisterCallback<MouseEnterEvent>(OnGizmoMouseEnter);
        MainMiddleElementGizmoPanel.RegisterCallback<MouseLeaveEvent>(OnGizmoMouseLeave);
        MainMiddleElementGizmoPanel.RegisterCallback<MouseMoveEvent>(OnGizmoMouseMove);
        MainMiddleElementGizmoPanel.RegisterCallback<ClickEvent>(OnGizmoClicked);

        // The three window buttons are subscribed through their clicked events like the other
        // buttons.
        MaionExitButton.clicked += ExitButton_clicked;
        MainMaximiseButton.clicked += MaximumButton_clicked;
        MainMinimiseButton.clicked += MinimiseButton_clicked;

        // Only when awake is false does almaManager receive this instance through SetMain.
        if (!awake)
        {
            almaManager.SetMain(this);
        }
    }
}
