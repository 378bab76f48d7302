// Stand-in for the Unity engine (UnityEngine): Transform and RectTransform (hierarchy, position, scale,
// rotation kept as euler angles; rotation does not affect positions).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform m_parent;
        [NonSerialized] internal readonly List<Transform> m_children = new List<Transform>();
        [NonSerialized] Vector3 m_localPosition;
        [NonSerialized] Vector3 m_localScale = Vector3.one;
        [NonSerialized] Vector3 m_localEuler;

        internal Transform() { }

        internal void TakeOver(Transform other)
        {
            m_gameObject = other.m_gameObject;
            m_localPosition = other.m_localPosition;
            m_localScale = other.m_localScale;
            m_localEuler = other.m_localEuler;
            m_parent = other.m_parent;
            if (m_parent != null) m_parent.m_children[m_parent.m_children.IndexOf(other)] = this;
            foreach (var c in other.m_children) { c.m_parent = this; m_children.Add(c); }
        }

        internal void CopyLocal(Transform from)
        {
            m_localPosition = from.m_localPosition;
            m_localScale = from.m_localScale;
            m_localEuler = from.m_localEuler;
        }

        public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
        public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }

        public Vector3 lossyScale
        {
            // Unity's lossyScale also reflects rotated parents; this plain product of scales can
            // differ under a rotated parent with uneven scale.
            get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
        }

        public Vector3 position
        {
            get { return m_parent == null ? m_localPosition : m_parent.position + Vector3.Scale(m_parent.lossyScale, m_localPosition); }
            set { m_localPosition = m_parent == null ? value : Divide(value - m_parent.position, m_parent.lossyScale); }
        }

        public Vector3 localEulerAngles { get { return m_localEuler; } set { m_localEuler = Wrap(value); } }

        public Vector3 eulerAngles
        {
            // Adds the parent's angles to the local ones axis by axis; Unity composes quaternions,
            // which agrees only for turns about one shared axis, such as z in 2D.
            get { return m_parent == null ? m_localEuler : Wrap(m_parent.eulerAngles + m_localEuler); }
            set { m_localEuler = Wrap(m_parent == null ? value : value - m_parent.eulerAngles); }
        }

        public Quaternion localRotation
        {
            get { return Quaternion.Euler(m_localEuler); }
            set { m_localEuler = Wrap(value.eulerAngles); }
        }

        /// Writing up turns the object about z so that its y axis points along the value.
        public Vector3 up
        {
            // Unity's up can also be read and tilts in 3D for a value with z; here it is set-only,
            // drops z and zeroes the x and y angles.
            set { eulerAngles = new Vector3(0, 0, Mathf.Atan2(-value.x, value.y) * Mathf.Rad2Deg); }
        }

        public void Rotate(Vector3 eulers) { localEulerAngles = m_localEuler + eulers; }

        /// Turns about z towards the point (2D).
        public void LookAt(Vector3 worldPosition) { up = worldPosition - position; }

        public Transform parent
        {
            get { return m_parent; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == m_parent) return;
            Vector3 pos = position, scale = lossyScale, euler = eulerAngles;
            bool wasActive = gameObject.activeInHierarchy;
            if (m_parent != null) m_parent.m_children.Remove(this);
            m_parent = p;
            if (p != null) p.m_children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                m_localScale = p == null ? scale : Divide(scale, p.lossyScale);
                eulerAngles = euler;
            }
            if (gameObject.m_live && !wasActive && gameObject.activeInHierarchy) PlayerLoopHost.AwakeHierarchy(gameObject);
        }

        /// Re-parents keeping the local values, without activation messages (building clones and prefabs).
        internal void SetParentQuietly(Transform p)
        {
            if (m_parent != null) m_parent.m_children.Remove(this);
            m_parent = p;
            if (p != null) p.m_children.Add(this);
        }

        public int childCount { get { return m_children.Count; } }
        public Transform GetChild(int index) { return m_children[index]; }
        /// <summary>
        /// Walks a copy of the children taken now, unlike Unity's enumerator, which reads the live
        /// children by index.
        /// </summary>
        public IEnumerator GetEnumerator() { return m_children.ToArray().GetEnumerator(); }

        /// A direct child by name, or a path of names "a/b".
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/'))
            {
                Transform next = null;
                foreach (var c in t.m_children)
                    if (c.gameObject.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
        }

        static float Wrap(float a) { a %= 360f; return a < 0 ? a + 360f : a; }
        static Vector3 Wrap(Vector3 v) { return new Vector3(Wrap(v.x), Wrap(v.y), Wrap(v.z)); }
    }

    /// Anchors are taken to sit at the parent's pivot: anchoredPosition is the local x/y.
    public sealed class RectTransform : Transform
    {
        [NonSerialized] Vector2 m_sizeDelta = new Vector2(100, 100);
        [NonSerialized] Vector2 m_pivot = new Vector2(0.5f, 0.5f);

        internal RectTransform() { }

        internal void CopyRect(RectTransform from) { m_sizeDelta = from.m_sizeDelta; m_pivot = from.m_pivot; }

        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Vector2 sizeDelta { get { return m_sizeDelta; } set { m_sizeDelta = value; } }
        public Vector2 pivot { get { return m_pivot; } set { m_pivot = value; } }
        public Rect rect { get { return new Rect(-m_pivot.x * m_sizeDelta.x, -m_pivot.y * m_sizeDelta.y, m_sizeDelta.x, m_sizeDelta.y); } }
    }
}
