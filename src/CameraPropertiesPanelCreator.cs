/*
 * Builds the camera properties panel and lets the user recolour seven scene materials. The
 * constructor first appends the camera property rows to root, then hides the shared colour picker,
 * looks up seven button and preview pairs by name, and hands off to SetupHandlers. A click opens
 * the picker at the pointer with one material and its setter. The setter writes the chosen colour
 * to that material when an instance exists and to the matching preview swatch.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class CameraPropertiesPanelCreator
{
    /// <summary>
    /// Resolved through ALMAInstance.GetInstance() on every access rather than cached, so each null
    /// check and material read sees whatever instance exists at that moment.
    /// </summary>
    private ALMAManagerV2 alma => ALMAInstance.GetInstance();
    private VisualElement colorPicker;
    private VisualElement root;

    //Colour settings
    Button PointsBut;
    VisualElement PointsPreview;

    Button SegmentsBut;
    VisualElement SegmentsPreview;

    Button LoadLocBut;
    VisualElement LoadLocPreview;

    Button CrusherBut;
    VisualElement CrusherPreview;

    Button StockpileBut;
    VisualElement StockpilePreview;

    Button JunctionBut;
    VisualElement JunctionPreview;

    Button SurfaceBut;
    VisualElement SurfacePreview;


    /// <summary>
    /// Holds the handler for the picker opened most recently; SpawnColorPicker closes it before
    /// replacing it, so one handler at a time is tied to the shared colorPicker element.
    /// </summary>
    private ColourPickerHandler colorPickerHelper;
    public CameraPropertiesPanelCreator(VisualElement root, VisualElement colorPicker)
    {
        this.root = root;
        // Property rows are appended to root before the named buttons and previews are queried
        // below.
        SetupProperties(root);

        this.colorPicker = colorPicker;
        // The picker starts hidden; SpawnColorPicker makes it visible again with
        // DisplayStyle.Flex.
        colorPicker.style.display = DisplayStyle.None;


        PointsBut = root.Q<Button>("PointsButton");
        PointsPreview = root.Q<VisualElement>("PointsPreview");

        SegmentsBut = root.Q<Button>("SegmentsButton");
        SegmentsPreview = root.Q<VisualElement>("SegmentsPreview");

        LoadLocBut = root.Q<Button>("LoadLocButton");
        LoadLocPreview = root.Q<VisualElement>("LoadLocPreview");

        CrusherBut = root.Q<Button>("CrusherButton");
        CrusherPreview = root.Q<VisualElement>("CrusherPreview");

        StockpileBut = root.Q<Button>("StockpileButton");
        StockpilePreview = root.Q<VisualElement>("StockpilePreview");

        JunctionBut = root.Q<Button>("JunctionButton");
        JunctionPreview = root.Q<VisualElement>("JunctionPreview");

        SurfaceBut = root.Q<Button>("SurfaceButton");
        SurfacePreview = root.Q<VisualElement>("SurfacePreview");

        // Must run after the queries above, since it reads every button and preview field.
        SetupHandlers();
    }

    /// <summary>
    /// Seeds each preview swatch with the current colour of its matching material, a step skipped
    /// when no instance is available, then wires each button's click to its own handler.
    /// </summary>
    private void SetupHandlers()
    {
        if (alma != null)
        {
            PointsPreview.style.backgroundColor = alma.pointMaterial.color;
            SegmentsPreview.style.backgroundColor = alma.segmentMaterial.color;
            LoadLocPreview.style.backgroundColor = alma.locationLoadMaterial.color;
            CrusherPreview.style.backgroundColor = alma.locationDumpMaterial.color;
            StockpilePreview.style.backgroundColor = alma.locationStockpileMaterial.color;
            JunctionPreview.style.backgroundColor = alma.locationJunctionMaterial.color;
            SurfacePreview.style.backgroundColor = alma.surfaceMaterial.color;
        }


        PointsBut.RegisterCallback<ClickEvent>(PointClicked);

        SegmentsBut.RegisterCallback<ClickEvent>(SegmentClicked);

        LoadLocBut.RegisterCallback<ClickEvent>(LoadLocClicked);

        CrusherBut.RegisterCallback<ClickEvent>(CrusherClicked);

        StockpileBut.RegisterCallback<ClickEvent>(StockpileClicked);

        JunctionBut.RegisterCallback<ClickEvent>(JunctionClicked);

        SurfaceBut.RegisterCallback<ClickEvent>(SurfaceClicked);
    }

    private void SurfaceClicked(ClickEvent evt)
    {
        SpawnColorPicker(evt.position, alma.surfaceMaterial, SetSurfaceColor);
    }

    /// <summary>
    /// Setters like this one are passed to the picker as its callback; they write the material only
    /// when an instance exists but always update the preview swatch, so the swatch shows the picked
    /// colour either way.
    /// </summary>
    private void SetSurfaceColor(Color color)
    {
        if (alma != null)
        {
            alma.surfaceMaterial.color = color;
        }

        SurfacePreview.style.backgroundColor = color;
    }

    private void JunctionClicked(ClickEvent evt)
    {
        SpawnColorPicker(evt.position, alma.locationJunctionMaterial, SetJunctionColor);
    }

    private void SetJunctionColor(Color color)
    {
        if (alma != null)
        {
            alma.locationJunctionMaterial.color = color;
        }

        JunctionPreview.style.backgroundColor = color;
    }

    private void StockpileClicked(ClickEvent evt)
    {
        SpawnColorPicker(evt.position, alma.locationStockpileMaterial, SetStockpileColor);
    }

    private void SetStockpileColor(Color color)
    {
        if (alma != null)
        {
            alma.locationStockpileMaterial.color = color;
        }

        StockpilePreview.style.backgroundColor = color;
    }

    /// <summary>
    /// The crusher button edits locationDumpMaterial, not a material named after crushers.
    /// </summary>
    private void CrusherClicked(ClickEvent evt)
    {
        SpawnColorPicker(evt.position, alma.locationDumpMaterial, SetCrusherColor);
    }

    private void SetCrusherColor(Color color)
    {
        if (alma != null)
        {
            alma.locationDumpMaterial.color = color;
        }

        CrusherPreview.style.backgroundColor = color;
    }

    private void LoadLocClicked(ClickEvent evt)
    {
        SpawnColorPicker(evt.position, alma.locationLoadMaterial, SetLoadLocCColor);
    }

    private void SetLoadLocCColor(Color color)
    {
        if (alma != null)
        {
            alma.locationLoadMaterial.color = color;
        }

        LoadLocPreview.style.backgroundColor = color;
    }

    private void SegmentClicked(ClickEvent evt)
    {
        SpawnColorPicker(evt.position, alma.segmentMaterial, SetSegmentColor);
    }

    private void SetSegmentColor(Color color)
    {
        if (alma != null)
        {
            alma.segmentMaterial.color = color;
        }

        SegmentsPreview.style.backgroundColor = color;
    }

    private void PointClicked(ClickEvent evt)
    {
        SpawnColorPicker(evt.position, alma.pointMaterial, SetPointColor);
    }

    private void SetPointColor(Color color)
    {
        if (alma != null)
        {
            alma.pointMaterial.color = color;
        }

        PointsPreview.style.backgroundColor = color;
    }


    /// <summary>
    /// Closes any previous handler, creates a new one bound to this material and setter, then
    /// places the shared picker at the click position with absolute positioning and shows it; a
    /// click at (120, 40) gives left 120 and top 40.
    /// </summary>
    private void SpawnColorPicker(Vector2 pos, Material material, Action<Color> callback)
    {
        if (colorPickerHelper != null)
        {
            colorPickerHelper.Close();
        }

        colorPickerHelper = new ColourPickerHandler(colorPicker, material, callback);

        colorPicker.style.position = Position.Absolute;
        colorPicker.style.left = pos.x;
        colorPicker.style.top = pos.y;
        colorPicker.style.display = DisplayStyle.Flex;
    }

    /// <summary>
    /// Builds a flat list in root: for each category, a header from the category template, then one
    /// boolean row per PropertyEnablers entry, then one float row per PropertyValues entry, each
    /// bound through dataSource. Two categories with one enabler and two values each yield eight
    /// elements: header, boolean, float, float, then the same again.
    /// </summary>
    private void SetupProperties(VisualElement root)
    {
        // Each template is loaded once here and cloned per row, so every CloneTree call gives a
        // fresh element tree.
        var categoryTemplate = Resources.Load<VisualTreeAsset>("UI/Main/MainRight/Properties/CategorySeperator");
        var booleanTemplate = Resources.Load<VisualTreeAsset>("UI/Main/MainRight/Properties/BooleanProperty");
        var floatValueTemplate = Resources.Load<VisualTreeAsset>("UI/Main/MainRight/Properties/FloatProperty");

        foreach (var propertyCategory in CameraUiProperties.MainProperties)
        {
            var categoryElement = categoryTemplate.CloneTree();
            categoryElement.dataSource = propertyCategory;

            root.Add(categoryElement);

            foreach (var booleanProperty in propertyCategory.PropertyEnablers)
            {
                var propertyElement = booleanTemplate.CloneTree();
                propertyElement.dataSource = booleanProperty;

                root.Add(propertyElement);
            }

            foreach (var floatProperty in propertyCategory.PropertyValues)
            {
                var propertyElement = floatValueTemplate.CloneTree();
                propertyElement.dataSource = floatProperty;

                root.Add(propertyElement);
            }
        }
    }
}
