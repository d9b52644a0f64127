// Stand-in for UnityEngine.Transform and RectTransform: the hierarchy with local and world pose; anchors, pivot, size
// and position as plain values (no layout engine; rect comes from the parent's rect and the anchors).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        Transform parentT;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition = Vector3.zero;
        Quaternion localRot = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Quaternion localRotation { get => localRot; set => localRot = value.normalized; }
        public Transform parent { get => parentT; set => SetParent(value, true); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// Unity's enumerator walks the live child list by index, so removing children inside a
        /// foreach skips some. This one walks a copy taken when enumeration starts.
        /// </summary>
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
        internal IEnumerable<Transform> Children() => children;

        public Vector3 position
        {
            get => parentT == null ? localPosition : parentT.TransformPoint(localPosition);
            set => localPosition = parentT == null ? value : parentT.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentT == null ? localRot : parentT.rotation * localRot;
            set => localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }
        public Vector3 lossyScale => parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale);
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right => rotation * Vector3.right;

        /// <summary>
        /// Unity applies each ancestor's full matrix, so a rotated parent with non-uniform scale
        /// shears its children. This combines only world rotation and lossyScale and does not
        /// reproduce that.
        /// </summary>
        public Vector3 TransformPoint(Vector3 p) => position + rotation * Vector3.Scale(lossyScale, p);
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var s = lossyScale;
            var local = Quaternion.Inverse(rotation) * (p - position);
            return new Vector3(s.x == 0 ? 0 : local.x / s.x, s.y == 0 ? 0 : local.y / s.y, s.z == 0 ? 0 : local.z / s.z);
        }

        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
        public void LookAt(Vector3 target) { var d = target - position; if (d.sqrMagnitude > 1e-10f) rotation = Quaternion.LookRotation(d); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == this) return;
            bool wasActive = gameObject.activeInHierarchy;
            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            SetParentRaw(p);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                var ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(ps.x == 0 ? ws.x : ws.x / ps.x, ps.y == 0 ? ws.y : ws.y / ps.y, ps.z == 0 ? ws.z : ws.z / ps.z);
            }
            bool nowActive = gameObject.activeInHierarchy;
            if (!wasActive && nowActive) gameObject.Activate();
            else if (wasActive && !nowActive) gameObject.Deactivate();
            OnParentChanged();
        }

        internal void SetParentRaw(Transform p)
        {
            parentT?.children.Remove(this);
            parentT = p != null && p ? p : null;
            parentT?.children.Add(this);
        }

        internal virtual void OnParentChanged() { }

        public void SetSiblingIndex(int index)
        {
            // In Unity, root transforms also have a sibling order within the scene; here a root is
            // left unchanged.
            if (parentT == null) return;
            parentT.children.Remove(this);
            parentT.children.Insert(Mathf.Clamp(index, 0, parentT.children.Count), this);
        }
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.parentT) if (t == p) return true; return false; }

        internal void CopyPoseTo(Transform other)
        {
            other.localPosition = localPosition;
            other.localRot = localRot;
            other.localScale = localScale;
            if (this is RectTransform a && other is RectTransform b) a.CopyRectTo(b);
        }

        /// <summary>Moves pose and children to the RectTransform that replaces this Transform.</summary>
        internal void ReplaceWith(Transform other)
        {
            CopyPoseTo(other);
            other.SetParentRaw(parentT);
            if (parentT != null) { parentT.children.Remove(other); parentT.children.Insert(parentT.children.IndexOf(this) + 1, other); }
            SetParentRaw(null);
            foreach (var c in children.ToArray()) c.SetParentRaw(other);
            base.TearDown();
        }
    }

    public sealed class RectTransform : Transform
    {
        Vector2 aMin = new Vector2(0.5f, 0.5f), aMax = new Vector2(0.5f, 0.5f), piv = new Vector2(0.5f, 0.5f), size = new Vector2(100, 100);
        Vector2 pos { get => new Vector2(localPosition.x, localPosition.y); set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        public Vector2 anchorMin { get => aMin; set { aMin = value; Changed(); } }
        public Vector2 anchorMax { get => aMax; set { aMax = value; Changed(); } }
        public Vector2 pivot { get => piv; set { piv = value; Changed(); } }
        public Vector2 sizeDelta { get => size; set { size = value; Changed(); } }
        /// <summary>
        /// In Unity, anchoredPosition is the pivot's offset from the anchor reference point and
        /// differs from localPosition when the anchors or the parent's pivot are off-centre; here
        /// the two always share x and y.
        /// </summary>
        public Vector2 anchoredPosition { get => pos; set => pos = value; }

        /// <summary>Lower-left corner offset from the lower-left anchor.</summary>
        public Vector2 offsetMin
        {
            get => pos - Vector2.Scale(size, piv);
            set { var d = value - offsetMin; size -= d; pos += Vector2.Scale(d, Vector2.one - piv); Changed(); }
        }
        /// <summary>Upper-right corner offset from the upper-right anchor.</summary>
        public Vector2 offsetMax
        {
            get => pos + Vector2.Scale(size, Vector2.one - piv);
            set { var d = value - offsetMax; size += d; pos += Vector2.Scale(d, piv); Changed(); }
        }

        Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(0, 0, Screen.width, Screen.height);

        /// <summary>Local rect relative to the pivot, from the parent rect, anchors and size.</summary>
        public Rect rect
        {
            get
            {
                var pr = ParentRect;
                float w = pr.width * (aMax.x - aMin.x) + size.x;
                float h = pr.height * (aMax.y - aMin.y) + size.y;
                return new Rect(-piv.x * w, -piv.y * h, w, h);
            }
        }

        public void GetWorldCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }

        internal void CopyRectTo(RectTransform o) { o.aMin = aMin; o.aMax = aMax; o.piv = piv; o.size = size; }

        internal override void OnParentChanged() => Changed();

        void Changed()
        {
            if (owner == null) return;
            foreach (var c in owner.components.ToArray()) if (c is MonoBehaviour m && m.isActiveAndEnabled && m.Has("OnRectTransformDimensionsChange")) m.Send("OnRectTransformDimensionsChange");
        }
    }
}
