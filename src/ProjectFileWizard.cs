/*
 * Drives the project file dialog, in which five buttons create, open, save, save-as or close the
 * current project. Initialize stores the panel, the project passed in and the shared manager
 * instance. It then caches the buttons, wires their handlers and enables them, in that order,
 * because the handlers and the enable calls need the cached references. Each action handler
 * disables the four file buttons while it runs and closes the modal wizard on success. On failure
 * or cancel it re-enables them so the user can retry.
 */
using ALMACore.Core.DataTypes;
using ALMACore.IO;
using ALMACore.UiHelper;
using SFB;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UIElements;
using static SelviNix.DxfReader;

public class ProjectFileWizard : IWizard
{
    /// <summary>
    /// The save handlers write to this project. It is null when the object passed to Initialize is
    /// not an ALMAProject.
    /// </summary>
    private ALMAProject project;
    /// <summary>
    /// Resource path of the UI template, returned by GetWizardTemplatePath.
    /// </summary>
    public static readonly string template = "UI/Views/Home/FileView";
    private VisualElement root;
    private ALMAManagerV2 alma;
    private ALMAProgressHelper progress;
    private Logger log;

    // UI References
    private Button btnNewProject;
    private Button btnOpenProject;
    private Button btnSaveProject;
    private Button btnSaveAsProject;
    private Button btnCloseProject;

    public void Initialize(VisualElement panelRoot, object obj, ALMAProgressHelper progress, Logger log)
    {
        root = panelRoot;
        project = obj as ALMAProject;
        alma = ALMAInstance.GetInstance();
        this.progress = progress;
        this.log = log;

        // Initialize all interactive elements
        CacheUIReferences();
        SetupEventHandlers();
        SetupInitialState();
        log?.Log("ImportNodesWizard: Initialized successfully", ALMAProgressType.Info);
    }

    public string GetName()
    {
        return "Project Wizard";
    }

    public string GetWizardTemplatePath()
    {
        return template;
    }

    private void CacheUIReferences()
    {
        // Cache all UI elements
        btnNewProject = root.Q<Button>("btnNewProject");
        btnOpenProject = root.Q<Button>("btnOpenProject");
        btnSaveProject = root.Q<Button>("btnSaveProject");
        btnSaveAsProject = root.Q<Button>("btnSaveAsProject");
        // The close button is looked up under the name btnClose, while the other buttons match
        // their field names.
        btnCloseProject = root.Q<Button>("btnClose");
    }

    private void SetupEventHandlers()
    {
        // Removing each handler before adding it keeps one subscription per button if Initialize
        // runs again on the same instance. Removing a handler that was never added does nothing.
        btnNewProject.clicked -= BtnNewProject_clicked;
        btnOpenProject.clicked -= BtnOpenProject_clicked;
        btnSaveProject.clicked -= BtnSaveProject_clicked;
        btnSaveAsProject.clicked -= BtnSaveAsProject_clicked;
        btnCloseProject.clicked -= BtnClose_clicked;

        // Buttons
        btnNewProject.clicked += BtnNewProject_clicked;
        btnOpenProject.clicked += BtnOpenProject_clicked;
        btnSaveProject.clicked += BtnSaveProject_clicked;
        btnSaveAsProject.clicked += BtnSaveAsProject_clicked;
        btnCloseProject.clicked += BtnClose_clicked;
    }

    /// <summary>
    /// Only the four file buttons are toggled. The close button stays enabled, so the wizard can be
    /// dismissed while an action is running.
    /// </summary>
    void EnableButtons()
    {
        btnNewProject.SetEnabled(true);
        btnOpenProject.SetEnabled(true);
        btnSaveProject.SetEnabled(true);
        btnSaveAsProject.SetEnabled(true);
    }

    void DisableButtons()
    {
        btnNewProject.SetEnabled(false);
        btnOpenProject.SetEnabled(false);
        btnSaveProject.SetEnabled(false);
        btnSaveAsProject.SetEnabled(false);
    }
    private async void BtnNewProject_clicked()
    {
        DisableButtons();
        // Null is passed in place of a loaded project, whereas the open handler passes the project
        // read from disk. The wizard closes only when the awaited call reports true.
        if (await alma?.callNewProject(null, progress))
        {
            log?.Log("New Project loaded successfully", ALMAProgressType.Completed);
            Close();
            return;
        }
        log?.Log("Error loading New Project", ALMAProgressType.Error);
        EnableButtons();
    }

    private void BtnClose_clicked()
    {
        Close();
    }

    private void BtnSaveAsProject_clicked()
    {
        DisableButtons();
        // An empty result means the panel was dismissed. The panel suggests project.almasim and
        // filters on the almasim extension.
        string path = StandaloneFileBrowser.SaveFilePanel("Select the Project (.almasim) file", "", "project.almasim", "almasim");

        if (!string.IsNullOrEmpty(path))
        {
            // The path is stored on the project before saving, so it stays set even if the write
            // fails, and a later Save reuses it.
            project.path = path;
            if (project.SaveToFile(path, null))
            {
                // On success, progress goes straight to 100 and the wizard closes. The return
                // skips re-enabling buttons that are about to disappear.
                progress?.Report(100, ALMAProgressType.Completed);
                log?.Log("Project saved successfully", ALMAProgressType.Completed);
                Close();
                return;
            }
            log?.Log("Error saving project", ALMAProgressType.Error);
            RaiseSaveError();
        }
        EnableButtons();
    }
    private void BtnSaveProject_clicked()
    {
        DisableButtons();

        // A project without a stored path falls through to Save As, which prompts for a file.
        if (project.path != null && project.path != string.Empty)
        {
            if (project.SaveToFile())
            {
                progress?.Report(100, ALMAProgressType.Completed);
                log?.Log("Project saved successfully", ALMAProgressType.Completed);
                Close();
            }
            else
            {
                log?.Log("Error saving project", ALMAProgressType.Error);
                RaiseSaveError();
            }
        }
        else
        {
            // Save As disables and re-enables the buttons itself, so this handler returns without
            // its own EnableButtons call.
            BtnSaveAsProject_clicked();
            return;
        }
        // This is reached after a failed save as well as a successful one. After a success, the
        // wizard has already been asked to close.
        EnableButtons();
    }

    private async void BtnOpenProject_clicked()
    {
        DisableButtons();
        string[] paths = StandaloneFileBrowser.OpenFilePanel("Select the Project (.almasim) file", "", "almasim", false);
        // Multiselect is off, so only the first entry matters. An empty array from a cancelled
        // panel becomes null.
        string? path = paths.Length > 0 ? paths[0] : null;

        if (path != null)
        {
            // The project held by this wizard is left unchanged.
            ALMAProject loadedProject = ALMAProject.LoadFromFile(path);
            // The && short-circuits, so the manager is called only when the file was read into a
            // project.
            if (loadedProject != null && await alma?.callNewProject(loadedProject, progress))
            {
                log?.Log("Project loaded successfully", ALMAProgressType.Completed);
                Close();
                return;
            }
            log?.Log("Error opening project", ALMAProgressType.Error);
            RaiseOpenError();
        }
        else
        {
            log?.Log("No file selected", ALMAProgressType.Error);
        }
        EnableButtons();
    }

    private void SetupInitialState()
    {
        // Initialize UI state if needed
        EnableButtons();
    }

    /// <summary>
    /// Closing goes through the shared modal manager rather than through this panel.
    /// </summary>
    private void Close()
    {
        AlmaModalWizardManager.CloseWizard();
    }

    private void RaiseSaveError()
    {
    }

    private void RaiseOpenError()
    {
    }
}
