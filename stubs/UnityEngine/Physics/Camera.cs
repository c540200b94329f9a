// Stand-in for UnityEngine.Camera: a perspective projection (camera looks along its +Z) for rays and screen points; Render() draws nothing.
using System;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        private float? m_Aspect;

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public RenderTexture targetTexture { get; set; }

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        public float aspect
        {
            get => m_Aspect ?? (pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight);
            set => m_Aspect = value;
        }

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in EngineHost.objects)
                {
                    if (!go.m_Destroyed && go.CompareTag("MainCamera") && go.activeInHierarchy)
                    {
                        Camera c = go.GetComponent<Camera>();
                        if (c != null && c.enabled)
                        {
                            return c;
                        }
                    }
                }
                return null;
            }
        }

        public void Render()
        {
            // Drawing is not stood in for.
        }

        private float TanHalfFov => (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);

        /// <summary>A ray from the near plane through a screen pixel (origin bottom-left).</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float nx = 2f * pos.x / pixelWidth - 1f;
            float ny = 2f * pos.y / pixelHeight - 1f;
            var local = new Vector3(nx * TanHalfFov * aspect, ny * TanHalfFov, 1f);
            Vector3 dir = transform.rotation * local;
            return new Ray(transform.position + dir * nearClipPlane, dir);
        }

        /// <summary>Screen pixel of a world point; z is its depth along the camera's forward axis.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float t = TanHalfFov;
            float nx = local.x / (local.z * t * aspect);
            float ny = local.y / (local.z * t);
            return new Vector3((nx + 1f) * 0.5f * pixelWidth, (ny + 1f) * 0.5f * pixelHeight, local.z);
        }
    }
}
