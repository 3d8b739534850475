// Stand-in for the Unity engine (not Unity itself): colliders, rays and the camera that casts them.
using System;
using System.Linq;

namespace UnityEngine
{
    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction / direction.magnitude; }
    }

    public struct RaycastHit
    {
        public Collider collider;
        public float distance;
    }

    public class Collision
    {
        public GameObject gameObject;
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    /// <summary>Has no geometry here, so it takes no rays.</summary>
    public class MeshCollider : Collider { }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hit) => Raycast(ray.origin, ray.direction, out hit, float.PositiveInfinity);

        /// <summary>
        /// Nearest enabled box of an active object along the ray; a box that holds the origin is not hit.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit, float maxDistance)
        {
            hit = default;
            direction = direction / direction.magnitude;
            Engine.colliders.RemoveAll(c => c.destroyed);
            foreach (BoxCollider box in Engine.colliders.OfType<BoxCollider>().Where(b => b.enabled && b.gameObject.activeInHierarchy))
            {
                Transform t = box.transform;
                Quaternion inverse = Quaternion.Inverse(t.rotation);
                Vector3 o = Vector3.Unscale(inverse * (origin - t.position), t.lossyScale) - box.center;
                Vector3 d = Vector3.Unscale(inverse * direction, t.lossyScale);
                float near = 0, far = Math.Min(maxDistance, hit.collider == null ? float.PositiveInfinity : hit.distance);
                bool inside = true;
                for (int i = 0; i < 3 && near <= far; i++)
                {
                    float half = Math.Abs(box.size[i]) / 2;
                    inside &= Math.Abs(o[i]) <= half;
                    if (Math.Abs(d[i]) < 1e-9f)
                    {
                        far = Math.Abs(o[i]) > half ? -1 : far;
                        continue;
                    }
                    float t1 = (-half - o[i]) / d[i], t2 = (half - o[i]) / d[i];
                    near = Math.Max(near, Math.Min(t1, t2));
                    far = Math.Min(far, Math.Max(t1, t2));
                }
                if (!inside && near <= far)
                {
                    hit = new RaycastHit { collider = box, distance = near };
                }
            }
            return hit.collider != null;
        }
    }

    /// <summary>Looks straight down: a screen point (x, y) is world (x, z), one unit a unit.</summary>
    public class Camera : Behaviour
    {
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled);

        public Ray ScreenPointToRay(Vector3 position) => new Ray(new Vector3(position.x, 1000, position.y), Vector3.down);
    }
}
