// Stand-in for the Unity engine: which fields Unity serializes (public or [SerializeField], not static, const, readonly or [NonSerialized]).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace UnityStandIn
{
    internal static class Serialized
    {
        static readonly Dictionary<Type, List<FieldInfo>> cache = new Dictionary<Type, List<FieldInfo>>();

        internal static List<FieldInfo> Fields(Type type)
        {
            if (cache.TryGetValue(type, out List<FieldInfo> fields)) return fields;
            fields = new List<FieldInfo>();
            if (type.BaseType != null && type.BaseType != typeof(object) && type.BaseType != typeof(ValueType)) fields.AddRange(Fields(type.BaseType));
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                // Compiler-generated fields are skipped, so an auto-property's backing field
                // marked with [field: SerializeField] is not serialized by this stub, unlike
                // Unity, which serializes it under its backing field's name.
                if (f.IsInitOnly || f.IsNotSerialized || f.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute))) continue;
                if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                if (IsSerializable(f.FieldType)) fields.Add(f);
            }
            cache[type] = fields;
            return fields;
        }

        internal static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(UnityEngine.Object).IsAssignableFrom(t)) return true;
            Type element = ElementType(t);
            if (element != null) return ElementType(element) == null && IsSerializable(element);
            if (t.IsGenericType || t.IsAbstract || t.IsInterface || t.IsPointer) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }

        internal static Type ElementType(Type t)
        {
            if (t.IsArray && t.GetArrayRank() == 1) return t.GetElementType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }

        /// <summary>As Unity: by the parameterless constructor, else without any constructor run.</summary>
        internal static object New(Type t)
        {
            if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null) return Activator.CreateInstance(t, true);
            return System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
        }

        internal static object Collection(Type type, Type element, List<object> items)
        {
            if (type.IsArray)
            {
                Array array = Array.CreateInstance(element, items.Count);
                for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                return array;
            }
            var list = (System.Collections.IList)Activator.CreateInstance(type);
            foreach (object item in items) list.Add(item);
            return list;
        }

        /// <summary>A value written as text (a prefab line's field=value, a Vector2 as X;Y, a Vector3 as X;Y;Z; a Player
        /// command's argument).</summary>
        internal static object Parse(string text, Type type)
        {
            if (type == typeof(string)) return text;
            if (text == "null" && typeof(UnityEngine.Object).IsAssignableFrom(type)) return null;
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(Vector2) || type == typeof(Vector3))
            {
                float[] v = text.Split(';').Select(x => (float)Parse(x, typeof(float))).ToArray();
                return type == typeof(Vector2) ? (object)new Vector2(v[0], v[1]) : new Vector3(v[0], v[1], v[2]);
            }
            return Convert.ChangeType(text, type, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
