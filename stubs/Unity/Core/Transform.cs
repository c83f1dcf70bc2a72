// Stand-in for Unity's Transform and RectTransform (not Unity's code): the hierarchy and 2D rect maths,
// no rotation in positions. Every GameObject here carries a RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentT;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        [NonSerialized] internal Vector3 scale = Vector3.one;
        [NonSerialized] internal Quaternion rot = Quaternion.identity;
        [NonSerialized] internal Vector2 anchored;
        [NonSerialized] internal float z;

        public Transform parent { get => parentT; set => SetParent(value); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        internal virtual Vector2 AnchorReference() => Vector2.zero;

        public Vector3 localPosition
        {
            get { Vector2 p = AnchorReference() + anchored; return new Vector3(p.x, p.y, z); }
            set { anchored = (Vector2)value - AnchorReference(); z = value.z; }
        }
        public Vector3 localScale { get => scale; set => scale = value; }
        public Quaternion localRotation { get => rot; set => rot = value; }
        /// <summary>
        /// Same value as localRotation, ignoring parents, while Unity's rotation is the world
        /// rotation combined through the hierarchy.
        /// </summary>
        public Quaternion rotation { get => rot; set => rot = value; }
        public Vector3 localEulerAngles { get => rot.eulerAngles; set => rot = Quaternion.Euler(value); }
        public Vector3 lossyScale => parentT == null ? scale : Vector3.Scale(parentT.lossyScale, scale);

        public Vector3 position
        {
            get => parentT == null ? localPosition : parentT.position + Vector3.Scale(parentT.lossyScale, localPosition);
            set
            {
                if (parentT == null) { localPosition = value; return; }
                Vector3 s = parentT.lossyScale, d = value - parentT.position;
                localPosition = new Vector3(Div(d.x, s.x), Div(d.y, s.y), Div(d.z, s.z));
            }
        }
        static float Div(float a, float b) => b == 0 ? 0 : a / b;
        /// <summary>
        /// Always (0, 0, 1), whatever the rotation, unlike Unity, which turns the forward axis by
        /// the transform's world rotation.
        /// </summary>
        public Vector3 forward => Vector3.forward;

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentT) return;
            Vector3 world = position, lossy = lossyScale;
            bool wasActive = go.activeInHierarchy;
            if (parentT != null) parentT.children.Remove(this); else Engine.roots.Remove(go);
            parentT = p;
            if (p != null) p.children.Add(this);
            else if (!go.isAsset) Engine.roots.Add(go);
            if (p != null && p.go.isAsset != go.isAsset) Engine.SetAsset(go, p.go.isAsset);
            if (worldPositionStays)
            {
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                scale = new Vector3(Div(lossy.x, ps.x), Div(lossy.y, ps.y), Div(lossy.z, ps.z));
                position = world;
            }
            if (wasActive != go.activeInHierarchy) Engine.HierarchyActiveChanged(go, !wasActive);
        }

        List<Transform> Siblings => parentT != null ? parentT.children : Engine.roots.Select(g => g.transform).ToList();
        public int GetSiblingIndex() => Siblings.IndexOf(this);
        public void SetSiblingIndex(int index)
        {
            // Root objects are left where they are here; Unity also reorders root objects within
            // their scene.
            if (parentT == null) return;
            parentT.children.Remove(this);
            parentT.children.Insert(Math.Max(0, Math.Min(index, parentT.children.Count)), this);
        }
        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
        public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.parentT) if (t == p) return true; return false; }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.children.FirstOrDefault(c => c.go.name == part);
                if (t == null) return null;
            }
            return t;
        }

        internal IEnumerable<Transform> SelfAndDescendants()
        {
            yield return this;
            foreach (Transform c in children.ToList())
                foreach (Transform d in c.SelfAndDescendants()) yield return d;
        }

        public new T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public new T[] GetComponentsInChildren<T>(bool includeInactive = false) =>
            SelfAndDescendants().Where(t => includeInactive || t.go.activeInHierarchy)
                .SelectMany(t => t.go.components).Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
    }

    public sealed class RectTransform : Transform
    {
        [NonSerialized] internal Vector2 anchorMinV = new Vector2(0.5f, 0.5f), anchorMaxV = new Vector2(0.5f, 0.5f), pivotV = new Vector2(0.5f, 0.5f), sizeDeltaV = new Vector2(100, 100);

        RectTransform ParentRect => parentT as RectTransform;

        internal override Vector2 AnchorReference()
        {
            RectTransform p = ParentRect;
            if (p == null) return Vector2.zero;
            Rect r = p.rect;
            Vector2 lo = r.min + Vector2.Scale(r.size, anchorMinV), hi = r.min + Vector2.Scale(r.size, anchorMaxV);
            return lo + Vector2.Scale(hi - lo, pivotV);
        }

        public Vector2 anchoredPosition { get => anchored; set => anchored = value; }
        public Vector2 sizeDelta { get => sizeDeltaV; set => sizeDeltaV = value; }
        public Vector2 pivot { get => pivotV; set => pivotV = value; }
        public Vector2 anchorMin { get => anchorMinV; set => anchorMinV = value; }
        public Vector2 anchorMax { get => anchorMaxV; set => anchorMaxV = value; }

        public Rect rect
        {
            get
            {
                Vector2 size = sizeDeltaV;
                RectTransform p = ParentRect;
                if (p != null) size += Vector2.Scale(p.rect.size, anchorMaxV - anchorMinV);
                return new Rect(-Vector2.Scale(pivotV, size), size);
            }
        }

        public Vector2 offsetMin
        {
            get => anchored - Vector2.Scale(sizeDeltaV, pivotV);
            set { Vector2 d = value - offsetMin; sizeDeltaV -= d; anchored += Vector2.Scale(d, Vector2.one - pivotV); }
        }
        public Vector2 offsetMax
        {
            get => anchored + Vector2.Scale(sizeDeltaV, Vector2.one - pivotV);
            set { Vector2 d = value - offsetMax; sizeDeltaV += d; anchored += Vector2.Scale(d, pivotV); }
        }

        internal void CopyFrom(RectTransform s)
        {
            anchorMinV = s.anchorMinV; anchorMaxV = s.anchorMaxV; pivotV = s.pivotV; sizeDeltaV = s.sizeDeltaV;
            anchored = s.anchored; z = s.z; scale = s.scale; rot = s.rot;
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>
        /// cam is ignored, the screen point is treated as a world position, and the result is
        /// always true; Unity projects through cam when one is given and returns false when the ray
        /// misses the rectangle's plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            Vector3 s = rect.lossyScale, d = (Vector3)screenPoint - rect.position;
            localPoint = new Vector2(s.x == 0 ? 0 : d.x / s.x, s.y == 0 ? 0 : d.y / s.y);
            return true;
        }
    }
}
