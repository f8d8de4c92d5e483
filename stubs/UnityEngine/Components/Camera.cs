// Part of the stand-in for Unity's engine: Camera (perspective or orthographic projection onto the screen).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// This stub has no viewport rect, so the pixel size is always the whole screen or target
    /// texture; in Unity it is the camera's rect of that target.
    /// </summary>
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float depth;
        public int cullingMask = -1;
        public RenderTexture targetTexture;
        float fixedAspect; // 0: the aspect follows the pixel size

        static IEnumerable<Camera> Live() =>
            FindObjectsOfType<Camera>().Where(c => c.enabled && c.gameObject.activeInHierarchy);

        public static Camera main => Live().FirstOrDefault(c => c.gameObject.CompareTag("MainCamera"));
        public static Camera[] allCameras => Live().OrderBy(c => c.depth).ToArray();

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        public float aspect
        {
            get => fixedAspect > 0 ? fixedAspect : (float)pixelWidth / Math.Max(1, pixelHeight);
            set => fixedAspect = value;
        }

        // Half the visible height and width at distance 1 (perspective) or in world units (orthographic).
        Vector2 HalfExtent(float distance)
        {
            float h = orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2) * distance;
            return new Vector2(h * aspect, h);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = HalfExtent(v.z);
            return new Vector3((v.x / half.x + 1) * 0.5f * pixelWidth, (v.y / half.y + 1) * 0.5f * pixelHeight, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfExtent(position.z);
            Vector3 v = new Vector3((2 * position.x / pixelWidth - 1) * half.x, (2 * position.y / pixelHeight - 1) * half.y, position.z);
            return transform.position + transform.rotation * v;
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 direction = orthographic ? transform.rotation * Vector3.forward : origin - transform.position;
            return new Ray(origin, direction);
        }
    }
}
