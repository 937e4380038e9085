// Stand-in for UnityEngine.Transform and RectTransform: hierarchy, local/world position, rotation and scale.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Imitates the engine's transform hierarchy. Each transform keeps its parent link and child
    /// list, and world position, rotation, scale and matrix are recomputed on every read by walking
    /// up the parents, with nothing cached. RectTransform overrides the local position so it is
    /// derived from its anchors, its pivot and the parent's rect. SetParent can keep the world
    /// placement, and afterwards it passes the game object to Lifecycle.
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        private Vector3 m_LocalPosition;
        [NonSerialized] internal Transform m_Parent;
        [NonSerialized] internal List<Transform> m_Children = new List<Transform>();

        protected Transform()
        {
        }

        internal virtual Vector3 LocalPos { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Vector3 localPosition { get => LocalPos; set => LocalPos = value; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 position
        {
            get => m_Parent == null ? LocalPos : m_Parent.TransformPoint(LocalPos);
            set => LocalPos = m_Parent == null ? value : m_Parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => m_Parent == null ? localRotation : m_Parent.rotation * localRotation;
            set => localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }

        public Vector3 lossyScale => m_Parent == null ? localScale : Vector3.Scale(m_Parent.lossyScale, localScale);
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(LocalPos, localRotation, localScale);
                return m_Parent == null ? local : m_Parent.localToWorldMatrix * local;
            }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            var p = LocalPos + localRotation * Vector3.Scale(localScale, point);
            return m_Parent == null ? p : m_Parent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            var p = m_Parent == null ? point : m_Parent.InverseTransformPoint(point);
            return DivideByScale(Quaternion.Inverse(localRotation) * (p - LocalPos));
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        private Vector3 DivideByScale(Vector3 v) => new Vector3(
            localScale.x == 0 ? 0 : v.x / localScale.x,
            localScale.y == 0 ? 0 : v.y / localScale.y,
            localScale.z == 0 ? 0 : v.z / localScale.z);

        /// <summary>Moves in the object's own axes (Space.Self), unscaled.</summary>
        public void Translate(Vector3 translation) => position += TransformDirection(translation);

        public Transform parent { get => m_Parent; set => SetParent(value, true); }
        public int childCount => m_Children.Count;
        public Transform GetChild(int index) => m_Children[index];

        public void SetAsFirstSibling()
        {
            if (m_Parent == null) return;
            m_Parent.m_Children.Remove(this);
            m_Parent.m_Children.Insert(0, this);
        }

        public bool IsChildOf(Transform parent)
        {
            for (var t = this; t != null; t = t.m_Parent)
            {
                if (ReferenceEquals(t, parent)) return true;
            }
            return false;
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (!IsAlive(parent)) parent = null;
            if (ReferenceEquals(parent, m_Parent)) return;
            if (parent != null && parent.IsChildOf(this))
            {
                Debug.LogError("Cannot make '" + name + "' a child of its own descendant '" + parent.name + "'.");
                return;
            }
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            Detach();
            if (parent != null) AttachTo(parent);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                var ps = parent == null ? Vector3.one : parent.lossyScale;
                localScale = new Vector3(ps.x == 0 ? ws.x : ws.x / ps.x, ps.y == 0 ? ws.y : ws.y / ps.y, ps.z == 0 ? ws.z : ws.z / ps.z);
            }
            Lifecycle.Refresh(gameObject);
        }

        internal void Detach()
        {
            m_Parent?.m_Children.Remove(this);
            m_Parent = null;
        }

        internal void AttachTo(Transform parent)
        {
            m_Parent = parent;
            parent.m_Children.Add(this);
        }

        /// <summary>Swaps this transform for one of another type (Transform → RectTransform), keeping place and children.</summary>
        internal Transform ReplaceWith(Type type)
        {
            var t = (Transform)Activator.CreateInstance(type, true);
            t.m_GameObject = m_GameObject;
            t.m_Awoken = true;
            t.m_Parent = m_Parent;
            if (m_Parent != null) m_Parent.m_Children[m_Parent.m_Children.IndexOf(this)] = t;
            t.m_Children = m_Children;
            foreach (var child in m_Children) child.m_Parent = t;
            m_Children = new List<Transform>();
            m_Parent = null;
            t.LocalPos = LocalPos;
            t.localRotation = localRotation;
            t.localScale = localScale;
            m_GameObject.m_Components[0] = t;
            m_Destroyed = true;
            return t;
        }

        /// <summary>
        /// Enumerates a copy of the child list, so reparenting children inside the loop skips none
        /// of them; the engine's enumerator reads by index from the live list.
        /// </summary>
        public IEnumerator GetEnumerator() => m_Children.ToArray().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        private float m_PositionZ;
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        /// <summary>Position of the pivot relative to the anchor reference point in the parent's rect.</summary>
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        private Rect ParentRect => m_Parent is RectTransform p ? p.rect : Rect.zero;

        public Rect rect
        {
            get
            {
                var size = ParentRect.size * (anchorMax - anchorMin) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        private Vector2 AnchorReference
        {
            get
            {
                var pr = ParentRect;
                return pr.min + pr.size * (anchorMin + (anchorMax - anchorMin) * pivot);
            }
        }

        internal override Vector3 LocalPos
        {
            get
            {
                var p = AnchorReference + anchoredPosition;
                return new Vector3(p.x, p.y, m_PositionZ);
            }
            set
            {
                anchoredPosition = new Vector2(value.x, value.y) - AnchorReference;
                m_PositionZ = value.z;
            }
        }
    }
}
