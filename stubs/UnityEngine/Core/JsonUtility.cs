// Stand-in for the Unity engine: JsonUtility with Unity's rules: public and [SerializeField] fields of [Serializable]
// classes and structs, arrays and lists, enums as numbers, object references as instance ids; no dictionaries or properties.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;
using UnityStandIn;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var text = new StringBuilder();
            WriteObject(obj, text);
            if (!prettyPrint) return text.ToString();
            using (JsonDocument doc = JsonDocument.Parse(text.ToString()))
                return JsonSerializer.Serialize(doc.RootElement, new JsonSerializerOptions { WriteIndented = true });
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            object obj = Serialized.New(type);
            using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true }))
                obj = ReadObject(doc.RootElement, obj);
            return obj;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            using (JsonDocument doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true }))
                ReadObject(doc.RootElement, objectToOverwrite);
        }

        static void WriteObject(object obj, StringBuilder text)
        {
            text.Append('{');
            bool first = true;
            foreach (FieldInfo f in Serialized.Fields(obj.GetType()))
            {
                if (!first) text.Append(',');
                first = false;
                WriteString(f.Name, text);
                text.Append(':');
                WriteValue(f.GetValue(obj), f.FieldType, text);
            }
            text.Append('}');
        }

        static void WriteValue(object value, Type type, StringBuilder text)
        {
            if (typeof(Object).IsAssignableFrom(type))
                text.Append("{\"instanceID\":").Append(value is Object o && o != null ? o.GetInstanceID() : 0).Append('}');
            else if (type == typeof(string)) WriteString((string)value ?? "", text);
            else if (type == typeof(bool)) text.Append((bool)value ? "true" : "false");
            else if (type.IsEnum) text.Append(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            else if (type == typeof(float)) text.Append(((float)value).ToString("R", CultureInfo.InvariantCulture));
            else if (type == typeof(double)) text.Append(((double)value).ToString("R", CultureInfo.InvariantCulture));
            else if (type == typeof(char)) text.Append((int)(char)value);
            else if (type.IsPrimitive) text.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            else if (Serialized.ElementType(type) is Type element)
            {
                text.Append('[');
                bool first = true;
                foreach (object item in (IEnumerable)value ?? new object[0])
                {
                    if (!first) text.Append(',');
                    first = false;
                    WriteValue(item, element, text);
                }
                text.Append(']');
            }
            else WriteObject(value ?? Serialized.New(type), text);
        }

        static void WriteString(string s, StringBuilder text)
        {
            text.Append(JsonSerializer.Serialize(s, new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }));
        }

        static object ReadObject(JsonElement json, object target)
        {
            if (json.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON parse error: the root is not an object.");
            foreach (FieldInfo f in Serialized.Fields(target.GetType()))
                if (json.TryGetProperty(f.Name, out JsonElement value))
                    f.SetValue(target, ReadValue(value, f.FieldType, f.GetValue(target)));
            return target;
        }

        static object ReadValue(JsonElement json, Type type, object current)
        {
            if (typeof(Object).IsAssignableFrom(type))
                return json.ValueKind == JsonValueKind.String ? Resources.Load(json.GetString(), type) : current; // an asset file's reference: a Resources path
            if (type == typeof(string)) return json.ValueKind == JsonValueKind.String ? json.GetString() : json.ValueKind == JsonValueKind.Null ? current : json.GetRawText();
            if (type == typeof(bool)) return json.ValueKind == JsonValueKind.True || (json.ValueKind == JsonValueKind.Number && json.GetDouble() != 0);
            if (type.IsEnum)
                return json.ValueKind == JsonValueKind.String ? Enum.Parse(type, json.GetString(), true) : Enum.ToObject(type, json.GetInt64());
            if (type.IsPrimitive)
            {
                if (json.ValueKind != JsonValueKind.Number) return current;
                if (type == typeof(float) || type == typeof(double)) return Convert.ChangeType(json.GetDouble(), type, CultureInfo.InvariantCulture);
                return Convert.ChangeType(json.TryGetInt64(out long l) ? l : (long)json.GetDouble(), type, CultureInfo.InvariantCulture);
            }
            Type element = Serialized.ElementType(type);
            if (element != null)
            {
                var items = json.ValueKind == JsonValueKind.Array ? json.EnumerateArray().Select(e => ReadValue(e, element, null)).ToList() : new List<object>();
                return Serialized.Collection(type, element, items);
            }
            if (json.ValueKind != JsonValueKind.Object) return current;
            return ReadObject(json, current ?? Serialized.New(type));
        }
    }
}
