using ALMACore.Core.DataTypes;
using ALMACore.UiHelper;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UIElements;
using Debug = UnityEngine.Debug;
using Logger = ALMACore.UiHelper.Logger;

/// <summary>
/// Singleton utility for displaying modal wizards in any page.
/// Provides a shared overlay layer at (0,0) that blocks interaction behind it.
/// </summary>
public static class AlmaModalWizardManager
{
    /// <summary>
    /// Keyed by the Resources path each wizard returns from GetWizardTemplatePath; null until
    /// LoadWizardTemplates or ClearWizardTemplates runs, so ShowWizard before either throws on the
    /// ContainsKey check.
    /// </summary>
    public static Dictionary<string, VisualTreeAsset> WizardDictionary;

    // === Shared Modal Overlay ===
    private static VisualElement overlay;
    /// <summary>
    /// Non-null exactly while a wizard is shown; IsWizardOpen reads this, so it must be cleared on
    /// every close path.
    /// </summary>
    private static IWizard CurrentWizard = null;
    private const string WizardContentContainerName = "WizardContainer";
    /// <summary>
    /// Loaded once with the class; if the asset is missing this stays null and the overlay is never
    /// created.
    /// </summary>
    private static VisualTreeAsset overlayTemplate =
        Resources.Load<VisualTreeAsset>("UI/Wizards/WizardOverlay");

    /// <summary>
    /// Define the wizard paths
    /// </summary>
    private static string[] GetWizardTemplates() =>
        new [] {
            WarningDialogWizard.template,
            ConfirmDialogWizard.template,
            ImportLicenseWizard.template,
            ProjectFileWizard.template,
            CsvImportWizard.template,
            ImportNodesWizard.template,
            ImportSegmentsWizard.template,
            TruckCreationWizard.template,
            SurfaceImportWizard.template,
            ValidatingLicenseWizard.template
        };

    /// <summary>
    /// Preload visual tree assets
    /// </summary>
    public static void LoadWizardTemplates()
    {
        // Clearing first lets this run more than once, since Add throws on a duplicate key.
        ClearWizardTemplates();

        foreach (var templatePath in GetWizardTemplates())
        {
            // A missing asset is stored as null rather than skipped, so ShowWizard reports it as a
            // failed load instead of "not preloaded".
            var visualTree = Resources.Load<VisualTreeAsset>(templatePath);
            // Two wizards sharing one template path would throw here.
            WizardDictionary.Add(templatePath, visualTree);
        }
    }

    /// <summary>
    /// Clear the <WizardPath, WizardVisualAsset> dictionary
    /// </summary>
    public static void ClearWizardTemplates()
    {
        if (WizardDictionary == null)
        {
            WizardDictionary = new Dictionary<string, VisualTreeAsset>();
        }

        WizardDictionary.Clear();
    }


    /// <summary>
    /// Opens a wizard in a modal overlay.
    /// </summary>
    /// <param name="wizard">Wizard to show</param>
    /// <param name="panelWidth">Default width (in pixels)</param>
    /// <param name="panelHeight">Default height (in pixels)</param>
    /// <param name="obj">Optional data to pass to the wizard</param>
    public static void ShowWizard( IWizard wizard, object obj, ALMAProgressHelper progress, Logger log, int panelWidth = 800, int panelHeight = 500)
    {
        // Hide the page Canvas 
        Canvas ChartCanvas = GameObject.Find("ChartCanvas")?.GetComponent<Canvas>();
        // Order 0 here and 1 on close moves the chart canvas below and back above the UI Toolkit
        // overlay, so the chart does not draw over the wizard.
        if (ChartCanvas != null)
        {
            ChartCanvas.overrideSorting = true;
            ChartCanvas.sortingOrder = 0;
        }
        else
        {
            Debug.LogWarning("Canvas 'ChartCanvas' not found in scene.");
        }

        // Add the overlay to the page
        var root = GetRoot();
        // Without the "FullExcludingStatus" element there is nowhere to host the overlay, so the
        // wizard is silently not shown and the chart canvas goes back up.
        if (root == null)
        {
            CloseWizard();
            return;
        }

        // Attach overlay to root document if not present
        if (overlay == null || root.Contains(overlay) == false)
        {
            // A fresh overlay is cloned whenever the old one was detached from the root, for
            // instance after the UIDocument was rebuilt.
            if (overlayTemplate != null)
            {
                overlay = overlayTemplate.CloneTree();
                // The overlay is named after the first wizard that created it and keeps that name
                // for later wizards.
                overlay.name = wizard.GetName();

                // Stretch across the page
                overlay.style.position = Position.Absolute;
                // Pinning all four edges to 0 with absolute position stretches the overlay over
                // the whole host element.
                overlay.style.top = 0;
                overlay.style.left = 0;
                overlay.style.right = 0;
                overlay.style.bottom = 0;

                // background behind the wizard
                overlay.style.backgroundColor = new StyleColor(new Color(0, 0, 0, 0.3f)); // default backgound is translucent

                // Capture the mouse so the page behind is blocked
                overlay.pickingMode = PickingMode.Position;

                // Hide by default
                overlay.style.display = DisplayStyle.None;

                // Added hidden; ShowModalOverlay makes it visible only after the template checks
                // pass.
                root.Add(overlay);
            }
            else
            {
                // Without the overlay template no wizard can be shown.
                Debug.LogError($"WizardSpawner<{wizard.GetName()}>: the overlay template was not loaded from Resources.");
                CloseWizard();
                return;
            }
        }

        // If a wizard is open then close it down
        if (IsWizardOpen)
        {
            // Passing false keeps the chart canvas lowered, because a new wizard is about to open.
            CloseWizard(false);
        }

        // Check the template dictionary
        if (!WizardDictionary.ContainsKey(wizard.GetWizardTemplatePath()))
        {
            Debug.LogError($"Wizard Template<{wizard.GetName()}> {wizard.GetWizardTemplatePath()}.uxml was not preloaded from Resources.");
            // The overlay stays hidden and the chart canvas goes back up.
            CloseWizard();
            return;
        }

        // Load the visual tree asset
        var visualTree = WizardDictionary[wizard.GetWizardTemplatePath()];
        if (visualTree == null)
        {
            Debug.LogError($"WizardSpawner<{wizard.GetName()}>: Could not load {wizard.GetWizardTemplatePath()}.uxml from Resources.");
            CloseWizard();
            return;
        }

        // Assigne current wizard
        CurrentWizard = wizard;

        // The overlay is shown before the panel is built so the page stays blocked while
        // Initialize runs.
        ShowModalOverlay();
        var wizardPanel = SetupWizardPanel(visualTree, panelWidth, panelHeight);

        // The overlay template must contain an element named "WizardContainer"; otherwise Q
        // returns null and Add throws.
        overlay.Q<VisualElement>(WizardContentContainerName).Add(wizardPanel);

        // Initialize runs after the panel is attached, so queries on the panel already resolve
        // inside the live tree.
        CurrentWizard.Initialize(wizardPanel, obj, progress, log);

        Debug.Log($"WizardSpawner<{CurrentWizard.GetName()}>: Wizard panel opened successfully.");
    }

    /// <summary>
    /// Close the wizard panel, and remove the modal overlay block from the page
    /// Also clears the contents for the next wizard to be shown
    /// </summary>
    public static void CloseWizard(bool showCanvas = true)
    {
        if (overlay != null)
        {
            // Hide overlay
            var container = overlay.Q<VisualElement>(WizardContentContainerName);
            if (container != null)
            {
                // Clearing removes the old panel so the next wizard starts with an empty
                // container.
                container.Clear();
            }

            overlay.style.display = DisplayStyle.None;

            if (CurrentWizard != null)
            {
                Debug.Log($"WizardSpawner<{CurrentWizard.GetName()}>: Wizard panel closed.");
            }
        }

        // Release reference
        CurrentWizard = null;


        // Callers that open another wizard right away pass false, so the chart does not flash
        // above the overlay.
        if (showCanvas)
        {
            // Show the page Canvas 
            Canvas ChartCanvas = GameObject.Find("ChartCanvas")?.GetComponent<Canvas>();
            if (ChartCanvas != null)
            {
                ChartCanvas.overrideSorting = true;
                ChartCanvas.sortingOrder = 1;
            }
            else
            {
                Debug.LogWarning("Canvas 'ChartCanvas' not found in scene.");
            }
        }
    }

    /// <summary>
    /// Checks is the modal wizard modal block overlay is up
    /// </summary>
    public static bool IsWizardOpen => CurrentWizard != null;

    /// <summary>
    /// Make the modal block visible
    /// </summary>
    private static void ShowModalOverlay()
    {
        // Enable overlay visibility
        overlay.style.display = DisplayStyle.Flex;
    }

    /// <summary>
    /// Activate the custom wizard panel on top of that 
    /// </summary>
    private static VisualElement SetupWizardPanel(VisualTreeAsset visualTree, int panelWidth, int panelHeight)
    {
        // Each open instantiates a new tree, so no state carries over from an earlier wizard.
        var wizardPanel = visualTree.Instantiate();

        // Widths are in pixels; the licence blocker passes 400 - 176 = 224 for both sides.
        wizardPanel.style.width = panelWidth;
        wizardPanel.style.height = panelHeight;
        return wizardPanel;
    }

    /// <summary>
    /// Gets the main visual element in the menu dashboards.
    /// Used in Project->New/Load etc and page frames
    /// </summary>
    private static VisualElement GetRoot()
    {
        // get the staging element to place the panel upon

        var doc = GameObject.FindAnyObjectByType<UIDocument>();
        if (doc == null)
        {
            return null;
        }

        var root = doc.rootVisualElement;

        if (root == null)
        {
            return null;
        }

        // return the full element excluding the status bar
        return root.Q<VisualElement>("FullExcludingStatus");
    }
}

/// <summary>
/// A helper class that wraps the ModalWizardManager
/// </summary>
public static class AlmaModelWizardSpawnerHelper
{
    /// <summary>
    /// Shows the import csv wizard
    /// </summary>
    public static void ShowImportMinePlanWizard(string selectedFile, ALMAProgressHelper progress, Logger log)
    {
        // The tuple (file, type) must match the cast inside CsvImportWizard.Initialize exactly, or
        // that cast throws.
        AlmaModalWizardManager.ShowWizard(new CsvImportWizard(), (selectedFile, CsvImportTable.CsvImportType.MineplanCsv), progress, log, 700, 750);
    }

    public static void ShowImportSegmentsWizard(string selectedFile, ALMAProgressHelper progress, Logger log)
    {
        AlmaModalWizardManager.ShowWizard(new CsvImportWizard(), (selectedFile, CsvImportTable.CsvImportType.SegmentsCsv), progress, log, 700, 750);
    }

    public static void ShowImportNodesWizard(string selectedFile, ALMAProgressHelper progress, Logger log)
    {
        AlmaModalWizardManager.ShowWizard(new CsvImportWizard(), (selectedFile, CsvImportTable.CsvImportType.NodesCsv), progress, log, 500, 700);
    }  
    
    /// <summary>
    /// This overload without a file opens a different wizard from the overload that takes a file.
    /// </summary>
    public static void ShowImportNodesWizard(ALMAProgressHelper progress, Logger log)
    {
        AlmaModalWizardManager.ShowWizard(new ImportNodesWizard(), null, progress, log, 800, 500);
    }

    /// <summary>
    /// Show the transition network wizard dialog
    /// </summary>
    public static void ShowImportSegmentsWizard(ALMAProgressHelper progress, Logger log)
    {
        AlmaModalWizardManager.ShowWizard(new ImportSegmentsWizard(), null, progress, log, 800, 500);
    }

    /// <summary>
    /// Shows the truck creation wizard
    /// </summary>
    /// <param name="truck"></param>
    public static void ShowTruckCreationWizard(ALMACore.Equipment.Truck truck, ALMAProgressHelper progress, Logger log)
    {
        AlmaModalWizardManager.ShowWizard(new TruckCreationWizard(), truck, progress, log, 700, 800);
    }

    /// <summary>
    /// Shows the project file wizard
    /// </summary>
    public static void ShowProjectFileWizard(ALMACore.IO.ALMAProject project, ALMAProgressHelper progress, Logger log)
    {
        AlmaModalWizardManager.ShowWizard(new ProjectFileWizard(), project, progress, log, 300, 360);
    }

    /// <summary>
    /// Shows the surface import wizard
    /// </summary>
    public static void ShowImportSurfaceWizard(string[] selectedFiles, ALMAProgressHelper progress, Logger log)
    {
        AlmaModalWizardManager.ShowWizard(new SurfaceImportWizard(), selectedFiles, progress, log, 900, 600);
    }
    public static void ShowConfirmDialog(ConfirmDialog dialog, Vector2 bottomLeft, Logger log)
    {
        // No progress helper is passed, so the confirm wizard gets null for progress.
        AlmaModalWizardManager.ShowWizard(new ConfirmDialogWizard(), dialog, null, log, 180, 250);
    }

    public static void ShowImportLicenseWizard(ALMAProgressHelper progress, Logger log)
    {
        AlmaModalWizardManager.ShowWizard(new ImportLicenseWizard(), null, progress, log, 230, 300);
    }

    public static void ShowLicenceValidationBlocker(ALMAProgressHelper progress, Logger log)
    {
        // 400 - 176 gives a 224 by 224 pixel panel.
        AlmaModalWizardManager.ShowWizard(new ValidatingLicenseWizard(), null, progress, log, 400 - 176, 400 - 176);
    }

    /// <summary>
    /// Shows the default / ok confirmation. 
    /// Dialogs are defined using Resources/UI/Wizards/WarningDialog.uxml
    /// </summary>
    public static void ShowWarningDialog(WarningDialog dialog, ALMAProgressHelper progress, Logger log)
    {
        AlmaModalWizardManager.ShowWizard(new WarningDialogWizard(), dialog, progress, log, 200, 240);
    }
}
