// Stand-in for UnityEngine.JsonUtility: public and [SerializeField] fields of [Serializable] types, arrays and List<T>,
// enums as numbers, no properties or dictionaries; System.Text.Json reads and writes the text.
using System;
using System.Buffers;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Serializes objects to JSON and back by reflection. ToJson first checks that the top-level
    /// value is a class or struct, then writes each serializable field recursively through
    /// Utf8JsonWriter, passing a depth along so that anything nested past MaxDepth is written as an
    /// empty object or array. FromJson and FromJsonOverwrite parse the text with JsonDocument,
    /// reject a root that is not an object with ArgumentException, and walk the same field list
    /// through ReadInto. TryRead converts one element to a field's type and returns false on a kind
    /// mismatch or conversion error, so that field keeps its old value; unreadable array items
    /// become defaults instead. The per-type field list is built once and cached under a lock, and
    /// both directions share it.
    /// </summary>
    public static class JsonUtility
    {
        /// <summary>Nesting deeper than this is not written or read.</summary>
        const int MaxDepth = 10;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        public static string ToJson(object obj) => ToJson(obj, false);

        /// <summary>"" for null; "{}" for a value that is not an object (number, string, array).
        /// Pretty printing indents by four spaces.</summary>
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var type = obj.GetType();
            if (!IsObjectType(type)) return "{}";
            var buffer = new ArrayBufferWriter<byte>();
            var options = new JsonWriterOptions
            {
                Indented = prettyPrint,
                IndentSize = 4,
                NewLine = "\n",
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            };
            using (var writer = new Utf8JsonWriter(buffer, options))
                WriteObject(writer, obj, type, 0);
            return Encoding.UTF8.GetString(buffer.WrittenSpan);
        }

        /// <summary>A new instance (its constructor and field initializers run) with the fields
        /// the text names overwritten; null (or a default struct) for empty text. Text that is
        /// not a JSON object throws ArgumentException.</summary>
        public static T FromJson<T>(string json)
        {
            var type = typeof(T);
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            if (!IsObjectType(type)) throw new ArgumentException("Cannot deserialize JSON to a value of type '" + type.Name + "'; it must be a class or struct.");
            if (string.IsNullOrEmpty(json)) return default;
            using (var doc = Parse(json))
            {
                var target = CreateInstance(type);
                ReadInto(doc.RootElement, target, type, 0);
                return (T)target;
            }
        }

        /// <summary>Overwrites the fields the text names; the others keep their values.</summary>
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (string.IsNullOrEmpty(json)) return;
            using (var doc = Parse(json))
                ReadInto(doc.RootElement, objectToOverwrite, objectToOverwrite.GetType(), 0);
        }

        static JsonDocument Parse(string json)
        {
            JsonDocument doc;
            try
            {
                doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            if (doc.RootElement.ValueKind != JsonValueKind.Object)
            {
                doc.Dispose();
                throw new ArgumentException("JSON must represent an object type.");
            }
            return doc;
        }

        static bool IsEngineBase(Type t) => t == typeof(Object) || t == typeof(ScriptableObject) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour);

        /// <summary>A top-level value: a class or struct that is not a number, string, enum or collection.</summary>
        static bool IsObjectType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsArray || t.IsPointer) return false;
            if (typeof(IEnumerable).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return false;
            return !t.IsAbstract && !t.IsInterface;
        }

        /// <summary>Base-class fields first, each class in declaration order: public or
        /// [SerializeField], not [NonSerialized], not readonly or const, of a supported type.</summary>
        static FieldInfo[] Fields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out var cached)) return cached;
                var chain = new List<Type>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType) && !IsEngineBase(t); t = t.BaseType) chain.Add(t);
                chain.Reverse();
                var list = new List<FieldInfo>();
                foreach (var t in chain)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).OrderBy(f => f.MetadataToken))
                    {
                        if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                        if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                        if (!Supported(f.FieldType, true)) continue;
                        list.Add(f);
                    }
                return fieldCache[type] = list.ToArray();
            }
        }

        static bool Supported(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return allowCollection && t.GetArrayRank() == 1 && Supported(t.GetElementType(), false);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return allowCollection && Supported(t.GetGenericArguments()[0], false);
            if (t.IsAbstract || t.IsInterface || t.IsPointer || t.IsGenericTypeDefinition) return false;
            if (typeof(IEnumerable).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.Assembly == typeof(object).Assembly) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        static object CreateInstance(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
        static bool IsCollection(Type t) => t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));

        static void WriteObject(Utf8JsonWriter w, object obj, Type type, int depth)
        {
            w.WriteStartObject();
            if (depth <= MaxDepth)
            {
                foreach (var f in Fields(type))
                {
                    w.WritePropertyName(f.Name);
                    WriteValue(w, f.GetValue(obj), f.FieldType, depth);
                }
            }
            w.WriteEndObject();
        }

        static void WriteValue(Utf8JsonWriter w, object value, Type type, int depth)
        {
            if (type == typeof(string)) { w.WriteStringValue((string)value ?? ""); return; }
            if (type == typeof(bool)) { w.WriteBooleanValue((bool)value); return; }
            if (type == typeof(float)) { WriteReal(w, (float)value); return; }
            if (type == typeof(double)) { WriteReal(w, (double)value); return; }
            if (type.IsPrimitive || type.IsEnum) { w.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture)); return; }
            if (typeof(Object).IsAssignableFrom(type))
            {
                var o = value as Object;
                w.WriteStartObject();
                w.WriteNumber("instanceID", o != null ? o.GetInstanceID() : 0);
                w.WriteEndObject();
                return;
            }
            if (IsCollection(type))
            {
                var element = ElementType(type);
                w.WriteStartArray();
                if (value is IEnumerable items && depth < MaxDepth)
                    foreach (var item in items) WriteValue(w, item, element, depth + 1);
                w.WriteEndArray();
                return;
            }
            // A null nested object is written as a default one: the format has no null objects.
            WriteObject(w, value ?? CreateInstance(type), type, depth + 1);
        }

        /// <summary>Shortest round-trip form; NaN and infinities as strings.</summary>
        static void WriteReal(Utf8JsonWriter w, double v)
        {
            if (double.IsNaN(v)) w.WriteStringValue("NaN");
            else if (double.IsPositiveInfinity(v)) w.WriteStringValue("Infinity");
            else if (double.IsNegativeInfinity(v)) w.WriteStringValue("-Infinity");
            else w.WriteNumberValue(v);
        }

        static void WriteReal(Utf8JsonWriter w, float v)
        {
            if (!float.IsFinite(v)) WriteReal(w, (double)v);
            else w.WriteNumberValue(v);
        }

        static void ReadInto(JsonElement e, object target, Type type, int depth)
        {
            if (depth > MaxDepth) return;
            foreach (var f in Fields(type))
            {
                if (!e.TryGetProperty(f.Name, out var value)) continue;
                if (TryRead(value, f.FieldType, f.GetValue(target), depth, out object read)) f.SetValue(target, read);
            }
        }

        /// <summary>A value of the field's type from the element; false (the field keeps its value)
        /// when the element is of another kind.</summary>
        static bool TryRead(JsonElement e, Type t, object current, int depth, out object value)
        {
            value = null;
            try
            {
                if (t == typeof(string))
                {
                    if (e.ValueKind == JsonValueKind.String) value = e.GetString();
                    else if (e.ValueKind == JsonValueKind.Null) value = "";
                    else return false;
                    return true;
                }
                if (t == typeof(bool))
                {
                    if (e.ValueKind != JsonValueKind.True && e.ValueKind != JsonValueKind.False) return false;
                    value = e.GetBoolean();
                    return true;
                }
                if (t == typeof(float) || t == typeof(double))
                {
                    if (!TryReal(e, out double d)) return false;
                    value = t == typeof(float) ? (object)(float)d : d;
                    return true;
                }
                if (t.IsEnum)
                {
                    if (e.ValueKind == JsonValueKind.Number && TryInteger(e, Enum.GetUnderlyingType(t), out object n)) { value = Enum.ToObject(t, n); return true; }
                    if (e.ValueKind == JsonValueKind.String && Enum.TryParse(t, e.GetString(), true, out object named)) { value = named; return true; }
                    return false;
                }
                if (t.IsPrimitive)
                {
                    if (e.ValueKind != JsonValueKind.Number || !TryInteger(e, t, out object n)) return false;
                    value = n;
                    return true;
                }
                if (typeof(Object).IsAssignableFrom(t)) return false;
                if (IsCollection(t))
                {
                    if (e.ValueKind != JsonValueKind.Array) return false;
                    var element = ElementType(t);
                    var items = new List<object>();
                    foreach (var item in e.EnumerateArray())
                        items.Add(depth < MaxDepth && TryRead(item, element, null, depth + 1, out object v) ? v : Default(element));
                    if (t.IsArray)
                    {
                        var array = Array.CreateInstance(element, items.Count);
                        for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                        value = array;
                    }
                    else
                    {
                        var list = (IList)Activator.CreateInstance(t);
                        foreach (var item in items) list.Add(item);
                        value = list;
                    }
                    return true;
                }
                if (e.ValueKind != JsonValueKind.Object) return false;
                var target = current ?? CreateInstance(t);
                ReadInto(e, target, t, depth + 1);
                value = target;
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is InvalidOperationException || ex is InvalidCastException || ex is ArgumentException)
            {
                return false;
            }
        }

        /// <summary>An element of an array that could not be read: default number, "" or a new object.</summary>
        static object Default(Type t)
        {
            if (t == typeof(string)) return "";
            if (t.IsValueType) return Activator.CreateInstance(t);
            if (typeof(Object).IsAssignableFrom(t)) return null;
            return CreateInstance(t);
        }

        static bool TryReal(JsonElement e, out double d)
        {
            d = 0;
            if (e.ValueKind == JsonValueKind.Number) { d = e.GetDouble(); return true; }
            if (e.ValueKind != JsonValueKind.String) return false;
            var s = e.GetString();
            if (s == "NaN") d = double.NaN;
            else if (s == "Infinity") d = double.PositiveInfinity;
            else if (s == "-Infinity") d = double.NegativeInfinity;
            else return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
            return true;
        }

        /// <summary>An integer of type t from a number (a fraction is cut off); false when out of range.</summary>
        static bool TryInteger(JsonElement e, Type t, out object value)
        {
            value = null;
            decimal n;
            if (e.TryGetInt64(out long l)) n = l;
            else if (e.TryGetDouble(out double d) && !double.IsInfinity(d) && Math.Abs(d) < 9.2e18) n = (decimal)Math.Truncate(d);
            else return false;
            value = Convert.ChangeType(n, t, CultureInfo.InvariantCulture);
            return true;
        }
    }
}
