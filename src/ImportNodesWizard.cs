using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using UnityEngine;
using UnityEngine.UIElements;

using static AlmaModelWizardSpawnerHelper;
using ALMACore.HaulNet.Optimiser;
using ALMACore.Core.DataTypes;
using ALMACore.Utils;
using System.Threading.Tasks;
using ALMACore.IO;
using ALMACore.UiHelper;
using Logger = ALMACore.UiHelper.Logger;

public partial class ImportNodesWizard : IWizard
{
    public static readonly string template = "UI/Wizards/ImportNodes/ImportNodesManager";

    private AlmaJunction[] nodeLocation_raw;
    private NodeMappings nodeMapping;
    private readonly string[] dropTargets = new[]
    {
        "impNod_field_nodeName_dropZone",       // Order 1 - mandatory
        "impNod_field_xCoordinate_dropZone",    // Order 2 - mandatory
        "impNod_field_yCoordinate_dropZone",    // Order 3 - mandatory
        "impNod_field_zCoordinate_dropZone",    // Order 4 - mandatory
        "impNod_field_nodeType_dropZone",       // Order 5 - optional
        "impNod_field_nodeFeature1_dropZone"    // Order 6 - optional
    };

    // Required fields for "Next" button activation
    private readonly string[] requiredFields = new[]
    {
        "impNod_field_nodeName_dropZone",       // Order 1
        "impNod_field_xCoordinate_dropZone",    // Order 2
        "impNod_field_yCoordinate_dropZone",    // Order 3
        "impNod_field_zCoordinate_dropZone"     // Order 4
        // Optional fields are not included: NodeType (5), NodeFeature1 (6)
    };

    // UI References - Root containers
    private VisualElement root;

    // Tab Headers
    private Button importBtn;
    private Button mappingBtn;
    private Button validationBtn;

    // Tab Indicators (checkmarks)
    private Label importIcon;
    private Label mappingIcon;
    private Label validationIcon;

    // Description Panels
    private VisualElement importLabel;
    private VisualElement mappingLabel;
    private VisualElement validationLabel;

    // Main Content Sections
    private VisualElement importSub;
    private VisualElement mappingSub;
    private VisualElement validationSub;

    // Bottom Button Groups
    private VisualElement importBtns;
    private VisualElement mappingBtns;
    private VisualElement validationBtns;

    // Import Tab Components
    private Button fldNodesBtn;           // Select File button
    private Button importNextBtn;         // Next button in Import tab
    private Button importCancelBtn;       // Cancel button in Import tab
    private VisualElement fileDropZone;   // File selection area
    private Label dropZoneIcon;           // Icon in drop zone
    private VisualElement filePreview;    // File preview area (initially hidden)
    private Label filePreviewIcon;        // File icon in preview
    private Label filePreviewName;        // File name in preview
    private Label filePreviewInfo;        // File details in preview
    private Button filePreviewChangeBtn;  // Change File button
    private ScrollView filePreviewTable;  // Table preview

    // File state
    private string selectedFilePath;

    // Track tab completion states
    private bool importComplete = false;
    private bool mappingComplete = false;

    // Mapping components
    private VisualElement mappingAttrTbl;
    private VisualElement attrTbl;                  // Available attributes: a button per CSV column
    private List<Button> attributeButtons = new List<Button>();
    private List<Button> templateDropButtons = new List<Button>();
    private Dictionary<string, string> mappingAssignments = new Dictionary<string, string>();
    private string selectedAttribute = null;

    // Validation state
    private Dictionary<string, ValidationResult> validationState = new Dictionary<string, ValidationResult>();
    private Dictionary<string, ColumnAnalysis> columnAnalysisCache = new Dictionary<string, ColumnAnalysis>();

    #region Validation Data Structures

    // Validation data structures
    public enum ValidationSeverity
    {
        Success,
        Warning,
        Error
    }

    public class ValidationResult
    {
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

    // Column analysis structures
    public class ColumnAnalysis
    {
        public string ColumnName;
        public string[] SampleValues;
        public int TotalRows;
        public int NumericValueCount;
        public int EmptyValueCount;
        public int DuplicateCount;
        /// <summary>
        /// Both ratios are 0 to 1, not percent, and are 0 when there are no rows. An empty column
        /// therefore reads as 0% numeric, which fails the coordinate check.
        /// </summary>
        public float NumericPercentage => TotalRows > 0 ? (float)NumericValueCount / TotalRows : 0f;
        public float EmptyPercentage => TotalRows > 0 ? (float)EmptyValueCount / TotalRows : 0f;
    }

    #endregion


    private ALMAProgressHelper progress;          // For status messages
    private Logger log;                 // For confirm dialogs

    #region IWizard Implementation

    public void Initialize(
        VisualElement panelRoot,
        object obj,
        ALMAProgressHelper progress,
        Logger log)
    {
        root = panelRoot;
        this.progress = progress;
        this.log = log;

        CacheUIReferences();
        SetupEventHandlers();
        SetupInitialState();
        InitializeTabIndicators();
        ShowTab("import");

        Debug.Log($"ImportNodesWizard: Initialized successfully");
    }

    public string GetName() => "Import Nodes Wizard";
    public string GetWizardTemplatePath() => template;

    #endregion

    #region Setup and Initialization

    /// <summary>
    /// Cache all UI element references for performance
    /// </summary>
    private void CacheUIReferences()
    {
        // Tab headers
        importBtn = root.Q<Button>("impNod_tabsSec_importBtn");
        mappingBtn = root.Q<Button>("impNod_tabsSec_mappingBtn");
        validationBtn = root.Q<Button>("impNod_tabsSec_validationBtn");

        // Tab indicators
        importIcon = root.Q<Label>("impNod_tab_import_icon");
        mappingIcon = root.Q<Label>("impNod_tab_mapping_icon");
        validationIcon = root.Q<Label>("impNod_tab_validation_icon");

        // Description panels
        importLabel = root.Q("impNod_descriptionSec_importLabel");
        mappingLabel = root.Q("impNod_descriptionSec_mappingLabel");
        validationLabel = root.Q("impNod_descriptionSec_validationLabel");

        // Main content sections
        importSub = root.Q("impNod_mainSec_importSub");
        mappingSub = root.Q("impNod_mainSec_mappingSub");
        validationSub = root.Q("impNod_mainSec_validationSub");

        // Bottom button groups
        importBtns = root.Q("impNod_bottomSec_importBtnGroup");
        mappingBtns = root.Q("impNod_bottomSec_mappingBtnGroup");
        validationBtns = root.Q("impNod_bottomSec_validationBtnGroup");

        // Import tab components
        fldNodesBtn = importSub.Q<Button>("impNod_mainSec_importSub_fldNodesBtn");
        importNextBtn = importBtns.Q<Button>("impNod_bottomSec_importNextBtn");
        importCancelBtn = importBtns.Q<Button>("impNod_bottomSec_importCancelBtn");

        // File drop zone components
        fileDropZone = importSub.Q<VisualElement>("impNod_fileDropZone");
        dropZoneIcon = fileDropZone?.Q<Label>("impNod_dropZoneIcon");

        // File preview components
        filePreview = importSub.Q<VisualElement>("impNod_filePreview");
        filePreviewIcon = filePreview?.Q<Label>("impNod_filePreview_icon");
        filePreviewName = filePreview?.Q<Label>("impNod_filePreview_fileName");
        filePreviewInfo = filePreview?.Q<Label>("impNod_filePreview_fileInfo");
        filePreviewChangeBtn = filePreview?.Q<Button>("impNod_filePreview_changeBtn");
        filePreviewTable = filePreview?.Q<ScrollView>("impNod_filePreview_table");

    }

    /// <summary>
    /// Setup event handlers for all UI elements
    /// </summary>
    private void SetupEventHandlers()
    {
        // Import tab handlers
        fldNodesBtn.clicked += OnSelectFileClicked;

        // File preview change handler
        if (filePreviewChangeBtn != null)
            filePreviewChangeBtn.clicked += OnSelectFileClicked;

        // Import navigation handlers
        importNextBtn.clicked += OnImportNextClicked;
        importCancelBtn.clicked += OnCancelClicked;

        // Tab header handlers (for programmatic tab switching)
        importBtn.clicked += () => OnTabClicked("import");
        mappingBtn.clicked += () => OnTabClicked("mapping");
        validationBtn.clicked += () => OnTabClicked("validation");

        // Mapping tab navigation handlers (delegated to SetupMappingTab method)
        // These will be set up when the mapping tab is actually used
    }

    /// <summary>
    /// Set up initial state for the wizard
    /// </summary>
    private void SetupInitialState()
    {
        // This runs once during Initialize. Moving forward later resets the state through
        // ResetMappingState instead.
        selectedFilePath = string.Empty;
        importComplete = false;
        mappingComplete = false;
        
        // Clear mapping state
        attributeButtons.Clear();
        templateDropButtons.Clear();
        mappingAssignments.Clear();
        selectedAttribute = null;
        
        // Reset file drop zone to show icon (no text needed)
        if (dropZoneIcon != null)
        {
            dropZoneIcon.text = "\uE8B7";
        }
    }

    #endregion

    #region Tab Navigation

    /// <summary>
    /// Show specific tab and hide others
    /// </summary>
    private void ShowTab(string tabName)
    {
        // Show only the description panel, main content and bottom buttons of the selected tab
        importLabel.style.display = tabName == "import" ? DisplayStyle.Flex : DisplayStyle.None;
        mappingLabel.style.display = tabName == "mapping" ? DisplayStyle.Flex : DisplayStyle.None;
        validationLabel.style.display = tabName == "validation" ? DisplayStyle.Flex : DisplayStyle.None;

        importSub.style.display = tabName == "import" ? DisplayStyle.Flex : DisplayStyle.None;
        mappingSub.style.display = tabName == "mapping" ? DisplayStyle.Flex : DisplayStyle.None;
        validationSub.style.display = tabName == "validation" ? DisplayStyle.Flex : DisplayStyle.None;

        importBtns.style.display = tabName == "import" ? DisplayStyle.Flex : DisplayStyle.None;
        mappingBtns.style.display = tabName == "mapping" ? DisplayStyle.Flex : DisplayStyle.None;
        validationBtns.style.display = tabName == "validation" ? DisplayStyle.Flex : DisplayStyle.None;

        Debug.Log($"ImportNodesWizard: Switched to '{tabName}' tab");

        // Update tab indicators and clickability for all transitions
        UpdateTabIndicators();

        if (tabName == "mapping")
        {
            // Initialize mapping tab if not yet done
            if (attributeButtons.Count == 0)
            {
                SetupMappingTab();
            }
            else
            {
                // If already initialized, ensure buttons are properly set up
                SetupMappingBottomButtons();
            }
        }
        else if (tabName == "validation")
        {
            // Delay setup to ensure UI is fully rendered
            root.schedule.Execute(async () => {
                RenderValidationPreview();
                SetupValidationBottomButtons();
                await CallAlmaNodeCreation();
            }).ExecuteLater(1);
        }
    }

    /// <summary>
    /// Initialize tab step indicators with proper icons
    /// </summary>
    private void InitializeTabIndicators()
    {
        // Set default icons (will be updated by UpdateTabIndicators)
        if (importIcon != null) importIcon.text = "\uE838"; // Original import icon
        if (mappingIcon != null) mappingIcon.text = "\uE945"; // Checkmark icon as ligature (pending state)
        if (validationIcon != null) validationIcon.text = "\uE73E"; // Checkmark icon as ligature
        
        UpdateTabIndicators();
    }

    /// <summary>
    /// Update tab step indicators based on completion status
    /// </summary>
    private void UpdateTabIndicators()
    {
        // Import tab - check completion status and set state classes
        UpdateTabState(importBtn, "import", importComplete, accessible: true);
        
        // Mapping tab - check completion status and original accessibility rule
        bool mappingAccessible = importComplete; // Can access after import complete
        UpdateTabState(mappingBtn, "mapping", mappingComplete, accessible: mappingAccessible);
        
        // Validation tab - check completion status and original accessibility rule
        bool validationAccessible = importComplete && mappingComplete; // Can access only after both complete
        // The validation tab is never passed as completed, so it is disabled while shown and
        // otherwise enabled only once both earlier steps are done.
        UpdateTabState(validationBtn, "validation", completed: false, accessible: validationAccessible);
    }
    
    /// <summary>
    /// Update individual tab visual state (pending/current/completed) and clickability
    /// </summary>
    private void UpdateTabState(Button tabButton, string currentTab, bool completed, bool accessible = true)
    {
        if (tabButton == null) return;
        
        // Clear all state classes
        tabButton.RemoveFromClassList("tab-pending");
        tabButton.RemoveFromClassList("tab-current");
        tabButton.RemoveFromClassList("tab-completed");

        // Check if this is the currently active tab based on visibility
        bool isCurrentTab = false;
        if (importSub != null && importSub.style.display == DisplayStyle.Flex)
            isCurrentTab = (currentTab == "import");
        else if (mappingSub != null && mappingSub.style.display == DisplayStyle.Flex)
            isCurrentTab = (currentTab == "mapping");
        else if (validationSub != null && validationSub.style.display == DisplayStyle.Flex)
            isCurrentTab = (currentTab == "validation");
        
        // Apply visual state (for styling) - completion takes precedence over current
        if (completed)
        {
            tabButton.AddToClassList("tab-completed");
            tabButton.SetEnabled(true);  // Always clickable once completed
        }
        else if (isCurrentTab)
        {
            tabButton.AddToClassList("tab-current");
            tabButton.SetEnabled(false);  // Can't click on current tab
        }
        else if (accessible)
        {
            // Accessible but not current or completed
            tabButton.RemoveFromClassList("tab-pending");
            tabButton.SetEnabled(true);
        }
        else
        {
            tabButton.AddToClassList("tab-pending");
            tabButton.SetEnabled(false);  // Not accessible = disabled
        }
    }
    #endregion

    #region Event Handlers

    private void OnTabClicked(string tabName)
    {
        // Allow navigation to current tab or previous tabs
        bool canNavigate = false;
        
        switch (tabName)
        {
            case "import":
                canNavigate = true; // Import tab always accessible
                break;
            case "mapping":
                // These rules repeat the accessibility rules in UpdateTabIndicators. Change both
                // places together, or the disabled state and the click guard will disagree.
                canNavigate = importComplete; // Can access mapping after import complete
                break;
            case "validation":
                canNavigate = importComplete && mappingComplete; // Can access validation after both complete
                break;
        }

        if (canNavigate)
        {
            ShowTab(tabName);
            progress?.Report($"Navigated to {tabName} tab", 0, ALMAProgressType.Info);
            Debug.Log($"ImportNodesWizard: User navigated to {tabName} tab");
        }
    }

    private void OnSelectFileClicked()
    {
        // Use StandaloneFileBrowser with CSV filtering
        var paths = SFB.StandaloneFileBrowser.OpenFilePanel("Select Node CSV File", "", "csv", false);
        
        // An empty array means the dialog was cancelled; the current selection is then left
        // unchanged.
        if (paths.Length > 0)
        {
            SetSelectedFile(paths[0]);
        }
    }

    private void SetSelectedFile(string path)
    {
        selectedFilePath = path;
        // A new file takes the mapping and validation steps back until Next reads its headers.
        importComplete = false;
        mappingComplete = false;
        UpdateTabIndicators();
        progress?.Report($"File selected: {Path.GetFileName(path)}", 0, ALMAProgressType.Info);
        ShowFilePreview();
        Debug.Log($"ImportNodesWizard: File selected - {path}");
    }

    private void ShowFilePreview()
    {
        // A missing preview element or a missing path leaves the drop zone visible and the file
        // unpreviewed.
        if (string.IsNullOrEmpty(selectedFilePath) || filePreview == null) return;

        try
        {
            var fileInfo = new FileInfo(selectedFilePath);

            // Update preview content
            if (filePreviewIcon != null)
                filePreviewIcon.text = "\uE8A5"; // File icon

            if (filePreviewName != null)
                filePreviewName.text = fileInfo.Name;

            if (filePreviewInfo != null)
            {
                // Integer division rounds down, so files under 1024 bytes show as 0 KB.
                var sizeKB = fileInfo.Length / 1024;
                var rowCount = GetRowCount();
                filePreviewInfo.text = $"Size: {sizeKB} KB | Rows: {rowCount}";
            }

            // Show preview, hide drop zone
            filePreview.style.display = DisplayStyle.Flex;
            fileDropZone.style.display = DisplayStyle.None;


            // Show quick preview table (first few rows)
            ShowQuickPreviewTable();
        }
        catch (Exception ex)
        {
            Debug.LogError($"ImportNodesWizard: Error showing file preview: {ex.Message}");
            progress?.Report("Error reading file", 0, ALMAProgressType.Error);
        }
    }

    private int GetRowCount()
    {
        try
        {
            var lines = File.ReadAllLines(selectedFilePath);
            // The header line is not counted, and an empty file reports 0 rows rather than -1.
            // Blank trailing lines are still counted as rows.
            return Math.Max(0, lines.Length - 1); // Subtract header row
        }
        catch
        {
            return 0;
        }
    }

    private void ShowQuickPreviewTable()
    {
        if (filePreviewTable == null) return;

        filePreviewTable.Clear();

        try
        {
            // Only the header and up to three data rows are read for the preview, so large files
            // are not loaded here.
            var lines = File.ReadLines(selectedFilePath).Take(4).ToArray(); // Header + 3 sample rows

            if (lines.Length == 0) return;

            // This is a plain comma split with no quote handling; the same splitting is used for
            // the headers and for the column analysis.
            var headers = lines[0].Split(',');

            // Create header row
            var headerRow = new VisualElement();
            headerRow.style.flexDirection = FlexDirection.Row;
            headerRow.style.marginBottom = 2;

            foreach (var header in headers)
            {
                var headerCell = new Label(header.Trim());
                headerCell.AddToClassList("file-preview-header");

                headerCell.style.unityFontStyleAndWeight = FontStyle.Bold;
                headerCell.style.marginRight = 10;  // Space between cells
                headerCell.style.width = 120;       // Fixed width for each cell
                headerCell.style.paddingLeft = 4;
                headerCell.style.paddingRight = 4;

                headerRow.Add(headerCell);
            }

            filePreviewTable.Add(headerRow);

            // Create data rows (skip header)
            for (int i = 1; i < lines.Length; i++)
            {
                var values = lines[i].Split(',');
                var dataRow = new VisualElement();
                dataRow.style.flexDirection = FlexDirection.Row;
                dataRow.style.marginBottom = 1;

                foreach (var value in values)
                {
                    var dataCell = new Label(value.Trim());
                    dataCell.AddToClassList("file-preview-cell");

                    dataCell.style.marginRight = 10;
                    dataCell.style.width = 120;
                    dataCell.style.paddingLeft = 4;
                    dataCell.style.paddingRight = 4; 

                    dataRow.Add(dataCell);
                }
                filePreviewTable.Add(dataRow);
            }
        }
        catch (Exception ex)
        {
            Debug.LogError($"ImportNodesWizard: Error creating preview table: {ex.Message}");
            // Confirming the error dialog calls Restart, which opens a fresh wizard instead of
            // keeping this one's state.
            ShowConfirmDialog(new ConfirmDialog("Error opening file", $"Error: {ex.Message}. Please resolve the issues before commencing.", Restart, string.Empty), default, log);
        }
    }

    private void Restart() { ShowImportNodesWizard(progress, log); }
    private void OnImportNextClicked()
    {
        // Validation: require valid CSV file
        if (string.IsNullOrEmpty(selectedFilePath) || !selectedFilePath.ToLower().EndsWith(".csv"))
        {
            progress?.Report("Please select a valid CSV file before continuing", 0, ALMAProgressType.Error);
            return;
        }
        
        // Going forward from Import always discards earlier mapping and validation results, even
        // when the same file is chosen again.
        importComplete = true;

        // Reset mapping state to ensure fresh start
        ResetMappingState();
        
        // SetupMappingTab is called here and then again by ShowTab if the button list is still
        // empty, for example when the file has no header. With a readable header, ShowTab only
        // rewires the bottom buttons.
        SetupMappingTab();
        
        ShowTab("mapping");
        progress?.Report("Proceeding to column mapping", 0, ALMAProgressType.Info);
    }

    #region Mapping Tab Implementation

    /// <summary>
    /// Setup the click-to-place column mapping interface
    /// </summary>
    private void SetupMappingTab()
    {
        attrTbl = root.Q<VisualElement>("impNod_mainSec_mappingSub_attrTbl");

        // The header buttons are rebuilt on every entry to the mapping step, so leftovers from a
        // previously chosen file do not stay in the list.
        attrTbl.Clear();

        attributeButtons.Clear();
        mappingAssignments.Clear();
        selectedAttribute = null;

        // Create attribute buttons from CSV headers
        var headers = GetHeadersFromCSV();
        if (headers == null) return;

        foreach (var header in headers)
        {
            var field = new Button()
            {
                text = header,
                style =
                {
                    marginBottom = 4,
                    unityTextAlign = TextAnchor.MiddleCenter,
                    height = 28
                }
            };

            field.AddToClassList("attr-field");

            // Click to select
            field.clicked += (() => {
                // The closure captures this particular button, so the selected value is always the
                // trimmed header text that the button shows.
                selectedAttribute = field.text;
                
                // Update selection visual
                foreach (var btn in attributeButtons)
                {
                    btn.RemoveFromClassList("selected-attr");
                }
                field.AddToClassList("selected-attr");
            });

            attrTbl.Add(field);
            attributeButtons.Add(field);
        }

        // Find template drop target buttons (already exist in UXML)
        if (templateDropButtons.Count == 0)
        { 
            SetupTemplateDropButtons();
        }

        Debug.Log($"ImportNodesWizard: Initialized {attributeButtons.Count} attribute buttons and {templateDropButtons.Count} drop targets");
        
        // Setup mapping tab navigation buttons
        SetupMappingBottomButtons();
    }

    private void SetupTemplateDropButtons()
    {
        foreach (var targetName in dropTargets)
        {
            var dropBtn = root.Q<Button>(targetName);
            if (dropBtn == null)
            {
                Debug.LogWarning($"ImportNodesWizard: Drop target {targetName} not found.");
                continue;
            }

            dropBtn.text = "<<Click-to-Place>>";

            // Handle click-to-place into this drop target
            dropBtn.clicked += () => {
                if (!string.IsNullOrEmpty(selectedAttribute))
                {
                    // Check if column is already mapped elsewhere
                    var existingMapping = mappingAssignments.FirstOrDefault(kv => kv.Value == selectedAttribute);
                    
                    if (!string.IsNullOrEmpty(existingMapping.Key) && existingMapping.Key != targetName)
                    {
                        // Column is mapped elsewhere - remove old mapping and update old field state
                        var oldDropBtn = root.Q<Button>(existingMapping.Key);
                        if (oldDropBtn != null)
                        {
                            oldDropBtn.text = "<<Click-to-Place>>";
                        }
                        mappingAssignments.Remove(existingMapping.Key);
                        ValidateMapping(existingMapping.Key, ""); // Update validation state for old field
                    }
                    
                    // Set new mapping
                    dropBtn.text = selectedAttribute;
                    // The selection is consumed by one placement, so every further assignment
                    // needs a fresh click on a header.
                    mappingAssignments[targetName] = selectedAttribute;
                    
                    // Clear selection after use
                    foreach (var btn in attributeButtons)
                    {
                        btn.RemoveFromClassList("selected-attr");
                    }
                    selectedAttribute = null;
                    
                    // Perform validation for the new mapping
                    ValidateMapping(targetName, mappingAssignments[targetName]);
                }
                else
                {
                    // Clicking a zone with no header selected clears that zone. For a required
                    // field this makes the validation state an error again.
                    dropBtn.text = "<<Click-to-Place>>";
                    mappingAssignments.Remove(targetName);
                    ValidateMapping(targetName, ""); // Perform validation for cleared mapping
                }
            };

            templateDropButtons.Add(dropBtn);
        }
    }

    private string[] GetHeadersFromCSV()
    {
        if (string.IsNullOrEmpty(selectedFilePath) || !File.Exists(selectedFilePath))
        {
            Debug.LogWarning("ImportNodesWizard: No CSV file loaded or file missing.");
            return null;
        }

        try
        {
            // Read the first line (header row)
            var header = File.ReadLines(selectedFilePath).FirstOrDefault();
            if (string.IsNullOrEmpty(header))
            {
                Debug.LogWarning("ImportNodesWizard: CSV file is empty or missing headers.");
                return null;
            }

            // Split by commas, trim whitespace
            return header.Split(',')
                         .Select(h => h.Trim())
                         .ToArray();
        }
        catch (Exception ex)
        {
            Debug.LogError($"ImportNodesWizard: Error reading CSV headers: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Reset mapping state to ensure fresh start when re-entering mapping tab
    /// </summary>
    private void ResetMappingState()
    {
        // Clear mapping assignments
        mappingAssignments.Clear();
        mappingComplete = false;
        selectedAttribute = null;
        
        // Reset template drop buttons to original state
        foreach (var dropBtn in templateDropButtons)
        {
            dropBtn.text = "<<Click-to-Place>>";
        }
        
        // Clear existing attribute buttons (will be recreated in SetupMappingTab)
        attributeButtons.Clear();
        
        // Clear the attribute container if it exists
        if (mappingAttrTbl != null)
        {
            mappingAttrTbl.Clear();
        }
        
        // Clear validation state when resetting mapping
        ClearValidationState();
    }

    /// <summary>
    /// Set up mapping tab navigation button handlers
    /// </summary>
    private void SetupMappingBottomButtons()
    {
        // Back button - return to Import tab
        var backBtn = mappingBtns.Q<Button>("impNod_bottomSec_mappingBackBtn");
        // Removing the handler before adding it keeps exactly one subscription, since these setup
        // methods run on every visit to the tab.
        backBtn.clicked -= OnMappingBackClicked; // Remove any existing handlers
        backBtn.clicked += OnMappingBackClicked;
        
        // Cancel button - close wizard  
        var cancelBtn = mappingBtns.Q<Button>("impNod_bottomSec_mappingCancelBtn");
        cancelBtn.clicked -= OnCancelClicked; // Remove any existing handlers
        cancelBtn.clicked += OnCancelClicked;
        
        // Next button - proceed to validation
        var nextBtn = mappingBtns.Q<Button>("impNod_bottomSec_mappingNextBtn");
        nextBtn.clicked -= OnMappingNextClicked; // Remove any existing handlers
        nextBtn.clicked += OnMappingNextClicked;
    }

    private void OnMappingBackClicked()
    {
        // Validate that file still exists before returning to import tab
        if (!string.IsNullOrEmpty(selectedFilePath) && !File.Exists(selectedFilePath))
        {
            progress?.Report("The previously selected file is no longer available", 0, ALMAProgressType.Warning);
            // Still navigate to import tab to allow file reselection
        }
        
        ShowTab("import");
        progress?.Report("Returned to file selection", 0, ALMAProgressType.Info);
    }

    private void OnMappingNextClicked()
    {
        // Check if all validations pass before moving to next tab
        if (!CanProceedToNext())
        {
            // Missing entries count as invalid, so required fields that were never mapped appear
            // in the "x/y valid" count.
            var errorCount = requiredFields.Count(f => !validationState.ContainsKey(f) || !validationState[f].IsValid);
            var totalRequired = requiredFields.Length;
            progress?.Report($"Please fix validation errors ({totalRequired - errorCount}/{totalRequired} fields valid)", 0, ALMAProgressType.Error);
            return;
        }
        
        mappingComplete = true;
        ShowTab("validation");
        progress?.Report("All validations passed. Proceeding to validation preview", 0, ALMAProgressType.Success);
    }
    #endregion

    #region Validation Tab Navigation

    private void SetupValidationBottomButtons()
    {
        // Cancel button - close wizard  
        var cancelBtn = validationBtns.Q<Button>("impNod_bottomSec_validationCancelBtn");
        cancelBtn.clicked -= OnCancelClicked; // Remove any existing handlers
        cancelBtn.clicked += OnCancelClicked;

        // Back button - return to Mapping tab
        var backBtn = validationBtns.Q<Button>("impNod_bottomSec_validationBackBtn");
        backBtn.clicked -= OnValidationBackClicked; // Remove any existing handlers
        backBtn.clicked += OnValidationBackClicked;


        // Finish button - Finish import process
        var finishBtn = validationBtns.Q<Button>("impNod_bottomSec_validationFinishBtn");
        finishBtn.clicked -= OnValidationFinishClicked; // Remove any existing handlers
        finishBtn.clicked += OnValidationFinishClicked;
    }

    private void OnValidationBackClicked()
    {
        Debug.Log($"ImportNodesWizard: Returning to Mapping tab from Validation");

        ShowTab("mapping");
    }

    private void OnValidationFinishClicked()
    {
        // Check if all validations pass before finishing
        if (!CanProceedToNext())
        {
            var errorCount = requiredFields.Count(f => !validationState.ContainsKey(f) || !validationState[f].IsValid);
            var totalRequired = requiredFields.Length;
            progress?.Report($"Please fix validation errors before finishing ({totalRequired - errorCount}/{totalRequired} fields valid)", 0, ALMAProgressType.Error);
            Debug.LogWarning("ImportNodesWizard: Validation failed - Validation errors present");
            return;
        }
        
        progress?.Report("Import completed successfully", 0, ALMAProgressType.Success);
        Debug.Log("ImportNodesWizard: Validation successful - Closing wizard");
        AlmaModalWizardManager.CloseWizard(true);
    }

    private async Task CallAlmaNodeCreation()
    {
        Debug.Log("ImportNodesWizard: Reading CSV to create nodes");

        // The NodeMappings arguments are in the order name, type, X, Y, Z, not the drop-zone
        // order, so dropTargets[4] (the type zone) comes second. Column headers are lower-cased
        // here, while the mapping keeps them as the file's header text.
        nodeMapping = new NodeMappings(mappingAssignments[dropTargets[0]].ToLowerInvariant(),
                                      mappingAssignments.TryGetValue(dropTargets[4], out var type) ? type.ToLowerInvariant() : null,
                                      mappingAssignments[dropTargets[1]].ToLowerInvariant(),
                                      mappingAssignments[dropTargets[2]].ToLowerInvariant(),
                                      mappingAssignments[dropTargets[3]].ToLowerInvariant());

        var manager = ALMAInstance.GetInstance();
        if (manager != null)
        {
            nodeLocation_raw = await manager.callGetAlmaLocationsFromFile(selectedFilePath, nodeMapping, progress, log);
        }

    }
    #endregion

    private void OnCancelClicked()
    {
        AlmaModalWizardManager.CloseWizard(true);
    }

    #endregion

    #region Validation System

    /// <summary>
    /// Validate a specific field mapping
    /// </summary>
    private ValidationResult ValidateMapping(string dropZoneId, string columnName)
    {
        ValidationResult result;

        // Handle empty mapping (column unmapped)
        if (string.IsNullOrEmpty(columnName))
        {
            // An unmapped optional field is stored as a successful result so that it shows as
            // valid; only the required fields drive the Next button.
            if (requiredFields.Contains(dropZoneId))
            {
                result = new ValidationResult(false, "This field is required", ValidationSeverity.Error, dropZoneId);
            }
            else
            {
                result = new ValidationResult(true, "Optional field", ValidationSeverity.Success, dropZoneId);
            }
        }
        else
        {
            // Perform validation based on field type and column content
            result = ValidateSpecificMapping(dropZoneId, columnName);
        }

        // Update validation state
        validationState[dropZoneId] = result;

        // Update visual indicators
        UpdateFieldVisualState(dropZoneId, result);

        // Update Next button state
        UpdateMappingNextButtonState();

        // Report validation results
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
    /// Perform specific validation based on field type and column analysis
    /// </summary>
    private ValidationResult ValidateSpecificMapping(string dropZoneId, string columnName)
    {
        // Get column analysis (cached after first analysis)
        var analysis = GetColumnAnalysis(columnName);
        if (analysis == null)
        {
            return new ValidationResult(false, "Column not found in CSV", ValidationSeverity.Error, dropZoneId, columnName);
        }

        // Field-specific validation
        if (IsCoordinateField(dropZoneId))
        {
            return ValidateCoordinateField(dropZoneId, columnName, analysis);
        }
        else if (IsNameField(dropZoneId))
        {
            return ValidateNameField(dropZoneId, columnName, analysis);
        }
        else
        {
            return ValidateGeneralField(dropZoneId, columnName, analysis);
        }
    }

    /// <summary>
    /// Validate coordinate fields (X, Y, Z)
    /// </summary>
    private ValidationResult ValidateCoordinateField(string dropZoneId, string columnName, ColumnAnalysis analysis)
    {
        // Below 80% numeric is an error, and since this is a required field it blocks Next. For
        // example, 7 numeric out of 10 rows gives 70%.
        if (analysis.NumericPercentage < 0.8f)
        {
            return new ValidationResult(false,
                $"Only {analysis.NumericPercentage:P0} of values are numeric. Coordinates should be numbers.",
                ValidationSeverity.Error, dropZoneId, columnName);
        }

        // The coordinate checks run in order and return at the first match. At 80% to 95% numeric
        // the field is still valid, with a warning, and the empty-value check below never runs.
        // For example, 90 numeric out of 100 rows is a warning even if the other 10 are blank.
        if (analysis.NumericPercentage < 0.95f)
        {
            return new ValidationResult(true,
                $"{analysis.NumericPercentage:P0} of values are numeric. Some values may need attention.",
                ValidationSeverity.Warning, dropZoneId, columnName);
        }

        // Only reached when at least 95% of values are numeric. Blank cells do not parse, so at
        // that point at most 5% can be empty and this 10% test cannot trigger.
        if (analysis.EmptyPercentage > 0.1f)
        {
            return new ValidationResult(false,
                $"{analysis.EmptyPercentage:P0} of coordinate values are empty",
                ValidationSeverity.Error, dropZoneId, columnName);
        }

        return new ValidationResult(true,
            $"Valid coordinate data ({analysis.NumericPercentage:P0} numeric)",
            ValidationSeverity.Success, dropZoneId, columnName);
    }

    /// <summary>
    /// Validate name fields
    /// </summary>
    private ValidationResult ValidateNameField(string dropZoneId, string columnName, ColumnAnalysis analysis)
    {
        // Duplicates give a valid warning, unless over 5% of the names are empty.
        if (analysis.DuplicateCount > 0 && analysis.EmptyPercentage <= 0.05f)
        {
            return new ValidationResult(true,
                $"Found {analysis.DuplicateCount} duplicate names. This may cause issues.",
                ValidationSeverity.Warning, dropZoneId, columnName);
        }

        // Over 5% blank names is an error, which keeps Next disabled. Exactly 5% still passes.
        if (analysis.EmptyPercentage > 0.05f)
        {
            return new ValidationResult(false,
                $"{analysis.EmptyPercentage:P0} of names are empty",
                ValidationSeverity.Error, dropZoneId, columnName);
        }

        return new ValidationResult(true,
            $"Valid name data ({analysis.TotalRows - analysis.EmptyValueCount} entries)",
            ValidationSeverity.Success, dropZoneId, columnName);
    }

    /// <summary>
    /// Validate general fields (adaptive rules for optional/flexible fields)
    /// </summary>
    private ValidationResult ValidateGeneralField(string dropZoneId, string columnName, ColumnAnalysis analysis)
    {
        // Optional and general fields never fail. Even a column that is mostly empty only produces
        // a warning, so it never blocks Next.
        if (analysis.EmptyPercentage > 0.5f)
        {
            return new ValidationResult(true,
                $"{analysis.EmptyPercentage:P0} of values are empty",
                ValidationSeverity.Warning, dropZoneId, columnName);
        }

        return new ValidationResult(true,
            $"Field mapped successfully ({analysis.TotalRows - analysis.EmptyValueCount} values)",
            ValidationSeverity.Success, dropZoneId, columnName);
    }

    /// <summary>
    /// Get cached column analysis or analyze column if not cached
    /// </summary>
    private ColumnAnalysis GetColumnAnalysis(string columnName)
    {
        // The cache is keyed only by column name and is cleared only through ClearValidationState.
        // Picking a different file without resetting the mapping would reuse the old file's
        // analysis.
        if (columnAnalysisCache.ContainsKey(columnName))
        {
            return columnAnalysisCache[columnName];
        }

        if (string.IsNullOrEmpty(selectedFilePath) || !File.Exists(selectedFilePath))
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
            Debug.LogError($"ImportNodesWizard: Error analyzing column '{columnName}': {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Analyze column data from CSV file
    /// </summary>
    private ColumnAnalysis AnalyzeColumn(string columnName)
    {
        var lines = File.ReadAllLines(selectedFilePath);
        // Returns null for a header-only or empty file. The caller reports that the same way as a
        // column that is not found.
        if (lines.Length <= 1) return null;

        // Find column index
        var headers = lines[0].Split(',').Select(h => h.Trim()).ToArray();
        // Matching is exact and case-sensitive against the trimmed headers. With repeated header
        // names, only the first column is analysed.
        var columnIndex = Array.IndexOf(headers, columnName);
        if (columnIndex == -1) return null;

        // Extract column values (skip header) - properly handle index bounds
        var columnValues = lines.Skip(1)
            .Select(line => line.Split(','))
            .Where(parts => parts.Length > columnIndex)
            .Select(parts => parts[columnIndex].Trim())
            .ToArray();

        // Analyze values
        return new ColumnAnalysis
        {
            ColumnName = columnName,
            TotalRows = columnValues.Length,
            SampleValues = columnValues.Take(5).ToArray(),
            NumericValueCount = columnValues.Count(v => float.TryParse(v, out _)),
            EmptyValueCount = columnValues.Count(v => string.IsNullOrWhiteSpace(v)),
            DuplicateCount = columnValues.Where(v => !string.IsNullOrWhiteSpace(v))
                                        .GroupBy(v => v)
                                        .Where(g => g.Count() > 1)
                                        .Sum(g => g.Count() - 1)
        };
    }

    /// <summary>
    /// Check if field is a coordinate field
    /// </summary>
    private bool IsCoordinateField(string dropZoneId)
    {
        // The checks match on the drop-zone id text, so the name zone ("nodeName") is caught by
        // IsNameField. No zone id contains both "Coordinate" and "Name", so the order of the
        // checks does not change the result.
        return dropZoneId.Contains("Coordinate") || dropZoneId.Contains("coordinate");
    }

    /// <summary>
    /// Check if field is a name field
    /// </summary>
    private bool IsNameField(string dropZoneId)
    {
        // The type and feature zones contain neither word, so they fall through to the general
        // rules.
        return dropZoneId.Contains("Name") || dropZoneId.Contains("name");
    }

    /// <summary>
    /// Update visual state of field based on validation result
    /// </summary>
    private void UpdateFieldVisualState(string dropZoneId, ValidationResult result)
    {
        var dropZone = root?.Q<Button>(dropZoneId);
        // The state classes go on the drop button's parent, the whole field row, while the message
        // goes on the button's tooltip.
        var fieldContainer = dropZone?.parent; // Go up to mapping-field container
        
        if (fieldContainer == null) return;

        // Remove state classes
        fieldContainer.RemoveFromClassList("mapping-field-valid");
        fieldContainer.RemoveFromClassList("mapping-field-warning");
        fieldContainer.RemoveFromClassList("mapping-field-error");

        // Add appropriate state class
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

        // Update tooltip
        dropZone.tooltip = result.Message;
    }

    /// <summary>
    /// Update mapping Next button state based on required field validations
    /// </summary>
    private void UpdateMappingNextButtonState()
    {
        var nextBtn = mappingBtns?.Q<Button>("impNod_bottomSec_mappingNextBtn");
        if (nextBtn == null) return;

        bool canProceed = CanProceedToNext();
        
        // Set enabled state
        nextBtn.SetEnabled(canProceed);
        
        // Update visual state using CSS classes rather than disabled style
        if (canProceed)
        {
            nextBtn.RemoveFromClassList("button-disabled");
            var validFields = requiredFields.Count(f => validationState.ContainsKey(f) && validationState[f].IsValid);
            progress?.Report($"Mapping complete ({validFields}/{requiredFields.Length} required fields)", 0, ALMAProgressType.Success);
        }
        else
        {
            mappingComplete = false;
            nextBtn.AddToClassList("button-disabled");
            var errorCount = requiredFields.Count(f => !validationState.ContainsKey(f) || !validationState[f].IsValid);
            progress?.Report($"{errorCount} required field(s) need attention", 0, ALMAProgressType.Warning);
        }
    }

    /// <summary>
    /// Check if mapping is complete with all required fields validated
    /// </summary>
    private bool CanProceedToNext()
    {
        // A required field counts only once it has been validated and is valid. Warnings are
        // valid, so only errors or missing entries block progress.
        return requiredFields.All(field => 
            validationState.ContainsKey(field) && validationState[field].IsValid);
    }

    /// <summary>
    /// Clear all validation state and analyses
    /// </summary>
    private void ClearValidationState()
    {
        validationState.Clear();
        // The analysis cache is cleared together with the results, so the next validation reads
        // the file again.
        columnAnalysisCache.Clear();
        
        // Clear visual indicators
        foreach (var dropTarget in dropTargets)
        {
            var dropZone = root?.Q<Button>(dropTarget);
            var fieldContainer = dropZone?.parent;
            
            if (fieldContainer != null)
            {
                fieldContainer.RemoveFromClassList("mapping-field-valid");
                fieldContainer.RemoveFromClassList("mapping-field-warning"); 
                fieldContainer.RemoveFromClassList("mapping-field-error");
            }
        }
    }

    #endregion
}
