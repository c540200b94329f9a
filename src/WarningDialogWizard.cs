/*
 * Shows a WarningDialog in a modal with a single OK button. Initialize casts the passed object to
 * WarningDialog and binds it as the root's data source, so the template can display its fields. It
 * then wires OK, whose handler closes the modal and confirms the dialog.
 */
using ALMACore.Core.DataTypes;
using ALMACore.UiHelper;
using UnityEngine;
using UnityEngine.UIElements;

public class WarningDialogWizard : IWizard
{
    public static readonly string template = "UI/Wizards/WarningDialog";
    private VisualElement root;
    private Button OkButton;
    private WarningDialog WarningDialog;
    private ALMAProgressHelper progress;
    private Logger log;

    public void Initialize(VisualElement panelRoot, object obj, ALMAProgressHelper progress, Logger log)
    {
        root = panelRoot;
        // This is a direct cast, so the object must be a WarningDialog or null.
        this.WarningDialog = (WarningDialog)obj;
        this.progress = progress;
        this.log = log;

        // Initialize all interactive elements
        CacheUIReferences();
        SetupEventHandlers();
        SetupInitialState();
        Debug.Log("ImportNodesWizard: Initialized successfully");
    }

    public string GetName()
    {
        return "Warning Dialog";
    }

    public string GetWizardTemplatePath()
    {
        return template;
    }

    private void CacheUIReferences()
    {
        OkButton = root.Q<Button>("OkButton");
    }

    private void SetupEventHandlers()
    {
        // Removing before adding keeps a single OK subscription if Initialize runs again.
        OkButton.clicked -= OkButton_clicked;

        OkButton.clicked += OkButton_clicked;
    }

    private void SetupInitialState()
    {
        root.dataSource = WarningDialog;

    }

    /// <summary>
    /// OK closes the dialog, then confirms it, so the dialog's action runs.
    /// </summary>
    private void  OkButton_clicked()
    {
        AlmaModalWizardManager.CloseWizard();
        // The wizard's own logger is handed to the dialog's action.
        WarningDialog.SetResult(true, log);
    }
}
