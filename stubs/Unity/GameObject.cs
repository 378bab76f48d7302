// Stand-in for the Unity engine (UnityEngine): GameObject, its components, activation and messages.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Each object keeps its components in a list whose first entry is its Transform, replaced in
    /// place when a RectTransform is added. Lookups, activation and messages walk that list and the
    /// transform tree and skip destroyed components. Live objects are registered with
    /// PlayerLoopHost, which Find searches.
    /// </summary>
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> m_components = new List<Component>();
        [NonSerialized] internal bool m_live;
        [NonSerialized] bool m_activeSelf = true;
        [NonSerialized] int m_layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true) { }

        /// live = false makes a prefab asset (Resources): no messages, not found by Find.
        internal GameObject(string name, bool live)
        {
            this.name = name;
            m_live = live;
            m_components.Add(new Transform { m_gameObject = this });
            if (live) PlayerLoopHost.s_objects.Add(this);
        }

        public Transform transform { get { return (Transform)m_components[0]; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any int is stored here, unlike Unity, which accepts only layers 0 to 31 and logs an
        /// error for others.
        /// </summary>
        public int layer { get { return m_layer; } set { m_layer = value; } }
        public bool activeSelf { get { return m_activeSelf; } }

        public bool activeInHierarchy
        {
            get { return m_activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (value == m_activeSelf) return;
            bool wasActive = activeInHierarchy;
            m_activeSelf = value;
            if (!m_live) return;
            if (!wasActive && activeInHierarchy) PlayerLoopHost.AwakeHierarchy(this);
            if (wasActive && !value)
                foreach (var mb in GetComponentsInChildren<MonoBehaviour>(true)) mb.m_coroutines.Clear();
        }

        internal void SetActiveQuietly(bool value) { m_activeSelf = value; }

        public T GetComponent<T>()
        {
            foreach (var c in m_components)
                if (c is T t && !c.m_destroyed) return t;
            return default;
        }

        public T GetComponentInChildren<T>()
        {
            var all = GetComponentsInChildren<T>(false);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            Collect(this, includeInactive, result);
            return result.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (var c in go.m_components)
                if (c is T t && !c.m_destroyed) result.Add(t);
            foreach (var child in go.transform.m_children) Collect(child.gameObject, includeInactive, result);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (req.m_Type0 != null && typeof(Component).IsAssignableFrom(req.m_Type0) && GetComponentOfType(req.m_Type0) == null)
                    AddComponent(req.m_Type0);
            if (type == typeof(RectTransform))
            {
                if (transform is RectTransform) return transform;
                var rt = new RectTransform();
                rt.TakeOver(transform);
                m_components[0] = rt;
                return rt;
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = this;
            m_components.Add(c);
            if (m_live && activeInHierarchy && c is MonoBehaviour mb) PlayerLoopHost.CallAwake(mb);
            return c;
        }

        internal Component GetComponentOfType(Type type)
        {
            foreach (var c in m_components)
                if (type.IsInstanceOfType(c) && !c.m_destroyed) return c;
            return null;
        }

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                var parts = name.TrimStart('/').Split('/', 2);
                foreach (var go in PlayerLoopHost.s_objects)
                    if (!go.m_destroyed && go.activeInHierarchy && go.transform.parent == null && go.name == parts[0])
                    {
                        var t = go.transform.Find(parts[1]);
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                return null;
            }
            foreach (var go in PlayerLoopHost.s_objects)
                if (!go.m_destroyed && go.activeInHierarchy && go.name == name) return go;
            return null;
        }

        /// Calls the named method on every component of this object that declares it (or inherits it).
        public void SendMessage(string methodName, object value = null)
        {
            if (!activeInHierarchy) return;
            bool received = false;
            foreach (var c in m_components.ToArray())
            {
                if (c.m_destroyed || !(c is MonoBehaviour)) continue;
                var m = PlayerLoopHost.FindMessage(c.GetType(), methodName);
                if (m == null) continue;
                var ps = m.GetParameters();
                if (ps.Length > 1) continue;
                received = true;
                PlayerLoopHost.Invoke(c, m, ps.Length == 0 ? null : new[] { value });
            }
            if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }
}
