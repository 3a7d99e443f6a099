// Stand-in for the Unity engine: the engine loop. Not a Unity API: the Player and the tests share it to start the game
// (every [RuntimeInitializeOnLoadMethod]), run frames, deliver input, find objects and print the scene.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.SceneManagement;

namespace UnityStandIn
{
    public static class Engine
    {
        internal const int PrefabScene = -1;
        internal const int DontDestroyOnLoadScene = -2;
        internal static readonly Dictionary<int, string> sceneNames = new Dictionary<int, string>();
        internal static int ActiveSceneHandle = 1;
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<(Object target, float at)> pendingDestroys = new List<(Object, float)>();
        static (string name, LoadSceneMode mode, AsyncOperation operation)? pendingLoad;

        /// <summary>Counts the changes to what is in the scenes (objects, components, parents, scenes, active states,
        /// destroys); the lists found from them are kept until the next change.</summary>
        static int changes;
        static int foundAt = -1;
        static List<GameObject> sceneObjects;
        static List<MonoBehaviour> behaviours;
        static readonly Dictionary<string, List<MonoBehaviour>> receivers = new Dictionary<string, List<MonoBehaviour>>();
        static readonly Dictionary<Type, Object[]> objectsOfType = new Dictionary<Type, Object[]>();

        internal static void Changed() { changes++; }

        static void Refresh()
        {
            if (foundAt == changes) return;
            foundAt = changes;
            sceneObjects = objects.Where(g => !g.destroyed && SceneOf(g) != PrefabScene).ToList();
            behaviours = null;
            receivers.Clear();
            objectsOfType.Clear();
        }

        /// <summary>Exceptions the game's code threw inside engine calls; Unity logs them and goes on, and so does this loop.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        public static bool QuitRequested { get; internal set; }

        /// <summary>Clears every object and every engine state: a fresh process, as far as the engine is concerned.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
            {
                go.destroyed = true;
                foreach (Component c in go.components) c.destroyed = true;
            }
            objects.Clear();
            Changed();
            pendingDestroys.Clear();
            pendingLoad = null;
            sceneNames.Clear();
            sceneNames[DontDestroyOnLoadScene] = "DontDestroyOnLoad";
            ActiveSceneHandle = 1;
            sceneNames[ActiveSceneHandle] = "menu";
            Exceptions.Clear();
            QuitRequested = false;
            Coroutines.Reset();
            Time.Reset();
            Input.Reset();
            Resources.Reset();
            PlayerPrefs.Reset();
            RenderSettings.Reset();
            Animator.Reset();
        }

        /// <summary>Resets the engine and starts the game: every static method of the scripts (the assemblies built on
        /// UnityEngine) marked [RuntimeInitializeOnLoadMethod], once.</summary>
        public static void Start()
        {
            Reset();
            try { Assembly.Load(new AssemblyName("Assembly-CSharp")); } catch (System.IO.FileNotFoundException) { }
            string engine = typeof(Engine).Assembly.GetName().Name;
            var starts = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == engine))
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(m => m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>() != null)
                .OrderBy(m => m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>().loadType == RuntimeInitializeLoadType.BeforeSceneLoad ? 0 : 1)
                .ToList();
            foreach (MethodInfo m in starts) Call(() => m.Invoke(null, null));
        }

        /// <summary>Runs one frame: Start, Update, coroutines, animators, LateUpdate, end of frame, destroys, scene loads; then time advances.</summary>
        public static void Frame()
        {
            Time.Advance();
            Input.BeginFrame();
            foreach (MonoBehaviour b in Behaviours().Where(b => !b.started).ToList())
                if (b.isActiveAndEnabled && !b.started)
                {
                    b.started = true;
                    Lifecycle.Send(b, "Start");
                }
            foreach (MonoBehaviour b in Behaviours("Update").Where(b => b.started).ToList())
                if (b.isActiveAndEnabled) Lifecycle.Send(b, "Update");
            Coroutines.Tick(false);
            Animator.Tick();
            foreach (MonoBehaviour b in Behaviours("LateUpdate").Where(b => b.started).ToList())
                if (b.isActiveAndEnabled) Lifecycle.Send(b, "LateUpdate");
            Coroutines.Tick(true);
            DestroyDue();
            if (pendingLoad.HasValue) LoadPendingScene();
        }

        /// <summary>The destroys due by the end of this frame. Input given between frames (Send, Click, Type) is handled
        /// as in the frame just run: what it destroys is gone before the next frame's Update, as in Unity.</summary>
        static void DestroyDue()
        {
            foreach (var pending in pendingDestroys.Where(p => p.at <= Time.time).ToList())
            {
                pendingDestroys.Remove(pending);
                DestroyNow(pending.target);
            }
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count && !QuitRequested; i++) Frame();
        }

        public static void Seconds(float seconds) { Frames(Mathf.CeilToInt(seconds / (Time.FrameLength * Time.timeScale))); }

        /// <summary>Sends OnApplicationPause(paused) to every active behaviour, as a phone does when the game goes to the background.</summary>
        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour b in Behaviours().ToList())
            {
                MethodInfo m = Lifecycle.FindMessage(b.GetType(), "OnApplicationPause", paused);
                if (m != null && b.isActiveAndEnabled) Call(() => m.Invoke(b, new object[] { paused }));
            }
        }

        internal static IEnumerable<MonoBehaviour> Behaviours()
        {
            Refresh();
            return behaviours ??= sceneObjects.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
        }

        /// <summary>The behaviours that have the message (the others would receive nothing).</summary>
        static IEnumerable<MonoBehaviour> Behaviours(string message)
        {
            IEnumerable<MonoBehaviour> all = Behaviours();
            if (!receivers.TryGetValue(message, out List<MonoBehaviour> found))
                receivers[message] = found = all.Where(b => Lifecycle.Has(b, message)).ToList();
            return found;
        }

        /// <summary>Runs a call into the game's code as the engine does: an exception is logged and recorded, and the loop goes on.</summary>
        public static void Call(Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                Exceptions.Add(e);
                Debug.LogException(e);
            }
        }

        internal static void Register(GameObject go)
        {
            objects.Add(go);
            Changed();
        }

        internal static int SceneOf(GameObject go) { return go.transform.root.gameObject.sceneHandle; }

        internal static IEnumerable<GameObject> SceneObjects()
        {
            Refresh();
            return sceneObjects;
        }

        /// <summary>Every active scene object of the type and every component of the type on one, in the objects' order.</summary>
        internal static Object[] ObjectsOfType(Type type)
        {
            Refresh();
            if (!objectsOfType.TryGetValue(type, out Object[] found))
            {
                var list = new List<Object>();
                foreach (GameObject go in sceneObjects)
                {
                    if (!go.activeInHierarchy) continue;
                    if (type.IsInstanceOfType(go)) list.Add(go);
                    foreach (Component c in go.components)
                        if (type.IsInstanceOfType(c) && !c.destroyed) list.Add(c);
                }
                objectsOfType[type] = found = list.ToArray();
            }
            return (Object[])found.Clone();
        }

        internal static IEnumerable<GameObject> Hierarchy(GameObject root)
        {
            yield return root;
            foreach (Transform child in root.transform.children.ToList())
                foreach (GameObject g in Hierarchy(child.gameObject)) yield return g;
        }

        internal static void ScheduleDestroy(Object target, float delay)
        {
            pendingDestroys.Add((target, Time.time + delay)); // as Unity: destroyed at the end of the frame, never at once
        }

        static readonly HashSet<Object> beingDestroyed = new HashSet<Object>();

        internal static void DestroyNow(Object target)
        {
            if ((object)target == null || target.destroyed) return;
            if (target is GameObject go)
            {
                if (!beingDestroyed.Add(go)) return; // destroyed again from its own OnDestroy: already on its way

                foreach (GameObject g in Hierarchy(go).Reverse().ToList())
                {
                    foreach (Component c in g.components.ToList()) DestroyComponent(c);
                    g.destroyed = true;
                    objects.Remove(g);
                    Changed();
                }
                go.transform.SetParent(null, false);
                beingDestroyed.Remove(go);
            }
            else if (target is Transform t) DestroyNow(t.gameObject);
            else if (target is Component c)
            {
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
                Changed();
            }
            else target.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour b) Lifecycle.Destroyed(b);
            c.destroyed = true;
            Changed();
        }

        internal static void RequestSceneLoad(string name, LoadSceneMode mode, AsyncOperation operation)
        {
            pendingLoad = (name, mode, operation);
        }

        static void LoadPendingScene()
        {
            var (name, mode, operation) = pendingLoad.Value;
            pendingLoad = null;
            if (mode == LoadSceneMode.Single)
                foreach (GameObject root in SceneObjects().Where(g => g.transform.parent == null && g.sceneHandle != DontDestroyOnLoadScene).ToList())
                    DestroyNow(root);
            int handle = sceneNames.Keys.Max() + 1;
            sceneNames[handle] = name;
            if (mode == LoadSceneMode.Single) ActiveSceneHandle = handle;
            if (operation != null) operation.isDone = true;
            SceneManager.RaiseSceneLoaded(new Scene(handle), mode);
        }

        /// <summary>The active objects in the order the scene print shows them.</summary>
        static IEnumerable<GameObject> Shown()
        {
            return SceneObjects().Where(g => g.transform.parent == null && g.activeInHierarchy).SelectMany(g => Shown(g, false));
        }

        static IEnumerable<GameObject> Shown(GameObject go, bool underCanvas)
        {
            underCanvas |= go.GetComponent<Canvas>() != null;
            yield return go;
            foreach (Transform child in go.transform.children.ToList())
                if (child.gameObject.activeSelf && !Clipped(child) && Drawn(child, underCanvas))
                    foreach (GameObject g in Shown(child.gameObject, underCanvas)) yield return g;
        }

        /// <summary>Whether the child can be drawn: a UI object (a RectTransform) is drawn only under a Canvas, as in Unity.</summary>
        static bool Drawn(Transform child, bool underCanvas)
        {
            return underCanvas || !(child is RectTransform) || child.GetComponent<Canvas>() != null;
        }

        /// <summary>Whether a RectMask2D on the child's parent clips it away: its rect lies wholly outside the mask's.</summary>
        static bool Clipped(Transform child)
        {
            RectTransform r = child as RectTransform, mask = child.parent as RectTransform;
            if (r == null || mask == null || mask.GetComponent<UnityEngine.UI.RectMask2D>() == null) return false;
            Rect m = mask.rect, c = r.rect;
            c.position += new Vector2(r.localPosition.x, r.localPosition.y);
            return c.xMax < m.xMin || c.xMin > m.xMax || c.yMax < m.yMin || c.yMin > m.yMax;
        }

        /// <summary>The active object named NAME, or at the path A/B/C from an ancestor; NAME#N (A/B/C#N) is the Nth of
        /// them in the scene print's order, as the print shows it.</summary>
        public static GameObject Find(string name)
        {
            int hash = name.LastIndexOf('#');
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), out int nth)) name = name.Substring(0, hash);
            else nth = 1;
            return Shown().Where(g => g.name == name || (name.Contains("/") && Path(g).EndsWith("/" + name))).ElementAtOrDefault(nth - 1);
        }

        static string Path(GameObject g) { return (g.transform.parent == null ? "" : Path(g.transform.parent.gameObject)) + "/" + g.name; }

        /// <summary>Calls a public method on the named object's components, as Unity calls a handler wired in a prefab.</summary>
        public static bool Send(string objectName, string method, string argument)
        {
            GameObject go = Find(objectName);
            if (go == null) return false;
            foreach (Component c in go.components.ToList())
            {
                MethodInfo m = c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
                    .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == (argument == null ? 0 : 1));
                if (m == null) continue;
                object[] args = argument == null ? null : new[] { Serialized.Parse(argument, m.GetParameters()[0].ParameterType) };
                Call(() => m.Invoke(c, args));
                DestroyDue();
                return true;
            }
            return false;
        }

        /// <summary>A tap on the named object's Button (its onClick) or Toggle (switched), as a player's: only when it is
        /// active, enabled and interactable.</summary>
        public static bool Click(string objectName)
        {
            GameObject go = Find(objectName);
            UnityEngine.UI.Selectable tapped = go?.GetComponents<UnityEngine.UI.Selectable>().FirstOrDefault(s => s is UnityEngine.UI.Button || s is UnityEngine.UI.Toggle);
            if (tapped == null || !tapped.isActiveAndEnabled || !tapped.interactable) return false;
            if (tapped is UnityEngine.UI.Toggle toggle) Call(() => toggle.isOn = !toggle.isOn);
            else Call(() => ((UnityEngine.UI.Button)tapped).onClick.Invoke());
            DestroyDue();
            return true;
        }

        /// <summary>Types into the named object's InputField and ends the edit.</summary>
        public static bool Type(string objectName, string text)
        {
            UnityEngine.UI.InputField field = Find(objectName)?.GetComponent<UnityEngine.UI.InputField>();
            if (field == null) return false;
            Call(() => field.text = text);
            Call(() => field.onEndEdit.Invoke(text));
            DestroyDue();
            return true;
        }

        /// <summary>A tap at a screen point: the touch begins on one frame and ends on the next.</summary>
        public static void Touch(float x, float y)
        {
            Input.Queue(TouchPhase.Began, new Vector2(x, y));
            Input.Queue(TouchPhase.Ended, new Vector2(x, y));
            Frames(2);
        }

        /// <summary>A drag from one screen point to another over ten frames.</summary>
        public static void Drag(float x1, float y1, float x2, float y2)
        {
            Vector2 from = new Vector2(x1, y1), to = new Vector2(x2, y2);
            Input.Queue(TouchPhase.Began, from);
            for (int i = 1; i <= 10; i++) Input.Queue(TouchPhase.Moved, Vector2.Lerp(from, to, i / 10f));
            Input.Queue(TouchPhase.Ended, to);
            Frames(12);
        }

        /// <summary>Two fingers dragged together over ten frames, the first from (x1, y1) to (x2, y2), the second from
        /// (x3, y3) to (x4, y4): apart or together is a pinch, around each other a twist.</summary>
        public static void Drag(float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4)
        {
            Vector2 from1 = new Vector2(x1, y1), to1 = new Vector2(x2, y2), from2 = new Vector2(x3, y3), to2 = new Vector2(x4, y4);
            Input.Queue(TouchPhase.Began, from1, from2);
            for (int i = 1; i <= 10; i++) Input.Queue(TouchPhase.Moved, Vector2.Lerp(from1, to1, i / 10f), Vector2.Lerp(from2, to2, i / 10f));
            Input.Queue(TouchPhase.Ended, to1, to2);
            Frames(12);
        }

        /// <summary>A finger held still at a screen point for one second.</summary>
        public static void Hold(float x, float y)
        {
            Vector2 at = new Vector2(x, y);
            Input.Queue(TouchPhase.Began, at);
            for (int i = 0; i < 30; i++) Input.Queue(TouchPhase.Stationary, at);
            Input.Queue(TouchPhase.Ended, at);
            Frames(32);
        }

        /// <summary>The active scene and the kept objects: each active object, indented, its components and what a player reads on it.</summary>
        public static string Tree()
        {
            var text = new StringBuilder();
            text.AppendLine("scene " + SceneManager.GetActiveScene().name);
            var seen = new Dictionary<string, int>();
            var named = Shown().GroupBy(g => g.name).Where(n => n.Count() > 1).Select(n => n.Key).ToHashSet();
            foreach (GameObject go in Shown())
            {
                int depth = 0;
                for (Transform t = go.transform.parent; t != null; t = t.parent) depth++;
                seen[go.name] = seen.TryGetValue(go.name, out int n) ? n + 1 : 1;
                Print(go, depth, named.Contains(go.name) ? "#" + seen[go.name] : "", text);
            }
            return text.ToString();
        }

        /// <summary>One object's line; the Nth of several active objects of one name shows NAME#N, what to type for it.</summary>
        static void Print(GameObject go, int depth, string nth, StringBuilder text)
        {
            text.Append(' ', depth * 2).Append(go.name).Append(nth).Append(" [");
            text.Append(string.Join(", ", go.components.Where(c => !(c is Transform) || c is RectTransform).Select(c => c.GetType().Name)));
            text.Append(']');
            foreach (Component c in go.components)
            {
                string shown = StandInText.Of(c);
                if (shown != null) text.Append(' ').Append(shown);
            }
            text.AppendLine();
        }
    }
}
