// Stand-in for Unity's colliders and the little physics the project relies on: world bounds of box
// and mesh colliders, the host's click raycast from the main camera that sends OnMouseDown, and
// trigger overlaps that send OnTriggerEnter. Written from the project's callers.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] internal bool m_Enabled = true;
        public bool isTrigger;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.zero);
        public Bounds bounds => Physics.WorldBounds(transform, LocalBounds);
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;
        internal override Bounds LocalBounds => new Bounds(center, size);

        /// <summary>A box added at run time fits the object's mesh, as the engine sizes a new box collider.</summary>
        internal void FitMesh()
        {
            var mesh = GetComponent<MeshFilter>()?.sharedMesh;
            if (mesh != null) { center = mesh.bounds.center; size = mesh.bounds.size; }
        }
    }

    public sealed class MeshCollider : Collider
    {
        public bool convex;
        public Mesh sharedMesh;
        internal override Bounds LocalBounds => (sharedMesh ?? GetComponent<MeshFilter>()?.sharedMesh)?.bounds ?? new Bounds();
    }

    public static class Physics
    {
        static readonly HashSet<(Collider, Collider)> s_Touching = new HashSet<(Collider, Collider)>();

        /// <summary>The world-space box around local bounds seen through a transform.</summary>
        internal static Bounds WorldBounds(Transform t, Bounds local)
        {
            Bounds b = default;
            for (int i = 0; i < 8; i++)
            {
                var c = local.center + Vector3.Scale(local.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                var w = t.TransformPoint(c);
                if (i == 0) b = new Bounds(w, Vector3.zero); else b.Encapsulate(w);
            }
            return b;
        }

        static IEnumerable<Collider> Active() =>
            Object.FindObjectsOfType<Collider>().Where(c => c.enabled && c.gameObject.activeInHierarchy);

        static bool Related(GameObject a, GameObject b)
        {
            for (var t = a.transform; t != null; t = t.parent) if (t == b.transform) return true;
            for (var t = b.transform; t != null; t = t.parent) if (t == a.transform) return true;
            return false;
        }

        /// <summary>Sends OnTriggerEnter to both sides when a trigger starts to overlap another collider.</summary>
        internal static void Step()
        {
            var all = Active().ToList();
            var boxes = all.Select(c => c.bounds).ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Count; i++)
                for (int j = i + 1; j < all.Count; j++)
                {
                    Collider a = all[i], b = all[j];
                    if ((!a.isTrigger && !b.isTrigger) || !boxes[i].Intersects(boxes[j]) || Related(a.gameObject, b.gameObject)) continue;
                    now.Add((a, b));
                    if (s_Touching.Contains((a, b))) continue;
                    World.SendToObject(a.gameObject, "OnTriggerEnter", b);
                    World.SendToObject(b.gameObject, "OnTriggerEnter", a);
                }
            s_Touching.Clear();
            s_Touching.UnionWith(now);
        }

        /// <summary>The nearest collider under the mouse, seen from the main camera, gets OnMouseDown.</summary>
        internal static void MouseDown()
        {
            var cam = Camera.main;
            if (cam == null) return;
            var ray = cam.ScreenPointToRay(Input.mousePosition);
            Collider best = null;
            float bestT = float.MaxValue;
            foreach (var c in Active())
            {
                var t = c.transform;
                var o = t.InverseTransformPoint(ray.origin);
                var d = t.InverseTransformPoint(ray.origin + ray.direction) - o;
                var b = c.LocalBounds;
                float tmin = 0, tmax = float.MaxValue;
                bool hit = true;
                for (int k = 0; k < 3 && hit; k++)
                {
                    if (Mathf.Abs(d[k]) < 1e-9f) { hit = o[k] >= b.min[k] && o[k] <= b.max[k]; continue; }
                    float t1 = (b.min[k] - o[k]) / d[k], t2 = (b.max[k] - o[k]) / d[k];
                    tmin = Mathf.Max(tmin, Mathf.Min(t1, t2));
                    tmax = Mathf.Min(tmax, Mathf.Max(t1, t2));
                    hit = tmin <= tmax;
                }
                if (hit && tmin < bestT) { bestT = tmin; best = c; }
            }
            if (best != null) World.SendToObject(best.gameObject, "OnMouseDown");
        }
    }
}
