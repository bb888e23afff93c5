// Stand-in for the Unity engine's 2D physics: circle colliders, ray, circle-cast and overlap queries
// with layer masks, and layers. Rigidbody2D only holds its settings.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider : Component { }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        public virtual float radius { get; set; }
        internal Vector2 center => (Vector2)transform.position + offset;
    }

    public class CircleCollider2D : Collider2D
    {
        public float m_Radius = 0.5f;
        public override float radius { get => m_Radius; set => m_Radius = value; }
    }

    public class Rigidbody2D : Component
    {
        public float gravityScale = 1;
        public bool isKinematic;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public float distance;
        public Transform transform => collider == null ? null : collider.transform;
    }

    public struct LayerMask
    {
        static readonly List<string> names = new List<string>();
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        internal static void Reset()
        {
            names.Clear();
            names.AddRange(new[] { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" });
        }

        /// <summary>A name the project has not used yet gets the next free user layer.</summary>
        public static int NameToLayer(string name)
        {
            if (names.Count == 0) Reset();
            // An unknown name is appended as a new layer here, while Unity's NameToLayer returns
            // -1 for names the project does not define.
            if (!names.Contains(name)) names.Add(name);
            return names.IndexOf(name);
        }

        public static int GetMask(params string[] layerNames) => layerNames.Aggregate(0, (mask, n) => mask | 1 << NameToLayer(n));
    }

    /// <summary>Queries over enabled circle colliders on active objects; one that starts inside a collider does not hit it.</summary>
    public static class Physics2D
    {
        internal static List<Collider2D> All(int layerMask) =>
            Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled && (layerMask & 1 << c.gameObject.layer) != 0).ToList();

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) =>
            CircleCast(origin, 0, direction, distance, layerMask);

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
        {
            var best = new RaycastHit2D { distance = float.MaxValue };
            Vector2 dir = ((Vector3)direction).normalized;
            foreach (var c in All(layerMask))
            {
                float reach = c.radius + radius;
                Vector2 toOrigin = origin - c.center;
                // With its default queriesStartInColliders setting, Unity reports a collider that
                // contains the origin as a hit at distance zero; this stub skips that collider.
                if (toOrigin.magnitude < reach) continue;
                float b = toOrigin.x * dir.x + toOrigin.y * dir.y;
                float disc = b * b - (toOrigin.magnitude * toOrigin.magnitude - reach * reach);
                if (disc < 0) continue;
                float t = -b - (float)Math.Sqrt(disc);
                if (t < 0 || t > distance || t >= best.distance) continue;
                Vector2 normal = ((Vector3)(origin + dir * t - c.center)).normalized;
                best = new RaycastHit2D { collider = c, distance = t, point = c.center + normal * c.radius };
            }
            return best.collider == null ? default : best;
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask) =>
            OverlapCircleAll(point, radius, layerMask).FirstOrDefault();

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = ~4) =>
            All(layerMask).Where(c => Vector2.Distance(point, c.center) <= c.radius + radius).ToArray();
    }
}
