// Stands in for the Unity scene of the main window, as the player loads it: the objects and the
// serialized fields the scripts expect, with blank placeholders where the scene holds art.
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UIElements;
using XCharts.Runtime;

/// <summary>
/// Builds the scene in one pass: each scripted object is made inactive, given its components and
/// serialized references, then activated, so its fields are set before it runs. Cameras come before
/// the gizmo and logo that take one, the chart and logo are built before the UI document that takes
/// references to them, and Placeholders fills any unset public or SerializeField material and
/// GameObject fields with blank ones.
/// </summary>
public static class SceneBuilder
{
    public const int GizmoLayer = 6;

    public static void Build()
    {
        LayerMask.SetLayerName(GizmoLayer, "GizmoLayer");

        // the manager wakes first: it registers itself before the screen asks for it
        var manager = Inactive("ALMAManager");
        Placeholders(manager.AddComponent<ALMAManagerV2>());
        manager.SetActive(true);

        var rig = new GameObject("CameraRig");
        var cameraObject = new GameObject("NetworkCamera");
        cameraObject.transform.SetParent(rig.transform);
        cameraObject.tag = "MainCamera";
        cameraObject.transform.position = new Vector3(0, 200, -200);
        cameraObject.transform.LookAt(Vector3.zero);
        var camera = cameraObject.AddComponent<Camera>();
        var rigController = cameraObject.AddComponent<CameraRigController>();
        rigController.AssignedCamera = camera;
        rigController.cameraRig = rig.transform;

        var gizmoCameraObject = new GameObject("GizmoRenderCamera");
        // the cube builds its parts at the world origin and turns about it
        gizmoCameraObject.transform.position = new Vector3(0, 0, -5);
        var gizmoCamera = gizmoCameraObject.AddComponent<Camera>();
        gizmoCamera.targetTexture = new RenderTexture(256, 256, 24);

        var gizmo = Inactive("NavigationGizmo");
        gizmo.layer = GizmoLayer;
        Placeholders(gizmo.AddComponent<GizmoCube>());
        gizmo.AddComponent<GizmoCameraFollower>().targetCamera = camera;
        gizmo.SetActive(true);

        var canvas = new GameObject("ChartCanvas");
        canvas.AddComponent<Canvas>();
        canvas.AddComponent<GraphicRaycaster>();
        var chartObject = Inactive("ChartGameObject");
        chartObject.transform.SetParent(canvas.transform);
        chartObject.AddComponent<RectTransform>();
        var chart = chartObject.AddComponent<LineChart>();
        var charts = chartObject.AddComponent<XChartsController>();
        charts.lineChart = chart;
        charts.xZoom = chart.AddChartComponent<DataZoom>();
        charts.y1Zoom = chart.AddChartComponent<DataZoom>();
        charts.y2Zoom = chart.AddChartComponent<DataZoom>();
        charts.grid = chart.AddChartComponent<GridCoord>();
        for (int i = 1; i <= 5; i++)
            chart.AddSerie<Line>("Truck " + i);
        chart.AddSerie<Line>("Elevation");

        var background = Inactive("MatrixBackground");
        background.AddComponent<MeshFilter>().mesh = Plane(200);
        background.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Placeholder"));
        Placeholders(background.AddComponent<MatrixBackground>());
        background.SetActive(true);

        var logo = Inactive("almaSim");
        Placeholders(logo.AddComponent<CoalesceToText>());
        logo.AddComponent<AlwaysFaceCamera>().targetCamera = camera;
        logo.SetActive(true);

        var document = Inactive("UIDocument");
        var uiDocument = document.AddComponent<UIDocument>();
        uiDocument.visualTreeAsset = Resources.Load<VisualTreeAsset>("UI/MainUI");
        var main = document.AddComponent<MainUI>();
        main.MainUIDocument = uiDocument;
        main.almaSim = logo;
        main.chartController = charts;
        document.AddComponent<ThemeManager>();
        document.SetActive(true);
    }

    /// <summary>A flat square of the given size about the origin, facing up.</summary>
    private static Mesh Plane(float size)
    {
        float h = size / 2;
        var mesh = new Mesh { name = "Plane" };
        mesh.vertices = new[] { new Vector3(-h, 0, -h), new Vector3(-h, 0, h), new Vector3(h, 0, h), new Vector3(h, 0, -h) };
        mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
        mesh.RecalculateBounds();
        return mesh;
    }

    private static GameObject Inactive(string name)
    {
        var gameObject = new GameObject(name);
        gameObject.SetActive(false);
        return gameObject;
    }

    /// <summary>
    /// Fills the serialized art fields that are still empty with blank placeholders: a material
    /// for each material, a blank template object for each prefab.
    /// </summary>
    private static void Placeholders(Component component)
    {
        foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            bool serialized = field.IsPublic || field.GetCustomAttribute<SerializeField>() != null;
            if (!serialized || field.GetValue(component) != null)
                continue;
            if (field.FieldType == typeof(Material))
            {
                field.SetValue(component, new Material(Shader.Find("Placeholder")) { name = field.Name });
            }
            else if (field.FieldType == typeof(GameObject))
            {
                var template = new GameObject(field.Name);
                template.SetActive(false);
                field.SetValue(component, template);
            }
        }
    }
}
