// Stand-in for Unity's camera and physics queries (UnityEngine: Camera, Collider, BoxCollider,
// Physics.Raycast, RaycastHit, LayerMask): a perspective camera that projects and casts rays, and
// oriented boxes hit by rays within distance and layer mask.
using System;
using System.Linq;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60, nearClipPlane = 0.3f;

        public static Camera main => Engine.AllObjects.Where(g => g.tag == "MainCamera" && g.activeInHierarchy)
            .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        /// <summary>
        /// Always the full screen here; Unity's follows the camera's viewport rect.
        /// </summary>
        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
        public float aspect => (float)Screen.width / Screen.height;
        float Tan => (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);

        public Ray ScreenPointToRay(Vector3 p)
        {
            var local = new Vector3((2 * p.x / Screen.width - 1) * Tan * aspect, (2 * p.y / Screen.height - 1) * Tan, 1);
            Vector3 dir = transform.rotation * local;
            return new Ray(transform.position + dir * nearClipPlane, dir);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            return new Vector3((local.x / (local.z * Tan * aspect) + 1) / 2 * Screen.width, (local.y / (local.z * Tan) + 1) / 2 * Screen.height, local.z);
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        /// <summary>
        /// Base colliders never hit in this stub, so only BoxCollider can be struck by
        /// Physics.Raycast.
        /// </summary>
        internal virtual bool Hit(Ray ray, out float distance) { distance = 0; return false; }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;

        /// <summary>Slab test in the box's own space; the distance is measured along the world ray.</summary>
        internal override bool Hit(Ray ray, out float distance)
        {
            Vector3 o = transform.InverseTransformPoint(ray.origin);
            Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
            float tmin = 0, tmax = float.MaxValue;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, cs = { center.x, center.y, center.z }, ss = { size.x, size.y, size.z };
            for (int i = 0; i < 3; i++)
            {
                float lo = cs[i] - ss[i] / 2, hi = cs[i] + ss[i] / 2;
                if (Math.Abs(ds[i]) < 1e-8f)
                {
                    if (os[i] < lo || os[i] > hi) { distance = 0; return false; }
                    continue;
                }
                float t1 = (lo - os[i]) / ds[i], t2 = (hi - os[i]) / ds[i];
                tmin = Math.Max(tmin, Math.Min(t1, t2));
                tmax = Math.Min(tmax, Math.Max(t1, t2));
            }
            // A ray starting inside the box hits at distance 0 here; Unity's raycasts skip
            // colliders that contain the ray's origin.
            distance = tmin;
            return tmin <= tmax;
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
        public Vector3 point;
        public Transform transform => collider?.transform;
    }

    public static class Physics
    {
        const int IgnoreRaycastLayer = 1 << 2;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, Mathf.Infinity, ~IgnoreRaycastLayer);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask = ~IgnoreRaycastLayer)
        {
            hitInfo = default;
            float best = maxDistance;
            bool found = false;
            foreach (var c in Engine.AllObjects.Where(g => g.activeInHierarchy && (layerMask & (1 << g.layer)) != 0).SelectMany(g => g.GetComponents<Collider>()))
                if (c.enabled && c.Hit(ray, out float d) && d <= best)
                {
                    best = d; found = true;
                    hitInfo = new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d) };
                }
            return found;
        }
    }

    public static class LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        /// <summary>
        /// Only these built-in names resolve; a layer added in project settings gives -1 here,
        /// unlike Unity.
        /// </summary>
        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
    }
}
