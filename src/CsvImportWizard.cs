using ALMACore.Core.DataTypes;
using ALMACore.IO;
using ALMACore.Network;
using ALMACore.UiHelper;
using System;
using UnityEngine;
using UnityEngine.UIElements;
using Logger = ALMACore.UiHelper.Logger;

/// <summary>
/// Imports the nodes, segments or mine plan CSV table
/// Uses: Resources/UI/Main/MainBottom/NetworkTab/CsvImport/ImportColumnMapper.uxml
/// </summary>
public class CsvImportWizard : IWizard
{
    // The template path to the wizard visual tree (under Resources)
    public static readonly string template = "UI/Main/MainBottom/NetworkTab/CsvImport/ImportColumnMapper";

    // The root of the wizard element
    private VisualElement root;

    private Button OkButton;
    private Button CancelButton;
    private Label PanelTitle;

    // The ALMA instance
    private ALMAManager alma;

    // The progress bar
    private ALMAProgressHelper progressMain;
    private Logger log;

    private CsvImportTable csvHelper;

    private CsvImportTable.CsvImportType type;
    private string selectedFile;

    /// <summary>
    /// Set up the wizard
    /// </summary>
    public void Initialize(VisualElement panelRoot, object obj, ALMAProgressHelper progress, Logger log)
    {
        this.root = panelRoot;
        // Unboxing needs exactly a (string, CsvImportType) tuple; a null obj throws here before
        // the file check is reached.
        var csvObj = ((string selectedFile, CsvImportTable.CsvImportType type))obj;
        this.selectedFile = csvObj.selectedFile;
        this.type = csvObj.type;
        if (selectedFile == null)
        {
            // With no file, no handlers are wired, so the panel stays open with no working
            // buttons.
            return;
        }

        this.progressMain = progress;
        this.log = log;

        CacheUIReferences();
        SetupEventHandlers();
        SetupInitialState();

        Debug.Log($"ImportNodesWizard: Initialized successfully");
    }

    public string GetName() => "Import Surface Wizard";

    public string GetWizardTemplatePath() => template;

    /// <summary>
    /// Gets the UI components from the uxml
    /// </summary>
    private void CacheUIReferences()
    {
        OkButton = root.Q<Button>("OkButton");
        // OK stays disabled until the CsvImportTable reports a usable mapping through
        // EnableOkButton.
        OkButton.SetEnabled(false);

        CancelButton = root.Q<Button>("CancelButton");
        PanelTitle = root.Q<Label>("MappingTitle");

        if (type == CsvImportTable.CsvImportType.NodesCsv)
        {
            PanelTitle.text = "Nodes CSV Import Wizard";
        }
        else if (type == CsvImportTable.CsvImportType.SegmentsCsv)
        {
            PanelTitle.text = "Segments CSV Import Wizard";
        }
        else if (type == CsvImportTable.CsvImportType.MineplanCsv)
        {
            PanelTitle.text = "Mineplan Import Wizard";
        }
        else
        {
            PanelTitle.text = "Unknown";
        }
    }

    /// <summary>
    /// Set up the events for interactions
    /// </summary>
    private void SetupEventHandlers()
    {
        OkButton.clicked -= OkButton_clicked;
        CancelButton.clicked -= CancelButton_clicked;

        OkButton.clicked += OkButton_clicked;
        CancelButton.clicked += CancelButton_clicked;
    }

    /// <summary>
    /// Set up the initial state
    /// </summary>
    private void SetupInitialState()
    {
        // An unknown type passes a null mapping to CsvImportTable.
        var map = type switch
        {
            CsvImportTable.CsvImportType.NodesCsv => new NodeMappings(),
            CsvImportTable.CsvImportType.SegmentsCsv => new SegmentMappings(),
            CsvImportTable.CsvImportType.MineplanCsv => new MinePlanMappings(),
            _ => (GenericCsvColumnMappings)null
        };

        // EnableOkButton is handed over as a callback so the table can toggle OK as the columns
        // are mapped.
        csvHelper = new CsvImportTable(selectedFile, map, EnableOkButton, progressMain);
        csvHelper.InitialRead();

        csvHelper.InitialiseCsvImportPanel(root);
    }

    public void EnableOkButton(bool enable)
    {
        OkButton.SetEnabled(enable);
    }

    /// <summary>
    /// Close the wizard
    /// </summary>
    private void CancelButton_clicked()
    {
        csvHelper.Cancel();
        AlmaModalWizardManager.CloseWizard();
    }

    /// <summary>
    /// Load the elements from the file selected
    /// </summary>
    private async void OkButton_clicked() 
    {
        // Show that the panel is closing
        OkButton.SetEnabled(false);
        // Reading worldBound is meant to push a layout pass so the disabled OK shows before the
        // long await.
        var val = this.root.worldBound; // do a layout change notification

        // Final mapping
        GenericCsvColumnMappings map = csvHelper.GetMap();

        // If no instance exists nothing is imported, but the wizard still closes.
        var almaInstance = ALMAInstance.GetInstance();
        if (almaInstance != null)
        {
            // Set the haulnet properties for this import
            await almaInstance.SetAlmaPropertiesHaulnet(log);

            // Import the file
            if (type == CsvImportTable.CsvImportType.NodesCsv)
            {
                // The map cast must match the type chosen in SetupInitialState, which the same
                // type switch guarantees.
                await almaInstance.callGetAlmaLocationsFromFile(selectedFile, (NodeMappings)map, progressMain, log);
            }
            else if (type == CsvImportTable.CsvImportType.SegmentsCsv)
            {
                await almaInstance.callGetNetworkFromFile(selectedFile, (SegmentMappings)map, progressMain, log);
            }
            else if (type == CsvImportTable.CsvImportType.MineplanCsv)
            {
                await almaInstance.callGetMinePlanFromFile(selectedFile, (MinePlanMappings)map, progressMain, log);
            }
        }

        // Close the popup, unless an error dialog has already taken its place
        if (root.panel != null)
            AlmaModalWizardManager.CloseWizard();
    }
}
