using UnityEngine;

/// <summary>
/// Points the object's forward axis away from the camera, turning a flat marker to face the viewer.
/// </summary>
public class AlwaysFaceCamera : MonoBehaviour
{
    public Camera targetCamera;

    // Update is called once per frame
    void LateUpdate()
    {
        // LateUpdate runs after camera movement in Update, so the marker follows the camera's
        // final pose for this frame.
        if (targetCamera != null)
            transform.rotation = Quaternion.LookRotation(transform.position - targetCamera.transform.position);
    }


    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
