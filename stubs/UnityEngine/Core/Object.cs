// Stand-in for UnityEngine.Object: instance ids, the engine's null-like truth test after Destroy, Instantiate (clone) and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
    }

    public class Object
    {
        [NonSerialized] private static int s_NextInstanceId;
        [NonSerialized] private int m_InstanceID;
        [NonSerialized] internal bool m_Destroyed;
        private string m_Name = "";

        public Object()
        {
            EnsureId();
        }

        internal void EnsureId()
        {
            // Ids here count up from 1 in creation order for every object. The engine gives
            // objects created at runtime negative instance ids, so code that tests an id's sign or
            // order behaves differently.
            if (m_InstanceID == 0) m_InstanceID = Interlocked.Increment(ref s_NextInstanceId);
        }

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => m_Name;
        internal virtual void SetName(string value) => m_Name = value ?? "";
        public HideFlags hideFlags { get; set; }
        internal static bool IsAlive(Object o) => !ReferenceEquals(o, null) && !o.m_Destroyed;

        public static bool operator ==(Object x, Object y) => IsAlive(x) ? IsAlive(y) && ReferenceEquals(x, y) : !IsAlive(y);

        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => IsAlive(exists);
        public override bool Equals(object other) => other == null ? !IsAlive(this) : other is Object o && this == o;
        public override int GetHashCode() => m_InstanceID;
        public override string ToString() => IsAlive(this) ? name + " (" + GetType().FullName + ")" : "null";
        public static void Destroy(Object obj) => Destroy(obj, 0f);

        /// <summary>Takes effect at the end of the current frame (or t seconds later); until then the object is still alive.</summary>
        public static void Destroy(Object obj, float t) => Lifecycle.QueueDestroy(obj, t);
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null, null);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays = false) where T : Object =>
            (T)Cloner.Clone(original, parent, worldPositionStays, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object =>
            (T)Cloner.Clone(original, parent, true, position, rotation);
    }

    /// <summary>Copies objects the way the engine's Instantiate does: engine types copy their whole state, scripts their serialized fields.</summary>
    internal static class Cloner
    {
        private const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, Object>(ReferenceEqualityComparer.Instance);
            var sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                var copy = CreateLike(original);
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so) Lifecycle.InitScriptableObject(so);
                return copy;
            }

            var root = Shell(sourceGo, map);
            foreach (var pair in new List<KeyValuePair<object, Object>>(map))
            {
                if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
            }
            root.name = sourceGo.name + "(Clone)";
            var rt = root.transform;
            var src = sourceGo.transform;
            // Under a parent the local placement is kept unless a world one is asked for; without one the world placement.
            if (Object.IsAlive(parent)) rt.AttachTo(parent);
            if (!Object.IsAlive(parent) || worldSpace)
            {
                rt.position = position ?? src.position;
                rt.rotation = rotation ?? src.rotation;
            }
            Lifecycle.Register(root);
            Lifecycle.Refresh(root);
            return map[original];
        }

        private static GameObject Shell(GameObject src, Dictionary<object, Object> map)
        {
            var go = new GameObject(src.name, src.transform.GetType(), false);
            map[src] = go;
            go.SetActiveSelfRaw(src.activeSelf);
            go.layer = src.layer;
            go.tag = src.tag;
            go.isStatic = src.isStatic;
            go.hideFlags = src.hideFlags;
            map[src.transform] = go.transform;
            for (int i = 1; i < src.m_Components.Count; i++)
            {
                var comp = src.m_Components[i];
                if (comp.m_Destroyed) continue;
                var copy = (Component)CreateLike(comp);
                copy.m_GameObject = go;
                go.m_Components.Add(copy);
                map[comp] = copy;
            }
            foreach (var child in src.transform.m_Children)
            {
                if (child.m_Destroyed) continue;
                var c = Shell(child.gameObject, map);
                c.transform.m_Parent = go.transform;
                go.transform.m_Children.Add(c.transform);
            }
            return go;
        }

        private static Object CreateLike(Object original)
        {
            var copy = (Object)SerializationRules.CreateDefault(original.GetType());
            copy.EnsureId();
            return copy;
        }

        private static bool IsEngine(Type t) => t.Assembly == typeof(Object).Assembly;

        internal static void CopyFields(object src, object dst, Dictionary<object, Object> map)
        {
            for (var t = src.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                bool engine = IsEngine(t);
                foreach (var f in t.GetFields(Declared))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (engine) f.SetValue(dst, CopyEngineValue(f.GetValue(src), map));
                    else if (SerializationRules.IsSerialized(f)) f.SetValue(dst, CopySerialized(f.GetValue(src), map, 0));
                }
            }
        }

        private static object Remap(object value, Dictionary<object, Object> map) =>
            value is Object o && map.TryGetValue(o, out var clone) ? clone : value;

        private static object CopyEngineValue(object value, Dictionary<object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object:
                    return Remap(value, map);
                case Array array:
                    var copy = (Array)array.Clone();
                    if (array.Rank == 1 && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
                    {
                        for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                    }
                    return copy;
            }
            var def = value.GetType().IsGenericType ? value.GetType().GetGenericTypeDefinition() : null;
            bool collection = def == typeof(List<>) || def == typeof(Dictionary<,>) || def == typeof(HashSet<>);
            return collection ? Activator.CreateInstance(value.GetType(), value) : value;
        }

        private static object CopySerialized(object value, Dictionary<object, Object> map, int depth)
        {
            // In this stub, a null string, array, List or [Serializable] class field stays null in
            // the clone. The engine's Instantiate goes through its serializer, which turns such
            // nulls into an empty string, an empty collection or a fresh instance.
            if (value == null || value is string || value is Object) return Remap(value, map);
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || depth > JsonUtility.MaxDepth) return value;
            if (value is IList list && SerializationRules.TryGetElementType(type, out var element))
            {
                var copy = type.IsArray ? Array.CreateInstance(element, list.Count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < list.Count; i++)
                {
                    if (type.IsArray) copy[i] = CopySerialized(list[i], map, depth + 1);
                    else copy.Add(CopySerialized(list[i], map, depth + 1));
                }
                return copy;
            }
            if (IsEngine(type)) return value;
            // A boxed struct is already a copy; a class gets a fresh instance (its initializers run).
            var clone = type.IsValueType ? value : SerializationRules.CreateDefault(type);
            foreach (var f in SerializationRules.SerializedFields(type))
            {
                f.SetValue(clone, CopySerialized(f.GetValue(value), map, depth + 1));
            }
            return clone;
        }
    }
}
