/*
 * Edits a truck in a tabbed form. The truck passed to Initialize becomes the root's data source,
 * and each tab (weights, rimpull, retard, speed by grade, speed by deflection) is filled by its
 * own table helper. OK builds a new Truck from the name field and from every helper's GetObject.
 * It replaces the original through the manager only if the new truck is valid. FinaliseTruck
 * therefore depends on SetupTruck having created all seven helpers first.
 */
using ALMACore.Core.DataTypes;
using ALMACore.Equipment;
using ALMACore.UiHelper;
using UnityEngine;
using UnityEngine.UIElements;

public class TruckCreationWizard : IWizard
{
    public static readonly string template = "UI/Main/MainBottom/EquipmentTab/Editor/TruckEditor";
    /// <summary>
    /// There is one helper per tab section. The grade and deflection tabs each hold an empty and a
    /// loaded helper.
    /// </summary>
    private WeightsTable trucksWeightHelper;
    private MultiRimpullTable trucksRimpullHelper;
    private SpeedGradeTable trucksSpeedGradeHelperEmpty;
    private SpeedGradeTable trucksSpeedGradeHelperLoaded;
    private SpeedDeflectionTable trucksSpeedDeflectionHelperEmpty;
    private SpeedDeflectionTable trucksSpeedDeflectionHelperLoaded;
    private MultiRimpullTable trucksRetardlHelper;
    private VisualElement root;
    private Truck truck;
    private Button OkButton;
    private Button CancelButton;
    private ALMAManager alma;
    private ALMAProgressHelper progress;
    private Logger log;

    public void Initialize(VisualElement templateInstance, object obj, ALMAProgressHelper progress, Logger log)
    {
        root = templateInstance;
        truck = obj as Truck;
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
        return "Truck Creation Wizard";
    }

    public string GetWizardTemplatePath()
    {
        return template;
    }

    private void CacheUIReferences()
    {
        OkButton = root.Q<Button>("OkButton");
        CancelButton = root.Q<Button>("CancelButton");
    }

    private void SetupEventHandlers()
    {
        OkButton.clicked -= OkButton_clicked;
        CancelButton.clicked -= CancelButton_clicked;

        // Buttons
        OkButton.clicked += OkButton_clicked;
        CancelButton.clicked += CancelButton_clicked;
    }

    private void SetupInitialState()
    {
        // Initialize UI state if needed
        SetupTruck(truck, root);
    }

    private void SetupTruck(Truck t, VisualElement root)
    {
        // Binding the truck to the root lets template bindings read its properties. Each tab below
        // is then found by element name and handed to its setup method.
        root.dataSource = t;

        VisualElement weightsVisualTree = root.Q<VisualElement>("WeightsTab");
        SetupWeights(t, weightsVisualTree);

        VisualElement rimpullVisual = root.Q<VisualElement>("RimpullTab");
        SetupRimpullTables(t, rimpullVisual);

        VisualElement rimpullRetardVisual = root.Q<VisualElement>("RetardTab");
        SetupRetardTables(t, rimpullRetardVisual);

        VisualElement gradeVisual = root.Q<VisualElement>("GradeTab");
        SetupSpeedGrade(t, gradeVisual);

        VisualElement deflectionVisual = root.Q<VisualElement>("DeflectionTab");
        SetupSpeedDeflection(t, deflectionVisual);
    }

    void SetupWeights(Truck t, VisualElement container)
    {
        // The weights helper starts from the truck's current equipment weight.
        trucksWeightHelper = new WeightsTable(t.GetEquipmentWeight());
        trucksWeightHelper.SetupWeightsTable(container);
    }

    void SetupRimpullTables(Truck t, VisualElement container)
    {
        // Rimpull and retard share MultiRimpullTable. The second argument is false here and true
        // for the retard tab.
        trucksRimpullHelper = new MultiRimpullTable(t, false);
        trucksRimpullHelper.InitialiseMultipleRimpullPanel(container);
    }

    void SetupRetardTables(Truck t, VisualElement container)
    {
        trucksRetardlHelper = new MultiRimpullTable(t, true);
        trucksRetardlHelper.InitialiseMultipleRimpullPanel(container);
    }

    void SetupSpeedGrade(Truck t, VisualElement container)
    {
        VisualElement emptyTable = container.Q<VisualElement>("EmptyTable");
        VisualElement loadedTable = container.Q<VisualElement>("LoadedTable");

        // Each table element gets its helper as data source before SetupTable runs. The false/true
        // flag picks the empty or loaded curve from the truck and is passed on to the helper.
        trucksSpeedGradeHelperEmpty = new SpeedGradeTable(t.GetSpeedByGrade(false), false);
        emptyTable.dataSource = trucksSpeedGradeHelperEmpty;
        trucksSpeedGradeHelperEmpty.SetupTable(emptyTable);


        trucksSpeedGradeHelperLoaded = new SpeedGradeTable(t.GetSpeedByGrade(true), true);
        loadedTable.dataSource = trucksSpeedGradeHelperLoaded;
        trucksSpeedGradeHelperLoaded.SetupTable(loadedTable);
    }

    void SetupSpeedDeflection(Truck t, VisualElement container)
    {
        VisualElement emptyTable = container.Q<VisualElement>("EmptyTable");
        VisualElement loadedTable = container.Q<VisualElement>("LoadedTable");

        // Same pattern as the grade tab, with deflection curves for the empty and loaded states.
        trucksSpeedDeflectionHelperEmpty = new SpeedDeflectionTable(t.GetSpeedByDeflection(false), false);
        emptyTable.dataSource = trucksSpeedDeflectionHelperEmpty;
        trucksSpeedDeflectionHelperEmpty.SetupTable(emptyTable);


        trucksSpeedDeflectionHelperLoaded = new SpeedDeflectionTable(t.GetSpeedByDeflection(true), true);
        loadedTable.dataSource = trucksSpeedDeflectionHelperLoaded;
        trucksSpeedDeflectionHelperLoaded.SetupTable(loadedTable);
    }

    private void CancelButton_clicked()
    {
        AlmaModalWizardManager.CloseWizard();
    }

    async private void OkButton_clicked()
    {
        // The new truck is built from the form, leaving the original untouched until UpdateTruck
        // is called.
        Truck newTruck = FinaliseTruck();

        // Only the first item of the validity result is checked. When it is false, the wizard
        // stays open and nothing is saved.
        if (newTruck.IsValid().Item1)
        {
            Rect wb = root.worldBound;
            // Passes the original truck and its replacement to the manager. The wizard closes only
            // after the update completes.
            await ALMAInstance.GetInstance().UpdateTruck(truck, newTruck, -1, null, null);
            AlmaModalWizardManager.CloseWizard();
        }
    }

    public Truck FinaliseTruck()
    {
        // The name is read directly from TruckNameField, which is not cached with the buttons.
        string truckName = root.Q<TextField>("TruckNameField").text;

        EquipmentWeight weight = trucksWeightHelper.GetObject();
        RimpullTable[] rimpullTables = trucksRimpullHelper.GetObject();
        RimpullTable[] retardTables = trucksRetardlHelper.GetObject();
        SpeedByGradePoints speedByGradeEmpty = trucksSpeedGradeHelperEmpty.GetObject();
        SpeedByGradePoints speedByGradeLoaded = trucksSpeedGradeHelperLoaded.GetObject();
        SpeedByDeflectionAnglePoints speedByDeflectionEmpty = trucksSpeedDeflectionHelperEmpty.GetObject();
        SpeedByDeflectionAnglePoints speedByDeflectionLoaded = trucksSpeedDeflectionHelperLoaded.GetObject();

        return new Truck(truckName, weight, rimpullTables, retardTables, speedByGradeEmpty, speedByGradeLoaded, speedByDeflectionEmpty, speedByDeflectionLoaded);
    }
}
