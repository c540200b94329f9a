/*
 * Builds a clickable cube gizmo out of child GameObjects: six inset face quads, twelve bevelled
 * edge strips and eight corner triangles, each with its own mesh, renderer, collider and
 * GizmoInteractor. Start runs InitializeGizmoCube, which creates faces, edges and corners in turn,
 * then moves the root and its children to a named layer and renders once through a named camera if
 * one is found. All geometry comes from two serialized sizes that every Create method reads. Each
 * part's outward direction is the normal of its first three vertices, handed to its interactor as
 * normalToFace.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The root must carry a MeshFilter and MeshRenderer, but the visible geometry is built on its
/// children.
/// </summary>
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class GizmoCube : MonoBehaviour
{
    // Serialized variables for materials
    [SerializeField] private Material faceMat;
    [SerializeField] private Material edgeMat;
    [SerializeField] private Material cornerMat;
    /// <summary>
    /// Hover and clicked materials are not applied here; they are only handed to each part's
    /// GizmoInteractor.
    /// </summary>
    [SerializeField] private Material faceMatHover;
    [SerializeField] private Material edgeMatHover;
    [SerializeField] private Material cornerMatHover;
    [SerializeField] private Material faceMatClicked;
    [SerializeField] private Material edgeMatClicked;
    [SerializeField] private Material cornerMatClicked;

    // Serialized variables for configuration
    [SerializeField] private float _stripWidth = 0.3f;
    /// <summary>
    /// Half the cube's side: vertices range from -_width to +_width, so the default 1.0 gives a
    /// cube two units across. _stripWidth is how far each face is inset from that boundary to leave
    /// room for the edge strips and corners.
    /// </summary>
    [SerializeField] private float _width = 1.0f;

    // Variables for storing the vertices of the faces, edges, and corners
    private Vector3[] _faceFrontVerticies, _faceBackVerticies, _faceTopVerticies, _faceBottomVerticies, _faceLeftVerticies, _faceRightVerticies;

    /// <summary>
    /// Each edge array holds four vertices for one quad strip, and each corner array below holds
    /// three for one triangle.
    /// </summary>
    private Vector3[] _edgeFrToVerticies, _edgeFrLeVerticies, _edgeFrBoVerticies, _edgeFrRiVerticies, _edgeBaToVerticies, _edgeBaRiVerticies, _edgeBaBoVerticies, _edgeBaLeVerticies, _edgeLeToVerticies, _edgeLeBoVerticies, _edgeRiToVerticies, _edgeRiBoVerticies;

    private Vector3[] _cornerFrToLfVerticies, _cornerFrBoLfVerticies, _cornerFrBoRiVerticies, _cornerFrToRiVerticies, _cornerBaToRiVerticies, _cornerBaBoRiVerticies, _cornerBaBoLeVerticies, _cornerBaToLeVerticies;

    // Variables for storing all the faces, edges, and corners in arrays
    private Vector3[][] faces, edges, corners;

    /// <summary>
    /// Names are matched by index to the faces, corners and edges arrays, so their order must
    /// follow the order those arrays are built in.
    /// </summary>
    private readonly string[] faceNames = { "Front", "Back", "Top", "Bottom", "Left", "Right" };
    private readonly string[] cornerNames = { "Corner_0", "Corner_1", "Corner_2", "Corner_3", "Corner_4", "Corner_5", "Corner_6", "Corner_7" };
    private readonly string[] edgeNames = { "Edge_0", "Edge_1", "Edge_2", "Edge_3", "Edge_4", "Edge_5", "Edge_6", "Edge_7", "Edge_8", "Edge_9", "Edge_10", "Edge_11" };

    // Normals for faces, edges, and corners
    private Vector3[] faceNormals, cornerNormals, edgeNormals;

    // Unity's method to initialize the gizmo
    void Start() => InitializeGizmoCube();

    // Main method to set up the gizmo cube
    private void InitializeGizmoCube()
    {
        // Faces, edges and corners must all exist before SetupGizmoLayer, which relabels only the
        // children present at that moment.
        CreateFaces();
        CreateEdges();
        CreateCorners();
        SetupGizmoLayer();
        ForceGizmoRender();
    }
    // Clears existing child GameObjects to avoid duplication
    private void ClearChildren()
    {
        List<Transform> children = new List<Transform>();
        foreach (Transform child in transform) children.Add(child);
        foreach (Transform child in children) DestroyImmediate(child.gameObject);
    }

    // Helper method to create a vertices array from lists of x, y, z coordinates
    private Vector3[] CreateVertices(float[] x, float[] y, float[] z)
    {
        // The result length comes from x alone, so y and z must be at least as long or the loop
        // throws IndexOutOfRangeException.
        var vertices = new Vector3[x.Length];
        for (int i = 0; i < x.Length; i++)
            vertices[i] = new Vector3(x[i], y[i], z[i]);
        return vertices;
    }

    // Calculates the normal vector for a given triangle defined by three vertices (a, b, c).
    private Vector3 CalculateNormal(Vector3 a, Vector3 b, Vector3 c)
    {
        Vector3 ab = b - a;
        Vector3 ac = c - a;
        // The sign depends on vertex order: swapping b and c flips the normal. If the three points
        // are collinear, or two coincide, the cross product is zero and normalized returns the
        // zero vector.
        return Vector3.Cross(ab, ac).normalized;
    }

    // Method to create the 6 faces of the cube (Front, Back, Top, Bottom, Left, and Right)
    private void CreateFaces()
    {
        // With the defaults, s = 1.0 - 0.3 = 0.7, so each face is a square spanning ±0.7 on the
        // cube's surface plane at ±1.0.
        float s = _width - _stripWidth;

        // Front face traced with the defaults: (-0.7,0.7,-1), (0.7,0.7,-1), (0.7,-0.7,-1),
        // (-0.7,-0.7,-1). Its first three vertices give ab = (1.4,0,0) and ac = (1.4,-1.4,0).
        // Their cross product is (0,0,-1.96), which normalizes to (0,0,-1), pointing out of the z
        // = -1 side.
        _faceFrontVerticies = CreateVertices(new float[] { -s, s, s, -s }, new float[] { s, s, -s, -s }, new float[] { -_width, -_width, -_width, -_width });
        _faceBackVerticies = CreateVertices(new float[] { s, -s, -s, s }, new float[] { s, s, -s, -s }, new float[] { _width, _width, _width, _width });
        _faceTopVerticies = CreateVertices(new float[] { -s, s, s, -s }, new float[] { _width, _width, _width, _width }, new float[] { s, s, -s, -s });
        _faceBottomVerticies = CreateVertices(new float[] { -s, s, s, -s }, new float[] { -_width, -_width, -_width, -_width }, new float[] { -s, -s, s, s });
        _faceLeftVerticies = CreateVertices(new float[] { -_width, -_width, -_width, -_width }, new float[] { s, s, -s, -s }, new float[] { s, -s, -s, s });
        _faceRightVerticies = CreateVertices(new float[] { _width, _width, _width, _width }, new float[] { s, s, -s, -s }, new float[] { -s, s, s, -s });

        faces = new Vector3[][] { _faceFrontVerticies, _faceBackVerticies, _faceTopVerticies, _faceBottomVerticies, _faceLeftVerticies, _faceRightVerticies };

        faceNormals = new Vector3[faces.Length];

        for (int index = 0; index < faces.Length; index++)
        {
            // Parenting to this transform makes the face a direct child, which is what
            // SetupGizmoLayer iterates over.
            var faceObj = new GameObject(faceNames[index]) { transform = { parent = transform } };  // Create face GameObject
            var interactor = faceObj.AddComponent<GizmoInteractor>();  // Add interactor script
            interactor.hoverMaterial = faceMatHover;  // Set materials for interactor
            interactor.clickMaterial = faceMatClicked;
            interactor.originalMaterial = faceMat;

            // Calculates the face normal and sets it to the interactor
            faceNormals[index] = CalculateNormal(faces[index][0], faces[index][1], faces[index][2]);
            // The normal is stored both in faceNormals and on the interactor, so the array index
            // and the face's name index stay in step.
            interactor.normalToFace = faceNormals[index];

            var meshFilter = faceObj.AddComponent<MeshFilter>();
            var meshRenderer = faceObj.AddComponent<MeshRenderer>();

            // The four vertices must be listed in order around the quad, because CreateQuadMesh
            // fans them into triangles (0,1,2) and (0,2,3).
            var mesh = CreateQuadMesh("FaceMesh_" + faceNames[index], faces[index]); // Create quad mesh for face
            meshFilter.mesh = mesh;

            meshRenderer.material = faceMat;
            // The collider shares the render mesh, so raycasts hit exactly the visible shape.
            var collider = faceObj.AddComponent<MeshCollider>();
            collider.sharedMesh = mesh;
        }
    }

    // Method to create the 12 edges of the cube
    private void CreateEdges()
    {
        // Using the same s as CreateFaces makes each strip run from one face's border to its
        // neighbour's, for example from height 1.0 at depth -0.7 to height 0.7 at depth -1.0.
        float s = _width - _stripWidth;

        // Front-top strip with the defaults: ab = (1.4,0,0) and ac = (1.4,-0.3,-0.3). The cross
        // product is (0,0.42,-0.42), which normalizes to about (0,0.707,-0.707), halfway between
        // up and front.
        _edgeFrToVerticies = CreateVertices(new float[] { -s, s, s, -s }, new float[] { _width, _width, s, s }, new float[] { -s, -s, -_width, -_width });
        _edgeFrLeVerticies = CreateVertices(new float[] { -_width, -s, -s, -_width }, new float[] { s, s, -s, -s }, new float[] { -s, -_width, -_width, -s });
        _edgeFrBoVerticies = CreateVertices(new float[] { -s, s, s, -s }, new float[] { -s, -s, -_width, -_width }, new float[] { -_width, -_width, -s, -s });
        _edgeFrRiVerticies = CreateVertices(new float[] { _width, s, s, _width }, new float[] { -s, -s, s, s }, new float[] { -s, -_width, -_width, -s });
        _edgeBaToVerticies = CreateVertices(new float[] { -s, s, s, -s }, new float[] { s, s, _width, _width }, new float[] { _width, _width, s, s });
        _edgeBaRiVerticies = CreateVertices(new float[] { -_width, -s, -s, -_width }, new float[] { -s, -s, s, s }, new float[] { s, _width, _width, s });
        _edgeBaBoVerticies = CreateVertices(new float[] { -s, s, s, -s }, new float[] { -_width, -_width, -s, -s }, new float[] { s, s, _width, _width });
        _edgeBaLeVerticies = CreateVertices(new float[] { _width, s, s, _width }, new float[] { s, s, -s, -s }, new float[] { s, _width, _width, s });
        _edgeLeToVerticies = CreateVertices(new float[] { -s, -_width, -_width, -s }, new float[] { _width, s, s, _width }, new float[] { -s, -s, s, s });
        _edgeLeBoVerticies = CreateVertices(new float[] { -s, -_width, -_width, -s }, new float[] { -_width, -s, -s, -_width }, new float[] { s, s, -s, -s });
        _edgeRiToVerticies = CreateVertices(new float[] { s, _width, _width, s }, new float[] { _width, s, s, _width }, new float[] { s, s, -s, -s });
        _edgeRiBoVerticies = CreateVertices(new float[] { s, _width, _width, s }, new float[] { -_width, -s, -s, -_width }, new float[] { -s, -s, s, s });

        edges = new Vector3[][] { _edgeFrToVerticies, _edgeFrLeVerticies, _edgeFrBoVerticies, _edgeFrRiVerticies, _edgeBaToVerticies, _edgeBaRiVerticies, _edgeBaBoVerticies, _edgeBaLeVerticies, _edgeLeToVerticies, _edgeLeBoVerticies, _edgeRiToVerticies, _edgeRiBoVerticies };

        edgeNormals = new Vector3[edges.Length];

        for (int index = 0; index < edges.Length; index++)
        {
            if (edges[index] != null)
            {
                var edgeObj = new GameObject(edgeNames[index]) { transform = { parent = transform } };
                var interactor = edgeObj.AddComponent<GizmoInteractor>();
                interactor.hoverMaterial = edgeMatHover;
                interactor.clickMaterial = edgeMatClicked;
                interactor.originalMaterial = edgeMat;

                // If _stripWidth is 0, s equals _width and every strip has zero area. The cross
                // product is then zero, so this normal becomes the zero vector.
                edgeNormals[index] = CalculateNormal(edges[index][0], edges[index][1], edges[index][2]);
                interactor.normalToFace = edgeNormals[index];

                var meshFilter = edgeObj.AddComponent<MeshFilter>();
                var meshRenderer = edgeObj.AddComponent<MeshRenderer>();
                var mesh = CreateQuadMesh("EdgeMesh_" + edgeNames[index], edges[index]);
                meshFilter.mesh = mesh;

                meshRenderer.material = edgeMat;
                var collider = edgeObj.AddComponent<MeshCollider>();
                collider.sharedMesh = mesh;
            }
        }
    }

    // Method to create the 8 corners of the cube
    private void CreateCorners()
    {
        float s = _width - _stripWidth;

        // Front-top-left corner with the defaults: ab = (0.3,0.3,0) and ac = (0.3,0,-0.3). The
        // cross product is (-0.09,0.09,-0.09), which normalizes to about (-0.577,0.577,-0.577),
        // along the corner's diagonal.
        _cornerFrToLfVerticies = CreateVertices(new float[] { -_width, -s, -s }, new float[] { s, _width, s }, new float[] { -s, -s, -_width });
        _cornerFrBoLfVerticies = CreateVertices(new float[] { -_width, -s, -s }, new float[] { -s, -s, -_width }, new float[] { -s, -_width, -s });
        _cornerFrBoRiVerticies = CreateVertices(new float[] { _width, s, s }, new float[] { -s, -_width, -s }, new float[] { -s, -s, -_width });
        _cornerFrToRiVerticies = CreateVertices(new float[] { _width, s, s }, new float[] { s, s, _width }, new float[] { -s, -_width, -s });
        _cornerBaToRiVerticies = CreateVertices(new float[] { _width, s, s }, new float[] { s, _width, s }, new float[] { s, s, _width });
        _cornerBaBoRiVerticies = CreateVertices(new float[] { _width, s, s }, new float[] { -s, -s, -_width }, new float[] { s, _width, s });
        _cornerBaBoLeVerticies = CreateVertices(new float[] { -_width, -s, -s }, new float[] { -s, -_width, -s }, new float[] { s, s, _width });
        _cornerBaToLeVerticies = CreateVertices(new float[] { -_width, -s, -s }, new float[] { s, s, _width }, new float[] { s, _width, s });

        corners = new Vector3[][] { _cornerFrToLfVerticies, _cornerFrBoLfVerticies, _cornerFrBoRiVerticies, _cornerFrToRiVerticies, _cornerBaToRiVerticies, _cornerBaBoRiVerticies, _cornerBaBoLeVerticies, _cornerBaToLeVerticies };

        cornerNormals = new Vector3[corners.Length];

        for (int index = 0; index < corners.Length; index++)
        {
            if (corners[index] != null)
            {
                var cornerObj = new GameObject(cornerNames[index]);
                cornerObj.transform.parent = transform;

                var interactor = cornerObj.AddComponent<GizmoInteractor>();
                interactor.hoverMaterial = cornerMatHover;
                interactor.clickMaterial = cornerMatClicked;
                interactor.originalMaterial = cornerMat;

                cornerNormals[index] = CalculateNormal(corners[index][0], corners[index][1], corners[index][2]);
                interactor.normalToFace = cornerNormals[index];

                var meshFilter = cornerObj.AddComponent<MeshFilter>();
                var meshRenderer = cornerObj.AddComponent<MeshRenderer>();

                // Corners are built inline as a single triangle rather than through the quad
                // helper, since each has only three vertices.
                var mesh = new Mesh { name = $"CornerMesh_{index}", vertices = corners[index], triangles = new int[] { 0, 1, 2 } };
                // RecalculateNormals must follow the assignment of vertices and triangles, and
                // RecalculateBounds gives the renderer and collider the correct extents.
                mesh.RecalculateNormals(); mesh.RecalculateBounds();
                meshFilter.mesh = mesh;

                meshRenderer.material = cornerMat;
                var collider = cornerObj.AddComponent<MeshCollider>();
                collider.sharedMesh = mesh;
            }
        }
    }

    // Helper methods to create meshes for quads and triangles
    private Mesh CreateQuadMesh(string meshName, Vector3[] vertices)
    {
        // Triangle order matches CreateVertices' listing, so reordering a vertex array changes
        // both the winding and the normal computed from indices 0, 1 and 2.
        var mesh = new Mesh { name = meshName, vertices = vertices, triangles = new int[] { 0, 1, 2, 0, 2, 3 } };
        mesh.RecalculateNormals(); mesh.RecalculateBounds();
        return mesh;
    }

    private Mesh CreateTriangleMesh(string meshName, Vector3[] vertices)
    {
        var mesh = new Mesh { name = meshName, vertices = vertices, triangles = new int[] { 0, 1, 2 } };
        mesh.RecalculateNormals(); mesh.RecalculateBounds();
        return mesh;
    }

    // Sets up the gizmo's layer for rendering
    private void SetupGizmoLayer()
    {
        // The layer must be defined in the project's layer settings. NameToLayer returns -1 for an
        // unknown name, which is outside the 0–31 range a GameObject layer can take.
        int gizmoLayer = LayerMask.NameToLayer("GizmoLayer");
        gameObject.layer = gizmoLayer;
        // Only direct children are relabelled, which covers every part because each is parented
        // straight to this transform.
        foreach (Transform child in transform) child.gameObject.layer = gizmoLayer;
    }

    // Ensures the gizmo is rendered by the correct camera
    private void ForceGizmoRender()
    {
        // If no object has that name or it has no Camera, the render is skipped without error.
        var renderCamera = GameObject.Find("GizmoRenderCamera")?.GetComponent<Camera>();
        // Camera.Render draws one frame immediately, separate from the camera's normal per-frame
        // rendering.
        if (renderCamera != null) renderCamera.Render();
    }

}
