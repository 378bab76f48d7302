// Stand-in for the Unity engine (UnityEngine): serialization as Instantiate uses it. Which fields Unity
// serializes, and the deep clone of a hierarchy with references into it remapped to the clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Serializer
    {
        internal const int kMaxDepth = 10;
        static readonly Dictionary<Type, List<FieldInfo>> s_fields = new Dictionary<Type, List<FieldInfo>>();

        /// The fields Unity serializes: public or [SerializeField], not static/readonly/[NonSerialized], of a
        /// serializable type, on the type and its bases. The engine's own fields count unless [NonSerialized].
        internal static List<FieldInfo> Fields(Type type)
        {
            lock (s_fields)
            {
                if (s_fields.TryGetValue(type, out var list)) return list;
                list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
#pragma warning disable SYSLIB0050 // [NonSerialized] is the marker Unity reads too
                        if (!f.IsInitOnly && !f.IsNotSerialized && IsSerializable(f.FieldType)
#pragma warning restore SYSLIB0050
                            && (f.IsPublic || f.IsDefined(typeof(SerializeField), false) || t.Assembly == typeof(Object).Assembly))
                            list.Add(f);
                return s_fields[type] = list;
            }
        }

        internal static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !IsList(t.GetElementType()) && IsSerializable(t.GetElementType());
            if (IsList(t)) return IsSerializable(t.GetGenericArguments()[0]);
            return IsSerializableClass(t);
        }

        internal static bool IsSerializableClass(Type t)
        {
            return !t.IsAbstract && !t.IsInterface && !t.IsPrimitive && t.Assembly != typeof(object).Assembly
                && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t);
        }

        static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

        internal static Type ElementType(Type t) { return t.IsArray ? t.GetElementType() : IsList(t) ? t.GetGenericArguments()[0] : null; }

        /// A new array or List<T> of the given type holding the items.
        internal static object MakeSequence(Type t, List<object> items)
        {
            var elem = ElementType(t);
            if (t.IsArray)
            {
                var a = Array.CreateInstance(elem, items.Count);
                for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                return a;
            }
            var list = (IList)Activator.CreateInstance(t);
            foreach (var item in items) list.Add(item);
            return list;
        }

        internal static object NewInstance(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
        }

        /// Copies every serialized field of src into dst.
        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in Fields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map, depth));
        }

        /// A serialized value as Unity's round trip gives it: references remapped through map, classes, structs,
        /// arrays and lists copied; null strings, sequences and classes become empty ones.
        static object CopyValue(object v, Type type, Dictionary<Object, Object> map, int depth)
        {
            if (typeof(Object).IsAssignableFrom(type))
                return v is Object o && map.TryGetValue(o, out var mapped) ? mapped : v;
            if (type == typeof(string)) return v ?? "";
            if (type.IsPrimitive || type.IsEnum) return v;
            if (depth > kMaxDepth) return type.IsValueType ? v : null;
            var elem = ElementType(type);
            if (elem != null)
            {
                var items = new List<object>();
                if (v != null) foreach (var item in (IEnumerable)v) items.Add(CopyValue(item, elem, map, depth + 1));
                return MakeSequence(type, items);
            }
            var copy = NewInstance(type);
            if (v != null) CopyFields(v, copy, map, depth + 1);
            return copy;
        }

        /// Object.Instantiate: a live deep clone, Awake on its active components once the whole clone exists.
        internal static Object Instantiate(Object original, Transform parent)
        {
            if ((object)original == null || original.m_destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            var go = original as GameObject ?? (original as Component)?.gameObject;
            if (go == null)
            {
                var asset = (Object)NewInstance(original.GetType());
                CopyFields(original, asset, new Dictionary<Object, Object>(), 0);
                asset.name = original.name + "(Clone)";
                return asset;
            }
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component, Component)>();
            var clone = CloneObjects(go, map, pairs);
            clone.name = go.name + "(Clone)";
            foreach (var (src, dst) in pairs) CopyFields(src, dst, map, 0);
            if (parent != null) clone.transform.SetParentQuietly(parent);
            PlayerLoopHost.AwakeHierarchy(clone);
            return map[original];
        }

        static GameObject CloneObjects(GameObject src, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name, true) { layer = src.layer };
            go.SetActiveQuietly(src.activeSelf);
            map[src] = go;
            if (src.transform is RectTransform srt)
            {
                go.AddComponent(typeof(RectTransform));
                ((RectTransform)go.transform).CopyRect(srt);
            }
            go.transform.CopyLocal(src.transform);
            map[src.transform] = go.transform;
            foreach (var c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var copy = (Component)NewInstance(c.GetType());
                copy.m_gameObject = go;
                go.m_components.Add(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in src.transform.m_children)
                if (!child.gameObject.m_destroyed)
                    CloneObjects(child.gameObject, map, pairs).transform.SetParentQuietly(go.transform);
            return go;
        }
    }
}
