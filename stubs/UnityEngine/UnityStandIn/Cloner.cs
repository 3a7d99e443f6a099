// Stand-in for the Unity engine: Object.Instantiate. A GameObject is copied with its children and its components'
// serialized fields; references into the copied hierarchy point at the copies, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool worldSpace = false)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceObject = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceObject == null)
            {
                Object copy = Copy(original);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject clone = CopyHierarchy(sourceObject, map);
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)).ToList())
                CopyFields(pair.Key, pair.Value, map);
            clone.name = sourceObject.name + "(Clone)";
            clone.sceneHandle = Engine.ActiveSceneHandle;
            Engine.Changed();
            if (parent != null) clone.transform.SetParent(parent, worldSpace);
            if (position.HasValue) clone.transform.position = position.Value;
            if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            foreach (GameObject g in Engine.Hierarchy(clone).Where(g => g.activeInHierarchy).ToList())
                foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToList()) Lifecycle.Activate(b);
            return map[original];
        }

        static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, Engine.PrefabScene) { tag = source.tag, layer = source.layer };
            if (!source.activeSelf) copy.SetActive(false);
            if (source.transform is RectTransform) copy.ReplaceTransform(new RectTransform());
            Transform t = copy.transform, s = source.transform;
            t.localPosition = s.localPosition;
            t.localRotation = s.localRotation;
            t.localScale = s.localScale;
            if (t is RectTransform rt && s is RectTransform rs)
            {
                rt.anchorMin = rs.anchorMin; rt.anchorMax = rs.anchorMax; rt.pivot = rs.pivot; rt.sizeDelta = rs.sizeDelta;
            }
            map[source] = copy;
            map[s] = t;
            foreach (Component c in source.components.Where(c => !(c is Transform)))
            {
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.gameObject = copy;
                if (c is Behaviour b && !b.enabled) ((Behaviour)cc).enabled = false;
                copy.components.Add(cc);
                Engine.Changed();
                map[c] = cc;
            }
            foreach (Transform child in s.children)
                CopyHierarchy(child.gameObject, map).transform.SetParent(t, false);
            return copy;
        }

        static Object Copy(Object original)
        {
            Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, new Dictionary<Object, Object>());
            return copy;
        }

        static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Serialized.Fields(source.GetType()))
                f.SetValue(target, CopyValue(f.GetValue(source), f.FieldType, map));
        }

        static object CopyValue(object value, Type type, Dictionary<Object, Object> map)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out Object mapped) ? mapped : o;
            if (type.IsPrimitive || type.IsEnum || value is string) return value;
            Type element = Serialized.ElementType(type);
            if (element != null)
            {
                var items = ((IEnumerable)value).Cast<object>().Select(v => CopyValue(v, element, map)).ToList();
                return Serialized.Collection(type, element, items);
            }
            object copy = Serialized.New(value.GetType());
            CopyFields(value, copy, map);
            return copy;
        }
    }
}
