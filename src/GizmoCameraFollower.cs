using UnityEngine;

public class GizmoCameraFollower : MonoBehaviour
{
    public Camera targetCamera;
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        if (targetCamera == null)
        {
            // Camera.main can also be null; LateUpdate then does nothing.
            targetCamera = Camera.main;
        }
    }

    // Update is called once per frame
    void LateUpdate()
    {
        if (targetCamera != null)
            transform.rotation =  Quaternion.Inverse(targetCamera.transform.rotation);
    }
}
