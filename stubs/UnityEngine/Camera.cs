// Stand-in for UnityEngine.Camera and Ray: a perspective projection for WorldToScreenPoint and
// the rays the mod casts from the screen centre; nothing is rendered.
using System.Linq;

namespace UnityEngine
{
    public struct Ray
    {
        public Vector3 origin { get; set; }
        Vector3 dir;
        public Vector3 direction { get => dir; set => dir = value.normalized; }
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; dir = direction.normalized; }
        public Vector3 GetPoint(float distance) => origin + dir * distance;
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.1f;
        public float farClipPlane = 1000f;
        public bool orthographic;
        public int cullingMask = -1;
        public float depth;
        public static Camera main => Live.OfType<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera")) ?? Live.OfType<Camera>().FirstOrDefault(c => c.isActiveAndEnabled);
        public static Camera[] allCameras => Live.OfType<Camera>().Where(c => c.isActiveAndEnabled).ToArray();
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;

        /// <summary>x, y in pixels from the lower left; z is the depth in front of the camera
        /// (negative behind it).</summary>
        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            var local = Quaternion.Inverse(transform.rotation) * (world - transform.position);
            float z = local.z;
            float f = 1f / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float aspect = (float)Screen.width / Screen.height;
            float d = Mathf.Abs(z) < 1e-5f ? 1e-5f : Mathf.Abs(z);
            float nx = local.x * f / aspect / d, ny = local.y * f / d;
            return new Vector3((nx + 1f) * 0.5f * Screen.width, (ny + 1f) * 0.5f * Screen.height, z);
        }
        public Vector3 WorldToViewportPoint(Vector3 world) { var s = WorldToScreenPoint(world); return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z); }

        public Ray ScreenPointToRay(Vector3 screen)
        {
            float f = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float aspect = (float)Screen.width / Screen.height;
            float nx = screen.x / Screen.width * 2f - 1f, ny = screen.y / Screen.height * 2f - 1f;
            var dir = transform.rotation * new Vector3(nx * f * aspect, ny * f, 1f);
            return new Ray(transform.position, dir);
        }
        public Ray ViewportPointToRay(Vector3 p) => ScreenPointToRay(new Vector3(p.x * Screen.width, p.y * Screen.height, p.z));
    }
}
