// Stand-in for Unity's cameras, canvases and 2D physics queries (not Unity's code): RaycastAll finds the enabled
// BoxCollider2D rectangles, in screen space, that hold the point; there is no 3D physics.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        /// <summary>
        /// Any camera on an active object tagged MainCamera qualifies, even a disabled one, while
        /// Unity's Camera.main takes only an enabled camera.
        /// </summary>
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.gameObject.tag == "MainCamera");
    }

    public class Canvas : Behaviour
    {
        public float scaleFactor = 1;
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool interactable = true;
    }

    public class Light : Behaviour { public Color color = Color.white; }

    public class Collider2D : Behaviour
    {
        public Vector2 offset;
        internal virtual bool Contains(Vector2 p) => false;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override bool Contains(Vector2 p)
        {
            Vector3 s = transform.lossyScale;
            Vector2 c = (Vector2)transform.position + Vector2.Scale(offset, s), half = Vector2.Scale(size, s) / 2;
            return Math.Abs(p.x - c.x) <= Math.Abs(half.x) && Math.Abs(p.y - c.y) <= Math.Abs(half.y);
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Transform transform => collider?.transform;
        public Vector2 point { get; internal set; }
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        // Hits are ordered front to back: the last drawn (deepest, latest sibling) first.
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction)
        {
            var hits = new List<RaycastHit2D>();
            foreach (GameObject g in Engine.AllSceneObjects().Where(g => g.activeInHierarchy))
                foreach (Collider2D c in g.GetComponents<Collider2D>())
                    if (c.enabled && c.Contains(origin)) hits.Add(new RaycastHit2D { collider = c, point = origin });
            hits.Reverse();
            return hits.ToArray();
        }
    }

    public class Collider : Behaviour { }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Transform transform { get; internal set; }
        public Vector3 point { get; internal set; }
    }

    public static class Physics
    {
        /// <summary>
        /// Always reports no hit and a default RaycastHit, whereas Unity casts the ray against 3D
        /// colliders.
        /// </summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit) { hit = default; return false; }
    }
}
