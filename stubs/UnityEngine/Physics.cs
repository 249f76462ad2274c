// Stand-in for Unity's engine: colliders and the physics queries, each collider a box in its own transform.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class PhysicsMaterial : Object { }

    public class Collider : Component
    {
        public bool isTrigger, enabled = true;
        public PhysicsMaterial sharedMaterial;
        internal virtual Bounds Box => default;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = new Vector3(1, 1, 1);
        internal override Bounds Box => new Bounds(center, size);
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;
        internal override Bounds Box => sharedMesh != null ? sharedMesh.bounds : default;
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Collider collider;
        public Vector3 point, normal;
        public float distance;
    }

    public static class LayerMask
    {
        /// <summary>
        /// Only these two layers exist here, at 0 and 1; any other name, Unity's built-in layers
        /// included, gives -1.
        /// </summary>
        private static readonly string[] names = { "Default", "PhysGrabObject" };
        public static int NameToLayer(string name) => Array.IndexOf(names, name);
    }

    public static class Physics
    {
        private static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction triggers) =>
            Scene.Objects.Where(o => o.activeInHierarchy && (layerMask & 1 << o.layer) != 0)
                .SelectMany(o => o.GetComponents<Collider>())
                .Where(c => c.enabled && !(c.isTrigger && triggers == QueryTriggerInteraction.Ignore));

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance,
            int layerMask, QueryTriggerInteraction triggers)
        {
            direction.Normalize();
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider collider in Colliders(layerMask, triggers))
            {
                // In the collider's own space the ray keeps its parameter, the distance along it.
                Transform space = collider.transform;
                Bounds box = collider.Box;
                Vector3 start = space.InverseTransformPoint(origin),
                    step = space.InverseTransformPoint(origin + direction) - start;
                float near = 0f, far = maxDistance;
                int face = -1;
                for (int i = 0; i < 3; i++)
                {
                    if (Math.Abs(step[i]) < 1e-9f)
                    {
                        if (start[i] < box.min[i] || start[i] > box.max[i]) far = -1f;
                        continue;
                    }
                    float enter = (box.min[i] - start[i]) / step[i], exit = (box.max[i] - start[i]) / step[i];
                    if (enter > exit) (enter, exit) = (exit, enter);
                    if (enter > near) { near = enter; face = i; }
                    far = Math.Min(far, exit);
                }
                if (face < 0 || near > far) continue;
                Vector3 local = start + step * near, outside = local;
                outside[face] += step[face] > 0 ? -1f : 1f;
                Vector3 point = origin + direction * near, normal = space.TransformPoint(outside) - point;
                normal.Normalize();
                hits.Add(new RaycastHit { collider = collider, point = point, normal = normal, distance = near });
            }
            return hits.ToArray();
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance,
            int layerMask, QueryTriggerInteraction triggers)
        {
            RaycastHit[] hits = RaycastAll(origin, direction, maxDistance, layerMask, triggers);
            hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Length > 0;
        }

        // Compares world-aligned bounds.
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation,
            int layerMask, QueryTriggerInteraction triggers)
        {
            Bounds query = WorldBounds(p => center + orientation * p, new Bounds(Vector3.zero, halfExtents * 2f));
            return Colliders(layerMask, triggers).Where(c =>
            {
                // A rotated collider is widened to its enclosing world-axis box, so this can
                // report overlaps that Unity's exact oriented test would not.
                Bounds other = WorldBounds(c.transform.TransformPoint, c.Box);
                for (int i = 0; i < 3; i++)
                    if (query.min[i] >= other.max[i] || other.min[i] >= query.max[i]) return false;
                return true;
            }).ToArray();
        }

        private static Bounds WorldBounds(Func<Vector3, Vector3> toWorld, Bounds local)
        {
            Bounds world = new Bounds(toWorld(local.min), Vector3.zero);
            for (int corner = 1; corner < 8; corner++)
                world.Encapsulate(toWorld(new Vector3(
                    (corner & 1) == 0 ? local.min.x : local.max.x,
                    (corner & 2) == 0 ? local.min.y : local.max.y,
                    (corner & 4) == 0 ? local.min.z : local.max.z)));
            return world;
        }
    }
}
