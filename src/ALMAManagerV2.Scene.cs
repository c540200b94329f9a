using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ALMACore.Core.DataTypes;
using ALMACore.HaulNet;
using ALMACore.HaulNet.Optimiser;
using ALMACore.IO;
using ALMACore.UiHelper;
using SelviNix;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;
using static ALMACore.HaulNet.HaulSegmentProperties;

/// <summary>
/// The scene half of the manager: it draws the core's network (nodes, locations, segments) and the
/// DXF surfaces as GameObjects, keeps the selection, and turns clicks and context-menu edits into
/// undoable core actions. Scene units are model metres times 0.001, shifted by the offset the
/// camera rig keeps (CameraRigController.UpdateViewBounds); the model's Z (elevation) is the
/// scene's y.
/// </summary>
public partial class ALMAManagerV2 : MonoBehaviour
{
    #region Scene state

    private const double SceneScale = 0.001;
    private const string SceneGeneratedBy = "ALMASim";

    /// <summary>
    /// What is selected, by kind, as the context menus read it.
    /// </summary>
    public class SceneSelection
    {
        public AlmaJunction[] Locations;
        public (AlmaPoint, AlmaPoint)[] Segments;
        public AlmaPoint[] Nodes;
    }

    private GameObject sceneNetworkRoot;
    private GameObject sceneSurfaceRoot;
    private GameObject sceneRotationPivot;
    private CameraRigController sceneRig;

    // Scene objects of the last redraw and what they stand for.
    private readonly Dictionary<GameObject, AlmaPoint> sceneNodes = new Dictionary<GameObject, AlmaPoint>();
    private readonly Dictionary<GameObject, AlmaJunction> sceneLocations = new Dictionary<GameObject, AlmaJunction>();
    private readonly Dictionary<GameObject, (AlmaPoint, AlmaPoint)> sceneSegments = new Dictionary<GameObject, (AlmaPoint, AlmaPoint)>();
    private readonly Dictionary<AlmaPoint, GameObject> scenePointObjects = new Dictionary<AlmaPoint, GameObject>();
    private readonly Dictionary<(AlmaPoint, AlmaPoint), GameObject> sceneSegmentObjects = new Dictionary<(AlmaPoint, AlmaPoint), GameObject>();
    private readonly Dictionary<AlmaPoint, AlmaJunction> sceneJunctions = new Dictionary<AlmaPoint, AlmaJunction>();
    private readonly Dictionary<AlmaPoint, List<AlmaPoint>> sceneAdjacency = new Dictionary<AlmaPoint, List<AlmaPoint>>();
    private AlmaString[] sceneStrings = new AlmaString[0];
    private ReadOnlyAlmaNet sceneNet;

    // The surfaces in table order.
    private readonly List<(GameObject go, DXFTriangulation surface)> sceneSurfaces = new List<(GameObject go, DXFTriangulation surface)>();
    private bool sceneSurfacePushPending;

    // Selection, kept by core keys so that it outlives a redraw.
    private readonly List<AlmaPoint> sceneSelectedPoints = new List<AlmaPoint>();
    private readonly List<(AlmaPoint, AlmaPoint)> sceneSelectedSegments = new List<(AlmaPoint, AlmaPoint)>();
    private readonly HashSet<int> sceneShownFlags = new HashSet<int>();
    private readonly HashSet<(AlmaPoint, AlmaPoint)> scenePathSegments = new HashSet<(AlmaPoint, AlmaPoint)>();
    private bool sceneCtrlPressed;

    // Drawing: the point the next segment starts from, and the surface it was picked on.
    private AlmaPoint sceneDrawStart;
    private string sceneDrawSurfaceName = "";

    private Vector3 sceneOffset = Vector3.zero;
    private float sceneNodeRadius = 0.002f;
    private Material scenePathMaterial;
    private Material sceneFlaggedMaterial;

    private readonly UiNodeProperties sceneNodeProperties = new UiNodeProperties();
    private readonly UiSegmentProperties sceneSegmentProperties = new UiSegmentProperties();
    private VisualElement sceneNodePropertiesPanel;
    private VisualElement sceneSegmentPropertiesPanel;

    private MainUI.OnSelectOptions sceneSelectOption = MainUI.OnSelectOptions.None;
    private MainUI.DrawOptions sceneDrawOption = MainUI.DrawOptions.None;

    #endregion

    #region Modes

    /// <summary>
    /// The tool mode the picking code reads: none (select), draw or delete.
    /// </summary>
    public MainUI.OnSelectOptions CurrentSelectOptions => sceneSelectOption;

    /// <summary>
    /// The draw sub-mode: on a surface, at the Z of the last point, or connecting points.
    /// </summary>
    public MainUI.DrawOptions CurrentDrawOptions => sceneDrawOption;

    /// <summary>
    /// A new mode ends any segment being drawn.
    /// </summary>
    public void SetSelectOption(MainUI.OnSelectOptions option)
    {
        sceneSelectOption = option;
        SetDrawStart(null, "");
        ApplySceneMaterials();
    }

    public void SetDrawOption(MainUI.DrawOptions option)
    {
        sceneDrawOption = option;
        SetDrawStart(null, "");
        ApplySceneMaterials();
    }

    /// <summary>
    /// While Ctrl is held, clicks and rectangles add to the selection instead of replacing it.
    /// </summary>
    public void OnCtrlPressed()
    {
        sceneCtrlPressed = true;
    }

    public void OnCtrlReleased()
    {
        sceneCtrlPressed = false;
    }

    #endregion

    #region Drawing the network

    /// <summary>
    /// Rebuilds the network's scene objects from the core: a Node for every plain point and named
    /// junction, a Location for every bench exit, stockpile and crusher, a Segment for every pair
    /// of joined points. The selection is kept where its objects still exist, and the segment tree
    /// and the export buttons follow the new network.
    /// </summary>
    public async Task RedrawNetwork(ALMAProgressHelper progress = null, Logger log = null)
    {
        log = SceneLog(log);
        bool wasEmpty = sceneNodes.Count == 0 && sceneLocations.Count == 0 && sceneSegments.Count == 0 && sceneSurfaces.Count == 0;

        AlmaString[] strings = new AlmaString[0];
        AlmaJunction[] junctions = new AlmaJunction[0];
        ReadOnlyAlmaNet net = null;
        if (HasNetwork())
        {
            strings = await alma.GetAllAlmaSegments(progress, log) ?? new AlmaString[0];
            junctions = await alma.GetAllAlmaNodes(progress, log) ?? new AlmaJunction[0];
            net = alma.UIHelper_Net_GetAlmaNetProperties(progress, log);
        }

        ClearNetworkObjects();
        sceneNet = net ?? new ReadOnlyAlmaNet();
        sceneStrings = strings;
        foreach (var junction in junctions.Where(j => j?.Point != null))
        {
            sceneJunctions[junction.Point] = junction;
        }

        // Segments as point pairs, with the points each point is joined to.
        var segmentKeys = new List<(AlmaPoint, AlmaPoint)>();
        var seen = new HashSet<(AlmaPoint, AlmaPoint)>();
        foreach (var str in strings.Where(s => s?.Points != null))
        {
            for (int i = 0; i + 1 < str.Points.Length; i++)
            {
                var key = AlmaNet.GetKeyPairCode(str.Points[i], str.Points[i + 1]);
                if (key.Item1.Equals(key.Item2) || !seen.Add(key))
                    continue;
                segmentKeys.Add(key);
                AddSceneNeighbour(key.Item1, key.Item2);
                AddSceneNeighbour(key.Item2, key.Item1);
            }
        }

        if (RefreshSceneOffset())
        {
            RebuildSurfaceMeshes();
        }
        UpdateSceneSizes();

        Transform root = GetSceneRoot(ref sceneNetworkRoot, "Network").transform;
        var points = sceneAdjacency.Keys.Union(sceneJunctions.Keys).ToList();
        foreach (var point in points)
        {
            CreatePointObject(point, root);
        }

        var segmentDictionary = new Dictionary<GameObject, (AlmaPoint, AlmaPoint)>();
        foreach (var key in segmentKeys)
        {
            var go = CreateSegmentObject(key, root);
            if (go != null)
            {
                segmentDictionary[go] = key;
            }
        }

        // Whatever no longer exists leaves the selection and the drawn path.
        sceneSelectedPoints.RemoveAll(p => !scenePointObjects.ContainsKey(p));
        sceneSelectedSegments.RemoveAll(s => !sceneSegmentObjects.ContainsKey(s));
        scenePathSegments.RemoveWhere(s => !sceneSegmentObjects.ContainsKey(s));
        if (sceneDrawStart != null && !scenePointObjects.ContainsKey(sceneDrawStart))
        {
            CreatePointObject(sceneDrawStart, root);
        }

        ApplySceneMaterials();
        UpdateSelectedProperties();
        main?.SetSegmentsVisibility(segmentDictionary, sceneNet, false);
        main?.QueueSimulationDropDownListRebuild();
        // the logo stands in the scene while it holds no network
        main?.EnableAlmaSimLogo(points.Count == 0 && segmentKeys.Count == 0);

        if (wasEmpty && (points.Count > 0 || segmentKeys.Count > 0))
        {
            ResetCameraView();
        }
    }

    private void AddSceneNeighbour(AlmaPoint point, AlmaPoint neighbour)
    {
        if (!sceneAdjacency.TryGetValue(point, out var list))
        {
            sceneAdjacency[point] = list = new List<AlmaPoint>();
        }
        list.Add(neighbour);
    }

    /// <summary>
    /// Objects are switched off at once, so that no pick hits them before the engine destroys
    /// them at the end of the frame.
    /// </summary>
    private void ClearNetworkObjects()
    {
        foreach (var go in sceneNodes.Keys.Concat(sceneLocations.Keys).Concat(sceneSegments.Keys))
        {
            if (go != null)
            {
                go.SetActive(false);
                Destroy(go);
            }
        }
        sceneNodes.Clear();
        sceneLocations.Clear();
        sceneSegments.Clear();
        scenePointObjects.Clear();
        sceneSegmentObjects.Clear();
        sceneJunctions.Clear();
        sceneAdjacency.Clear();
    }

    private GameObject GetSceneRoot(ref GameObject root, string name)
    {
        if (root == null)
        {
            root = new GameObject(name);
        }
        return root;
    }

    /// <summary>
    /// A bench exit, stockpile or crusher is a Location; a plain point or a named junction is a
    /// Node. Both are spheres with a collider, as the picking code casts against.
    /// </summary>
    private GameObject CreatePointObject(AlmaPoint point, Transform parent)
    {
        sceneJunctions.TryGetValue(point, out var junction);
        bool isLocation = junction != null && junction.Type != LocationType.Junction;
        string name = junction != null ? junction.Name : "Node " + point;
        var go = CreateSceneSphere(isLocation ? "Location " + name : name, isLocation ? "Location" : "Node",
            ToScene(point), isLocation ? sceneNodeRadius * 1.5f : sceneNodeRadius, parent, true);
        if (isLocation)
        {
            sceneLocations[go] = junction;
        }
        else
        {
            sceneNodes[go] = point;
        }
        scenePointObjects[point] = go;
        return go;
    }

    private GameObject CreateSceneSphere(string name, string tag, Vector3 position, float radius, Transform parent, bool withCollider)
    {
        var go = new GameObject(name);
        go.tag = tag;
        go.transform.SetParent(parent, false);
        go.transform.position = position;
        // As a primitive sphere: unit diameter scaled to size.
        go.transform.localScale = Vector3.one * (radius * 2f);
        go.AddComponent<MeshRenderer>();
        if (withCollider)
        {
            go.AddComponent<SphereCollider>().radius = 0.5f;
        }
        return go;
    }

    /// <summary>
    /// A segment is a capsule along its local Z from one end point to the other, thinner than the
    /// nodes so that a click near a node picks the node.
    /// </summary>
    private GameObject CreateSegmentObject((AlmaPoint, AlmaPoint) key, Transform parent)
    {
        Vector3 a = ToScene(key.Item1);
        Vector3 b = ToScene(key.Item2);
        Vector3 direction = b - a;
        float length = direction.magnitude;
        if (length <= 0f)
            return null;

        var name = sceneNet.GetAlmaSegmentName(key);
        var go = new GameObject("Segment " + name.Name + " " + key.Item1 + "-" + key.Item2);
        go.tag = "Segment";
        go.transform.SetParent(parent, false);
        go.transform.position = (a + b) * 0.5f;
        Vector3 up = Mathf.Abs(direction.normalized.y) > 0.999f ? Vector3.forward : Vector3.up;
        go.transform.rotation = Quaternion.LookRotation(direction, up);
        float thickness = sceneNodeRadius * 1.2f;
        go.transform.localScale = new Vector3(thickness, thickness, length);
        go.AddComponent<MeshRenderer>();
        var capsule = go.AddComponent<CapsuleCollider>();
        capsule.direction = 2;
        capsule.radius = 0.5f;
        capsule.height = 1f;

        sceneSegments[go] = key;
        sceneSegmentObjects[key] = go;
        return go;
    }

    /// <summary>
    /// Selected objects take the selected materials; otherwise a segment on the drawn path, then a
    /// segment carrying a shown flag, is marked; the rest take their type's material.
    /// </summary>
    private void ApplySceneMaterials()
    {
        foreach (var pair in sceneNodes)
        {
            if (pair.Key == null)
                continue;
            bool selected = sceneSelectedPoints.Contains(pair.Value) || pair.Value.Equals(sceneDrawStart);
            if (sceneJunctions.TryGetValue(pair.Value, out var junction))
            {
                if (selected)
                    MaterialManager.SetSelectedMaterialFor(junction, pair.Key);
                else
                    MaterialManager.SetMaterialFor(junction, pair.Key);
            }
            else if (selected)
            {
                MaterialManager.SetSelectedMaterialFor(pair.Value, pair.Key);
            }
            else
            {
                MaterialManager.SetMaterialFor(pair.Value, pair.Key);
            }
        }

        foreach (var pair in sceneLocations)
        {
            if (pair.Key == null)
                continue;
            if (sceneSelectedPoints.Contains(pair.Value.Point) || pair.Value.Point.Equals(sceneDrawStart))
                MaterialManager.SetSelectedMaterialFor(pair.Value, pair.Key);
            else
                MaterialManager.SetMaterialFor(pair.Value, pair.Key);
        }

        foreach (var pair in sceneSegments)
        {
            if (pair.Key == null)
                continue;
            if (sceneSelectedSegments.Contains(pair.Value))
            {
                MaterialManager.SetSelectedMaterialFor(pair.Value, pair.Key, sceneNet);
            }
            else if (scenePathSegments.Contains(pair.Value))
            {
                pair.Key.GetComponent<Renderer>().sharedMaterial = GetSceneMaterial(ref scenePathMaterial, "Path", new Color(1f, 0.5f, 0f));
            }
            else if (SegmentCarriesShownFlag(pair.Value))
            {
                pair.Key.GetComponent<Renderer>().sharedMaterial = GetSceneMaterial(ref sceneFlaggedMaterial, "Flagged Segment", new Color(0.9f, 0.1f, 0.9f));
            }
            else
            {
                MaterialManager.SetMaterialFor(pair.Value, pair.Key, sceneNet);
            }
        }
    }

    private bool SegmentCarriesShownFlag((AlmaPoint, AlmaPoint) key)
    {
        return sceneShownFlags.Count > 0
               && sceneNet.SegmentFlags.TryGetValue(key, out var flags)
               && flags != null
               && flags.Any(f => sceneShownFlags.Contains(f.GlobalIndex));
    }

    private static Material GetSceneMaterial(ref Material material, string name, Color color)
    {
        if (material == null)
        {
            material = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = name, color = color };
        }
        return material;
    }

    #endregion

    #region Scene space and camera

    private CameraRigController SceneRig
    {
        get
        {
            if (sceneRig == null)
            {
                sceneRig = FindAnyObjectByType<CameraRigController>();
            }
            return sceneRig;
        }
    }

    private Vector3 ToScene(double x, double y, double z)
    {
        return new Vector3(
            (float)((x - sceneOffset.x) * SceneScale),
            (float)((z - sceneOffset.y) * SceneScale),
            (float)((y - sceneOffset.z) * SceneScale));
    }

    private Vector3 ToScene(AlmaPoint p)
    {
        return ToScene(p.X, p.Y, p.Z);
    }

    /// <summary>
    /// The model point at a scene point, rounded as the network rounds its points.
    /// </summary>
    private AlmaPoint ToModel(Vector3 scenePoint)
    {
        int digits = alma != null ? alma.GetAlmaPropertiesHaulnet(null).Points.RoundDigits : 3;
        digits = Math.Max(0, Math.Min(15, digits));
        return new AlmaPoint(
            Math.Round(scenePoint.x / SceneScale + sceneOffset.x, digits),
            Math.Round(scenePoint.z / SceneScale + sceneOffset.z, digits),
            Math.Round(scenePoint.y / SceneScale + sceneOffset.y, digits));
    }

    /// <summary>
    /// The box around the network and the surfaces, in model units with the elevation as y; false
    /// when there is nothing to bound.
    /// </summary>
    private bool TryGetModelBounds(out Vector3 min, out Vector3 max)
    {
        double xmin = double.MaxValue, ymin = double.MaxValue, zmin = double.MaxValue;
        double xmax = double.MinValue, ymax = double.MinValue, zmax = double.MinValue;
        void Add(double x, double y, double z)
        {
            xmin = Math.Min(xmin, x); xmax = Math.Max(xmax, x);
            ymin = Math.Min(ymin, y); ymax = Math.Max(ymax, y);
            zmin = Math.Min(zmin, z); zmax = Math.Max(zmax, z);
        }

        var strings = sceneStrings.Where(s => s?.Points != null && s.Points.Length > 0).ToArray();
        if (alma != null && strings.Length > 0)
        {
            var (low, high) = alma.GetFullAlmaBounds(strings);
            Add(low.X, low.Y, low.Z);
            Add(high.X, high.Y, high.Z);
        }
        foreach (var p in sceneJunctions.Keys)
        {
            Add(p.X, p.Y, p.Z);
        }
        foreach (var (_, surface) in sceneSurfaces)
        {
            if (surface.Vertices == null)
                continue;
            foreach (var v in surface.Vertices)
            {
                Add(v.X, v.Y, v.Z);
            }
        }

        bool any = xmin <= xmax;
        min = any ? new Vector3((float)xmin, (float)zmin, (float)ymin) : Vector3.zero;
        max = any ? new Vector3((float)xmax, (float)zmax, (float)ymax) : Vector3.zero;
        return any;
    }

    /// <summary>
    /// Hands the model's bounds to the camera rig, which keeps the first offset it is given; true
    /// when that offset differs from the one the scene was drawn with, so that what is drawn has
    /// to move.
    /// </summary>
    private bool RefreshSceneOffset()
    {
        var rig = SceneRig;
        if (rig == null || !TryGetModelBounds(out var min, out var max))
            return false;
        var (_, _, offset) = rig.UpdateViewBounds(min, max);
        if (offset.Equals(sceneOffset))
            return false;
        sceneOffset = offset;
        return true;
    }

    /// <summary>
    /// Node size follows the model's extent, so that a node shows a few pixels wide when the
    /// whole model is in view.
    /// </summary>
    private void UpdateSceneSizes()
    {
        if (TryGetModelBounds(out var min, out var max))
        {
            float extent = (max - min).magnitude * (float)SceneScale;
            sceneNodeRadius = Mathf.Clamp(extent * 0.006f, 0.0002f, 0.01f);
        }
    }

    /// <summary>
    /// Frames the whole network and the surfaces; with nothing loaded the view goes back to the
    /// rig's empty bounds.
    /// </summary>
    public void ResetCameraView()
    {
        var rig = SceneRig;
        if (rig == null)
            return;
        if (!TryGetModelBounds(out var min, out var max))
        {
            rig.ResetViewBounds();
            return;
        }
        if (RefreshSceneOffset())
        {
            RebuildSurfaceMeshes();
            RunSceneTask(RedrawNetwork());
        }
        rig.ResetViewToBounds(min, max);
    }

    /// <summary>
    /// The marker of the point the camera orbits about; it has no collider, so picks pass through.
    /// </summary>
    public void DrawRotationPivotAtScenePoint(Vector3 scenePoint)
    {
        if (sceneRotationPivot == null)
        {
            sceneRotationPivot = CreateSceneSphere("RotationPivot", "Untagged", scenePoint, sceneNodeRadius, null, false);
            sceneRotationPivot.GetComponent<Renderer>().sharedMaterial = selectedPointMaterial;
        }
        sceneRotationPivot.transform.position = scenePoint;
        sceneRotationPivot.transform.localScale = Vector3.one * (sceneNodeRadius * 3f);
        sceneRotationPivot.SetActive(true);
    }

    public Task RemoveRotationPivot()
    {
        if (sceneRotationPivot != null)
        {
            sceneRotationPivot.SetActive(false);
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// F5: the scene is drawn again from the core.
    /// </summary>
    public void OnRefreshScene(InputAction.CallbackContext context)
    {
        if (AlmaModalWizardManager.IsWizardOpen)
            return;
        RunSceneTask(RedrawNetwork());
    }

    /// <summary>
    /// Runs a scene task from a handler that cannot wait for it; a fault surfaces on the main
    /// thread's context, where it is logged.
    /// </summary>
    private async void RunSceneTask(Task task)
    {
        await task;
    }

    #endregion

    #region Surfaces

    /// <summary>
    /// Builds the surface's mesh (hardEdges keeps the 3D faces' own edges) and adds it to the scene
    /// as a Surface object with a mesh collider, then lists it in the surface table and tree.
    /// centreView frames the model with the new surface in it. A surface that was not read as an
    /// ASCII DXF of polylines or 3D faces, or that gives no triangles, is refused.
    /// </summary>
    public async Task AddSurface(DXFTriangulation surface, bool hardEdges, bool centreView, ALMAProgressHelper progress, Logger log)
    {
        log = SceneLog(log);
        if (await PrepareSurface(surface, hardEdges, progress, log))
        {
            AddSurfaceObject(surface);
            FinishSurfaceChanges(centreView);
            log?.Log($"Surface {surface.Name} added: {surface.NumVerticies} vertices, {surface.NumTriangles / 3} triangles", ALMAProgressType.Success);
        }
    }

    /// <summary>
    /// As AddSurface for each surface in turn; the table and the view are updated once at the end.
    /// </summary>
    public async Task AddSurfaces(DXFTriangulation[] surfaces, bool hardEdges, bool centreView, ALMAProgressHelper progress, Logger log)
    {
        log = SceneLog(log);
        int added = 0;
        foreach (var surface in surfaces ?? new DXFTriangulation[0])
        {
            var child = progress?.CreateChild(surface?.Name ?? "Surface", 1);
            if (await PrepareSurface(surface, hardEdges, child, log))
            {
                AddSurfaceObject(surface);
                added++;
            }
        }
        if (added > 0)
        {
            FinishSurfaceChanges(centreView);
        }
        progress?.Report(100, added > 0 ? ALMAProgressType.Success : ALMAProgressType.Warning);
        log?.Log($"{added} of {surfaces?.Length ?? 0} surfaces added", added > 0 ? ALMAProgressType.Success : ALMAProgressType.Warning);
    }

    private async Task<bool> PrepareSurface(DXFTriangulation surface, bool hardEdges, ALMAProgressHelper progress, Logger log)
    {
        if (surface == null)
            return false;
        if (!surface.Initialised)
        {
            log?.Log($"{surface.FileName} is not an ASCII DXF of polylines or 3D faces: no surface added", ALMAProgressType.Error);
            progress?.Report(100, ALMAProgressType.Error);
            return false;
        }
        try
        {
            // A surface read from its cache file has its mesh already; building again would
            // append a second copy.
            if (surface.NumTriangles == 0)
            {
                await surface.GetMeshParameters(hardEdges, progress, log);
            }
        }
        catch (Exception e)
        {
            log?.Log($"{surface.FileName}: the surface cannot be triangulated: {e.Message}", ALMAProgressType.Error);
            progress?.Report(100, ALMAProgressType.Error);
            return false;
        }
        if (surface.NumTriangles < 3)
        {
            log?.Log($"{surface.FileName} gives no triangles: no surface added", ALMAProgressType.Error);
            progress?.Report(100, ALMAProgressType.Error);
            return false;
        }
        progress?.Report(100, ALMAProgressType.Success);
        return true;
    }

    private void AddSurfaceObject(DXFTriangulation surface)
    {
        var go = new GameObject(surface.Name);
        go.tag = "Surface";
        go.transform.SetParent(GetSceneRoot(ref sceneSurfaceRoot, "Surfaces").transform, false);
        go.AddComponent<MeshFilter>();
        go.AddComponent<MeshRenderer>().sharedMaterial = surfaceMaterial;
        go.AddComponent<MeshCollider>();
        sceneSurfaces.Add((go, surface));
    }

    /// <summary>
    /// The new surfaces may widen the model: when the scene offset moves, everything is placed
    /// again. Then the meshes are built, the view framed if asked, and the list pushed to MainUI.
    /// </summary>
    private void FinishSurfaceChanges(bool centreView)
    {
        bool moved = RefreshSceneOffset();
        UpdateSceneSizes();
        RebuildSurfaceMeshes();
        if (moved)
        {
            RunSceneTask(RedrawNetwork());
        }
        if (centreView)
        {
            ResetCameraView();
        }
        PushSurfaces();
    }

    private void RebuildSurfaceMeshes()
    {
        foreach (var (go, surface) in sceneSurfaces)
        {
            if (go != null)
            {
                BuildSurfaceMesh(go, surface);
            }
        }
    }

    /// <summary>
    /// Each triangle is wound to face up in the scene, since picks from above pass through faces
    /// seen from behind.
    /// </summary>
    private void BuildSurfaceMesh(GameObject go, DXFTriangulation surface)
    {
        Vector3[] vertices = surface.Vertices.Select(v => ToScene(v.X, v.Y, v.Z)).ToArray();
        var triangles = new List<int>(surface.NumTriangles);
        var source = surface.Triangles;
        for (int i = 0; i + 2 < source.Count; i += 3)
        {
            int a = source[i], b = source[i + 1], c = source[i + 2];
            if (a < 0 || b < 0 || c < 0 || a >= vertices.Length || b >= vertices.Length || c >= vertices.Length)
                continue;
            Vector3 normal = Vector3.Cross(vertices[b] - vertices[a], vertices[c] - vertices[a]);
            if (normal.y < 0f)
            {
                (b, c) = (c, b);
            }
            triangles.Add(a);
            triangles.Add(b);
            triangles.Add(c);
        }

        var mesh = new Mesh { name = surface.Name };
        mesh.vertices = vertices;
        mesh.triangles = triangles.ToArray();
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        go.GetComponent<MeshFilter>().sharedMesh = mesh;
        go.GetComponent<MeshCollider>().sharedMesh = mesh;
    }

    /// <summary>
    /// The surfaces in table order go to the surface table and the surface tree.
    /// </summary>
    private void PushSurfaces()
    {
        var dictionary = new Dictionary<GameObject, DXFTriangulation>();
        foreach (var (go, surface) in sceneSurfaces)
        {
            dictionary[go] = surface;
        }
        main?.SetSurfaces(dictionary);
    }

    /// <summary>
    /// MainUI removes its own table row after a removal it is told of, so the new list reaches it
    /// only once its removal loop is over.
    /// </summary>
    private async void PushSurfacesLater()
    {
        if (sceneSurfacePushPending)
            return;
        sceneSurfacePushPending = true;
        await Task.Yield();
        sceneSurfacePushPending = false;
        PushSurfaces();
    }

    /// <summary>
    /// Removes the surface at the table index from the scene; false when there is none.
    /// </summary>
    public bool RemoveSurface(int index)
    {
        if (index < 0 || index >= sceneSurfaces.Count)
            return false;
        var go = sceneSurfaces[index].go;
        sceneSurfaces.RemoveAt(index);
        if (go != null)
        {
            go.SetActive(false);
            Destroy(go);
        }
        PushSurfacesLater();
        return true;
    }

    /// <summary>
    /// Orders the surfaces by name, ignoring case, keeping the order of equal names.
    /// </summary>
    public void SortSurfaces()
    {
        var sorted = sceneSurfaces.OrderBy(s => s.surface.Name ?? "", StringComparer.OrdinalIgnoreCase).ToList();
        sceneSurfaces.Clear();
        sceneSurfaces.AddRange(sorted);
        PushSurfaces();
    }

    public void SetSurfaceName(int index, string name)
    {
        if (index < 0 || index >= sceneSurfaces.Count || string.IsNullOrEmpty(name))
            return;
        var (go, surface) = sceneSurfaces[index];
        surface.Name = name;
        if (go != null)
            go.name = name;
        PushSurfaces();
    }

    public void SetSurfaceGroupName(int index, string groupName)
    {
        if (index < 0 || index >= sceneSurfaces.Count || string.IsNullOrEmpty(groupName))
            return;
        sceneSurfaces[index].surface.GroupName = groupName;
        PushSurfaces();
    }

    /// <summary>
    /// Shows or hides the surface's object; the table and the tree are refreshed from it.
    /// </summary>
    public void SetSurfaceVisibility(int index, bool isVisible)
    {
        if (index < 0 || index >= sceneSurfaces.Count)
            return;
        var go = sceneSurfaces[index].go;
        if (go != null)
            go.SetActive(isVisible);
        PushSurfaces();
    }

    #endregion

    #region Selection

    /// <summary>
    /// The selected nodes, segments and locations.
    /// </summary>
    public SceneSelection GetSelectedObjects()
    {
        return new SceneSelection
        {
            Locations = GetSelectedLocations(),
            Segments = GetSelectedSegments(),
            Nodes = sceneSelectedPoints.Where(p => scenePointObjects.TryGetValue(p, out var go) && sceneNodes.ContainsKey(go)).ToArray()
        };
    }

    /// <summary>
    /// The scene objects of the selected nodes.
    /// </summary>
    public List<GameObject> GetSelectedPoints()
    {
        return sceneSelectedPoints
            .Select(p => scenePointObjects.TryGetValue(p, out var go) ? go : null)
            .Where(go => go != null && sceneNodes.ContainsKey(go))
            .ToList();
    }

    public (AlmaPoint, AlmaPoint)[] GetSelectedSegments()
    {
        return sceneSelectedSegments.ToArray();
    }

    public AlmaJunction[] GetSelectedLocations()
    {
        return sceneSelectedPoints
            .Select(p => scenePointObjects.TryGetValue(p, out var go) && sceneLocations.TryGetValue(go, out var j) ? j : null)
            .Where(j => j != null)
            .ToArray();
    }

    /// <summary>
    /// The merged properties of the selected segments, as the segment context menu shows them.
    /// </summary>
    public UiSegmentProperties SelectedSegmentProperties => sceneSegmentProperties;

    public void clearAllCurrentSelections()
    {
        sceneSelectedPoints.Clear();
        sceneSelectedSegments.Clear();
        SetDrawStart(null, "");
        OnSceneSelectionChanged();
    }

    /// <summary>
    /// Selects the segments of these objects (the segment tree's selection) and nothing else.
    /// </summary>
    public void SetSelectedSegments(List<GameObject> segments)
    {
        sceneSelectedPoints.Clear();
        sceneSelectedSegments.Clear();
        foreach (var go in segments ?? new List<GameObject>())
        {
            if (go != null && sceneSegments.TryGetValue(go, out var key) && !sceneSelectedSegments.Contains(key))
            {
                sceneSelectedSegments.Add(key);
            }
        }
        OnSceneSelectionChanged();
    }

    /// <summary>
    /// Marks the segments that carry any of these global flags.
    /// </summary>
    public void SetShowSegmentsWithFlag(List<int> globalIndices)
    {
        sceneShownFlags.Clear();
        foreach (int index in globalIndices ?? new List<int>())
        {
            sceneShownFlags.Add(index);
        }
        ApplySceneMaterials();
    }

    /// <summary>
    /// Binds the node panel to the selected nodes' properties.
    /// </summary>
    public void RegisterNodeProperties(VisualElement panel)
    {
        sceneNodePropertiesPanel = panel;
        if (panel != null)
            panel.dataSource = sceneNodeProperties;
        UpdateSelectedProperties();
    }

    /// <summary>
    /// Binds the segment panel to the selected segments' properties.
    /// </summary>
    public void RegisterSegmentProperties(VisualElement panel)
    {
        sceneSegmentPropertiesPanel = panel;
        if (panel != null)
            panel.dataSource = sceneSegmentProperties;
        UpdateSelectedProperties();
    }

    /// <summary>
    /// A click picks one object; with Ctrl it is added to the selection, or taken out of it.
    /// </summary>
    private void SelectPoint(AlmaPoint point)
    {
        if (!sceneCtrlPressed)
        {
            sceneSelectedPoints.Clear();
            sceneSelectedSegments.Clear();
            sceneSelectedPoints.Add(point);
        }
        else if (!sceneSelectedPoints.Remove(point))
        {
            sceneSelectedPoints.Add(point);
        }
        OnSceneSelectionChanged();
    }

    private void SelectSegment((AlmaPoint, AlmaPoint) key)
    {
        if (!sceneCtrlPressed)
        {
            sceneSelectedPoints.Clear();
            sceneSelectedSegments.Clear();
            sceneSelectedSegments.Add(key);
        }
        else if (!sceneSelectedSegments.Remove(key))
        {
            sceneSelectedSegments.Add(key);
        }
        OnSceneSelectionChanged();
    }

    private void OnSceneSelectionChanged()
    {
        ApplySceneMaterials();
        UpdateSelectedProperties();
    }

    /// <summary>
    /// Gathers the selection into the node and segment properties; a field the selection
    /// disagrees on is marked multiple. Each panel shows only while its kind is selected.
    /// </summary>
    private void UpdateSelectedProperties()
    {
        var nodes = sceneNodeProperties;
        nodes.SetNew();
        foreach (var point in sceneSelectedPoints)
        {
            sceneJunctions.TryGetValue(point, out var junction);
            string name = junction?.Name ?? "";
            LocationType type = junction?.Type ?? LocationType.Junction;
            if (nodes.Count == 0)
            {
                nodes.Name = name;
                nodes.Type = type;
                nodes.X = point.X;
                nodes.Y = point.Y;
                nodes.Z = point.Z;
            }
            else
            {
                nodes.MultipleName |= nodes.Name != name;
                nodes.MultipleType |= nodes.Type != type;
                nodes.MultipleX |= nodes.X != point.X;
                nodes.MultipleY |= nodes.Y != point.Y;
                nodes.MultipleZ |= nodes.Z != point.Z;
            }
            nodes.Count++;
        }
        nodes.Update();

        var segments = sceneSegmentProperties;
        segments.SetNew();
        var net = sceneNet ?? new ReadOnlyAlmaNet();
        foreach (var key in sceneSelectedSegments)
        {
            AlmaString.ComputeSlopeAndDistances(key.Item1, key.Item2, out double slope, out double length);
            double rr = net.GetAlmaSegmentRollingResistance(key);
            var roadType = net.GetAlmaSegmentRoadTypes(key);
            var name = net.GetAlmaSegmentName(key);
            int connections = SceneDegree(key.Item1) + SceneDegree(key.Item2) - 2;
            if (segments.Count == 0)
            {
                segments.Length = length;
                segments.Slope = slope;
                segments.RR = rr;
                segments.RoadType = roadType;
                segments.Name = name;
                segments.Connections = connections;
            }
            else
            {
                segments.MultipleLength |= segments.Length != length;
                segments.MultipleSlope |= segments.Slope != slope;
                segments.MultipleRR |= segments.RR != rr;
                segments.MultipleRoadTypes |= segments.RoadType != roadType;
                segments.MultipleSegmentName |= segments.Name.Name != name.Name;
                segments.MultipleGroupName |= segments.Name.GroupName != name.GroupName;
                segments.MultipleConnections |= segments.Connections != connections;
            }
            segments.Count++;
        }
        foreach (var flag in net.GlobalFlagList ?? new List<HaulSegmentRestrictionFlag>())
        {
            int carrying = sceneSelectedSegments.Count(key =>
                net.SegmentFlags.TryGetValue(key, out var flags) && flags != null && flags.Any(f => f.GlobalIndex == flag.GlobalIndex));
            segments.flagList[flag.GlobalIndex] = (segments.Count > 0 && carrying == segments.Count, carrying > 0 && carrying < segments.Count);
        }
        segments.Update();

        if (sceneNodePropertiesPanel != null)
            sceneNodePropertiesPanel.style.display = nodes.Count > 0 ? DisplayStyle.Flex : DisplayStyle.None;
        if (sceneSegmentPropertiesPanel != null)
            sceneSegmentPropertiesPanel.style.display = segments.Count > 0 ? DisplayStyle.Flex : DisplayStyle.None;
    }

    private int SceneDegree(AlmaPoint point)
    {
        return sceneAdjacency.TryGetValue(point, out var list) ? list.Count : 0;
    }

    /// <summary>
    /// Selects what the rectangle (viewport coordinates, 0 to 1, y up) holds: with insideOnly a
    /// segment must lie wholly inside, otherwise touching it is enough. Without Ctrl the old
    /// selection goes.
    /// </summary>
    public Task callSelectObjects(Camera camera, Rect viewportRect, bool insideOnly)
    {
        if (camera == null)
            return Task.CompletedTask;
        if (!sceneCtrlPressed)
        {
            sceneSelectedPoints.Clear();
            sceneSelectedSegments.Clear();
        }

        foreach (var pair in scenePointObjects)
        {
            if (pair.Value == null || !pair.Value.activeInHierarchy || sceneSelectedPoints.Contains(pair.Key))
                continue;
            var p = ToViewport(camera, pair.Value.transform.position);
            if (p.HasValue && viewportRect.Contains(p.Value))
            {
                sceneSelectedPoints.Add(pair.Key);
            }
        }

        foreach (var pair in sceneSegmentObjects)
        {
            if (pair.Value == null || !pair.Value.activeInHierarchy || sceneSelectedSegments.Contains(pair.Key))
                continue;
            var a = ToViewport(camera, ToScene(pair.Key.Item1));
            var b = ToViewport(camera, ToScene(pair.Key.Item2));
            if (!a.HasValue || !b.HasValue)
                continue;
            bool take = insideOnly
                ? viewportRect.Contains(a.Value) && viewportRect.Contains(b.Value)
                : SegmentTouchesRect(a.Value, b.Value, viewportRect);
            if (take)
            {
                sceneSelectedSegments.Add(pair.Key);
            }
        }

        OnSceneSelectionChanged();
        return Task.CompletedTask;
    }

    private static Vector2? ToViewport(Camera camera, Vector3 scenePoint)
    {
        Vector3 screen = camera.WorldToScreenPoint(scenePoint);
        if (screen.z <= 0f || camera.pixelWidth == 0 || camera.pixelHeight == 0)
            return null;
        return new Vector2(screen.x / camera.pixelWidth, screen.y / camera.pixelHeight);
    }

    /// <summary>
    /// Whether the 2D segment from a to b has a point in the rectangle (Liang-Barsky clipping).
    /// </summary>
    private static bool SegmentTouchesRect(Vector2 a, Vector2 b, Rect rect)
    {
        float t0 = 0f, t1 = 1f;
        float dx = b.x - a.x, dy = b.y - a.y;
        float[] p = { -dx, dx, -dy, dy };
        float[] q = { a.x - rect.xMin, rect.xMax - a.x, a.y - rect.yMin, rect.yMax - a.y };
        for (int i = 0; i < 4; i++)
        {
            if (p[i] == 0f)
            {
                if (q[i] < 0f)
                    return false;
                continue;
            }
            float t = q[i] / p[i];
            if (p[i] < 0f)
                t0 = Math.Max(t0, t);
            else
                t1 = Math.Min(t1, t);
            if (t0 > t1)
                return false;
        }
        return true;
    }

    #endregion

    #region Clicks in the scene

    /// <summary>
    /// A node clicked: deleted in Delete mode, drawn to in Draw mode, else selected.
    /// </summary>
    public async Task pointSelected(GameObject point, Logger log)
    {
        if (point == null || !sceneNodes.TryGetValue(point, out var p))
            return;
        await PointClicked(p, SceneLog(log));
    }

    /// <summary>
    /// A location clicked: removed in Delete mode, drawn to in Draw mode, else selected.
    /// </summary>
    public void locationSelected(GameObject location, Logger log)
    {
        if (location == null || !sceneLocations.TryGetValue(location, out var junction))
            return;
        log = SceneLog(log);
        if (sceneSelectOption == MainUI.OnSelectOptions.Delete)
        {
            ExecuteSceneAction(ALMAActionList.DeleteAlmaLocation(junction, alma, log), log);
            return;
        }
        RunSceneTask(PointClicked(junction.Point, log));
    }

    /// <summary>
    /// A segment clicked: deleted in Delete mode, else selected.
    /// </summary>
    public void segmentSelected(GameObject segment, Logger log)
    {
        if (segment == null || !sceneSegments.TryGetValue(segment, out var key))
            return;
        log = SceneLog(log);
        if (sceneSelectOption == MainUI.OnSelectOptions.Delete)
        {
            sceneSelectedSegments.Remove(key);
            ExecuteSceneAction(ALMAActionList.DeleteAlmaSegment(key, null, null, SceneGeneratedBy, alma, log), log);
            return;
        }
        SelectSegment(key);
    }

    /// <summary>
    /// A surface clicked in Draw mode (on the surface, or at the Z of the last point) adds a node
    /// at the point hit and joins the last node to it. In the other modes it clears the selection.
    /// </summary>
    public async Task surfaceSelected(GameObject surface, RaycastHit hit, Logger log)
    {
        bool drawing = sceneSelectOption == MainUI.OnSelectOptions.Draw
                       && (sceneDrawOption == MainUI.DrawOptions.OnSurface || sceneDrawOption == MainUI.DrawOptions.OnZ);
        if (!drawing)
        {
            if (!sceneCtrlPressed)
                clearAllCurrentSelections();
            return;
        }

        string surfaceName = sceneSurfaces.FirstOrDefault(s => s.go == surface).surface?.Name ?? "";
        AlmaPoint point = ToModel(hit.point);
        if (sceneDrawOption == MainUI.DrawOptions.OnZ && sceneDrawStart != null)
        {
            point = new AlmaPoint(point.X, point.Y, sceneDrawStart.Z);
        }
        await DrawTo(point, surfaceName, SceneLog(log));
    }

    private async Task PointClicked(AlmaPoint point, Logger log)
    {
        if (sceneSelectOption == MainUI.OnSelectOptions.Delete)
        {
            if (!sceneAdjacency.ContainsKey(point) && !sceneJunctions.ContainsKey(point))
            {
                // Only the marker of a segment not yet drawn: nothing in the core to delete.
                SetDrawStart(null, "");
                ApplySceneMaterials();
                return;
            }
            sceneSelectedPoints.Remove(point);
            sceneJunctions.TryGetValue(point, out var junction);
            var connected = sceneAdjacency.TryGetValue(point, out var list) ? list.ToArray() : new AlmaPoint[0];
            ExecuteSceneAction(ALMAActionList.DeleteAlmaPoint(point, connected, junction, SceneGeneratedBy, alma, log), log);
            return;
        }

        if (sceneSelectOption == MainUI.OnSelectOptions.Draw && sceneDrawOption != MainUI.DrawOptions.None)
        {
            await DrawTo(point, sceneDrawOption == MainUI.DrawOptions.OnConnect ? "" : sceneDrawSurfaceName, log);
            return;
        }

        SelectPoint(point);
    }

    /// <summary>
    /// The first point only starts the segment (shown as a node until it is joined); each next one
    /// is joined to the start. Drawing on a surface goes on from the new point; connecting starts
    /// afresh after each pair.
    /// </summary>
    private async Task DrawTo(AlmaPoint point, string surfaceName, Logger log)
    {
        if (alma == null)
            return;
        if (sceneDrawStart == null || sceneDrawStart.Equals(point))
        {
            SetDrawStart(point, surfaceName);
            ApplySceneMaterials();
            return;
        }

        var from = sceneDrawStart;
        string group = string.IsNullOrEmpty(surfaceName) ? sceneDrawSurfaceName : surfaceName;
        sceneDrawStart = sceneDrawOption == MainUI.DrawOptions.OnConnect ? null : point;
        sceneDrawSurfaceName = surfaceName ?? "";
        undoRedoManager.ExecuteAction(ALMAActionList.AddAlmaSegment(from, point, SceneGeneratedBy, group, alma, log));
        await RedrawNetwork(null, log);
    }

    /// <summary>
    /// Moves the start of the segment being drawn. A start that is no point of the network yet is
    /// shown as a node of its own.
    /// </summary>
    private void SetDrawStart(AlmaPoint point, string surfaceName)
    {
        var old = sceneDrawStart;
        sceneDrawStart = point;
        sceneDrawSurfaceName = surfaceName ?? "";
        bool oldPending = old != null && !old.Equals(point) && !sceneAdjacency.ContainsKey(old) && !sceneJunctions.ContainsKey(old);
        if (oldPending && scenePointObjects.TryGetValue(old, out var marker))
        {
            scenePointObjects.Remove(old);
            sceneNodes.Remove(marker);
            sceneSelectedPoints.Remove(old);
            if (marker != null)
            {
                marker.SetActive(false);
                Destroy(marker);
            }
        }
        if (point != null && !scenePointObjects.ContainsKey(point))
        {
            CreatePointObject(point, GetSceneRoot(ref sceneNetworkRoot, "Network").transform);
        }
    }

    #endregion

    #region Edits

    /// <summary>
    /// Every edit runs through the undo manager, then the scene is drawn again.
    /// </summary>
    private void ExecuteSceneAction(IUndoableAction action, Logger log)
    {
        if (alma == null || undoRedoManager == null)
            return;
        undoRedoManager.ExecuteAction(action);
        RunSceneTask(RedrawNetwork(null, log));
    }

    /// <summary>
    /// Several actions as one step: done in order, undone in reverse.
    /// </summary>
    private static IUndoableAction CombineSceneActions(List<IUndoableAction> actions)
    {
        return new ActionCommand(
            () =>
            {
                foreach (var action in actions)
                    action.Do();
            },
            () =>
            {
                for (int i = actions.Count - 1; i >= 0; i--)
                    actions[i].Undo();
            });
    }

    /// <summary>
    /// The Delete key removes the selection.
    /// </summary>
    public void OnDelete(InputAction.CallbackContext context)
    {
        // While a wizard or a context menu is open, the key belongs to its text fields.
        if (AlmaModalWizardManager.IsWizardOpen || MainUI.showContextMenu)
            return;
        RunSceneTask(callDeleteSelectedObjects());
    }

    /// <summary>
    /// Deletes the selection in one undoable step: the selected segments, every segment at a
    /// selected node, and the selected locations and the locations at selected nodes.
    /// </summary>
    public async Task callDeleteSelectedObjects()
    {
        if (alma == null || undoRedoManager == null)
            return;
        var log = SceneLog(null);
        var segments = new List<(AlmaPoint from, AlmaPoint to)>();
        foreach (var key in sceneSelectedSegments)
        {
            if (!segments.Contains(key))
                segments.Add(key);
        }
        var locations = new List<AlmaJunction>();
        foreach (var point in sceneSelectedPoints)
        {
            if (sceneAdjacency.TryGetValue(point, out var neighbours))
            {
                foreach (var other in neighbours)
                {
                    var key = AlmaNet.GetKeyPairCode(point, other);
                    if (!segments.Contains(key))
                        segments.Add(key);
                }
            }
            if (sceneJunctions.TryGetValue(point, out var junction))
            {
                locations.Add(junction);
            }
        }
        if (segments.Count == 0 && locations.Count == 0)
            return;

        undoRedoManager.ExecuteAction(ALMAActionList.DeleteBatch(segments, locations, SceneGeneratedBy, alma, log));
        sceneSelectedPoints.Clear();
        sceneSelectedSegments.Clear();
        await RedrawNetwork(null, log);
    }

    /// <summary>
    /// Removes the selected nodes with their segments; a named junction among them goes too.
    /// </summary>
    public void removeSelectedPoints()
    {
        sceneSelectedSegments.Clear();
        sceneSelectedPoints.RemoveAll(p => !scenePointObjects.TryGetValue(p, out var go) || !sceneNodes.ContainsKey(go));
        RunSceneTask(callDeleteSelectedObjects());
    }

    public void callSetSelectedSegmentsName(string name)
    {
        var segments = GetSelectedSegments();
        if (segments.Length == 0 || string.IsNullOrEmpty(name))
            return;
        var log = SceneLog(null);
        ExecuteSceneAction(ALMAActionList.SetAlmaSegmentName(segments, name, alma, log), log);
    }

    public void callSetSelectedSegmentsGroupName(string groupName)
    {
        var segments = GetSelectedSegments();
        if (segments.Length == 0 || string.IsNullOrEmpty(groupName))
            return;
        var log = SceneLog(null);
        ExecuteSceneAction(ALMAActionList.SetAlmaSegmentGroupName(segments, groupName, alma, log), log);
    }

    /// <summary>
    /// The rolling resistance is a fraction: 0.025 is 2.5%.
    /// </summary>
    public void callSetSelectedSegmentsRollingResistance(double rollingResistance)
    {
        var segments = GetSelectedSegments();
        if (segments.Length == 0)
            return;
        var log = SceneLog(null);
        ExecuteSceneAction(ALMAActionList.SetAlmaSegmentRollingResistance(segments, rollingResistance, alma, log), log);
    }

    public void callSetSelectedSegmentsRoadType(SegmentRoadType roadType)
    {
        var segments = GetSelectedSegments();
        if (segments.Length == 0)
            return;
        var log = SceneLog(null);
        ExecuteSceneAction(ALMAActionList.SetAlmaRoadType(segments, roadType, alma, log), log);
    }

    public void callSetSelectedSegmentsSetFlag(HaulSegmentRestrictionFlag flag, bool enabled)
    {
        var segments = GetSelectedSegments();
        if (segments.Length == 0 || flag == null)
            return;
        var log = SceneLog(null);
        ExecuteSceneAction(ALMAActionList.SetAlmaSegmentFlag(segments, flag, enabled, alma, log), log);
    }

    public void callSetLocationNameChanged(string name)
    {
        var locations = GetSelectedLocations();
        if (locations.Length == 0 || string.IsNullOrEmpty(name))
            return;
        var log = SceneLog(null);
        ExecuteSceneAction(ALMAActionList.SetAlmaLocationName(locations, name, alma, log), log);
    }

    public void callSetLocationType(LocationType type)
    {
        var locations = GetSelectedLocations();
        if (locations.Length == 0)
            return;
        var log = SceneLog(null);
        ExecuteSceneAction(ALMAActionList.SetAlmaLocationType(locations, type, alma, log), log);
    }

    /// <summary>
    /// Makes the selected nodes locations of the type; several nodes are numbered after the name.
    /// </summary>
    public void callPromoteSelectedPointsToLocation(LocationType type, string name)
    {
        var log = SceneLog(null);
        var points = sceneSelectedPoints.Where(p => scenePointObjects.TryGetValue(p, out var go) && sceneNodes.ContainsKey(go)).ToList();
        if (points.Count == 0)
            return;
        if (string.IsNullOrWhiteSpace(name))
        {
            log?.Log("A location needs a name", ALMAProgressType.Warning);
            return;
        }
        var actions = new List<IUndoableAction>();
        for (int i = 0; i < points.Count; i++)
        {
            string locationName = points.Count == 1 ? name : $"{name} {i + 1}";
            actions.Add(ALMAActionList.PromoteAlmaPoint(points[i], locationName, type, alma, log));
        }
        ExecuteSceneAction(actions.Count == 1 ? actions[0] : CombineSceneActions(actions), log);
    }

    #endregion

    #region Paths

    /// <summary>
    /// Finds the route between two points with the first truck and the enabled flags, marks its
    /// segments in the scene and puts its speeds and elevations in the chart.
    /// </summary>
    public async void callDrawPath(AlmaPoint from, AlmaPoint to)
    {
        var log = SceneLog(null);
        if (alma == null || from == null || to == null)
            return;
        var truck = alma.GetTrucks(null, log)?.FirstOrDefault();
        if (truck == null)
        {
            log?.Log("Draw path: there is no truck to drive the route", ALMAProgressType.Warning);
            return;
        }

        await SetAlmaPropertiesCore(log);
        await SetAlmaPropertiesHaulnet(log);
        var flags = main != null ? main.GetActiveSegmentFlagsList() : new HaulSegmentFlagList();
        var batch = new List<(AlmaJunction, AlmaJunction, HaulSegmentFlagList)> { (SceneJunctionAt(from), SceneJunctionAt(to), flags) };
        var output = new List<(List<SpeedTime>, List<SpeedTime>, List<AlmaPoint>, List<AlmaPoint>)>();
        var response = await alma.Batch_GetAlmaTravelTimeSummary(output, batch, truck, OperatorBehaviour.Default, main?.GetProgressHelper("Draw Path"), log);

        scenePathSegments.Clear();
        if (!response.OK || output.Count == 0 || output[0].Item3.Count < 2)
        {
            log?.Log($"Draw path: no route from {from} to {to}", ALMAProgressType.Warning);
            ApplySceneMaterials();
            return;
        }

        var (loadedLegs, emptyLegs, loadedPath, emptyPath) = output[0];
        for (int i = 0; i + 1 < loadedPath.Count; i++)
        {
            scenePathSegments.Add(AlmaNet.GetKeyPairCode(loadedPath[i], loadedPath[i + 1]));
        }
        ApplySceneMaterials();

        main?.SetDataForCharts(new[] { (truck.VisibleName, loadedLegs, emptyLegs) }, ElevationProfile(loadedPath, emptyPath));
        log?.Log($"Path from {from} to {to}: {loadedPath.Count - 1} segments, {loadedLegs.Sum(l => l.Distance):F0} m", ALMAProgressType.Information);
    }

    /// <summary>
    /// The elevation along the loaded route and then the empty one, against the distance driven,
    /// on the chart's distance axis: a point at each point of each route.
    /// </summary>
    private static Vector2[] ElevationProfile(List<AlmaPoint> loadedPath, List<AlmaPoint> emptyPath)
    {
        var elevation = new List<Vector2>();
        double distance = 0;
        AddElevation(elevation, loadedPath, ref distance);
        AddElevation(elevation, emptyPath, ref distance);
        return elevation.ToArray();
    }

    /// <summary>
    /// The elevation at each point of a route against the distance driven, carrying on from the
    /// distance already covered.
    /// </summary>
    private static void AddElevation(List<Vector2> elevation, List<AlmaPoint> path, ref double distance)
    {
        if (path.Count == 0)
            return;
        elevation.Add(new Vector2((float)distance, (float)path[0].Z));
        for (int i = 1; i < path.Count; i++)
        {
            AlmaString.ComputeSlopeAndDistances(path[i - 1], path[i], out _, out double d);
            distance += d;
            elevation.Add(new Vector2((float)distance, (float)path[i].Z));
        }
    }

    private AlmaJunction SceneJunctionAt(AlmaPoint point)
    {
        return sceneJunctions.TryGetValue(point, out var junction) ? junction : new AlmaJunction(point, point.ToString(), LocationType.Junction);
    }

    #endregion

    /// <summary>
    /// The logger given, or the screen's.
    /// </summary>
    private Logger SceneLog(Logger log)
    {
        return log ?? this.log;
    }
}
