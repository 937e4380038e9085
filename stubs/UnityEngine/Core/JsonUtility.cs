// Stand-in for UnityEngine.JsonUtility and the engine's serialization rules (which fields are serialized).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine.Serialization;

namespace UnityEngine
{
    /// <summary>
    /// The engine's rules: public fields and [SerializeField] private ones (not static, const, readonly or
    /// [NonSerialized]) whose type is a primitive, string, enum, engine value type, UnityEngine.Object, a
    /// [Serializable] class or struct, or a one-dimensional array / List of those. No properties, no dictionaries.
    /// </summary>
    internal static class SerializationRules
    {
        private static readonly ConcurrentDictionary<Type, FieldInfo[]> s_Fields = new ConcurrentDictionary<Type, FieldInfo[]>();
        internal static bool IsEngine(Type t) => t.Assembly == typeof(Object).Assembly;

        /// <summary>
        /// No [SerializeReference] handling exists in these rules. An interface, abstract or
        /// otherwise polymorphic field fails the type checks and is left out. A private field
        /// carrying only that attribute is skipped as well. The engine's serializer stores such
        /// fields when they are marked [SerializeReference].
        /// </summary>
        internal static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false)
            && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
            && IsSerializableType(f.FieldType, true);

        internal static bool IsSerializableType(Type t, bool allowCollections)
        {
            if ((t.IsPrimitive && t != typeof(IntPtr) && t != typeof(UIntPtr)) || t == typeof(string) || t.IsEnum) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return allowCollections && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), false);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return allowCollections && IsSerializableType(t.GetGenericArguments()[0], false);
            }
            if (t.IsAbstract || t.IsInterface || t.IsPointer || t.ContainsGenericParameters || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (IsEngine(t)) return true;
            if (t.Namespace != null && t.Namespace.StartsWith("System", StringComparison.Ordinal)) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        /// <summary>Serialized fields of a type, base class first; the engine's object base classes add none.</summary>
        internal static FieldInfo[] SerializedFields(Type type) => s_Fields.GetOrAdd(type, t =>
        {
            var chain = new List<Type>();
            for (var c = t; c != null && c != typeof(object) && c != typeof(ValueType); c = c.BaseType)
            {
                if (!(IsEngine(c) && typeof(Object).IsAssignableFrom(c))) chain.Insert(0, c);
            }
            var fields = new List<FieldInfo>();
            foreach (var c in chain)
            {
                foreach (var f in c.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (IsSerialized(f)) fields.Add(f);
                }
            }
            return fields.ToArray();
        });

        internal static object CreateDefault(Type t)
        {
            if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null)
            {
                return Activator.CreateInstance(t, true);
            }
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        internal static bool TryGetElementType(Type t, out Type element)
        {
            element = t.IsArray ? t.GetElementType()
                : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
            return element != null;
        }
    }

    public static class JsonUtility
    {
        internal const int MaxDepth = 10;
        private static readonly ConcurrentDictionary<Type, (FieldInfo[] list, Dictionary<string, FieldInfo> byName)> s_Members =
            new ConcurrentDictionary<Type, (FieldInfo[], Dictionary<string, FieldInfo>)>();

        // Engine value types keep private [SerializeField] fields under internal names; the engine's JSON uses these names.
        private static readonly Dictionary<string, string> s_EngineNames = new Dictionary<string, string>
        {
            { "m_XMin", "x" }, { "m_YMin", "y" }, { "m_Width", "width" }, { "m_Height", "height" }, { "m_Extents", "m_Extent" }, { "m_Mask", "m_Bits" }
        };

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            if (obj.GetType().IsPrimitive || obj is IEnumerable) return "{}";
            var options = new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
            using var stream = new MemoryStream();
            using (var writer = new Utf8JsonWriter(stream, options)) WriteObject(writer, obj, 0);
            return Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
            var result = SerializationRules.CreateDefault(type);
            FromJsonOverwrite(json, result);
            return result;
        }

        /// <summary>Reads the JSON into an existing object (a ScriptableObject or MonoBehaviour too); absent fields keep their values.</summary>
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (string.IsNullOrEmpty(json)) return;
            JsonDocument doc;
            try
            {
                doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            using (doc)
            {
                if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
                ReadObject(doc.RootElement, objectToOverwrite, 0);
            }
        }

        private static string JsonName(FieldInfo f) => SerializationRules.IsEngine(f.DeclaringType) && s_EngineNames.TryGetValue(f.Name, out var n) ? n : f.Name;

        private static (FieldInfo[] list, Dictionary<string, FieldInfo> byName) Members(Type type) => s_Members.GetOrAdd(type, t =>
        {
            var list = SerializationRules.SerializedFields(t);
            var byName = new Dictionary<string, FieldInfo>();
            foreach (var f in list)
            {
                foreach (FormerlySerializedAsAttribute old in f.GetCustomAttributes(typeof(FormerlySerializedAsAttribute), false)) byName[old.oldName] = f;
            }
            foreach (var f in list) byName[f.Name] = byName[JsonName(f)] = f;
            return (list, byName);
        });

        // Object references are not written or read (the engine writes instance ids, which mean nothing outside the session).
        private static bool IsObjectReference(Type t) =>
            typeof(Object).IsAssignableFrom(t) || (SerializationRules.TryGetElementType(t, out var e) && typeof(Object).IsAssignableFrom(e));

        private static void WriteObject(Utf8JsonWriter w, object obj, int depth)
        {
            w.WriteStartObject();
            foreach (var f in depth <= MaxDepth ? Members(obj.GetType()).list : Array.Empty<FieldInfo>())
            {
                if (IsObjectReference(f.FieldType)) continue;
                w.WritePropertyName(JsonName(f));
                WriteValue(w, f.GetValue(obj), f.FieldType, depth + 1);
            }
            w.WriteEndObject();
        }

        private static void WriteValue(Utf8JsonWriter w, object value, Type type, int depth)
        {
            if (type == typeof(string)) w.WriteStringValue((string)value ?? "");
            else if (type == typeof(bool)) w.WriteBooleanValue((bool)value);
            else if (value is float f && float.IsFinite(f)) w.WriteNumberValue(f);
            else if (value is double d && double.IsFinite(d)) w.WriteNumberValue(d);
            else if (value is float || value is double) w.WriteStringValue(Convert.ToString(value, CultureInfo.InvariantCulture));
            else if (value is ulong u) w.WriteNumberValue(u);
            else if (type.IsEnum || type.IsPrimitive) w.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            else if (SerializationRules.TryGetElementType(type, out var element))
            {
                w.WriteStartArray();
                foreach (var item in (IEnumerable)value ?? Array.Empty<object>()) WriteValue(w, item, element, depth);
                w.WriteEndArray();
            }
            else WriteObject(w, value ?? SerializationRules.CreateDefault(type), depth);
        }

        private static void ReadObject(JsonElement element, object target, int depth)
        {
            var byName = Members(target.GetType()).byName;
            foreach (var property in element.EnumerateObject())
            {
                if (!byName.TryGetValue(property.Name, out var f) || IsObjectReference(f.FieldType)) continue;
                if (TryRead(property.Value, f.FieldType, f.GetValue(target), depth + 1, out var value)) f.SetValue(target, value);
            }
        }

        private static bool TryRead(JsonElement v, Type t, object existing, int depth, out object result)
        {
            result = null;
            var kind = v.ValueKind;
            try
            {
                if (t == typeof(string))
                {
                    result = kind == JsonValueKind.String ? v.GetString() : kind == JsonValueKind.Null ? "" : v.GetRawText();
                    return kind != JsonValueKind.Object && kind != JsonValueKind.Array;
                }
                if (t == typeof(bool) || t.IsEnum || t.IsPrimitive)
                {
                    if (t.IsEnum && kind == JsonValueKind.String && Enum.TryParse(t, v.GetString(), true, out result)) return true;
                    if (t == typeof(ulong) && kind == JsonValueKind.Number && v.TryGetUInt64(out var u))
                    {
                        result = u;
                        return true;
                    }
                    double d;
                    if (kind == JsonValueKind.True || kind == JsonValueKind.False) d = kind == JsonValueKind.True ? 1 : 0;
                    else if (kind == JsonValueKind.Number) d = v.TryGetInt64(out var l) ? l : v.GetDouble();
                    else if (kind != JsonValueKind.String || !double.TryParse(v.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out d)) return false;
                    var target = t.IsEnum ? Enum.GetUnderlyingType(t) : t;
                    result = target == typeof(bool) ? d != 0
                        : target == typeof(float) ? (float)d
                        : target == typeof(double) ? d
                        : Convert.ChangeType(kind == JsonValueKind.Number && v.TryGetInt64(out var exact) ? exact : (long)Math.Truncate(d), target, CultureInfo.InvariantCulture);
                    if (t.IsEnum) result = Enum.ToObject(t, result);
                    return true;
                }
                if (SerializationRules.TryGetElementType(t, out var elementType))
                {
                    if (kind != JsonValueKind.Array && kind != JsonValueKind.Null) return false;
                    var items = new List<object>();
                    for (int i = 0; kind == JsonValueKind.Array && i < v.GetArrayLength(); i++)
                    {
                        if (TryRead(v[i], elementType, null, depth, out var value)) items.Add(value);
                    }
                    var collection = t.IsArray ? Array.CreateInstance(elementType, items.Count) : (IList)Activator.CreateInstance(t);
                    for (int i = 0; i < items.Count; i++)
                    {
                        if (t.IsArray) collection[i] = items[i];
                        else collection.Add(items[i]);
                    }
                    result = collection;
                    return true;
                }
                if (kind != JsonValueKind.Object || depth > MaxDepth) return false;
                result = existing ?? SerializationRules.CreateDefault(t);
                ReadObject(v, result, depth);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
            {
                return false;
            }
        }
    }
}
