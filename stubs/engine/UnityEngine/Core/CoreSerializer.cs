// Stand-in for the Unity engine's serializer as Instantiate and AddComponent use it (UnityEngine), written for this project's build; not the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Serializer
    {
        /// <summary>
        /// Nested serializable classes are created and copied only up to 7 levels here; Unity's
        /// serializer goes 10 levels deep.
        /// </summary>
        const int MaxDepth = 7;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        static FieldInfo[] Fields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out var cached))
                    return cached;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0 && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && Serializable(f.FieldType))
                            list.Add(f);
                return fieldCache[type] = list.ToArray();
            }
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        /// <summary>
        /// Every value type counts as serializable here, marked [Serializable] or not; Unity skips
        /// custom structs without that attribute.
        /// </summary>
        static bool Serializable(Type t) =>
            t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || SerializableClass(t)
            || (t.IsArray && t.GetArrayRank() == 1 && !t.GetElementType().IsArray && Serializable(t.GetElementType()))
            || (IsList(t) && Serializable(t.GetGenericArguments()[0]));

        static bool SerializableClass(Type t) =>
            t.IsClass && !t.IsAbstract && (t.Attributes & TypeAttributes.Serializable) != 0 && !typeof(Delegate).IsAssignableFrom(t)
            && !typeof(Object).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System")
            && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;

        internal static void FillNulls(object target, int depth)
        {
            foreach (var f in Fields(target.GetType()))
            {
                var t = f.FieldType;
                object value = f.GetValue(target);
                if (value != null && depth < MaxDepth && SerializableClass(value.GetType()))
                    FillNulls(value, depth + 1);
                // Null string fields stay null here, both when filled and when copied; Unity's
                // serializer turns them into empty strings.
                if (value != null || t.IsValueType)
                    continue;
                try
                {
                    if (t.IsArray)
                        value = Array.CreateInstance(t.GetElementType(), 0);
                    else if (IsList(t))
                        value = Activator.CreateInstance(t);
                    else if (SerializableClass(t) && depth < MaxDepth)
                    {
                        value = Activator.CreateInstance(t, true);
                        FillNulls(value, depth + 1);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                if (value != null)
                    f.SetValue(target, value);
            }
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in Fields(from.GetType()))
                f.SetValue(to, Copy(f.GetValue(from), map, depth));
        }

        static object Copy(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _:
                case ValueType _:
                    return value;
                case Array a:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++)
                        array.SetValue(Copy(a.GetValue(i), map, depth), i);
                    return array;
                case IList list when IsList(value.GetType()):
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list)
                        copy.Add(Copy(item, map, depth));
                    return copy;
            }
            if (depth >= MaxDepth)
                return null;
            // The clone keeps the value's runtime type; Unity serializes by the field's declared
            // type, so a subclass instance there comes back as the declared class.
            var clone = Activator.CreateInstance(value.GetType(), true);
            CopyFields(value, clone, map, depth + 1);
            return clone;
        }

        internal static Object Instantiate(Object original, Transform parent, bool posed, Vector3 position, Quaternion rotation)
        {
            if ((object)original == null || original.destroyed)
                throw new ArgumentException("The Object you want to instantiate is null.");
            var source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var asset = original.CloneAsset();
                asset.name = original.name + "(Clone)";
                return asset;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            var root = CopyTree(source, map, pairs);
            root.name = source.name + "(Clone)";
            foreach (var (from, to) in pairs)
            {
                CopyFields(from, to, map, 0);
                FillNulls(to, 0);
            }
            if ((object)parent != null)
                root.transform.Attach(parent);
            else
                Engine.SetOwner(root, Engine.CreationScene);
            if (posed)
            {
                root.transform.position = position;
                root.transform.rotation = rotation;
            }
            if (Engine.Messaging(root))
                Engine.Activate(root);
            return map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(null, source.name, source.transform.GetType())
            {
                tag = source.tag,
                layer = source.layer,
                active = source.active,
            };
            go.transform.CopyPose(source.transform);
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (var c in source.components)
                if (!(c is Transform))
                {
                    var copy = Engine.CreateComponent(c.GetType(), go);
                    go.components.Add(copy);
                    map[c] = copy;
                    pairs.Add((c, copy));
                }
            foreach (var child in source.transform.children)
                CopyTree(child.gameObject, map, pairs).transform.Attach(go.transform);
            return go;
        }
    }
}
