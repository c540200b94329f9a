/*
 * Holds the main window's UI Toolkit element references, per-table data lists and pending-refresh
 * flags, and the lifecycle wiring for a Unity MonoBehaviour split across partial files. Awake runs
 * the first-time initialisers, hands either the first command-line argument ending in ".almasim"
 * or null to the manager's SetMain, and renames the native window through Win32 calls. OnEnable
 * and OnDisable pair up: one registers UI callbacks, hotkey handlers on the generated input
 * asset's UI map and the manager's delete and refresh handlers, the other removes them in the same
 * groups and disables input. The manager is never stored; every use fetches it from ALMAInstance.
 */
using ALMACore.Core;
using ALMACore.Core.DataTypes;
using ALMACore.Core.DataTypes.Mineplan;
using ALMACore.Core.DataTypes.Simulation;
using ALMACore.Core.DataTypes.Surface;
using ALMACore.Core.DataTypes.Truck;
using SelviNix;
using ALMAUnityScripts;
using NORBEVIA.ALMA.GeometryManager;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI; // UI Graphics Canvas
using UnityEngine.UIElements;
using XCharts.Runtime;
using static ALMACore.Core.DataTypes.ConsoleData;
using static MainUI;
using static RenderTextureHandler;
using Application = UnityEngine.Application;
using Button = UnityEngine.UIElements.Button;
using Label = UnityEngine.UIElements.Label;
using Toggle = UnityEngine.UIElements.Toggle;

public partial class MainUI : MonoBehaviour
{
    /// <summary>
    /// Win32 imports from user32, so these calls only resolve on Windows; CharSet.Unicode marshals
    /// strings as UTF-16 for the wide-character entry points.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "FindWindow", CharSet = CharSet.Unicode)]
    private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

    [DllImport("user32.dll", EntryPoint = "SetWindowText", CharSet = CharSet.Unicode)]
    private static extern bool SetWindowText(IntPtr hwnd, string lpString);

    [DllImport("user32.dll", EntryPoint = "ShowWindow")]
    private static extern bool ShowWindow(IntPtr hwnd, int nCmdShow);

    /// <summary>
    /// Finds a top-level window whose title equals Application.productName (a null class name
    /// matches any class) and retitles it. After one call with a different title, later calls
    /// search for productName again, find no handle and log the warning.
    /// </summary>
    public void SetWindowTitle(string title)
    {
        IntPtr hWnd = FindWindow(null, Application.productName);
        if (hWnd != IntPtr.Zero)
        {
            SetWindowText(hWnd, title);
        }
        else
        {
            Debug.LogWarning("Window handle not found!");
        }
    }

    /// <summary>
    /// Not cached: each read calls ALMAInstance.GetInstance, so OnEnable, OnDisable and Awake each
    /// see whatever the singleton returns at that moment, possibly null.
    /// </summary>
    private ALMAManagerV2 almaManager { get { return ALMAInstance.GetInstance(); } }
    /// <summary>
    /// Optional object that EnableAlmaSimLogo toggles and every OnEnable activates; both places
    /// check it for null first.
    /// </summary>
    public GameObject almaSim;

    /// <summary>
    /// Public access to the same per-call lookup as almaManager.
    /// </summary>
    public ALMAManagerV2 GetAlmaManager()
    {
        return almaManager;
    }

    public UIDocument MainUIDocument;

    [Header("Camera!!!!!")]
    private Camera AssignedCamera;
    /// <summary>
    /// Both left-panel state flags start true.
    /// </summary>
    private bool collapsedMainLeft = true;
    private bool shrinkedMainLeft = true;
    private VisualElement pointContextMenu;
    private Button ctxPromoteToBenchExit;
    private Button ctxPromoteToStockpile;
    private Button ctxPromoteToCrusher;
    private Button ctxPointDelete;
    private TextField ctxNodeLabel;

    private VisualElement segmentContextMenu;
    private TextField ctxSegmentNameLabel;
    private TextField ctxSegmentGroupNameLabel;
    private Button ctxSegmentNameOKBtn;
    private Button ctxSegmentGroupNameOkBtn;
    private TextField ctxSegmentRRLabel;
    private Button ctxSegmentRROKBtn;
    private Toggle ctxSegmentTrolleyToggle;
    private Button ctxSegmentDeleteBtn;
    private VisualElement ctxSegmentFlagContainer;

    private VisualElement locationContextMenu;
    private TextField ctxLocationNameLabel;
    private Button ctxLocationNameOKButton;
    private Toggle ctxLocationBenchExitBtn;
    private Toggle ctxLocationStockpileBtn;
    private Toggle ctxLocationCrusherBtn;
    private Button ctxLocationDeleteBtn;

    private VisualElement worldContextMenu;

    private VisualElement MainRightCameraPropertiesColourPicker;

    [Header("Reusable Dependencies - External Components")]
    [SerializeField]
    private CameraRigController CameraController;

    private CameraPropertiesPanelCreator MainRightCameraPropertiesHelper;

    private VisualElement root;
    private Transform gridTransform;
    private Transform CameraTransformToFollow;
    private GameObject lastHoveredGizmoObject;
    private Camera gizmoCamera;
    private int gizmoLayer;

    /// <summary>
    /// Readable by other classes but assigned only inside MainUI.
    /// </summary>
    public RenderTexture GizmoRenderTexture { get; private set; }


    /// <summary>
    /// One set per mouse button index 0, 1 and 2: whether a drag may start, whether one is running,
    /// the press position and the last position seen during the drag.
    /// </summary>
    private bool isInitialized;
    private bool isMainMiddleMouse0Dragging;
    private bool isMainMiddleMouse1Dragging;
    private bool isMainMiddleMouse2Dragging;
    private bool canMainMiddleMouse0Drag;
    private bool canMainMiddleMouse1Drag;
    private bool canMainMiddleMouse2Drag;
    private Vector2 initialMouse0Position;
    private Vector2 lastMouse0PositionDuringDrag;
    private Vector2 initialMouse1Position;
    private Vector2 lastMouse1PositionDuringDrag;
    private Vector2 initialMouse2Position;
    private Vector2 lastMouse2PositionDuringDrag;


    /// <summary>
    /// Static, so its value is shared by every MainUI instance and readable without a reference to
    /// one.
    /// </summary>
    public static bool showContextMenu = false;
    private ContextMenuWorldSelectType currentContext;

    private bool mainMiddleCanShowSelection = false;
    private bool mainMiddleShowSelectionWindow = false;
    private bool cursorInsideGizmo = false;

    private VisualElement Tooltip;
    private Label TooltipLabel;

    private bool TooltipShowToolTip = false;
    private bool TooltipQueueShowToolTip = false;
    private float TooltipTimeSet = 0f;
    /// <summary>
    /// Tooltip delay in seconds.
    /// </summary>
    private const float TooltipTimeSetTimeTipDelay = 0.5f; // half a second delay
    private Vector2 TooltipDesiredPosition;

    // Some Main Elements
    private VisualElement MainLeftElement;
    private VisualElement MainLeftEmptySpace;

    private VisualElement MainBottomElement;
    private TabView MainBottomTabView;
    private VisualElement MainBottomTabViewHeader;
    private VisualElement MainBottomEquipmentTab;

    // Main Bottom Equipment Tab
    private VisualElement MainBottomEquipmentTruckSection;
    private Button MainBottomEquipmentTruckSectionAddTruckButton;

    private VisualElement MainBottomAnalyticsTab;
    private VisualElement MainBottomAnalyticsChartContainer;

    // Main Left Bottom Resize
    private VisualElement MainBottomResizer;

    private VisualElement MainMiddleElement;
    private VisualElement MainRightElement;

    private bool mainBottomResizerDragging;

    // Main Right Resize
    private VisualElement MainRightResizer;
    private bool mainRightResizerDragging;


    // Main Left buttons
    private Button collapseMainLeftButton;
    private Button shrinkMainLeftButton;

    // MainLeft Panel Children
    private VisualElement MainLeftChildrenElementDigitalPanel;
    private VisualElement MainLeftChildrenElementTCOPanel;
    private VisualElement MainLeftChildrenElementMinePlanPanel;
    private VisualElement MainLeftChildrenElementHomePanel;
    private VisualElement MainLeftChildrenElementSimulatorPanel;

    // MainLeft Panel ParentToggles
    private Toggle MainLeftParentHomeToggle;
    private Toggle MainLeftParentSimulatorToggle;
    private Toggle MainLeftParentMineplanToggle;
    private Toggle MainLeftParentTcoToggle;
    private Toggle MainLeftParentDigitaltwinToggle;

    private VisualElement MainBottomConsoleTab;
    private VisualElement MainBottomConsoleConsole;

    public XChartsController chartController;

    private Canvas chartCanvas;
    private bool resizeXChartsPending = false;

    private Button MainLeftHomeFileButton;
    private VisualElement MainRightCameraPropertiesPanel;
    private float lastMouse2ClickTime = 0;
    /// <summary>
    /// Set true at the end of OnEnable and false in OnDisable.
    /// </summary>
    private bool resetHandshakeTimer = false;

    private UiProgressBarStatus uiProgressObject;
    /// <summary>
    /// System.Progress&lt;T&gt; posts reports to the SynchronizationContext captured when it is
    /// constructed, if there is one.
    /// </summary>
    private Progress<AMLAProgressInfo> uiProgress;
    private ALMACore.UiHelper.Logger uiLogger;
    private VisualElement MainBottomStatusPanel;

    private VisualElement MainBottomEquipmentTruckSectionList;

    /// <summary>
    /// Each data list from here on is paired with its table helper and two pending flags, refresh
    /// and rebuild; simulations carry a third flag for their drop-down.
    /// </summary>
    public List<MinePlanDataClass> MinePlanElements;
    public MinePlanResultsTable MinePlanHelper;
    private bool pendingMinePlanListRefresh;
    private bool pendingMinePlanListRebuild;

    public List<SimulationDataClass> SimulationElements;
    public SimulationResultsTable simulationHelper;
    private bool pendingSimulationDropDownListRefresh;
    private bool pendingSimulationListRefresh;
    private bool pendingSimulationListRebuild;

    public List<FlagsDataClass> FlagsElements;
    public FlagsTable flagsHelper;
    private bool pendingFlagsListRefresh;
    private bool pendingFlagsListRebuild;

    public List<SurfaceTreeClass> SurfaceVisibilityElement;
    public SurfaceTreeView surfaceVisibilityTreeViewHelper;
    private bool pendingSurfaceVisibilityListRefresh;
    private bool pendingSurfaceVisibilityListRebuild;

    public List<SegmentTreeClass> SegmentVisibilityElement;
    public SegmentTreeView segmentVisibilityTreeViewHelper;
    private bool pendingSegmentsVisibilityListRefresh;
    private bool pendingSegmentsVisibilityListRebuild;

    public UnityEngine.UIElements.VisualElement MainBottomSurfaceSectionList { get; private set; }
    public List<SurfaceDataClass> SurfaceElements;
    public SurfaceTable surfaceHelper;
    private bool pendingSurfaceListRefresh;
    private bool pendingSurfaceListRebuild;

    public List<TruckDataClass> TruckElements;
    public EquipmentTruckTable truckHelper;
    private bool pendingTruckListRefresh;
    private bool pendingTruckListRebuild;

    public List<ConsoleDataClass> ConsoleElements;
    public ConsoleTable consoleHelper;
    private bool pendingConsoleRefresh;
    private bool pendingConsoleRebuild;

    /// <summary>
    /// Assumes both undo/redo buttons are assigned and the manager lookup is non-null; otherwise
    /// this throws NullReferenceException.
    /// </summary>
    public void UpdateUndoRedoStatus()
    {
        ToolsUndoButton.SetEnabled(almaManager.CanUndo);
        ToolsRedoButton.SetEnabled(almaManager.CanRedo);
    }

    /// <summary>
    /// Does nothing when no almaSim object is assigned.
    /// </summary>
    public void EnableAlmaSimLogo(bool enable)
    {
        if (almaSim != null)
        {
            almaSim.SetActive(enable);
        }
    }

    private void OnDisable()
    {
        //========================================
        // Hotkeys
        //========================================
        map.Undo.performed -= OnUndo;

        // Removing a method group detaches the delegate added in OnEnable because delegates with
        // the same target and method compare equal; removing one that was never attached does
        // nothing.
        map.Redo.performed -= OnRedo;

        // Ctrl uses both phases: performed on press, canceled on release, so both must be removed
        // together.
        map.ControlButton.performed -= OnCtrlPressed;
        map.ControlButton.canceled -= OnCtrlReleased;

        //========================================
        // Tools
        //========================================
        if (almaManager != null)
        {
            // The manager is looked up again through ALMAInstance here; if it is null now, the
            // handlers added in OnEnable stay attached to the input asset.
            map.Delete.performed -= almaManager.OnDelete;
            map.RefreshScene.performed -= almaManager.OnRefreshScene;
        }

        // ========================================
        input.Disable();
        // The asset and its UI map are only disabled, not discarded, so the next OnEnable reuses
        // the same instance.
        map.Disable();
        // Keeps this flag false while the component is disabled.
        resetHandshakeTimer = false;

        // False is passed here, while OnEnable passes true once the UI tree exists and false when it
        // has to set it up.
        UnregisterCallbacks(false);
    }


    /// <summary>
    /// Unity calls this after Awake for an active object and again on every re-enable; the root
    /// check decides whether first-time setup is still needed.
    /// </summary>
    private void OnEnable()
    {
        // A null root means the element tree has not been set up yet, so the initialisers run here
        // before callbacks are registered with false.
        if (root == null)
        {
            SetupFirstTimeInitialisers();
            RegisterCallbacks(false);
        }
        else
        {
            // The UI tree already exists (after Awake, or when re-enabled after OnDisable), so
            // callbacks are only registered, with the flag set to true, instead of rebuilding the
            // initialisers.
            RegisterCallbacks(true);
        }

        //========================================
        // Hotkeys
        //========================================
        // One input action asset serves every enable; OnDisable only disables it.
        if (input == null)
            input = new RTSInputAction();
        // Reassigned on every enable from the current asset.
        map = input.UI;

        input.Enable();
        map.Enable();


        // Added on each enable; because OnDisable removes the same handlers, they do not pile up
        // across disable and enable cycles.
        map.Undo.performed += OnUndo;
        map.Redo.performed += OnRedo;

        map.ControlButton.performed += OnCtrlPressed;
        map.ControlButton.canceled += OnCtrlReleased;

        //========================================
        // Tools
        //========================================
        if (almaManager != null)
        {
            // If the lookup returns a different manager or null at OnDisable than here, the
            // matching removal there does not detach these handlers.
            map.Delete.performed += almaManager.OnDelete;
            map.RefreshScene.performed += almaManager.OnRefreshScene;
        }

        // Set only after input and tool handlers are wired.
        resetHandshakeTimer = true;

        // Re-activates the logo on every enable, even if EnableAlmaSimLogo(false) was called
        // earlier.
        if (almaSim != null)
        {
            almaSim.SetActive(true);
        }
    }


    /// <summary>
    /// Starts at the enum's zero value until assigned.
    /// </summary>
    private Mouse1AlternativeMode CurrentMouse1Mode;
    private RTSInputAction input;
    private RTSInputAction.UIActions map;

    //========================================
    // TOOLS VARIABLES        
    //========================================
    private VisualElement MainMiddleToolsPanel;

    private Toggle ToolsSelectToggle;
    private Toggle ToolsSelectZoomInToggle;
    private Toggle ToolsSelectZoomOutToggle;
    private Toggle ToolsSelectRotateToggle;
    private Toggle ToolsSelectPanToggle;

    private VisualElement ToolsUndoRedoPanel;
    private Button ToolsUndoButton;
    private Button ToolsRedoButton;

    private Toggle ToolsDrawToggle;
    private Toggle ToolsDrawConnectToggle;
    private Toggle ToolsDrawSurfaceToggle;
    private Toggle ToolsDrawZToggle;
    private Toggle ToolsDeleteToggle;

    // ==== SIMULATION SECTION ====
    private VisualElement MainBottomSimulationTab;

    private VisualElement MainBottomSimulationResultsElement;

    private VisualElement MainRightEnginePropertiesPanel;

    private bool MainBottomTabViewTabChanged = false;

    //========================================
    // MAIN TOP VARIABLES        
    //========================================
    private Button MaionExitButton;
    private Button MainMaximiseButton;
    private Button MainMinimiseButton;
    //========================================

    private VisualElement MainMiddleElementScenePanel;
    private VisualElement MainMiddleElementGizmoPanel;

    // ==== MINEPLAN SECTION ====
    private VisualElement MainBottomMinePlanTab;
    private VisualElement MainBottomMinePlanResultsElement;

    // ==== NODE AND UI SECTION ====
    private VisualElement MainRightNodeSegmentPropertiesView;
    private VisualElement MainRightNodePropertiesPanel;
    private VisualElement MainRightSegmentPropertiesPanel;
    private Label MainRightHeaderLabel;

    private VisualElement MainBottomNetworkTab;
    private VisualElement MainBottomNodesSegmentElement;
    private VisualElement MainBottomSurfaceElement;



    private Button MainBottomNodeSegmentsImportNodesButtom;
    private Button MainBottomNodesSegmentsImportSegmentsButtom;

    private Button MainBottomNetworkSurfaceSectionRemoveSurfaceButton;
    private Button MainBottomSurfaceSortSurfaceButton;

    private GraphicRaycaster chartCanvasRayCasterForMouse;

    private Toggle MainRightPropertiesToggle;
    private Toggle MainRightFlagsToggle;
    private Toggle MainRightSegmentVisibilityToggle;
    private Toggle MainRightSurfaceVisibilityToggle;
    private Toggle MainRightCameraPropertiesToggle;
    private Toggle MainRightEnginePropertiesToggle;



    private VisualElement MainRightFlagsPanel;
    private VisualElement MainRightSegmentsVisibilityPanel;
    private VisualElement MainRightSurfaceVisibilityPanel;
    private VisualElement MainRightInfoPanel;

    // Import Menu Bottom
    private Button MainBottomNetworkExportNodesButtom;
    private Button MainBottomNetworkExportSegmentsButtom;
    private Button MainBottomSurfaceImportSurfaceButton;

    /// <summary>
    /// Unity calls this once per instance, before the first OnEnable when the object starts active.
    /// </summary>
    void Awake()
    {
        SetupFirstTimeInitialisers();

        //Load passed sim
        var passedCommandLineArgumentArray = Environment.GetCommandLineArgs();
        bool isSimLoaded = false;

        // The first argument ending in ".almasim" wins and the loop stops; EndsWith here is
        // culture-sensitive and case-sensitive, so a name ending ".ALMASIM" is not matched. For
        // example, with arguments executable path, "a.almasim", "b.almasim", only "a.almasim" is
        // passed to SetMain.
        foreach (var arg in passedCommandLineArgumentArray)
        {
            if (arg.EndsWith(".almasim"))
            {
                isSimLoaded = true;
                almaManager.SetMain(this, arg);
                break;
            }
        }

        //Load Blank
        if (!isSimLoaded)
        {
            // A null path makes SetMain start without a loaded file; this line and the one above
            // need a non-null manager lookup or they throw NullReferenceException.
            almaManager.SetMain(this, null);
        }

        #region Setting Title
        // Catches failures of the native calls, such as the user32 library not being found off
        // Windows, and logs the message through LogError instead of letting Awake fail.
        try
        {
            // The title is "AlmaSim" followed by a space and Application.version.
            SetWindowTitle("AlmaSim " + Application.version);
        }
        catch (Exception e)
        {
            LogError(e.Message);
        }
        #endregion
    }
}
