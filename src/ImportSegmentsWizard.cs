/*
 * Runs a three-tab wizard (import, mapping, validation) that takes a segment CSV, lets the user
 * assign its header columns to fixed segment fields, checks each assignment against the file's
 * contents, and then asks ALMAManagerV2 to build a network from the file. Initialize caches the
 * template elements, wires the handlers and opens the import tab. ShowTab swaps the visible
 * content and refreshes the tab buttons. The flags importComplete and mappingComplete gate
 * navigation: choosing a new file clears both, Next on import sets the first, and Next on mapping
 * sets the second only when all five required fields validate. Mapping state lives in
 * mappingAssignments and validationState, and per-column analyses stay cached until mapping is
 * reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UIElements;
using ALMACore.Core.DataTypes;
using ALMACore.HaulNet.Optimiser;
using ALMACore.IO;
using ALMACore.UiHelper;
using SFB;

/// <summary>
/// Clean wizard for importing segment data from CSV files.
/// Implements only IWizard interface for clear separation of concerns.
/// </summary>
public partial class ImportSegmentsWizard : IWizard
{
    /// <summary>
    /// Rebuilt from the current mapping each time the validation tab starts a network build. It
    /// holds the lowercased column names for id, name and the three coordinates.
    /// </summary>
    private ALMACore.IO.SegmentMappings segmentMapping;
    /// <summary>
    /// Resource path that GetWizardTemplatePath hands out.
    /// </summary>
    public static readonly string template = "UI/Wizards/ImportSegments/ImportSegmentsManager";
    /// <summary>
    /// Receives the network returned by the manager's file import. It keeps its previous value when
    /// no manager instance exists.
    /// </summary>
    private AlmaNet haulNetwork_raw;
    /// <summary>
    /// Progress sink passed in by Initialize. It is always used through null-conditional calls, so
    /// a missing helper only silences the reports.
    /// </summary>
    private ALMACore.Core.DataTypes.ALMAProgressHelper progress;
    private ALMACore.UiHelper.Logger log;
    #region UI Element References

    // UI Elements
    private VisualElement root;

    // Tab Navigation
    private Button importBtn;
    private Button mappingBtn;
    private Button validationBtn;

    // Tab Indicators
    private Label importIcon;
    private Label mappingIcon;
    private Label validationIcon;

    // Content Areas
    private VisualElement importLabel;
    private VisualElement mappingLabel;
    private VisualElement validationLabel;

    // Content Areas
    private VisualElement importSub;
    private VisualElement mappingSub;
    private VisualElement validationSub;

    // Content Areas
    private VisualElement importBtns;
    private VisualElement mappingBtns;
    private VisualElement validationBtns;

    // Import Specific
    private Button fldSegmentsBtn;
    private Button importNextBtn, importCancelBtn;
    /// <summary>
    /// Visible until a file is chosen, then hidden so that filePreview can take its place.
    /// </summary>
    private VisualElement fileDropZone;
    private Label dropZoneIcon;
    private VisualElement filePreview;
    private Label filePreviewIcon;
    private Label filePreviewName;
    private Label filePreviewInfo;
    private Button filePreviewChangeBtn;
    private ScrollView filePreviewTable;


    #endregion

    #region State Management

    /// <summary>
    /// Path of the chosen CSV. Every file read in the wizard goes through this value, and an empty
    /// string means nothing has been chosen.
    /// </summary>
    private string selectedFilePath = string.Empty;
    /// <summary>
    /// Set by Next on the import tab and cleared whenever a new file is chosen. It unlocks the
    /// mapping tab.
    /// </summary>
    private bool importComplete = false;
    /// <summary>
    /// Set by Next on the mapping tab. It is cleared when a file is chosen, when mapping is reset,
    /// and whenever the required fields stop validating.
    /// </summary>
    private bool mappingComplete = false;
        /// <summary>
        /// Button names of the mapping slots. Order matters: the first five are passed to
        /// SegmentMappings in this order as id, name, x, y and z, and they are the same five listed
        /// in requiredFields.
        /// </summary>
        private readonly string[] dropTargets = {
            "impSeg_field_segmentId_dropZone",
            "impSeg_field_segmentName_dropZone",
            "impSeg_field_xCoordinate_dropZone",
            "impSeg_field_yCoordinate_dropZone",
            "impSeg_field_zCoordinate_dropZone",
            "impSeg_field_flagPrefix_dropZone",
            "impSeg_field_segmentType_dropZone",
            "impSeg_field_segmentFeature1_dropZone"
        };
        /// <summary>
        /// Slots that must hold a valid assignment before mapping or finishing can go ahead.
        /// Assignments to the other three slots are checked only to give them their own feedback.
        /// </summary>
        private readonly string[] requiredFields = { "impSeg_field_segmentId_dropZone", "impSeg_field_segmentName_dropZone", "impSeg_field_xCoordinate_dropZone", "impSeg_field_yCoordinate_dropZone", "impSeg_field_zCoordinate_dropZone" };
        /// <summary>
        /// One button per CSV header on the mapping tab. An empty list tells ShowTab that the tab
        /// still has to be built.
        /// </summary>
        private List<Button> attributeButtons = new List<Button>();
        /// <summary>
        /// Slot buttons, filled once. Their click handlers are lambdas that stay attached, so the
        /// list is kept across mapping resets and only the button text is cleared.
        /// </summary>
        private List<Button> templateDropButtons = new List<Button>();
        /// <summary>
        /// Maps a slot button name to a CSV column. A column appears in at most one slot, because
        /// assigning it elsewhere removes it from its old slot first.
        /// </summary>
        private Dictionary<string, string> mappingAssignments = new Dictionary<string, string>();
        VisualElement mappingAttrTbl;
        VisualElement attrTbl;
        /// <summary>
        /// Header picked in the left-hand list and waiting to be placed. It is set back to null
        /// after each placement.
        /// </summary>
        string selectedAttribute = null;
        /// <summary>
        /// Latest validation result per slot name. CanProceedToNext reads only the entries for
        /// requiredFields.
        /// </summary>
        private Dictionary<string, ValidationResult> validationState = new Dictionary<string, ValidationResult>();
        /// <summary>
        /// Analyses keyed by column name. They are valid only for the current file, so
        /// ClearValidationState empties this cache when a new import starts.
        /// </summary>
        private Dictionary<string, ColumnAnalysis> columnAnalysisCache = new Dictionary<string, ColumnAnalysis>();
    #endregion

    #region IWizard Implementation

        /// <summary>
        /// Initialize the wizard with all required dependencies.
        /// Called by WizardSpawner when wizard is created.
        /// </summary>
        public void Initialize(VisualElement panelRoot, object obj, ALMACore.Core.DataTypes.ALMAProgressHelper progress, ALMACore.UiHelper.Logger log)
        {
            this.root = panelRoot;
            this.progress = progress;
            this.log = log;

            // References are cached before handlers are attached, because SetupEventHandlers
            // subscribes directly to the cached buttons.
            CacheUIReferences();
            SetupEventHandlers();
            SetupInitialState();

            // Initialize tab visuals
            InitializeTabIndicators();
            // Indicators get their icons first. ShowTab then sets visibility and refreshes the
            // indicator states, which depend on which content section is visible.
            ShowTab("import"); // Start with import tab

            Debug.Log("ImportSegmentsWizard: Initialized successfully");
        }
    /// <summary>
    /// Counts that AnalyzeColumn gathers for one column over the data rows. The two percentages are
    /// fractions from 0 to 1, and both are zero when there are no rows; for example, 45 numeric
    /// values out of 50 rows give 0.9.
    /// </summary>
    public class ColumnAnalysis
    {
        public string ColumnName;
        public int TotalRows;
        public int NumericValueCount;
        public int EmptyValueCount;
        /// <summary>
        /// Number of extra occurrences of repeated non-empty values, not the number of distinct
        /// values that repeat.
        /// </summary>
        public int DuplicateCount;
        public string[] SampleValues;
        public float NumericPercentage => TotalRows > 0 ? (float)NumericValueCount / TotalRows : 0;
        public float EmptyPercentage => TotalRows > 0 ? (float)EmptyValueCount / TotalRows : 0;
    }
    /// <summary>
    /// Get the display name for this wizard.
    /// </summary>
    public string GetName()
    {
        return "Import Segments Wizard";
    }

    /// <summary>
    /// Get the path to the wizard template.
    /// </summary>
    public string GetWizardTemplatePath()
    {
        return template;
    }

    #endregion

    #region Initialization

    /// <summary>
    /// Looks up elements by name in the panel, searching the import-tab controls inside their own
    /// sections. The drop zone and preview children use null-conditional lookups, so a template
    /// without a preview card still loads.
    /// </summary>
    private void CacheUIReferences()
    {
        // Navigation
        importBtn = root.Q<Button>("impSeg_tabsSec_importBtn");
        mappingBtn = root.Q<Button>("impSeg_tabsSec_mappingBtn");
        validationBtn = root.Q<Button>("impSeg_tabsSec_validationBtn");

        // Content Areas
        importIcon = root.Q<Label>("impSeg_tab_import_icon");
        mappingIcon = root.Q<Label>("impSeg_tab_mapping_icon");
        validationIcon = root.Q<Label>("impSeg_tab_validation_icon");

        // Content Areas
        importLabel = root.Q<VisualElement>("impSeg_descriptionSec_importLabel");
        mappingLabel = root.Q<VisualElement>("impSeg_descriptionSec_mappingLabel");
        validationLabel = root.Q<VisualElement>("impSeg_descriptionSec_validationLabel");

        // Main Content Section
        importSub = root.Q<VisualElement>("impSeg_mainSec_importSub");
        mappingSub = root.Q<VisualElement>("impSeg_mainSec_mappingSub");
        validationSub = root.Q<VisualElement>("impSeg_mainSec_validationSub");

        // Bottom Navigation
        importBtns = root.Q<VisualElement>("impSeg_bottomSec_importBtnGroup");
        mappingBtns = root.Q<VisualElement>("impSeg_bottomSec_mappingBtnGroup");
        validationBtns = root.Q<VisualElement>("impSeg_bottomSec_validationBtnGroup");

        // Import Tab
        fldSegmentsBtn = importSub.Q<Button>("impSeg_mainSec_importSub_fldSegmentsBtn");
        importNextBtn = importBtns.Q<Button>("impSeg_bottomSec_importNextBtn");
        importCancelBtn = importBtns.Q<Button>("impSeg_bottomSec_importCancelBtn");

        fileDropZone = importSub.Q<VisualElement>("impSeg_fileDropZone");
        dropZoneIcon = fileDropZone?.Q<Label>("impSeg_dropZoneIcon");
        filePreview = importSub.Q<VisualElement>("impSeg_filePreview");
        filePreviewIcon = filePreview?.Q<Label>("impSeg_filePreview_icon");
        filePreviewName = filePreview?.Q<Label>("impSeg_filePreview_fileName");
        filePreviewInfo = filePreview?.Q<Label>("impSeg_filePreview_fileInfo");
        filePreviewChangeBtn = filePreview?.Q<Button>("impSeg_filePreview_changeBtn");
        filePreviewTable = filePreview?.Q<ScrollView>("impSeg_filePreview_table");
    }

    /// <summary>
    /// Runs once from Initialize. Each += adds a subscription, so calling this again would attach
    /// every handler a second time.
    /// </summary>
    private void SetupEventHandlers()
    {
        // Import Tab
        fldSegmentsBtn.clicked += OnSelectFileClicked;
        // The preview's change button reuses the same file-picking path as the main select button.
        if (filePreviewChangeBtn != null) filePreviewChangeBtn.clicked += OnSelectFileClicked;
        importNextBtn.clicked += OnImportNextClicked;
        importCancelBtn.clicked += OnCancelClicked;

        // Tab navigation event handlers
        importBtn.clicked += () => OnTabClicked("import");
        mappingBtn.clicked += () => OnTabClicked("mapping");
        validationBtn.clicked += () => OnTabClicked("validation");
    }

    /// <summary>
    /// Resets wizard state, including the slot button list. As a result, the first mapping setup
    /// wires the slot buttons from the template.
    /// </summary>
    private void SetupInitialState()
    {
        // Initialize state
        selectedFilePath = string.Empty;
        importComplete = false;
        mappingComplete = false;
        attributeButtons.Clear();
        templateDropButtons.Clear();
        mappingAssignments.Clear();
        selectedAttribute = null;

        // Set default icons
        if (dropZoneIcon != null)
            dropZoneIcon.text = "\ue8b7"; // Upload icon fallback
    }

    /// <summary>
    /// Shows the label, content section and bottom button group for the named tab and hides the
    /// other two sets. Any other name hides all nine elements.
    /// </summary>
    private void ShowTab(string tabName)
    {
        // Hide all content areas first
        importLabel.style.display = tabName == "import" ? DisplayStyle.Flex : DisplayStyle.None;
        mappingLabel.style.display = tabName == "mapping" ? DisplayStyle.Flex : DisplayStyle.None;
        validationLabel.style.display = tabName == "validation" ? DisplayStyle.Flex : DisplayStyle.None;

        importSub.style.display = tabName == "import" ? DisplayStyle.Flex : DisplayStyle.None;
        mappingSub.style.display = tabName == "mapping" ? DisplayStyle.Flex : DisplayStyle.None;
        validationSub.style.display = tabName == "validation" ? DisplayStyle.Flex : DisplayStyle.None;

        importBtns.style.display = tabName == "import" ? DisplayStyle.Flex : DisplayStyle.None;
        mappingBtns.style.display = tabName == "mapping" ? DisplayStyle.Flex : DisplayStyle.None;
        validationBtns.style.display = tabName == "validation" ? DisplayStyle.Flex : DisplayStyle.None;

        Debug.Log($"ImportSegmentsWizard: Switched to '{tabName}' tab");
        // Update visual indicators
        UpdateTabIndicators();

        if (tabName == "mapping")
        { 
            // The tab is built only when no header buttons exist. Otherwise its assignments are
            // kept and only the bottom buttons are rewired.
            if (attributeButtons.Count == 0)
                SetupMappingTab();
            else
                SetupMappingBottomButtons();
        }
        else if (tabName == "validation")
        {
            // Deferred by one millisecond so the validation tab is laid out before the preview
            // renders and the network build starts; the wizard does not wait for the build to
            // finish, and a build that fails is logged.
            root.schedule.Execute(async () =>
            { 
                RenderValidationPreview();
                SetupValidationBottomButtons();
                await CallAlmaSegmentCreation();
            }).ExecuteLater(1);
        }
    }
    #endregion


    #region Tab Indicators

    /// <summary>
    /// Initialize tab indicators with proper icons and states
    /// </summary>
    private void InitializeTabIndicators()
    {
        // Set Material Icons for each tab indicator
        if (importIcon != null)
            importIcon.text = "\ue838"; // folder_open icon for import

        if (mappingIcon != null)
            mappingIcon.text = "\ue945"; // schema icon for mapping

        if (validationIcon != null)
            validationIcon.text = "\ue73e"; // analytics icon for validation

        // Applies the starting enabled state and style classes of the three tab buttons from the
        // completion flags.
        UpdateTabIndicators();
    }

    /// <summary>
    /// Update tab indicators based on current progress
    /// </summary>
    private void UpdateTabIndicators()
    {
        // Update tab states based on completion
        UpdateTabState(importBtn, "import", importComplete);
        // Mapping becomes reachable once import is done. Validation needs both flags and is always
        // passed as not completed, so it never gets the tab-completed class.
        UpdateTabState(mappingBtn, "mapping", mappingComplete, importComplete);
        UpdateTabState(validationBtn, "validation", false, importComplete && mappingComplete);
    }

    /// <summary>
    /// Chooses one of four states in priority order. A completed tab is enabled; the current tab is
    /// disabled so the open tab cannot be clicked again; an accessible tab is enabled with no extra
    /// class; a pending tab is disabled. Completion outranks being current, so the import tab stays
    /// clickable while open once Next has marked it done.
    /// </summary>
    private void UpdateTabState(Button tabButton, string currentTab, bool completed, bool accessible = true)
    {
        if (tabButton == null) return;

        tabButton.RemoveFromClassList("tab-pending");
        tabButton.RemoveFromClassList("tab-current");
        tabButton.RemoveFromClassList("tab-completed");

        // The current tab is the one whose content section has its inline display set to Flex,
        // checked in import, mapping, validation order.
        bool isCurrent = false;
        // Show current content and set tab state
        if (importSub != null && importSub.style.display == DisplayStyle.Flex)
            isCurrent = currentTab == "import";
        else if (mappingSub != null && mappingSub.style.display == DisplayStyle.Flex)
            isCurrent = currentTab == "mapping";
        else if (validationSub != null && validationSub.style.display == DisplayStyle.Flex)
            isCurrent = currentTab == "validation";


        if (completed)
        {
            tabButton.AddToClassList("tab-completed");
            tabButton.SetEnabled(true);
        }
        else if (isCurrent)
        {
            tabButton.AddToClassList("tab-current");
            tabButton.SetEnabled(false);
        }
        else if (accessible)
        {
            // Remove pending styling and make beautiful when accessible
            tabButton.RemoveFromClassList("tab-pending");
            tabButton.SetEnabled(true);
        }
        else
        {
            // Keep muted appearance for truly inaccessible tabs
            tabButton.AddToClassList("tab-pending");
            tabButton.SetEnabled(false);
        }
    }
    #endregion
    #region Tab Navigation

    /// <summary>
    /// A locked step is ignored without any message. An unknown tab name leaves canNavigate false.
    /// </summary>
    private void OnTabClicked(string tabName)
    {
        // Check if user can navigate to requested tab
        bool canNavigate = false;

        switch (tabName)
        {
            case "import":
                canNavigate = true; // Always allow going back to import
                break;

            case "mapping":
                canNavigate = importComplete; // Only if import is complete
                break;
            case "validation":
                canNavigate = importComplete && mappingComplete; // All previous steps complete
                break;
        }

        if (canNavigate)
        {
            ShowTab(tabName);
            // Progress is reported only for navigations that were allowed.
            progress?.Report($"Navigated to {tabName} tab");
            Debug.Log($"ImportSegmentsWizard: User navigated to {tabName} tab");
        }
    }
    #endregion


    #region Import Tab Logic

    /// <summary>
    /// Opens a native single-file dialog filtered to csv through StandaloneFileBrowser.
    /// </summary>
    private void OnSelectFileClicked()
    {
        var paths = StandaloneFileBrowser.OpenFilePanel("Select Segment CSV File", "", "csv", false);
        // A cancelled dialog leaves the current selection unchanged.
        if (paths.Length > 0)
            SetSelectedFile(paths[0]);
    }

    private void SetSelectedFile(string path)
    {
        selectedFilePath = path;
        // A new file takes the mapping and validation steps back until Next reads its headers.
        importComplete = false;
        mappingComplete = false;
        // Refreshes the tab buttons immediately, so mapping and validation lock as soon as the
        // file changes.
        UpdateTabIndicators();
        progress?.Report($"File selected: {System.IO.Path.GetFileName(path)}");
        ShowFilePreview();
        Debug.Log($"ImportSegmentsWizard: File selected - {path}");
    }

    /// <summary>
    /// Fills the preview card with the file name, size and row count, then shows it in place of the
    /// drop zone. Errors while reading the file details are logged and reported rather than thrown.
    /// </summary>
    private void ShowFilePreview()
    {
        if (string.IsNullOrEmpty(selectedFilePath) || filePreview == null)
            return;

        try
        {
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(selectedFilePath);

            if (filePreviewIcon != null)
                filePreviewIcon.text = "\ue8a5"; // File icon fallback

            if (filePreviewName != null)
                filePreviewName.text = fileInfo.Name;

            if (filePreviewInfo != null)
            {
                // Integer division truncates, so a 1,500-byte file shows as 1 KB and anything
                // under 1,024 bytes shows as 0 KB.
                long sizeKB = fileInfo.Length / 1024;

                int rowCount = GetRowCount();
                filePreviewInfo.text = $"Size: {sizeKB} KB | Rows: {rowCount}";
            }

            // Show preview, hide drop zone
            filePreview.style.display = DisplayStyle.Flex;
            fileDropZone.style.display = DisplayStyle.None;

            // Try to show a quick preview of the data
            ShowQuickPreviewTable();
        }
        catch (Exception ex)
        {
            Debug.LogError($"ImportSegmentsWizard: Error showing file preview: {ex.Message}");
            progress?.Report("Error reading file", 0, ALMAProgressType.Error);
        }
    }

    private int GetRowCount()
    {
        try
        {
            // Counts every line after the first as a row, trailing blank lines included. A
            // header-only file gives 0, and so does any read error.
            return System.IO.File.ReadAllLines(selectedFilePath).Length - 1;
        }
        catch
        {
            return 0;
        }
    }
    /// <summary>
    /// Builds a grid from the header and at most three data lines. It splits on plain commas with
    /// no handling of quoted fields, so a row with more or fewer cells than the header just renders
    /// wider or narrower.
    /// </summary>
    private void ShowQuickPreviewTable()
    {
        if (filePreviewTable == null) return;
        filePreviewTable.Clear();

        try
        {
            // ReadLines with Take stops after four lines, so a large file is not read in full
            // here.
            var lines = System.IO.File.ReadLines(selectedFilePath).Take(4).ToArray();
            if (lines.Length == 0) return;

            // Headers
            var headerRow = new VisualElement();
            headerRow.style.flexDirection = FlexDirection.Row;
            headerRow.style.marginBottom = 2;

            string[] headers = lines[0].Split(',');
            foreach (var header in headers)
            {
                var cell = new Label(header.Trim());
                cell.AddToClassList("file-preview-header");
                cell.style.unityFontStyleAndWeight = FontStyle.Bold;
                cell.style.marginRight = 10;
                cell.style.width = 120;
                cell.style.paddingLeft = 4;
                cell.style.paddingRight = 4;
                headerRow.Add(cell);
            }
            filePreviewTable.Add(headerRow);

            // Data rows (up to 3 for preview)
            for (int i = 1; i < lines.Length; i++)
            {
                string[] values = lines[i].Split(',');
                VisualElement row = new VisualElement();
                row.style.flexDirection = FlexDirection.Row;
                row.style.marginBottom = 1;

                foreach (var value in values)
                {
                    var cell = new Label(value.Trim());
                    cell.AddToClassList("file-preview-cell");
                    cell.style.marginRight = 10;
                    cell.style.width = 120;
                    cell.style.paddingLeft = 4;
                    cell.style.paddingRight = 4;
                    row.Add(cell);
                }
                filePreviewTable.Add(row);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError($"ImportSegmentsWizard: Error creating preview table: {ex.Message}");
            // A read failure shows a dialog whose confirm action opens a fresh wizard through
            // Restart.
            AlmaModelWizardSpawnerHelper.ShowConfirmDialog( new ConfirmDialog(
                "Error opening file",
                $"Error: {ex.Message}. Please resolve the issues before commencing.",
                 Restart, string.Empty), new Vector2(), log);
        }
    }

    /// <summary>
    /// Opens a new import wizard through the spawner helper, passing on this wizard's progress
    /// helper and logger.
    /// </summary>
    void Restart()
    {
                            AlmaModelWizardSpawnerHelper.ShowImportSegmentsWizard(progress, log);

    }

    /// <summary>
    /// Accepts the file only when its path ends in .csv, ignoring case. Neither the file's
    /// existence nor its content is checked here; an unreadable header only leaves the mapping tab
    /// empty.
    /// </summary>
    private void OnImportNextClicked()
    {
        if (string.IsNullOrEmpty(selectedFilePath) || !selectedFilePath.ToLower().EndsWith(".csv"))
        {
            progress?.Report("Please select a valid CSV file before continuing", 0, ALMAProgressType.Error);
            return;
        }

        // Import is complete
        importComplete = true;

        // Prepare mapping tab
        ResetMappingState();
        // ResetMappingState has just cleared the assignments, the validation results and the
        // analysis cache from any earlier file. The header buttons are now rebuilt from this file.
        SetupMappingTab();
        // SetupMappingTab has just filled attributeButtons, so ShowTab only rewires the bottom
        // buttons. If no headers could be read, ShowTab builds the tab once more.
        ShowTab("mapping");

        progress?.Report("Proceeding to column mapping");
    }

    /// <summary>
    /// Rebuilds the left-hand column list from the CSV header, one button per trimmed header name,
    /// and clears any pending selection and assignments. Clicking a header marks it as the selected
    /// attribute, and the slot buttons then place it.
    /// </summary>
    private void SetupMappingTab()
    {
        attrTbl = root.Q<VisualElement>("impSeg_mainSec_mappingSub_attrTbl");
        attrTbl.Clear();
        attributeButtons.Clear();
        mappingAssignments.Clear();
        selectedAttribute = null;
        var headers = GetHeadersFromCSV();
        // With no readable header the tab stays empty, and the bottom buttons are not wired on
        // this path.
        if (headers == null) return;
        // Populate attribute buttons dynamically
        foreach (var header in headers)
        {
            var btn = new Button { text = header };
            btn.style.marginBottom = 4;
            btn.style.unityTextAlign = TextAnchor.MiddleCenter;
            btn.style.height = 28;
            btn.AddToClassList("attr-field");
            btn.clicked += () =>
            {
                // Reads the text of the captured button, so each lambda selects its own header.
                selectedAttribute = btn.text;
                // remove from any previous selection
                foreach (var b in attributeButtons) b.RemoveFromClassList("selected-attr");
                btn.AddToClassList("selected-attr");
            };
            attrTbl.Add(btn);
            attributeButtons.Add(btn);
        }

        // Setup drop targets if not already done
        if (templateDropButtons.Count == 0)
            SetupTemplateDropButtons();

        Debug.Log($"ImportSegmentsWizard: Initialized {attributeButtons.Count} attribute buttons and {templateDropButtons.Count} drop targets");

        // Show and configure the mapping bottom buttons
        SetupMappingBottomButtons();
    }

    /// <summary>
    /// Wires each slot button found in the template once. A click with a header selected places
    /// that header in the slot, first clearing the slot it held before. A click with nothing
    /// selected empties the slot. Every change is revalidated so the styling and the Next button
    /// follow it.
    /// </summary>
    private void SetupTemplateDropButtons()
    {
        
        foreach (var targetName in dropTargets)
        {
            Button dropBtn = root.Q<Button>(targetName);
            if (dropBtn == null)
            {
                Debug.LogWarning($"ImportSegmentsWizard: Drop target {targetName} not found.");
                // Missing slots are skipped, so templateDropButtons can hold fewer than eight
                // entries.
                continue;
            }

            dropBtn.text = "<<Click-to-Place>>";
            dropBtn.clicked += () =>
            {
                if (!string.IsNullOrEmpty(selectedAttribute))
                {
                    // Key is null when the column is not placed anywhere yet, because
                    // FirstOrDefault on a dictionary yields a default pair.
                    var existingZone = mappingAssignments.FirstOrDefault(kv => kv.Value == selectedAttribute).Key;
                    // Moving a column works like this: with 'X' in the x slot, selecting 'X' and
                    // clicking the y slot resets the x slot text, removes its entry and
                    // revalidates it as empty, which marks it 'This field is required'.
                    if (!string.IsNullOrEmpty(existingZone) && existingZone != targetName)
                    {
                        var oldButton = root.Q<Button>(existingZone);
                        if (oldButton != null)
                            oldButton.text = "<<Click-to-Place>>";
                        mappingAssignments.Remove(existingZone);
                        // Clear validation for the previous location
                        ValidateMapping(existingZone, "");
                    }

                    dropBtn.text = selectedAttribute;
                    // Overwrites any column this slot held before, and that column becomes free to
                    // place again.
                    mappingAssignments[targetName] = selectedAttribute;
                    foreach (var b in attributeButtons) b.RemoveFromClassList("selected-attr");
                    selectedAttribute = null;

                    // Validate the new mapping
                    ValidateMapping(targetName, mappingAssignments[targetName]);
                }
                else
                {
                    // Clicking a slot with nothing selected is the way an assignment is removed.
                    dropBtn.text = "<<Click-to-Place>>";
                    mappingAssignments.Remove(targetName);

                    // Clear validation state
                    ValidateMapping(targetName, "");
                }
            };

            templateDropButtons.Add(dropBtn);
        }
    }

    /// <summary>
    /// Returns the trimmed header names from the first line. It returns null when no file is set,
    /// the file is missing, the first line is empty or reading fails. The trimming matches
    /// AnalyzeColumn, which compares column names against trimmed headers.
    /// </summary>
    private string[] GetHeadersFromCSV()
    {
        if (string.IsNullOrEmpty(selectedFilePath) || !System.IO.File.Exists(selectedFilePath))
        {
            Debug.LogWarning("ImportSegmentsWizard: No CSV file loaded or file missing.");
            return null;
        }

        try
        {
            string firstLine = System.IO.File.ReadLines(selectedFilePath).FirstOrDefault();
            if (string.IsNullOrEmpty(firstLine))
            {
                Debug.LogWarning("ImportSegmentsWizard: CSV file is empty or missing headers.");
                return null;
            }

            return firstLine.Split(',').Select(h => h.Trim()).ToArray();
        }
        catch (Exception ex)
        {
            Debug.LogError($"ImportSegmentsWizard: Error reading CSV headers: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Returns mapping to its unassigned state. It clears the assignments and the flag, resets each
    /// slot's text, empties the header list, and drops all validation results and cached analyses.
    /// </summary>
    private void ResetMappingState()
    {
        mappingAssignments.Clear();
        mappingComplete = false;
        selectedAttribute = null;

        foreach (var btn in templateDropButtons)
            btn.text = "<<Click-to-Place>>";

        attributeButtons.Clear();
        if (mappingAttrTbl != null)
            mappingAttrTbl.Clear();

        // Clear validation state
        ClearValidationState();
    }

    #endregion
    #region Mapping

    /// <summary>
    /// Each handler is removed before it is added, so calling this on every visit to the tab keeps
    /// a single subscription per button.
    /// </summary>
    private void SetupMappingBottomButtons()
    {
        // Remove any existing event handlers to prevent duplicates
        var backBtn = mappingBtns.Q<Button>("impSeg_bottomSec_mappingBackBtn");
        backBtn.clicked -= OnMappingBackClicked;
        backBtn.clicked += OnMappingBackClicked;

        var cancelBtn = mappingBtns.Q<Button>("impSeg_bottomSec_mappingCancelBtn");
        cancelBtn.clicked -= OnCancelClicked;
        cancelBtn.clicked += OnCancelClicked;

        var nextBtn = mappingBtns.Q<Button>("impSeg_bottomSec_mappingNextBtn");
        nextBtn.clicked -= OnMappingNextClicked;
        nextBtn.clicked += OnMappingNextClicked;
    }
    /// <summary>
    /// Only warns when the chosen file has disappeared; navigation back to import happens in either
    /// case.
    /// </summary>
    private void OnMappingBackClicked()
    {
        // Verify the file is still valid
        if (!string.IsNullOrEmpty(selectedFilePath) && !System.IO.File.Exists(selectedFilePath))
        {
            progress?.Report("The previously selected file is no longer available", 0, ALMAProgressType.Warning);
        }

        // Navigate back to import tab
        ShowTab("import");
        progress?.Report("Returned to file selection");
    }

    /// <summary>
    /// Requires each required slot to validate, and warnings count as valid. On failure the report
    /// counts the valid slots, for example 3/5 when only id, name and x pass.
    /// </summary>
    private void OnMappingNextClicked()
    {
        if (!CanProceedToNext())
        {
            var validFields = requiredFields.Count(f => validationState.ContainsKey(f) && validationState[f].IsValid);
            var totalFields = requiredFields.Length;
            progress?.Report($"Please fix validation errors ({validFields}/{totalFields} fields valid)", 0, ALMAProgressType.Error);
            return;
        }

        // Complete the mapping phase
        mappingComplete = true;

        // Proceed to validation tab
        ShowTab("validation");
        progress?.Report("All validations passed. Proceeding to validation preview", 0, ALMAProgressType.Success);

    }

    /// <summary>
    /// Uses the same remove-then-add pattern as the mapping buttons, because this runs each time
    /// the validation tab opens.
    /// </summary>
    private void SetupValidationBottomButtons()
    {
        // Remove any existing event handlers to prevent duplicates
        var cancelBtn = validationBtns.Q<Button>("impSeg_bottomSec_validationCancelBtn");
        cancelBtn.clicked -= OnCancelClicked;
        cancelBtn.clicked += OnCancelClicked;

        var backBtn = validationBtns.Q<Button>("impSeg_bottomSec_validationBackBtn");
        backBtn.clicked -= OnValidationBackClicked;
        backBtn.clicked += OnValidationBackClicked;

        var finishBtn = validationBtns.Q<Button>("impSeg_bottomSec_validationFinishBtn");
        finishBtn.clicked -= OnValidationFinishClicked;
        finishBtn.clicked += OnValidationFinishClicked;

    }

    private void OnValidationBackClicked()
    {
        Debug.Log("ImportSegmentsWizard: Returning to Mapping tab from Validation");
        // Navigate back to mapping tab
        ShowTab("mapping");
    }

    /// <summary>
    /// Checks the required slots again, then closes the wizard through the same manager call that
    /// Cancel uses.
    /// </summary>
    private void OnValidationFinishClicked()
    {
        // Validate mapping is complete
        if (!CanProceedToNext())
        {
            var validFields = requiredFields.Count(f => validationState.ContainsKey(f) && validationState[f].IsValid);
            var totalFields = requiredFields.Length;
            progress?.Report($"Please fix validation errors before finishing ({validFields}/{totalFields} fields valid)", 0, ALMAProgressType.Error);

            Debug.LogWarning("ImportSegmentsWizard: Validation failed - Validation errors present");
            return;
        }

        // All validation passed
        progress?.Report("Import completed successfully", 0, ALMAProgressType.Success);
        Debug.Log("ImportSegmentsWizard: Validation successful - Closing wizard");

        // Close wizard and return to map design tab
        AlmaModalWizardManager.CloseWizard(true);
    }
    /// <summary>
    /// Builds SegmentMappings from the columns in the first five slots, lowercased with the
    /// invariant culture, plus the FlagPrefix values of the restriction and road-type flags. It
    /// then asks the manager singleton to read the network from the selected file. The dictionary
    /// lookups rely on this running only after mapping passed, which requires a column in each of
    /// those five slots.
    /// </summary>
    private async System.Threading.Tasks.Task CallAlmaSegmentCreation()
    {
        Debug.Log("ImportSegmentsWizard: Reading CSV to create segments");


        ALMACore.HaulNet.HaulSegmentProperties.HaulSegmentRestrictionFlag flagTemplate = ALMACore.HaulNet.HaulSegmentProperties.HaulSegmentRestrictionFlag.FlagPrefix;

        ALMACore.HaulNet.HaulSegmentProperties.HaulSegmentRoadTypeFlag roadTypeFlagTemplate = ALMACore.HaulNet.HaulSegmentProperties.HaulSegmentRoadTypeFlag.FlagPrefix;

        segmentMapping = new ALMACore.IO.SegmentMappings(
                mappingAssignments[dropTargets[0]].ToLowerInvariant(),
                    mappingAssignments[dropTargets[1]].ToLowerInvariant(),
                    mappingAssignments[dropTargets[2]].ToLowerInvariant(),
                    mappingAssignments[dropTargets[3]].ToLowerInvariant(),
                    mappingAssignments[dropTargets[4]].ToLowerInvariant(),
                flagTemplate,
                roadTypeFlagTemplate
                    );     
        // When no manager instance exists, nothing is built and haulNetwork_raw keeps its previous
        // value.
        ALMAManagerV2 manager = ALMAInstance.GetInstance();
                if (manager != null)
        haulNetwork_raw = await manager.callGetNetworkFromFile(selectedFilePath, segmentMapping, progress, log);
        
    }

    /// <summary>
    /// Handle cancel button click
    /// </summary>
    private void OnCancelClicked()
    {
        // Close wizard tab without importing
        AlmaModalWizardManager.CloseWizard(true);
    }


    /// <summary>
    /// Validate a specific mapping assignment with smart logic and visual feedback
    /// </summary>
    /// <param name="dropZoneId">The field ID being mapped (e.g., "impSeg_field_xCoordinate_dropZone")</param>
    /// <param name="columnName">The column name being assigned (e.g., "X_MGA94_49")</param>
    private ValidationResult ValidateMapping(string dropZoneId, string columnName)
    {
        // Every slot change goes through here: the result is stored, the slot is restyled, the
        // Next button is re-evaluated, and errors or warnings are reported. An empty column means
        // the slot was cleared, which fails only for required slots.
        ValidationResult result;

        // Handle empty mapping
        if (string.IsNullOrEmpty(columnName))
        {
            if (requiredFields.Contains(dropZoneId))
            {
                result = new ValidationResult(false, "This field is required", ValidationSeverity.Error, dropZoneId);
            }
            else
            {
                // Unassigned optional slots are stored as successes, so they show valid styling.
                result = new ValidationResult(true, "Optional field", ValidationSeverity.Success, dropZoneId);
            }
        }
        else
        {
            // Validate the mapping with smart logic
            result = ValidateSpecificMapping(dropZoneId, columnName);
        }

        // Store validation state
        validationState[dropZoneId] = result;

        // Apply visual feedback
        UpdateFieldVisualState(dropZoneId, result);

        // Update Next button state
        UpdateMappingNextButtonState();

        // Update progress reporting
        if (result.Severity == ValidationSeverity.Error)
        {
            progress?.Report($"Validation error: {result.Message}", 0, ALMAProgressType.Error);
        }
        else if (result.Severity == ValidationSeverity.Warning)
        {
            progress?.Report($"Validation warning: {result.Message}", 0, ALMAProgressType.Warning);
        }

        return result;
    }


    /// <summary>
    /// Core validation logic with smart analysis
    /// </summary>
    private ValidationResult ValidateSpecificMapping(string dropZoneId, string columnName)
    {
        // Picks the rule set by case-sensitive substring tests on the slot name, in coordinate,
        // name, id order. Slots matching none of them get the lenient general rules, as the flag,
        // type and feature slots do. Because the tests use substrings, any slot name containing
        // 'id', such as one with 'Width', would be checked as an ID.
        var analysis = GetColumnAnalysis(columnName);
        if (analysis == null)
        {
            return new ValidationResult(false, "Column not found in CSV", ValidationSeverity.Error, dropZoneId, columnName);
        }

        // Field-specific validation logic
        if (IsCoordinateField(dropZoneId))
        {
            return ValidateCoordinateField(dropZoneId, columnName, analysis);
        }
        else if (IsNameField(dropZoneId))
        {
            return ValidateNameField(dropZoneId, columnName, analysis);
        }
        else if (IsIdField(dropZoneId))
        {
            return ValidateIdField(dropZoneId, columnName, analysis);
        }
        else
        {
            return ValidateGeneralField(dropZoneId, columnName, analysis);
        }
    }

    /// <summary>
    /// Smart coordinate validation - flags wrong types as errors
    /// </summary>
    private ValidationResult ValidateCoordinateField(string dropZoneId, string columnName, ColumnAnalysis analysis)
    {
        // Both percentages are fractions of the data rows, and empty cells are not numeric. With
        // 100 rows, 75 numeric values fail, 90 pass with a warning, and 95 or more go on to the
        // empty check.
        if (analysis.NumericPercentage < 0.8f)
        {
            return new ValidationResult(
                false,
                $"Only {analysis.NumericPercentage:P0} of values are numeric. Coordinates should be numbers.",
                ValidationSeverity.Error,
                dropZoneId, columnName
            );
        }

        if (analysis.NumericPercentage < 0.95f)
        {
            return new ValidationResult(
                true, // Warning but not blocking
                $"{analysis.NumericPercentage:P0} of values are numeric. Some values may need attention.",
                ValidationSeverity.Warning,
                dropZoneId, columnName
            );
        }

        if (analysis.EmptyPercentage > 0.1f)
        {
            return new ValidationResult(
                false,
                $"{analysis.EmptyPercentage:P0} of coordinate values are empty",
                ValidationSeverity.Error,
                dropZoneId, columnName
            );
        }

        return new ValidationResult(
            true,
            $"Valid coordinate data ({analysis.NumericPercentage:P0} numeric)",
            ValidationSeverity.Success,
            dropZoneId, columnName
        );
    }

    /// <summary>
    /// Smart segment name validation - allows duplicates for paired points
    /// </summary>
    private ValidationResult ValidateNameField(string dropZoneId, string columnName, ColumnAnalysis analysis)
    {
        // Segment names are expected to have duplicates (start/end points)
        if (analysis.DuplicateCount > 0 && analysis.EmptyPercentage <= 0.05f)
        {
            // Reached when some value repeats and at most 5% of values are empty. The estimate
            // assumes two rows per segment and uses integer division, so 11 rows give ~5.
            int estimatedSegments = analysis.TotalRows / 2;
            return new ValidationResult(
                true,
                $"Segment names found ({analysis.TotalRows} entries, ~{estimatedSegments} segments)",
                ValidationSeverity.Success,
                dropZoneId, columnName
            );
        }

        // Reached only when there are no duplicates or more than 5% of values are empty. An
        // all-unique column with few blanks falls through to success.
        if (analysis.EmptyPercentage > 0.05f)
        {
            return new ValidationResult(
                false,
                $"{analysis.EmptyPercentage:P0} of segment names are empty",
                ValidationSeverity.Error,
                dropZoneId, columnName
            );
        }

        return new ValidationResult(
            true,
            $"Valid segment name data ({analysis.TotalRows - analysis.EmptyValueCount} entries)",
            ValidationSeverity.Success,
            dropZoneId, columnName
        );
    }

    /// <summary>
    /// Segment ID validation - can allow duplicates for paired points
    /// </summary>
    private ValidationResult ValidateIdField(string dropZoneId, string columnName, ColumnAnalysis analysis)
    {
        // Some CSVs have duplicate segment IDs for start/end pairs
        if (analysis.EmptyPercentage > 0)
        {
            // Any empty ID fails, even a single blank among thousands of rows.
            return new ValidationResult(
                false,
                $"{analysis.EmptyPercentage:P0} of segment IDs are empty",
                ValidationSeverity.Error,
                dropZoneId, columnName
            );
        }

        // Repeated IDs are accepted, with the same two-rows-per-segment estimate as names, so 200
        // rows give ~100 segments.
        if (analysis.DuplicateCount > 0)
        {
            // This is actually fine for paired point CSVs
            int estimatedSegments = analysis.TotalRows / 2;
            return new ValidationResult(
                true,
                $"Valid segment IDs ({analysis.TotalRows} entries, ~{estimatedSegments} segments)",
                ValidationSeverity.Success,
                dropZoneId, columnName
            );
        }

        return new ValidationResult(
            true,
            $"Valid segment ID data ({analysis.TotalRows} entries)",
            ValidationSeverity.Success,
            dropZoneId, columnName
        );
    }

    /// <summary>
    /// General field validation for optional fields
    /// </summary>
    private ValidationResult ValidateGeneralField(string dropZoneId, string columnName, ColumnAnalysis analysis)
    {
        // For optional fields, be more lenient
        if (analysis.EmptyPercentage > 0.5f)
        {
            // Optional slots never block. When more than half of a column's values are blank it
            // stays valid, with a warning.
            return new ValidationResult(
                true, // Always allow for optional fields
                $"{analysis.EmptyPercentage:P0} of values are empty",
                ValidationSeverity.Warning,
                dropZoneId, columnName
            );
        }

        return new ValidationResult(
            true,
            $"Field mapped successfully ({analysis.TotalRows - analysis.EmptyValueCount} values)",
            ValidationSeverity.Success,
            dropZoneId, columnName
        );
    }

    /// <summary>
    /// Get cached column analysis or compute it
    /// </summary>
    private ColumnAnalysis GetColumnAnalysis(string columnName)
    {
        // Results are cached per column name, including a null from AnalyzeColumn, so a column
        // with no data is not reread until the cache is cleared. Exceptions are logged and not
        // cached, so the next call tries again.
        if (columnAnalysisCache.ContainsKey(columnName))
        {
            return columnAnalysisCache[columnName];
        }

        if (string.IsNullOrEmpty(selectedFilePath) || !System.IO.File.Exists(selectedFilePath))
        {
            return null;
        }

        try
        {
            var analysis = AnalyzeColumn(columnName);
            columnAnalysisCache[columnName] = analysis;
            return analysis;
        }
        catch (Exception ex)
        {
            Debug.LogError($"ImportSegmentsWizard: Error analyzing column '{columnName}': {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Analyze column content from CSV
    /// </summary>
    private ColumnAnalysis AnalyzeColumn(string columnName)
    {
        // Reads the whole file the first time each column is analysed. It returns null for a
        // header-only file or a column missing from the header.
        var lines = System.IO.File.ReadAllLines(selectedFilePath);
        if (lines.Length <= 1) return null;

        var headers = lines[0].Split(',').Select(h => h.Trim()).ToArray();
        int columnIndex = Array.IndexOf(headers, columnName);
        if (columnIndex == -1) return null;

        // Lines with too few comma-separated fields for this column are left out, so TotalRows can
        // be smaller than the number of data lines.
        var values = lines.Skip(1)
            .Select(line => line.Split(','))
            .Where(parts => parts.Length > columnIndex)
            .Select(parts => parts[columnIndex].Trim())
            .ToArray();

        var analysis = new ColumnAnalysis
        {
            ColumnName = columnName,
            TotalRows = values.Length,
            SampleValues = values.Take(5).ToArray()
        };

        // Analyze content
        analysis.NumericValueCount = values.Count(v => float.TryParse(v, out _));
        // A value counts as numeric when float.TryParse succeeds with the current culture's number
        // format. Blank cells count as empty and are never numeric.
        analysis.EmptyValueCount = values.Count(v => string.IsNullOrWhiteSpace(v));

        // Check for duplicates
        var nonEmptyValues = values.Where(v => !string.IsNullOrWhiteSpace(v));
        var valueGroups = nonEmptyValues.GroupBy(v => v).Where(g => g.Count() > 1);
        // Counts only the extra copies: values A, A, B, B, B, C give (2 - 1) + (3 - 1) = 3.
        analysis.DuplicateCount = valueGroups.Sum(g => g.Count() - 1);

        return analysis;
    }
    /// <summary>
    /// Check if drop zone is for coordinate fields
    /// </summary>
    private bool IsCoordinateField(string dropZoneId)
    {
        // Case-sensitive substring checks, so only the two spellings listed match.
        return dropZoneId.Contains("Coordinate") || dropZoneId.Contains("coordinate");
    }

    /// <summary>
    /// Check if drop zone is for name fields
    /// </summary>
    private bool IsNameField(string dropZoneId)
    {
        return dropZoneId.Contains("Name") || dropZoneId.Contains("name");
    }

    /// <summary>
    /// Check if drop zone is for ID fields
    /// </summary>
    private bool IsIdField(string dropZoneId)
    {
        return dropZoneId.Contains("Id") || dropZoneId.Contains("ID") || dropZoneId.Contains("id");
    }

    /// <summary>
    /// Apply visual validation feedback to field
    /// </summary>
    private void UpdateFieldVisualState(string dropZoneId, ValidationResult result)
    {
        // Styling goes on the slot button's parent container, while the message goes into the
        // button's tooltip. A slot that is not in the template is skipped.
        var dropZone = root?.Q<Button>(dropZoneId);
        var fieldContainer = dropZone?.parent;

        if (fieldContainer == null) return;

        // Remove previous validation classes
        fieldContainer.RemoveFromClassList("mapping-field-valid");
        fieldContainer.RemoveFromClassList("mapping-field-warning");
        fieldContainer.RemoveFromClassList("mapping-field-error");

        // Add appropriate validation class
        switch (result.Severity)
        {
            case ValidationSeverity.Error:
                fieldContainer.AddToClassList("mapping-field-error");
                break;
            case ValidationSeverity.Warning:
                fieldContainer.AddToClassList("mapping-field-warning");
                break;
            case ValidationSeverity.Success:
                fieldContainer.AddToClassList("mapping-field-valid");
                break;
        }

        // Store validation message for tooltip or debugging
        dropZone.tooltip = result.Message;
    }

    /// <summary>
    /// Update Next button state based on validation
    /// </summary>
    private void UpdateMappingNextButtonState()
    {
        // Called after each validation, so the enabled state and the progress message follow every
        // assignment change.
        var nextBtn = mappingBtns?.Q<Button>("impSeg_bottomSec_mappingNextBtn");
        if (nextBtn == null) return;

        bool canProceed = CanProceedToNext();
        nextBtn.SetEnabled(canProceed);

        if (canProceed)
        {
            nextBtn.RemoveFromClassList("button-disabled");
            int validFields = requiredFields.Count(f => validationState.ContainsKey(f) && validationState[f].IsValid);
            progress?.Report($"Mapping complete ({validFields}/{requiredFields.Length} required fields)", 0, ALMAProgressType.Success);
        }
        else
        {
            // Clearing the flag here relocks the validation tab if a required slot stops
            // validating after mapping was completed.
            mappingComplete = false;
            nextBtn.AddToClassList("button-disabled");
            int errorCount = requiredFields.Count(f => !validationState.ContainsKey(f) || !validationState[f].IsValid);
            progress?.Report($"{errorCount} required field(s) need attention", 0, ALMAProgressType.Warning);
        }
    }

    /// <summary>
    /// Check if all validation requirements are met
    /// </summary>
    private bool CanProceedToNext()
    {
        // True only when each of the five required slots has a stored result marked valid. A slot
        // that was never validated counts as failing.
        return requiredFields.All(field =>
            validationState.ContainsKey(field) &&
            validationState[field].IsValid);
    }

    /// <summary>
    /// Clear all validation state and visual feedback
    /// </summary>
    private void ClearValidationState()
    {
        // The analysis cache is cleared together with the results, because its entries belong to
        // the file that was read before.
        validationState.Clear();
        columnAnalysisCache.Clear();

        // Clear visual feedback
        foreach (string dropZoneId in dropTargets)
        {
            var dropZone = root.Q<Button>(dropZoneId);
            var fieldContainer = dropZone?.parent;
            if (fieldContainer != null)
            {
                fieldContainer.RemoveFromClassList("mapping-field-valid");
                fieldContainer.RemoveFromClassList("mapping-field-warning");
                fieldContainer.RemoveFromClassList("mapping-field-error");
            }
        }
    }

    /// <summary>
    /// Get a drop zone id together with the column assigned to it
    /// </summary>
    private (string, string) GetMappingEntry(string id)
    {
        return (id, mappingAssignments[id]);
    }

    /// <summary>
    /// Find the index of a column in the CSV header, or -1
    /// </summary>
    private int GetColumnIndex(string column)
    {
        try
        {
            string headerLine = System.IO.File.ReadLines(selectedFilePath).FirstOrDefault();
            if (headerLine == null)
                return -1;

            string[] headers = headerLine.Split(',');
            for (int i = 0; i < headers.Length; i++)
            {
                if (headers[i].Trim() == column)
                    return i;
            }
        }
        catch
        {
        }
        return -1;
    }

    /// <summary>
    /// Selects the style class and whether a progress report is raised. A Warning result can still
    /// be valid.
    /// </summary>
    public enum ValidationSeverity
    {
        Success,
        Warning,
        Error
    }

    /// <summary>
    /// Validation state for smart mapping feedback
    /// </summary>
    public class ValidationResult
    {
        /// <summary>
        /// IsValid alone decides whether the wizard may proceed. Severity only picks the styling
        /// and reporting, so a Warning with IsValid true does not block.
        /// </summary>
        public bool IsValid;
        public string Message;
        public ValidationSeverity Severity;
        public string FieldId;
        public string ColumnName;

        public ValidationResult(bool isValid, string message, ValidationSeverity severity, string fieldId, string columnName = "")
        {
            IsValid = isValid;
            Message = message;
            Severity = severity;
            FieldId = fieldId;
            ColumnName = columnName;
        }
    }
    #endregion
}
