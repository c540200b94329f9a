/*
 * Runs once to wire up the main window. It takes the UI Toolkit root from MainUIDocument, looks up
 * the panels, toggles, buttons and text fields of the left, right, bottom and middle areas by name
 * or USS class, and stores them in fields of the partial MainUI class. Along the way it builds the
 * progress reporter and the logger. Each list area is handed to a helper table or tree view that
 * is built with this MainUI, right after its backing list is replaced with a new empty one. Most
 * queries start from an element fetched earlier, so the order of the assignments matters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using UnityEngine.UI;
using Vector2 = UnityEngine.Vector2;
using static UnityEngine.GraphicsBuffer;
using Vector3 = UnityEngine.Vector3;
using Rect = UnityEngine.Rect;
using Button = UnityEngine.UIElements.Button;
using TextField = UnityEngine.UIElements.TextField;
using Image = UnityEngine.UIElements.Image;
using UnityEngine.Rendering;
using System.Linq;
using Application = UnityEngine.Application;
using Color = UnityEngine.Color;
using Gradient = UnityEngine.Gradient;
using Toggle = UnityEngine.UIElements.Toggle;

public partial class MainUI : MonoBehaviour
{
    /// <summary>
    /// Everything below depends on root, so it is read first. Likewise, uiProgressObject exists
    /// well before the status panel binds to it, and the four startup messages are logged only
    /// after ConsoleElements and consoleHelper have been created.
    /// </summary>
    void SetupFirstTimeInitialisers()
    {
        // Gets the root visual element from within the main doc

        root = MainUIDocument.rootVisualElement;

        // GameObject.Find only sees active objects, so the scene needs an active object named
        // NetworkCamera that has a Camera component.
        AssignedCamera = GameObject.Find("NetworkCamera").GetComponent<Camera>();
        // load wizard stuff
        AlmaModalWizardManager.LoadWizardTemplates();

        // start the first time
        startTime = DateTime.Now;

        // convenience for accessing the logger from anywhere
        uiProgressObject = new UiProgressBarStatus();
        // Progress<T> posts each report to the SynchronizationContext captured here, so building
        // it on the main thread makes the handler run on the main thread.
        uiProgress = new Progress<ALMACore.Core.DataTypes.AMLAProgressInfo>(info =>
        {
            // Update progress on the main thread
            uiProgressObject.uiProgressValue = info.Percent;
            // The status panel is bound to this same object further down, so these field writes
            // are what update the on-screen status.
            uiProgressObject.uiStage = info.Stage;
            uiProgressObject.uiProgressType = info.Type; // Update log type
        });

        // set up the ui logger
        uiLogger = new ALMACore.UiHelper.Logger(LogToConsole);

        // Create all window elements, to be able to change position size
        // make sure theyre aligned corret via unity ui then
        MainLeftElement = root.Q<VisualElement>("MainLeft");
        MainRightElement = root.Q<VisualElement>("MainRight");
        MainBottomElement = root.Q<VisualElement>("MainBottom");
        MainMiddleElement = root.Q<VisualElement>("MainMiddle");
        MainLeftEmptySpace = root.Q<VisualElement>("MainLeftEmptySpace");
        Tooltip = root.Q<VisualElement>("Tooltip");
        // Q<Label>() with no name returns the first Label under Tooltip, so the tooltip text goes
        // to whichever Label comes first in that subtree.
        TooltipLabel = Tooltip.Q<Label>();

        MainMiddleElementScenePanel = MainMiddleElement.Q<VisualElement>("ScenePanel");
        MainMiddleElementGizmoPanel = MainMiddleElement.Q<VisualElement>("GizmoPanel");
        // NameToLayer returns -1 when no layer with that name is defined in the project's layer
        // settings.
        gizmoLayer = LayerMask.NameToLayer(gizmoLayerName);
        // FindAnyObjectByType returns an arbitrary instance when there are several, so there
        // should be exactly one CameraRigController. The transform to follow is that rig's own
        // transform.
        CameraController = FindAnyObjectByType<CameraRigController>();
        CameraTransformToFollow = CameraController.transform;
        // get the gizmo camera and set the correct variables
        gizmoCamera = GameObject.Find("GizmoRenderCamera")?.GetComponent<Camera>();

        // The render texture is read from the camera, not created here, so it must already be
        // assigned to GizmoRenderCamera in the scene.
        GizmoRenderTexture = gizmoCamera.targetTexture;

        // Create all Left element-based panels
        MainLeftParentHomeToggle = MainLeftElement.Q<Toggle>("HomeToggle");
        // The five section toggles (Home, Simulator, Mineplan, Tco, Digitaltwin) match the five
        // child containers below by name prefix.
        MainLeftParentSimulatorToggle = MainLeftElement.Q<Toggle>("SimulatorToggle");
        MainLeftParentMineplanToggle = MainLeftElement.Q<Toggle>("MineplanToggle");
        MainLeftParentTcoToggle = MainLeftElement.Q<Toggle>("TcoToggle");
        MainLeftParentDigitaltwinToggle = MainLeftElement.Q<Toggle>("DigitaltwinToggle");
        MainLeftChildrenElementDigitalPanel = MainLeftElement.Q<VisualElement>("DigitaltwinElements");
        MainLeftChildrenElementTCOPanel = MainLeftElement.Q<VisualElement>("TcoElements");
        MainLeftChildrenElementMinePlanPanel = MainLeftElement.Q<VisualElement>("MineplanElements");
        MainLeftChildrenElementHomePanel = MainLeftElement.Q<VisualElement>("HomeElements");
        MainLeftChildrenElementSimulatorPanel = MainLeftElement.Q<VisualElement>("SimulatorElements");

        // home only
        MainLeftHomeFileButton = MainLeftElement.Q<Button>("HomeFileButton");

        // Create all Right element-based panels
        MainRightCameraPropertiesPanel = MainRightElement.Q<VisualElement>("CameraProperties");
        MainRightEnginePropertiesPanel = MainRightElement.Q<VisualElement>("EngineProperties");
        // The engine properties panel is filled as soon as it is found, before the header label is
        // cleared to empty text.
        EnginePropertiesPanelCreator.SetupProperties(MainRightEnginePropertiesPanel);
        MainRightHeaderLabel = MainRightElement.Q<Label>("MainRightHeaderLabel");
        MainRightHeaderLabel.text = "";

        // Get the handle for the bottom resizer
        MainBottomResizer = root.Q<VisualElement>("MainBottomResizer");

        // Create all Bottom element-based panels
        MainBottomTabView = MainBottomElement.Q<TabView>();
        // Found by USS class, not by name, because the built-in TabView header container carries no name.
        MainBottomTabViewHeader = MainBottomTabView.Q<VisualElement>(null, "unity-tab-view__header-container");
        
        MainBottomAnalyticsTab = MainBottomElement.Q<VisualElement>("AnalyticsTab");
        // FindInactiveByType is used, not FindFirstObjectByType, so the chart object can be found
        // by the name ChartGameObject even while it is disabled.
        chartController = FindInactiveByType("ChartGameObject");
        // Whichever Canvas FindFirstObjectByType returns is treated as the chart canvas. Adding
        // another Canvas to the scene could change which raycaster is picked up.
        chartCanvas = FindFirstObjectByType<Canvas>();
        chartCanvasRayCasterForMouse = chartCanvas.GetComponent<GraphicRaycaster>();

        MainBottomAnalyticsChartContainer = MainBottomElement.Q<VisualElement>("ChartContainer");

        // The truck controls are searched inside TruckSection. This keeps its ListViewContainer
        // apart from the surface section's element of the same name, queried further down.
        MainBottomEquipmentTab = MainBottomTabView.Q<VisualElement>("EquipmentTab");
        MainBottomEquipmentTruckSection = MainBottomEquipmentTab.Q<VisualElement>("TruckSection");
        MainBottomEquipmentTruckSectionAddTruckButton = MainBottomEquipmentTruckSection.Q<Button>("AddTruckButton");
        MainBottomEquipmentTruckSectionDuplicateTruckButton =
            MainBottomEquipmentTruckSection.Q<Button>("DuplicateTruckButton");
        MainBottomEquipmentTruckSectionRemoveTruckButton = MainBottomEquipmentTruckSection.Q<Button>("RemoveTruckButton");
        MainBottomEquipmentTruckSectionList = MainBottomEquipmentTruckSection.Q<VisualElement>("ListViewContainer");


        // Truck list set up
        TruckElements = new List<TruckDataClass>();
        // TruckElements gets a new empty list before the truck table helper is built with this
        // MainUI and given its container.
        truckHelper = new EquipmentTruckTable(this);
        truckHelper.InitialiseTruckPanel(MainBottomEquipmentTruckSectionList);

        MainBottomConsoleTab = MainBottomElement.Q<VisualElement>("ConsoleTab");
        MainBottomConsoleConsole = MainBottomConsoleTab.Q<VisualElement>("ConsolePanel");

        ConsoleElements = new List<ConsoleDataClass>();
        consoleHelper = new ConsoleTable(this);
        // The console helper gets the whole ConsoleTab, not the ConsolePanel fetched just above.
        consoleHelper.InitialiseConsolePanel(MainBottomConsoleTab);

        // startup messages for the console
        LogToConsole("Information message", ALMACore.Core.DataTypes.ALMAProgressType.Information);
        LogToConsole("Warning message", ALMACore.Core.DataTypes.ALMAProgressType.Warning);
        LogToConsole("Error message", ALMACore.Core.DataTypes.ALMAProgressType.Error);
        // The four messages cover Information, Warning, Error and Success in that order, one of
        // each log type.
        LogToConsole("Successfully loaded console", ALMACore.Core.DataTypes.ALMAProgressType.Success);

        // Get the status panel, and then set its data source equal to abose. unitys functionality
        // handles the rest, in that if we assign the values of the class, it changes the visualisation 


        // Create status panel
        MainBottomStatusPanel = root.Q<VisualElement>("StatusPanel");

        // Set up binding
        MainBottomStatusPanel.dataSource = uiProgressObject;

        // Get the buttons that allow the left tab to shrink or expand
        collapseMainLeftButton = root.Q<UnityEngine.UIElements.Button>("CollapseMainLeftButton");
        shrinkMainLeftButton = root.Q<UnityEngine.UIElements.Button>("ShrinkMainLeftButton");


        // Create simulation panel
        MainBottomSimulationTab = MainBottomElement.Q<VisualElement>("SimulationTab");

        // Simulation results follow the same pattern as trucks: find the template element, reset
        // the list, build the helper with this MainUI, then initialise it on the element.
        MainBottomSimulationResultsElement = MainBottomSimulationTab.Q<VisualElement>("SimulationTemplate");

        SimulationElements = new List<SimulationDataClass>();
        simulationHelper = new SimulationResultsTable(this);
        simulationHelper.InitialiseSimulationPanel(MainBottomSimulationResultsElement);

        // minePlanRelated
        MainBottomMinePlanTab = MainBottomElement.Q<VisualElement>("MinePlanTab");

        // Mine plan results use the same find, reset, build and initialise sequence inside
        // MinePlanTab.
        MainBottomMinePlanResultsElement = MainBottomMinePlanTab.Q<VisualElement>("MinePlanTemplate");

        MinePlanElements = new List<MinePlanDataClass>();
        MinePlanHelper = new MinePlanResultsTable(this);
        MinePlanHelper.InitialiseMinePlanPanel(MainBottomMinePlanResultsElement);

        // Create network panel
        MainBottomNetworkTab = MainBottomElement.Q<VisualElement>("NetworkTab");

        // The network tab holds two templates. The node and segment CSV buttons are searched in
        // the first, and the surface DXF buttons and list in the second.
        MainBottomNodesSegmentElement = MainBottomNetworkTab.Q<VisualElement>("NodesSegmentsTemplate");
        MainBottomSurfaceElement = MainBottomNetworkTab.Q<VisualElement>("SurfaceTemplate");

        MainBottomNodeSegmentsImportNodesButtom =
            MainBottomNodesSegmentElement.Q<Button>("ImportNodesCsvButton");
        MainBottomNodesSegmentsImportSegmentsButtom =
            MainBottomNodesSegmentElement.Q<Button>("ImportSegmentsCsvButton");
        MainBottomNetworkExportNodesButtom =
            MainBottomNodesSegmentElement.Q<Button>("ExportNodesCsvButton");
        MainBottomNetworkExportSegmentsButtom =
            MainBottomNodesSegmentElement.Q<Button>("ExportSegmentsCsvButton");

        MainBottomSurfaceImportSurfaceButton =
            MainBottomSurfaceElement.Q<Button>("ImportSurfaceDxfButton");
        MainBottomNetworkSurfaceSectionRemoveSurfaceButton =
            MainBottomSurfaceElement.Q<Button>("RemoveSurfaceDxfButton");
        MainBottomSurfaceSortSurfaceButton =
            MainBottomSurfaceElement.Q<Button>("SortSurfaceDxfButton");

        // Scoped to the surface template, so this is not the truck section's ListViewContainer
        // even though the name is the same.
        MainBottomSurfaceSectionList =
            MainBottomSurfaceElement.Q<VisualElement>("ListViewContainer");

        SurfaceElements = new List<SurfaceDataClass>();
        surfaceHelper = new SurfaceTable(this);
        surfaceHelper.InitialiseSurfacePanel(MainBottomSurfaceSectionList);

        // The exit, maximise and minimise buttons are looked up in the left area, not the root.
        MaionExitButton = MainLeftElement.Q<Button>("ExitApplicationButton");
        MainMaximiseButton = MainLeftElement.Q<Button>("MaximiseApplicationButton");
        MainMinimiseButton = MainLeftElement.Q<Button>("MinimiseApplicationButton");

        // A progress entry titled Welcome! is created and immediately reported at 100 with the
        // Success type.
        var helper = GetProgressHelper("Welcome!", ALMACore.Core.DataTypes.ALMAProgressType.Information);
        helper.Report(100, ALMACore.Core.DataTypes.ALMAProgressType.Success);


        // Create all right properties panels
        MainRightNodeSegmentPropertiesView =
            MainRightElement.Q<VisualElement>("NodeSegmentInfo");

        // NodeInfo and SegmentInfo both sit under NodeSegmentInfo. MainRightInfoPanel is later
        // queried by that same name, so it refers to the same element as
        // MainRightNodeSegmentPropertiesView.
        MainRightNodePropertiesPanel = MainRightNodeSegmentPropertiesView.Q<VisualElement>("NodeInfo");

        MainRightSegmentPropertiesPanel =
            MainRightNodeSegmentPropertiesView.Q<VisualElement>("SegmentInfo");

        // Create all flag-based panels
        MainRightFlagsPanel = MainRightElement.Q<VisualElement>("Flags");

        // Create all segment visibility panels
        MainRightSegmentsVisibilityPanel = MainRightElement.Q<VisualElement>("SegmentVisibility");

        // Create all surface visibility panels
        MainRightSurfaceVisibilityPanel = MainRightElement.Q<VisualElement>("SurfaceVisibility");

        // Create all node segment properties panels
        MainRightInfoPanel = MainRightElement.Q<VisualElement>("NodeSegmentInfo");


        // Right side viewport toggles
        MainRightPropertiesToggle = MainRightElement.Q<Toggle>("PropertiesToggle");
        MainRightFlagsToggle = MainRightElement.Q<Toggle>("FlagsToggle");
        MainRightSegmentVisibilityToggle = MainRightElement.Q<Toggle>("SegmentVisibilityToggle");
        MainRightSurfaceVisibilityToggle = MainRightElement.Q<Toggle>("SurfaceVisibilityToggle");
        // The camera and engine toggles pair with the CameraProperties and EngineProperties panels
        // found earlier.
        MainRightCameraPropertiesToggle = MainRightElement.Q<Toggle>("CameraToggle");
        MainRightEnginePropertiesToggle = MainRightElement.Q<Toggle>("EngineToggle");

        // Segment visibility toggles container
        VisualElement MainRightSegmentVisibilityScrollViewContainer =
            MainRightSegmentsVisibilityPanel.Q<VisualElement>("TreeViewContainer");

        SegmentVisibilityElement = new List<SegmentTreeClass>();
        segmentVisibilityTreeViewHelper = new SegmentTreeView(this);
        // The segment and surface visibility panels each have a child named TreeViewContainer.
        // Each query is scoped to its own panel, and the containers are kept only in local
        // variables passed to their tree view helpers.
        segmentVisibilityTreeViewHelper.InitialiseSegmentTreePanel(MainRightSegmentVisibilityScrollViewContainer);

        // Surface visibility toggles container
        VisualElement MainRightSurfaceVisibilityScrollViewContainer =
            MainRightSurfaceVisibilityPanel.Q<VisualElement>("TreeViewContainer");

        SurfaceVisibilityElement = new List<SurfaceTreeClass>();
        surfaceVisibilityTreeViewHelper = new SurfaceTreeView(this);
        surfaceVisibilityTreeViewHelper.InitialiseSurfaceTreePanel(MainRightSurfaceVisibilityScrollViewContainer);

        FlagsElements = new List<FlagsDataClass>();
        flagsHelper = new FlagsTable(this);
        // The flags table is initialised on the whole Flags panel rather than on a list container
        // inside it.
        flagsHelper.InitialiseFlagsPanel(MainRightFlagsPanel);

        // Main middle elements
        MainMiddleToolsPanel = MainMiddleElement.Q<VisualElement>("ToolsPanel");
        ToolsSelectToggle = MainMiddleToolsPanel.Q<Toggle>("ToolsSelectToggle");
        ToolsSelectZoomInToggle = MainMiddleToolsPanel.Q<Toggle>("ToolsSelectZoomInToggle");
        ToolsSelectZoomOutToggle = MainMiddleToolsPanel.Q<Toggle>("ToolsSelectZoomOutToggle");
        ToolsSelectRotateToggle = MainMiddleToolsPanel.Q<Toggle>("ToolsSelectRotateToggle");
        ToolsSelectPanToggle = MainMiddleToolsPanel.Q<Toggle>("ToolsSelectPanToggle");
        // Undo and redo are buttons inside their own sub-panel, while the other tools are toggles
        // directly under ToolsPanel.
        ToolsUndoRedoPanel = MainMiddleToolsPanel.Q<VisualElement>("ToolsUndoRedoPanel");
        ToolsUndoButton = ToolsUndoRedoPanel.Q<Button>("ToolsUndoButton");
        ToolsRedoButton = ToolsUndoRedoPanel.Q<Button>("ToolsRedoButton");
        ToolsDrawToggle = MainMiddleToolsPanel.Q<Toggle>("ToolsDrawToggle");
        ToolsDrawConnectToggle = MainMiddleToolsPanel.Q<Toggle>("ToolsDrawConnectToggle");
        ToolsDrawSurfaceToggle = MainMiddleToolsPanel.Q<Toggle>("ToolsDrawSurfaceToggle");
        ToolsDrawZToggle = MainMiddleToolsPanel.Q<Toggle>("ToolsDrawZToggle");
        ToolsDeleteToggle = MainMiddleToolsPanel.Q<Toggle>("ToolsDeleteToggle");

        // Resources.Load takes a path relative to a Resources folder, without the file extension,
        // and returns null if no asset of that type exists there.
        pointContextMenu =
            SetupContextMenu(Resources.Load<VisualTreeAsset>($"UI/Main/MainMiddle/ContextMenus/PointContext"));
        ctxPromoteToBenchExit =
            pointContextMenu.Q<Button>("PromoteToBenchexit");
        ctxPromoteToStockpile =
            pointContextMenu.Q<Button>("PromoteToStockpile");
        ctxPromoteToCrusher =
            pointContextMenu.Q<Button>("PromoteToCrusher");
        ctxPointDelete = pointContextMenu.Q<Button>("DeleteButton");
        // The point menu and the location menu both contain a LocationNameField. Each query starts
        // from its own menu, so the two fields are separate elements.
        ctxNodeLabel = pointContextMenu.Q<TextField>("LocationNameField");

        segmentContextMenu =
            SetupContextMenu(Resources.Load<VisualTreeAsset>($"UI/Main/MainMiddle/ContextMenus/SegmentContext"));
        ctxSegmentNameLabel = segmentContextMenu.Q<TextField>("CtxNameTextField");
        ctxSegmentGroupNameLabel = segmentContextMenu.Q<TextField>("CtxGroupNameTextField");
        ctxSegmentNameOKBtn = segmentContextMenu.Q<Button>("NameOKButton");
        ctxSegmentGroupNameOkBtn = segmentContextMenu.Q<Button>("GroupNameOKButton");
        // Each editable segment value (name, group name, rolling resistance) comes as a text field
        // paired with its own OK button.
        ctxSegmentRRLabel = segmentContextMenu.Q<TextField>("CtxRollingResistanceTextField");
        ctxSegmentRROKBtn = segmentContextMenu.Q<Button>("RollingResistanceOKButton");
        ctxSegmentTrolleyToggle = segmentContextMenu.Q<Toggle>("TrolleyToggle");
        ctxSegmentDeleteBtn = segmentContextMenu.Q<Button>("DeleteButton");
        ctxSegmentFlagContainer = segmentContextMenu.Q<VisualElement>("FlagListContainer");

        locationContextMenu =
            SetupContextMenu(Resources.Load<VisualTreeAsset>($"UI/Main/MainMiddle/ContextMenus/LocationContext"));
        ctxLocationNameLabel = locationContextMenu.Q<TextField>("LocationNameField");
        ctxLocationNameOKButton = locationContextMenu.Q<Button>("OkButton");
        // In the location menu, bench exit, stockpile and crusher are Toggles, while the point
        // menu offers them as Promote buttons.
        ctxLocationBenchExitBtn = locationContextMenu.Q<Toggle>("BenchExitToggle");
        ctxLocationStockpileBtn = locationContextMenu.Q<Toggle>("StockpileToggle");
        ctxLocationCrusherBtn = locationContextMenu.Q<Toggle>("CrusherToggle");
        ctxLocationDeleteBtn = locationContextMenu.Q<Button>("DeleteButton");


        // No controls are looked up in the surface context menu here; only the menu itself is
        // kept.
        worldContextMenu =
            SetupContextMenu(Resources.Load<VisualTreeAsset>($"UI/Main/MainMiddle/ContextMenus/SurfaceContext"));

        // setup the colour wheel
        MainRightCameraPropertiesColourPicker = root.Q<VisualElement>("ColorWheelPanel");

        // The target-typed new builds the field's declared type from the camera properties panel
        // and the colour wheel. The colour wheel is searched from root, not from the right area.
        MainRightCameraPropertiesHelper = new(MainRightCameraPropertiesPanel, MainRightCameraPropertiesColourPicker);

        // setup the node and segment properties panels
        almaManager.RegisterNodeProperties(MainRightNodePropertiesPanel);
        // almaManager is not assigned here, so it must already be set before this method runs.
        almaManager.RegisterSegmentProperties(MainRightSegmentPropertiesPanel);

        InitialiseHandshakeTimer();
        // isInitialized is set only after every earlier step, including starting the handshake
        // timer, has run without throwing.
        isInitialized = true;
    }
}
