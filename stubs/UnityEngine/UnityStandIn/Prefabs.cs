// Stand-in for the Unity engine: builds a prefab from its text file, one line per object:
//   <path from the root, . for the root>: <Component> [field[N]] [field=value], <Component> ...
// A component's serialized fields of a UnityEngine.Object type given as field=path take the object at that path from the root (. the root),
// an asset's field (an animator's m_Controller) the asset at that Resources path;
// those still null (and not given as field=null) are then filled:
// a GameObject field with the object named after it under the component's own object; others with the component on an object of the prefab named
// after the field (under the component's own object first), else with blank placeholders: a child object
// named after the field carrying that component, or a blank asset; arrays and lists stay empty unless
// the line gives a size (field[3]) or the names of the elements' objects (field[A;B]; for strings, the strings). The word "inactive" in a line's list makes that object inactive; tag=T tags it.
// A UI event (onClick, onValueChanged, onEndEdit) given as onClick=PATH:Component.Method(ARG);... holds those persistent calls.
// A Transform's layout given as localPosition=X;Y;Z (a RectTransform's also anchoredPosition=X;Y) places it, as Unity's prefab does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;

namespace UnityStandIn
{
    internal static class Prefabs
    {
        const int PlaceholderDepth = 2;

        internal static GameObject Build(string name, string[] lines)
        {
            var root = new GameObject(name, Engine.PrefabScene);
            var entries = new List<(GameObject go, string spec)>();
            var inactive = new List<GameObject>();
            foreach (string raw in lines)
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                int colon = line.IndexOf(':');
                string path = (colon < 0 ? line : line.Substring(0, colon)).Trim();
                GameObject go = path == "." ? root : Child(root.transform, path);
                if (colon < 0) continue;
                foreach (string spec in line.Substring(colon + 1).Split(',').Select(s => s.Trim()).Where(s => s.Length > 0))
                {
                    if (spec == "inactive") inactive.Add(go);
                    else if (spec.StartsWith("tag=")) go.tag = spec.Substring(4);
                    else entries.Add((go, spec));
                }
            }
            var built = new List<(Component component, Dictionary<string, string> values)>();
            foreach (var (go, spec) in entries)
            {
                string[] words = spec.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                Type type = FindType(words[0]) ?? throw new TypeLoadException("Prefab " + name + ": no type " + words[0]);
                Component c = go.GetComponent(type) ?? go.AddComponent(type);
                built.Add((c, words.Skip(1).ToDictionary(w => w.Split('=', '[')[0], w => w)));
            }
            foreach (var (component, values) in built) Fill(component, values, 0);
            foreach (GameObject go in inactive) go.SetActive(false);
            return root;
        }

        static GameObject Child(Transform parent, string path)
        {
            foreach (string part in path.Split('/'))
            {
                Transform next = parent.Find(part);
                if (next == null)
                {
                    next = new GameObject(part, Engine.PrefabScene).transform;
                    next.SetParent(parent, false);
                }
                parent = next;
            }
            return parent.gameObject;
        }

        internal static Type FindType(string fullName)
        {
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type t = a.GetType(fullName);
                if (t != null) return t;
            }
            return null;
        }

        static void Fill(Component c, Dictionary<string, string> values, int depth)
        {
            if (c is Transform)
                foreach (string given in values.Values.Where(w => w.Contains("=")))
                {
                    PropertyInfo p = c.GetType().GetProperty(given.Substring(0, given.IndexOf('=')));
                    if (p == null) continue; // a serialized field (m_SizeDelta), filled below
                    p.SetValue(c, Serialized.Parse(given.Substring(given.IndexOf('=') + 1), p.PropertyType));
                }
            foreach (FieldInfo f in Serialized.Fields(c.GetType()))
            {
                values.TryGetValue(f.Name, out string given);
                Type element = Serialized.ElementType(f.FieldType);
                if (typeof(UnityEventBase).IsAssignableFrom(f.FieldType))
                {
                    if (values.TryGetValue(char.ToLowerInvariant(f.Name[2]) + f.Name.Substring(3), out given))
                        ((UnityEventBase)f.GetValue(c)).m_PersistentCalls.AddRange(given.Substring(given.IndexOf('=') + 1).Split(';').Select(call => Call(c, call)));
                }
                else if (given != null && given.Contains("=") && typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType) && !given.EndsWith("=null"))
                    f.SetValue(c, Reference(c, given.Substring(given.IndexOf('=') + 1), f.FieldType));
                else if (given != null && given.Contains("="))
                    f.SetValue(c, Serialized.Parse(given.Substring(given.IndexOf('=') + 1), f.FieldType));
                else if (typeof(UnityEngine.Object).IsAssignableFrom(f.FieldType))
                {
                    if ((UnityEngine.Object)f.GetValue(c) == null && depth <= PlaceholderDepth)
                        f.SetValue(c, Placeholder(c.gameObject, f.Name, f.FieldType, depth));
                }
                else if (element != null && (f.GetValue(c) == null || (given != null && given.Contains("["))))
                {
                    string inside = given != null && given.Contains("[") ? given.Split('[', ']')[1] : "0";
                    string[] names = int.TryParse(inside, NumberStyles.Integer, CultureInfo.InvariantCulture, out int size)
                        ? Enumerable.Range(0, size).Select(i => f.Name + i).ToArray() : inside.Split(';');
                    var items = names.Select(n => typeof(UnityEngine.Object).IsAssignableFrom(element) ? Placeholder(c.gameObject, n, element, depth) : element == typeof(string) ? n : Serialized.New(element)).ToList();
                    f.SetValue(c, Serialized.Collection(f.FieldType, element, items));
                }
                else if (f.FieldType == typeof(string) && f.GetValue(c) == null) f.SetValue(c, "");
                else if (f.FieldType.IsClass && f.FieldType != typeof(string) && f.GetValue(c) == null) f.SetValue(c, Serialized.New(f.FieldType));
            }
        }

        // field=path: the object at that path from the prefab's root (. the root), or its component of the field's type;
        // for an asset's field (neither an object nor a component), the asset at that Resources path
        static object Reference(Component c, string path, Type type)
        {
            if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type)) return Resources.Load(path, type);
            Transform target = path == "." ? c.transform.root : c.transform.root.Find(path);
            return type == typeof(GameObject) ? target.gameObject : (object)target.GetComponent(type);
        }

        // onClick=PATH:Component.Method or PATH:Component.Method(ARG): the component (its type's name) on the object at
        // PATH from the root (. the root), the method, and its argument (text parsed to the parameter's type, or the path
        // of an object of the prefab where the parameter is an object)
        static PersistentCall Call(Component c, string text)
        {
            int colon = text.IndexOf(':'), open = text.IndexOf('(', colon), dot = text.LastIndexOf('.', open < 0 ? text.Length - 1 : open);
            string component = text.Substring(colon + 1, dot - colon - 1), method = text.Substring(dot + 1, (open < 0 ? text.Length : open) - dot - 1);
            Transform at = text.Substring(0, colon) == "." ? c.transform.root : c.transform.root.Find(text.Substring(0, colon));
            Component target = at?.gameObject.components.FirstOrDefault(x => x.GetType().Name == component || x.GetType().FullName == component)
                ?? throw new ArgumentException("Prefab " + c.transform.root.name + ": no " + component + " at " + text.Substring(0, colon));
            var call = new PersistentCall { m_Target = target, m_MethodName = method, m_HasArgument = open >= 0 };
            if (open < 0 && PersistentCall.Method(target.GetType(), method, 0) == null && PersistentCall.Method(target.GetType(), method, 1) == null)
                throw new MissingMethodException(component, method);
            if (open < 0) return call;
            call.m_StringArgument = text.Substring(open + 1, text.LastIndexOf(')') - open - 1);
            Type parameter = (PersistentCall.Method(target.GetType(), method, 1)
                ?? throw new MissingMethodException(component, method)).GetParameters()[0].ParameterType;
            if (typeof(UnityEngine.Object).IsAssignableFrom(parameter)) call.m_ObjectArgument = (UnityEngine.Object)Reference(c, call.m_StringArgument, parameter);
            return call;
        }

        static object Placeholder(GameObject owner, string name, Type type, int depth)
        {
            if (type == typeof(GameObject)) return Engine.Hierarchy(owner).Skip(1).FirstOrDefault(g => g.name == name) ?? Child(owner.transform, name);
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (type.IsAbstract || type == typeof(Component)) return null;
                Component named = Engine.Hierarchy(owner).Concat(Engine.Hierarchy(owner.transform.root.gameObject)).Where(g => g.name == name).Select(g => g.GetComponent(type)).FirstOrDefault(x => x != null);
                if (named != null) return named;
                GameObject child = Child(owner.transform, name);
                Component existing = child.GetComponent(type);
                if (existing != null) return existing;
                Component added = child.AddComponent(type);
                if (!(added is Transform)) Fill(added, new Dictionary<string, string>(), depth + 1);
                return added;
            }
            if (type.IsAbstract || type == typeof(UnityEngine.Object)) return null;
            var asset = (UnityEngine.Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }
    }
}
