using ALMACore.Core.DataTypes;
using ALMACore.UiHelper;
using UnityEngine;
using UnityEngine.UIElements;
using Logger = ALMACore.UiHelper.Logger;

/// <summary>
/// The Ok/Cancel style of general modal dialog
/// </summary>
public class ConfirmDialogWizard : IWizard
{
    // The template path to the wizard visual tree (under Resources)
    public static readonly string template = "UI/Wizards/ConfirmDialog";

    // The root of the wizard element
    private VisualElement root;

    private Button OkButton;
    private Button CancelButton;

    private ConfirmDialog dialog;

    // The progress bar
    private ALMAProgressHelper progress;
    private Logger log;

    /// <summary>
    /// Set up the wizard
    /// </summary>
    public void Initialize(VisualElement panelRoot, object obj, ALMAProgressHelper progress, Logger log)
    {
        this.root = panelRoot;
        // A direct cast, so anything other than a ConfirmDialog object throws here.
        this.dialog = (ConfirmDialog)obj;
        this.progress = progress;
        this.log = log;

        CacheUIReferences();
        SetupEventHandlers();
        SetupInitialState();

        Debug.Log($"ImportNodesWizard: Initialized successfully");
    }

    public string GetName() => "Confirm Wizard";

    public string GetWizardTemplatePath() => template;

    /// <summary>
    /// Gets the UI components from the uxml
    /// </summary>
    private void CacheUIReferences()
    {
        OkButton = root.Q<Button>("OkButton");
        CancelButton = root.Q<Button>("CancelButton");
    }

    /// <summary>
    /// Set up the events for interactions
    /// </summary>
    private void SetupEventHandlers()
    {
        // Removing before adding keeps one handler per button even if this runs twice on the same
        // element.
        OkButton.clicked -= OkButton_clicked;
        OkButton.clicked += OkButton_clicked;

        CancelButton.clicked -= CancelButton_clicked;
        CancelButton.clicked += CancelButton_clicked;
    }

    /// <summary>
    /// Set up the initial state
    /// </summary>
    private void SetupInitialState()
    {
        // The UXML shows Title and Message through data binding to this object.
        root.dataSource = dialog;
    }

    /// <summary>
    /// Close the wizard
    /// </summary>
    private void CancelButton_clicked()
    {
        // The wizard closes before the callback runs, so the callback may open another wizard
        // without that one being closed straight away.
        AlmaModalWizardManager.CloseWizard();
        dialog.SetResult(false);
    }

    /// <summary>
    /// Confirm the dialog
    /// </summary>
    private void OkButton_clicked() 
    {
        // Close the popup
        AlmaModalWizardManager.CloseWizard();

        // Set dialog result to true
        dialog.SetResult(true);
    }
}
