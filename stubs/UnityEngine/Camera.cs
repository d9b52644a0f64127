// Stand-in for UnityEngine.Camera: a perspective projection for WorldToScreenPoint; nothing is rendered.
using System.Linq;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public static Camera main => Live.OfType<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.CompareTag("MainCamera")) ?? Live.OfType<Camera>().FirstOrDefault(c => c.isActiveAndEnabled);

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
    }
}
