// Stand-in for the Unity engine (UnityEngine): the object model (Object, Component, Behaviour, MonoBehaviour,
// coroutines) and the script attributes.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Equality and the bool conversion treat a destroyed object as null, and destruction,
    /// instantiation and lookups are handed to PlayerLoopHost and Serializer. StartCoroutine runs a
    /// routine to its first yield at once and keeps it on the owner's list, where later Tick calls
    /// resume it once its WaitForSeconds, WWW, AsyncOperation or Coroutine wait is over.
    /// </summary>
    public class Object
    {
        static int s_nextId;
        [NonSerialized] readonly int m_id = ++s_nextId;
        [NonSerialized] internal bool m_destroyed, m_dying;
        [NonSerialized] string m_name = "";

        /// A component's name is its GameObject's.
        public string name
        {
            get { return this is Component c && c.m_gameObject != null ? c.m_gameObject.name : m_name; }
            set { if (this is Component c && c.m_gameObject != null) c.m_gameObject.name = value; else m_name = value; }
        }

        public int GetInstanceID() { return m_id; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && m_destroyed; }
        public override int GetHashCode() { return m_id; }

        public static implicit operator bool(Object o) { return (object)o != null && !o.m_destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            if ((object)a == null) return (object)b == null || b.m_destroyed;
            if ((object)b == null) return a.m_destroyed;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static void Destroy(Object obj) { PlayerLoopHost.DestroyLater(obj); }
        public static void DestroyImmediate(Object obj) { PlayerLoopHost.DestroyNow(obj); }
        /// <summary>
        /// Does nothing here, unlike Unity, which keeps the object when a new scene loads.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T Instantiate<T>(T original) where T : Object { return (T)Serializer.Instantiate(original, null); }
        public static Object Instantiate(Object original) { return Serializer.Instantiate(original, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Serializer.Instantiate(original, parent); }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var o in PlayerLoopHost.LiveObjects<T>()) return o;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object { return new List<T>(PlayerLoopHost.LiveObjects<T>()).ToArray(); }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject m_gameObject;

        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject.transform; } }

        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
        public void SendMessage(string methodName, object value = null) { m_gameObject.SendMessage(methodName, value); }
    }

    public class Behaviour : Component
    {
        bool m_enabled = true;
        /// <summary>
        /// Setting enabled calls no OnEnable or OnDisable here, unlike Unity's MonoBehaviour.
        /// </summary>
        public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool m_awoken;
        [NonSerialized] internal bool m_started;
        [NonSerialized] internal List<Coroutine> m_coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogWarning("Coroutine couldn't be started because the game object '" + gameObject.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(this, routine);
            m_coroutines.Add(co);
            co.Step();
            return co;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var co in m_coroutines)
                if (co.m_routine == routine) co.m_done = true;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.m_done = true;
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    /// A running coroutine: stepped synchronously to its first yield, then by the player loop.
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly IEnumerator m_routine;
        internal bool m_done;
        internal int m_frame;
        object m_wait;
        float m_resumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_owner = owner; m_routine = routine; }

        /// Resume when the current yield is satisfied; the first step runs at once.
        internal void Tick()
        {
            if (m_done || m_frame == PlayerLoopHost.s_frame) return;
            if (m_wait is WaitForSeconds && Time.time < m_resumeTime) return;
            if (m_wait is WWW www && !www.isDone) return;
            if (m_wait is AsyncOperation op && !op.isDone) return;
            if (m_wait is Coroutine co && !co.m_done) return;
            Step();
        }

        internal void Step()
        {
            m_frame = PlayerLoopHost.s_frame;
            try
            {
                if (!m_routine.MoveNext()) { m_done = true; return; }
            }
            catch (Exception e)
            {
                m_done = true;
                PlayerLoopHost.LogException(e);
                return;
            }
            m_wait = m_routine.Current;
            if (m_wait is WaitForSeconds w) m_resumeTime = Time.time + w.m_seconds;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}
