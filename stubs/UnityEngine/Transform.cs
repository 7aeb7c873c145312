// Stand-in for the Unity engine's Transform and RectTransform: a parent chain of local position,
// rotation and scale, with world-space reads and writes.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform m_Parent;
        internal List<Transform> m_Children = new List<Transform>();
        internal Vector3 m_LocalPosition = Vector3.zero;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;

        // host: the parent, or null at the root.
        public Transform parent => m_Parent;

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }
        public Quaternion localRotation { get => m_LocalRotation; set => m_LocalRotation = value.Normalized(); }
        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }

        public Vector3 position
        {
            get => ReferenceEquals(m_Parent, null) ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition);
            set => m_LocalPosition = ReferenceEquals(m_Parent, null) ? value : m_Parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => ReferenceEquals(m_Parent, null) ? m_LocalRotation : (m_Parent.rotation * m_LocalRotation).Normalized();
            set => m_LocalRotation = (ReferenceEquals(m_Parent, null) ? value : Quaternion.Inverse(m_Parent.rotation) * value).Normalized();
        }

        public Vector3 forward => rotation * new Vector3(0f, 0f, 1f);
        public Vector3 up => rotation * new Vector3(0f, 1f, 0f);
        public Vector3 right => rotation * new Vector3(1f, 0f, 0f);

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
                return ReferenceEquals(m_Parent, null) ? local : m_Parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.Inverse();

        public Vector3 TransformPoint(Vector3 position) => localToWorldMatrix.MultiplyPoint3x4(position);
        public Vector3 InverseTransformPoint(Vector3 position) => worldToLocalMatrix.MultiplyPoint3x4(position);

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public int childCount => m_Children.Count;

        public Transform GetChild(int index) => m_Children[index];

        // A direct child by name (inactive ones too), or "a/b" down the children.
        public Transform Find(string n)
        {
            if (n == null) return null;
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (var ch in t.m_Children) if (ch.name == part) { next = ch; break; }
                if (ReferenceEquals(next, null)) return null;
                t = next;
            }
            return t;
        }

        // With worldPositionStays the world position, rotation and (as far as it can) scale are kept;
        // otherwise the local values are.
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (Destroyed) return;
            for (var p = parent; !ReferenceEquals(p, null); p = p.m_Parent) if (ReferenceEquals(p, this)) return;
            Vector3 pos = position, scale = LossyScale();
            Quaternion rot = rotation;
            DetachFromParent();
            if (!ReferenceEquals(parent, null))
            {
                m_Parent = parent;
                parent.m_Children.Add(this);
            }
            if (!worldPositionStays) return;
            this.rotation = rot;
            this.position = pos;
            if (ReferenceEquals(parent, null)) m_LocalScale = scale;
            else
            {
                var ps = parent.LossyScale();
                m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
        }

        private static float Div(float a, float b) => System.Math.Abs(b) < 1e-12f ? 0f : a / b;

        // The world scale along the object's own axes, as Unity's lossyScale reads it.
        internal Vector3 LossyScale()
        {
            var rs = Matrix4x4.Rotate(Quaternion.Inverse(rotation)) * localToWorldMatrix;
            return new Vector3(rs.m00, rs.m11, rs.m22);
        }

        internal void DetachFromParent()
        {
            if (ReferenceEquals(m_Parent, null)) return;
            m_Parent.m_Children.Remove(this);
            m_Parent = null;
        }

        // Takes the place of another transform of the same object: parent, children, local values.
        internal void TakeOver(Transform old)
        {
            m_LocalPosition = old.m_LocalPosition;
            m_LocalRotation = old.m_LocalRotation;
            m_LocalScale = old.m_LocalScale;
            m_Parent = old.m_Parent;
            if (!ReferenceEquals(m_Parent, null)) m_Parent.m_Children[m_Parent.m_Children.IndexOf(old)] = this;
            m_Children = old.m_Children;
            foreach (var ch in m_Children) ch.m_Parent = this;
            old.m_Parent = null;
            old.m_Children = new List<Transform>();
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        /// <summary>
        /// anchoredPosition and sizeDelta are plain stored values here and never move the local
        /// position, while Unity derives the RectTransform's local position from its anchors,
        /// anchoredPosition, size and pivot.
        /// </summary>
        public Vector2 anchoredPosition { get; set; }

        // The corners' offsets from their anchors, read from and written through the size and position.
        public Vector2 offsetMin
        {
            get => new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y);
            set
            {
                var cur = offsetMin;
                float dx = value.x - cur.x, dy = value.y - cur.y;
                sizeDelta = new Vector2(sizeDelta.x - dx, sizeDelta.y - dy);
                anchoredPosition = new Vector2(anchoredPosition.x + dx * (1f - pivot.x), anchoredPosition.y + dy * (1f - pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get => new Vector2(anchoredPosition.x + sizeDelta.x * (1f - pivot.x), anchoredPosition.y + sizeDelta.y * (1f - pivot.y));
            set
            {
                var cur = offsetMax;
                float dx = value.x - cur.x, dy = value.y - cur.y;
                sizeDelta = new Vector2(sizeDelta.x + dx, sizeDelta.y + dy);
                anchoredPosition = new Vector2(anchoredPosition.x + dx * pivot.x, anchoredPosition.y + dy * pivot.y);
            }
        }
    }
}
