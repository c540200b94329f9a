using UnityEngine;

public class GizmoInteractor : MonoBehaviour
{
    // Materials used for the gizmo's appearance
    [Header("Materials")]
    public Material originalMaterial; // Default material
    public Material hoverMaterial;    // Material when hovering
    public Material clickMaterial;    // Material when clicked

    // Configuration for normals
    [Header("Gizmo Configuration")]
    public Vector3 normalToFace; // Normal vector for the face

    private MeshRenderer meshRenderer; // Component for rendering

    // Called at the start to initialize the material
    void Start()
    {
        // The cube adds the MeshRenderer right after this component, and the renderer is found
        // here in Start, which Unity runs after that setup.
        meshRenderer = GetComponent<MeshRenderer>();
        // The .material getter hands back a per-renderer instance, so the fallback restores that
        // instance instead of a shared asset.
        if (originalMaterial == null) originalMaterial = meshRenderer.material; // Assign default material if not set
    }

    // Called when the gizmo is hovered by the camera raycast
    public void OnHover()
    {
        if (meshRenderer != null && hoverMaterial != null)
            meshRenderer.material = hoverMaterial; // Change to hover material
    }

    // Called when the gizmo is no longer hovered
    public void OnHoverExit()
    {
        if (meshRenderer != null && originalMaterial != null)
            meshRenderer.material = originalMaterial; // Revert to original material
    }

    // Called when the gizmo is clicked
    public void OnClick(CameraRigController camController)
    {
        if (camController != null)
        {
            // Instruct the camera controller to rotate toward the clicked face's normal
            camController.RotateToFace(-normalToFace);
        }

        if (meshRenderer != null && originalMaterial != null)
            meshRenderer.material = originalMaterial; // Reset material after click
    }
}
