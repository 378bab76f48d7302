// Stand-in for the Unity engine (UnityEngine): the player loop. The host (the Player or a test) drives frames
// through PlayerLoopHost; the engine's bookkeeping of live objects, messages and destroys lives here too.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    /// The player loop: what the Unity player does around the game's scripts each frame.
    public static class PlayerLoopHost
    {
        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static int s_frame;
        static readonly List<Object> s_pendingDestroys = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();
        static readonly List<Exception> s_exceptions = new List<Exception>();
        static string s_resourcesPath;

        /// Exceptions thrown by scripts' messages and coroutines since the last Reset (the player logs them and goes on).
        public static IReadOnlyList<Exception> Exceptions { get { return s_exceptions; } }

        /// One frame: time, input, native callbacks queued earlier, pending Start()s, Update()s, coroutines,
        /// OnGUI()s (once each), end-of-frame destroys.
        public static void RunFrame(float deltaTime)
        {
            s_frame++;
            Time.s_deltaTime = deltaTime * Time.timeScale;
            Time.s_time += Time.s_deltaTime;
            Time.s_realtime += deltaTime;
            Input.NextFrame();
            AndroidJavaObject.RunPendingCallbacks();
            var behaviours = LiveBehaviours();
            foreach (var mb in behaviours)
                if (!mb.m_started && Runs(mb)) { mb.m_started = true; Call(mb, "Start"); }
            foreach (var mb in behaviours)
                if (mb.m_started && Runs(mb)) Call(mb, "Update");
            foreach (var mb in LiveBehaviours())
            {
                if (mb.m_coroutines.Count == 0) continue;
                foreach (var co in mb.m_coroutines.ToArray())
                    if (!mb.m_destroyed && mb.gameObject.activeInHierarchy) co.Tick();
                mb.m_coroutines.RemoveAll(c => c.m_done);
            }
            foreach (var mb in LiveBehaviours())
                if (mb.m_started && Runs(mb)) Call(mb, "OnGUI");
            var destroys = s_pendingDestroys.ToArray();
            s_pendingDestroys.Clear();
            foreach (var o in destroys) DestroyNow(o);
        }

        /// OnApplicationPause(paused) to every live component (on an active object) that has it.
        public static void SendApplicationPause(bool paused)
        {
            foreach (var mb in LiveBehaviours())
                if (mb.m_awoken && mb.gameObject.activeInHierarchy) Call(mb, "OnApplicationPause", paused);
        }

        /// Destroys every live object at once and clears the engine's state (time, input, caches, callbacks).
        public static void Reset()
        {
            foreach (var go in s_objects.ToArray())
                if (!go.m_destroyed && go.transform.parent == null) DestroyNow(go);
            s_objects.Clear();
            s_pendingDestroys.Clear();
            s_exceptions.Clear();
            Resources.ClearCache();
            Time.Reset();
            Input.Reset();
            AndroidJavaObject.Reset();
        }

        /// The JSON file PlayerPrefs are kept in; setting it loads that file. null = in memory only.
        public static string PlayerPrefsPath
        {
            get { return PlayerPrefs.s_path; }
            set { PlayerPrefs.Load(value); }
        }

        /// Folder of the prefab descriptors; by default the first "Resources" folder above the application.
        public static string ResourcesPath
        {
            get
            {
                if (s_resourcesPath == null)
                    for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                        if (Directory.Exists(Path.Combine(dir.FullName, "Resources")))
                            return s_resourcesPath = Path.Combine(dir.FullName, "Resources");
                return s_resourcesPath;
            }
            set { s_resourcesPath = value; Resources.ClearCache(); }
        }

        /// The pointer (mouse button 0 / one touch) as of the next frame.
        public static void SetPointer(bool pressed, Vector2 screenPosition)
        {
            Input.s_pendingPressed = pressed;
            Input.s_pendingPosition = screenPosition;
        }

        /// Input.GetKeyUp(key) is true during the next frame only.
        public static void PressKey(KeyCode key) { Input.s_pendingKeysUp.Add(key); }

        /// Input.inputString during the next frame only (also typed into an open TouchScreenKeyboard and GUILayout text fields).
        public static void TypeText(string s) { Input.s_pendingInput += s; }

        /// GUILayout.Button(label) is true during the next frame only.
        public static void PressGuiButton(string label) { Input.s_pendingGuiButton = label; }

        /// The next purchase of this product through the billing plugin comes back bought.
        public static void ApprovePurchase(string productId) { AndroidJavaObject.s_approved.Add(productId); }

        // ---- engine internals ----

        static bool Runs(MonoBehaviour mb) { return mb.m_awoken && !mb.m_destroyed && mb.enabled && mb.gameObject.activeInHierarchy; }

        static List<MonoBehaviour> LiveBehaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (var go in s_objects.ToArray())
                if (!go.m_destroyed)
                    foreach (var c in go.m_components)
                        if (c is MonoBehaviour mb && !mb.m_destroyed) list.Add(mb);
            return list;
        }

        internal static IEnumerable<T> LiveObjects<T>() where T : Object
        {
            foreach (var go in s_objects.ToArray())
            {
                if (go.m_destroyed || !go.activeInHierarchy) continue;
                if (go is T t) yield return t;
                foreach (var c in go.m_components.ToArray())
                    if (c is T tc && !c.m_destroyed) yield return tc;
            }
        }

        /// The most-derived declaration of a message (private or public) on the type or its bases.
        internal static MethodInfo FindMessage(Type type, string name)
        {
            if (s_messages.TryGetValue((type, name), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var candidate in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (candidate.Name == name && candidate.GetParameters().Length <= 1 && !candidate.IsGenericMethod) { m = candidate; break; }
            return s_messages[(type, name)] = m;
        }

        internal static void Call(MonoBehaviour mb, string message, object arg = null)
        {
            var m = FindMessage(mb.GetType(), message);
            if (m != null) Invoke(mb, m, m.GetParameters().Length == 0 ? null : new[] { arg });
        }

        /// Runs a message; an exception is logged and kept, as the player does, and the loop goes on.
        internal static void Invoke(object target, MethodInfo m, object[] args)
        {
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e) { LogException(e.InnerException); }
            catch (ArgumentException e) { LogException(e); }
        }

        internal static void LogException(Exception e)
        {
            s_exceptions.Add(e);
            Console.Error.WriteLine("Exception: " + e);
        }

        internal static void CallAwake(MonoBehaviour mb)
        {
            if (mb.m_awoken) return;
            mb.m_awoken = true;
            Call(mb, "Awake");
        }

        /// Awake for the components of a hierarchy that has become active (or been made), parents first.
        internal static void AwakeHierarchy(GameObject go)
        {
            if (go.m_destroyed || !go.activeInHierarchy) return;
            foreach (var c in go.m_components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_destroyed) CallAwake(mb);
            foreach (var child in go.transform.m_children.ToArray()) AwakeHierarchy(child.gameObject);
        }

        internal static void DestroyLater(Object obj)
        {
            if ((object)obj == null || obj.m_destroyed || s_pendingDestroys.Contains(obj)) return;
            s_pendingDestroys.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if ((object)obj == null || obj.m_destroyed || obj.m_dying) return;
            obj.m_dying = true;
            if (obj is GameObject go)
            {
                foreach (var child in go.transform.m_children.ToArray()) DestroyNow(child.gameObject);
                foreach (var c in go.m_components.ToArray())
                    if (c is MonoBehaviour mb && !mb.m_destroyed) DestroyComponent(mb);
                foreach (var c in go.m_components) c.m_destroyed = true;
                go.m_destroyed = true;
                var parent = go.transform.m_parent;
                if (parent != null) parent.m_children.Remove(go.transform);
                s_objects.Remove(go);
            }
            else if (obj is Transform)
            {
                obj.m_dying = false;
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.m_gameObject.m_components.Remove(c);
            }
            else obj.m_destroyed = true;
        }

        /// OnDestroy runs while the component still counts as alive; then it is gone.
        static void DestroyComponent(Component c)
        {
            c.m_dying = true;
            if (c is MonoBehaviour mb)
            {
                mb.m_coroutines.Clear();
                if (mb.m_awoken && c.m_gameObject.m_live) Call(mb, "OnDestroy");
                mb.m_coroutines.Clear();
            }
            c.m_destroyed = true;
        }
    }
}
