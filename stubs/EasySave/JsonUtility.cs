// Stand-in for UnityEngine.JsonUtility, written from this project's calls; not Unity's code.
// Like Unity's: public and [SerializeField] instance fields (no properties, no static/const/readonly/[NonSerialized]),
// enums as ints, nested [Serializable] classes and structs, List<T> and arrays; references to UnityEngine.Object are skipped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    /// <summary>
    /// Maps objects to JSON and back by reflection over their serializable fields, using
    /// System.Text.Json nodes. ToJson walks the fields from base class to derived class and writes
    /// each value. FromJson and FromJsonOverwrite parse the text and set only the fields that the
    /// JSON names.
    /// </summary>
    public static class JsonUtility
    {
        static readonly System.Text.Json.JsonSerializerOptions Options = new System.Text.Json.JsonSerializerOptions
        { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        /// <summary>
        /// Only compact output is made here; Unity's JsonUtility also has a ToJson overload with a
        /// prettyPrint flag.
        /// </summary>
        public static string ToJson(object obj) => obj == null ? "" : WriteObject(obj).ToJsonString(Options);

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            var obj = Activator.CreateInstance(type, true);
            ReadObject(Parse(json), obj);
            return obj;
        }

        /// <summary>Sets the fields of obj that the JSON names; the others keep their values.</summary>
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (string.IsNullOrEmpty(json)) return;
            ReadObject(Parse(json), objectToOverwrite);
        }

        static JsonObject Parse(string json) =>
            JsonNode.Parse(json) as JsonObject ?? throw new ArgumentException("JSON parse error: the text is not an object.");

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType) chain.Insert(0, t);
            foreach (var t in chain)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsNotSerialized
                        && !f.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute)) && Serializable(f.FieldType))
                        yield return f;
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (t.IsArray || IsList(t)) { var e = ElementType(t); return !e.IsArray && !IsList(e) && Serializable(e); }
            if (typeof(Object).IsAssignableFrom(t) || t.IsAbstract || t.IsGenericType) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) || (t.IsValueType && t.Namespace == "UnityEngine");
        }

        static JsonObject WriteObject(object obj)
        {
            var o = new JsonObject();
            foreach (var f in Fields(obj.GetType())) o[f.Name] = WriteValue(f.GetValue(obj), f.FieldType);
            return o;
        }

        static JsonNode WriteValue(object v, Type t)
        {
            if (t == typeof(string)) return JsonValue.Create((string)v ?? "");
            if (t.IsEnum) return JsonValue.Create(Convert.ToInt64(v));
            if (t == typeof(bool)) return JsonValue.Create((bool)v);
            if (t == typeof(float)) return JsonValue.Create((float)v);
            if (t == typeof(double)) return JsonValue.Create((double)v);
            if (t.IsPrimitive) return t == typeof(char) ? JsonValue.Create((int)(char)v) : JsonValue.Create(Convert.ToDecimal(v));
            if (t.IsArray || IsList(t))
            {
                var a = new JsonArray();
                if (v != null) foreach (var e in (IEnumerable)v) a.Add(WriteValue(e, ElementType(t)));
                return a;
            }
            // A null serializable class is written as a default one, as Unity does.
            return WriteObject(v ?? Activator.CreateInstance(t, true));
        }

        static void ReadObject(JsonObject o, object obj)
        {
            foreach (var f in Fields(obj.GetType()))
                if (o.TryGetPropertyValue(f.Name, out var node) && node != null)
                    f.SetValue(obj, ReadValue(node, f.FieldType, f.GetValue(obj)));
        }

        static object ReadValue(JsonNode node, Type t, object current)
        {
            if (t == typeof(string)) return node.GetValue<string>();
            if (t.IsEnum) return Enum.ToObject(t, node.GetValue<long>());
            if (t == typeof(bool)) return node.GetValue<bool>();
            if (t == typeof(char)) return (char)node.GetValue<int>();
            if (t.IsPrimitive) return Convert.ChangeType(node.GetValue<double>(), t);
            if (t.IsArray || IsList(t))
            {
                var e = ElementType(t);
                var items = node.AsArray().Select(n => n == null ? null : ReadValue(n, e, null)).ToList();
                if (t.IsArray)
                {
                    var arr = Array.CreateInstance(e, items.Count);
                    for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
                    return arr;
                }
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in items) list.Add(item);
                return list;
            }
            // Nested objects are overwritten in place when present (structs are boxed copies, written back by the caller).
            var target = current ?? Activator.CreateInstance(t, true);
            ReadObject(node.AsObject(), target);
            return target;
        }
    }
}
