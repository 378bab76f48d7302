// Stand-in for the Unity engine (UnityEngine): Resources. Prefabs are JSON descriptors under
// PlayerLoopHost.ResourcesPath (<path>.json); Load builds a prefab asset (not live) from one, cached by path.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Unity's isDone follows real load progress; here it turns true purely by frame count,
        /// once PlayerLoopHost.RunFrame has moved past the frame this was created in.
        /// </summary>
        internal int m_frame = PlayerLoopHost.s_frame;
        /// Done from the frame after the request.
        public bool isDone { get { return PlayerLoopHost.s_frame > m_frame; } }
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object m_asset;
        public Object asset { get { return isDone ? m_asset : null; } }
    }

    public static class Resources
    {
        static readonly Dictionary<string, GameObject> s_cache = new Dictionary<string, GameObject>();

        public static Object Load(string path)
        {
            if (s_cache.TryGetValue(path, out var cached)) return cached;
            var file = Path.Combine(PlayerLoopHost.ResourcesPath ?? "Resources", path + ".json");
            if (!File.Exists(file)) return null;
            using var doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
            return new PrefabBuilder().Build(doc.RootElement.Clone(), Path.GetFileName(path), path);
        }

        /// <summary>
        /// Only GameObject prefabs are built from descriptors, so asking for a Sprite, AudioClip or
        /// other asset type gives null here, where Unity would return such an asset stored at that
        /// path.
        /// </summary>
        public static T Load<T>(string path) where T : Object { return Load(path) as T; }

        /// <summary>
        /// The descriptor is read and built at once, inside this call, unlike Unity, which loads in
        /// the background; only isDone and asset wait for the next frame.
        /// </summary>
        public static ResourceRequest LoadAsync(string path) { return new ResourceRequest { m_asset = Load(path) }; }

        internal static void ClearCache() { s_cache.Clear(); }

        internal static void Cache(string path, GameObject asset) { s_cache[path] = asset; }
    }

    /// Builds a prefab asset from a descriptor (CONVENTIONS decision 3): objects and components first, then
    /// fields; every serialized field the descriptor leaves out is filled as Unity would deserialize it, with
    /// blank placeholders (named after the field) for references.
    internal sealed class PrefabBuilder
    {
        const int kMaxPlaceholderDepth = 4;
        static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();
        static bool s_probed;
        readonly List<(Component component, JsonElement fields)> m_pending = new List<(Component, JsonElement)>();
        GameObject m_root;

        internal GameObject Build(JsonElement descriptor, string defaultName, string cachePath)
        {
            m_root = BuildObject(descriptor, defaultName, null);
            if (cachePath != null) Resources.Cache(cachePath, m_root);
            foreach (var (component, fields) in m_pending) Fill(component, fields, component.gameObject, 0);
            return m_root;
        }

        GameObject BuildObject(JsonElement d, string defaultName, Transform parent)
        {
            var go = new GameObject(d.TryGetProperty("name", out var n) ? n.GetString() : defaultName, false);
            if (d.TryGetProperty("active", out var a)) go.SetActiveQuietly(a.GetBoolean());
            if (d.TryGetProperty("layer", out var l)) go.layer = l.GetInt32();
            go.transform.SetParentQuietly(parent);
            if (d.TryGetProperty("components", out var components))
                foreach (var c in components.EnumerateArray())
                {
                    var typeName = c.GetProperty("type").GetString();
                    var type = FindType(typeName);
                    if (type == null) continue;
                    // One that a [RequireComponent] already added is taken, not doubled.
                    var component = go.m_components.Find(x => x.GetType() == type && !m_pending.Exists(q => q.component == x))
                        ?? go.AddComponent(type);
                    m_pending.Add((component, c.TryGetProperty("fields", out var f) ? f : default));
                }
            if (d.TryGetProperty("children", out var children))
                foreach (var child in children.EnumerateArray()) BuildObject(child, "GameObject", go.transform);
            return go;
        }

        /// Sets the serialized fields the descriptor gives (a public settable property of that name also works)
        /// and fills the rest as Unity would; placeholders hang under owner.
        void Fill(object target, JsonElement fields, GameObject owner, int depth)
        {
            var given = new HashSet<string>();
            if (fields.ValueKind == JsonValueKind.Object)
                foreach (var p in fields.EnumerateObject())
                {
                    given.Add(p.Name);
                    var f = Serializer.Fields(target.GetType()).Find(x => x.Name == p.Name);
                    if (f != null) { f.SetValue(target, Convert(p.Value, f.FieldType, owner, p.Name, depth)); continue; }
                    var prop = target.GetType().GetProperty(p.Name, BindingFlags.Instance | BindingFlags.Public);
                    if (prop != null && prop.CanWrite) prop.SetValue(target, Convert(p.Value, prop.PropertyType, owner, p.Name, depth));
                    else Debug.LogError("Resources: " + target.GetType().Name + " has no serialized field " + p.Name);
                }
            foreach (var f in Serializer.Fields(target.GetType()))
                if (!given.Contains(f.Name))
                    f.SetValue(target, Default(f.GetValue(target), f.FieldType, owner, f.Name, depth));
        }

        /// An omitted field as deserialized: strings "", sequences empty, [Serializable] classes new and filled,
        /// references a placeholder named after the field.
        object Default(object current, Type type, GameObject owner, string name, int depth)
        {
            if (type == typeof(string)) return current ?? "";
            if (type.IsPrimitive || type.IsEnum) return current;
            // Unity leaves an unassigned reference field null; here it usually gets a blank
            // placeholder named after the field instead, so code reading it finds an object.
            if (typeof(Object).IsAssignableFrom(type)) return current as Object ?? Placeholder(type, owner, name, depth);
            if (depth > Serializer.kMaxDepth) return current;
            if (Serializer.ElementType(type) != null)
            {
                if (current == null) return Serializer.MakeSequence(type, new List<object>());
                var items = new List<object>();
                foreach (var item in (IEnumerable)current) items.Add(Default(item, Serializer.ElementType(type), owner, name, depth + 1));
                return Serializer.MakeSequence(type, items);
            }
            var value = current ?? Serializer.NewInstance(type);
            Fill(value, default, owner, depth + 1);
            return value;
        }

        object Placeholder(Type type, GameObject owner, string name, int depth)
        {
            if (type == typeof(Sprite)) return Sprite.Blank(name);
            if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(1, 1) { name = name };
            if (type == typeof(AudioClip)) return AudioClip.Blank(name);
            bool isComponent = typeof(Component).IsAssignableFrom(type);
            if (type != typeof(GameObject) && (!isComponent || type.IsAbstract || depth >= kMaxPlaceholderDepth)) return null;
            var go = new GameObject(name, false);
            go.transform.SetParentQuietly(owner.transform);
            if (!isComponent) return go;
            var component = type == typeof(Transform) ? go.transform : go.AddComponent(type);
            // A script placeholder stays inactive, so that it does not run until the game activates it.
            if (component is MonoBehaviour && type.Assembly != typeof(Object).Assembly) go.SetActiveQuietly(false);
            foreach (var c in go.m_components.ToArray()) Fill(c, default, go, depth + 1);
            return component;
        }

        /// A descriptor value converted to the field's type.
        object Convert(JsonElement v, Type type, GameObject owner, string name, int depth)
        {
            if (v.ValueKind == JsonValueKind.Null) return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (type == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
            if (type == typeof(bool)) return v.GetBoolean();
            if (type.IsEnum) return v.ValueKind == JsonValueKind.String ? Enum.Parse(type, v.GetString()) : Enum.ToObject(type, v.GetInt64());
            if (type.IsPrimitive) return System.Convert.ChangeType(v.GetDouble(), type);
            var elem = Serializer.ElementType(type);
            if (elem != null)
            {
                var items = new List<object>();
                foreach (var item in v.EnumerateArray()) items.Add(Convert(item, elem, owner, name, depth + 1));
                return Serializer.MakeSequence(type, items);
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                GameObject go = null;
                if (v.ValueKind != JsonValueKind.Object) Debug.LogError("Resources: " + name + " needs {\"ref\"}, {\"prefab\"} or {\"object\"}");
                else if (v.TryGetProperty("ref", out var r))
                {
                    var path = r.GetString();
                    go = path == "" ? m_root : m_root.transform.Find(path)?.gameObject;
                    if (go == null) Debug.LogError("Resources: no object " + path + " under " + m_root.name);
                }
                else if (v.TryGetProperty("prefab", out var p)) go = Resources.Load(p.GetString()) as GameObject;
                else if (v.TryGetProperty("object", out var o)) go = new PrefabBuilder().Build(o, "GameObject", null);
                if (go == null || type == typeof(GameObject) || type == typeof(Object)) return go;
                return go.GetComponentOfType(type);
            }
            var value = Serializer.NewInstance(type);
            Fill(value, v, owner, depth + 1);
            return value;
        }

        /// A component type by short name (if unique among the loaded assemblies) or full name. On a miss, the
        /// assemblies beside the application are loaded once (the game's may not be loaded yet).
        static Type FindType(string name)
        {
            if (s_types.TryGetValue(name, out var found)) return found;
            var matches = Matches(name);
            if (matches.Count == 0 && !s_probed)
            {
                s_probed = true;
                var loaded = new HashSet<string>();
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies()) loaded.Add(asm.GetName().Name);
                foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
                    try { if (!loaded.Contains(AssemblyName.GetAssemblyName(file).Name)) Assembly.LoadFrom(file); } catch (Exception) { }
                matches = Matches(name);
            }
            if (matches.Count > 1) matches.RemoveAll(t => t.FullName != name && t.FullName.Replace('+', '.') != name);
            if (matches.Count != 1) { Debug.LogError("Resources: component type " + name + (matches.Count > 1 ? " is ambiguous" : " not found")); return null; }
            return s_types[name] = matches[0];
        }

        static List<Type> Matches(string name)
        {
            var matches = new List<Type>();
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (var t in types)
                    if (t != null && typeof(Component).IsAssignableFrom(t) && (t.Name == name || t.FullName == name || t.FullName.Replace('+', '.') == name))
                        matches.Add(t);
            }
            return matches;
        }
    }
}
