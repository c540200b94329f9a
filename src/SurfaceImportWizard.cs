/*
 * Runs the import of one or more surface files, given as the string array passed to Initialize,
 * into a named group. A SurfaceImportTable built in SetupInitialState owns the list view, the
 * reads and the resulting surfaces. The wizard only relays the group name, starts the reads and
 * hands the surfaces to the manager. OK stays disabled until the table enables it through the
 * callback it was given, or until both reads finish.
 */
using ALMACore.Core.DataTypes;
using ALMACore.UiHelper;
using UnityEngine;
using UnityEngine.UIElements;
using SelviNix;
using ALMACore.Network;
using ALMACore.Payload;
public class SurfaceImportWizard : IWizard
{
    public static readonly string template = "UI/Main/MainBottom/NetworkTab/SurfaceEditor/SurfaceImportWizard";
    private VisualElement root;
    private string[] selectedFiles;
    private TextField GroupNameField;
    private Button OkButton;
    private Button CancelButton;
    private Button StartButton;
    private ALMAManager alma;
    private ALMAProgressHelper progressMain;
    private Logger log;

    private SurfaceImportTable surfaceImportHelper;


    public void Initialize(VisualElement panelRoot, object obj, ALMAProgressHelper progress, Logger log)
    {
        root = panelRoot;
        selectedFiles = obj as string[];
        // With no files, the method returns before any UI is cached or wired, leaving the panel
        // without handlers.
        if (selectedFiles == null || selectedFiles.Length == 0) return;
        progressMain = progress;
        this.log = log;

        // Initialize all interactive elements
        CacheUIReferences();
        SetupEventHandlers();
        SetupInitialState();
        Debug.Log("ImportNodesWizard: Initialized successfully");
    }

    public string GetName()
    {
        return "Import Surface Wizard";
    }

    public string GetWizardTemplatePath()
    {
        return template;
    }

    private void CacheUIReferences()
    {
        // Cache all UI elements
        GroupNameField = root.Q<TextField>("GroupNameField");
        OkButton = root.Q<Button>("OkButton");
        // OK starts disabled. EnableOkButton and the Start handler are the places that turn it on.
        OkButton.SetEnabled(false);
        CancelButton = root.Q<Button>("CancelButton");
        StartButton = root.Q<Button>("StartButton");
    }

    private void SetupEventHandlers()
    {
        OkButton.clicked -= OkButton_clicked;
        CancelButton.clicked -= CancelButton_clicked;
        StartButton.clicked -= StartButton_clicked;
        GroupNameField.UnregisterValueChangedCallback(GroupNameChanged);
        // Buttons
        OkButton.clicked += OkButton_clicked;
        CancelButton.clicked += CancelButton_clicked;
        StartButton.clicked += StartButton_clicked;
        GroupNameField.RegisterValueChangedCallback(GroupNameChanged);
    }

    private void GroupNameChanged(ChangeEvent<string> evt)
    {
        // Each edit of the group name is pushed to the table as it is typed.
        surfaceImportHelper.SetGroupName(evt.newValue);
    }

    private void SetupInitialState()
    {
        // Initialize UI state if needed
        var groupName = GroupNameField.text;
        // An empty field falls back to DefaultGroup as the table's initial group name.
        if (groupName.Length == 0)
        {
            groupName = "DefaultGroup";
        }
        // EnableOkButton is passed as a callback so the table can toggle OK on its own.
        surfaceImportHelper = new SurfaceImportTable(selectedFiles, groupName, EnableOkButton, progressMain);
        var panelContainer = root.Q<VisualElement>("ListViewContainer");
        surfaceImportHelper.InitialiseSurfaceImportPanel(panelContainer);
    }

    public void EnableOkButton(bool enable)
    {
        OkButton.SetEnabled(enable);
    }

    async private void StartButton_clicked()
    {
        // Start is disabled and never re-enabled here, so the reads run once. MainRead begins only
        // after InitialRead completes.
        StartButton.SetEnabled(false);
        await surfaceImportHelper.InitialRead();
        await surfaceImportHelper.MainRead();
        OkButton.SetEnabled(true);
    }

    private void CancelButton_clicked()
    {
        // The table is told to cancel before the modal closes.
        surfaceImportHelper.Cancel();
        AlmaModalWizardManager.CloseWizard();
    }

    async private void OkButton_clicked()
    {
        // Both buttons are disabled so the surfaces cannot be submitted twice while AddSurfaces
        // runs.
        StartButton.SetEnabled(false);
        OkButton.SetEnabled(false);

        Rect worldBound = root.worldBound;
        var alma = ALMAInstance.GetInstance();
        DXFTriangulation[] surfaces = surfaceImportHelper.GetSurfaces();
        // Progress is reset to 0 before the surfaces are added. The wizard closes only after
        // AddSurfaces finishes.
        progressMain?.Report(0, ALMAProgressType.Completed);
        await alma.AddSurfaces(surfaces, true, true, progressMain, log);
        AlmaModalWizardManager.CloseWizard();
    }
}
