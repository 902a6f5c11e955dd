// Stand-in for the Unity host's own machinery, kept out of the UnityEngine namespace: the player
// loop, the scene registry, Instantiate's copying, and the settings and input that the host sets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Animator> animators = new List<Animator>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly HashSet<GameObject> kept = new HashSet<GameObject>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly List<KeyValuePair<MonoBehaviour, IEnumerator>> coroutines = new List<KeyValuePair<MonoBehaviour, IEnumerator>>();
        static readonly List<AsyncOperation> pendingOps = new List<AsyncOperation>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static string pendingScene;
        static bool building;

        public static string ActiveScene { get; private set; } = string.Empty;
        public static int FrameCount { get; private set; }
        /// <summary>Set by Application.Quit; the host ends the run when it sees it.</summary>
        public static bool QuitRequested { get; internal set; }

        public static IReadOnlyList<GameObject> Objects => objects;

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        /// <summary>Drops every object and starts over with PlayerPrefs kept in the JSON file at prefsPath.</summary>
        public static void Reset(string prefsPath)
        {
            foreach (var go in objects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
            objects.Clear(); behaviours.Clear(); animators.Clear(); pendingDestroy.Clear();
            kept.Clear(); coroutines.Clear(); pendingOps.Clear();
            pendingScene = null;
            ActiveScene = string.Empty;
            QuitRequested = false;
            PlayerPrefs.Load(prefsPath);
            Input.Clear();
        }

        public static void SetScreen(int width, int height) { Screen.width = width; Screen.height = height; }

        public static void PressKey(KeyCode key) { Input.held.Add(key); Input.down.Add(key); }
        public static void ReleaseKey(KeyCode key) => Input.held.Remove(key);
        public static void SetAxis(string axis, float value) => Input.axes[axis] = value;

        public static void SetMouse(Vector3 screenPosition, bool button)
        {
            if (button && !Input.mouseButton) Input.mouseDown = true;
            Input.mouseButton = button;
            Input.mousePosition = screenPosition;
        }

        /// <summary>Runs one frame of the player loop.</summary>
        public static void Frame()
        {
            FrameCount++;
            // FixedUpdate runs exactly once per frame here, unlike Unity, where the fixed timestep
            // decides how many times it runs in a frame, possibly none.
            foreach (var mb in behaviours.ToArray())
                if (Live(mb) && !mb.started) { mb.started = true; Send(mb, "Start"); }
            foreach (var mb in behaviours.ToArray())
                if (Live(mb) && mb.started) Send(mb, "FixedUpdate");
            foreach (var mb in behaviours.ToArray())
                if (Live(mb) && mb.started) Send(mb, "Update");
            foreach (var pair in coroutines.ToArray())
            {
                if (!pair.Key || !pair.Key.gameObject.activeInHierarchy) { coroutines.Remove(pair); continue; }
                // Any yielded value other than an unfinished AsyncOperation resumes on the next
                // frame, unlike Unity, where values such as WaitForSeconds hold the coroutine for
                // longer.
                if (pair.Value.Current is AsyncOperation op && !op.isDone) continue;
                if (!pair.Value.MoveNext()) coroutines.Remove(pair);
            }
            // A state's end message is sent on the first frame after Play, however long the clip
            // is, unlike Unity, where the animation event fires at its time in the clip.
            foreach (var a in animators.ToArray())
                if (a && a.gameObject.activeInHierarchy && a.clipEnd != null && FrameCount > a.playFrame)
                {
                    string message = a.clipEnd;
                    a.clipEnd = null;
                    foreach (var c in a.gameObject.components.ToArray()) if (c is MonoBehaviour) Send(c, message);
                }
            EndFrame();
        }

        /// <summary>Sends OnApplicationQuit and writes the prefs, as Unity does when the player quits.</summary>
        public static void Quit()
        {
            foreach (var mb in behaviours.ToArray()) if (mb) Send(mb, "OnApplicationQuit");
            PlayerPrefs.Save();
        }

        static void EndFrame()
        {
            foreach (var o in pendingDestroy.ToArray()) DestroyNow(o);
            pendingDestroy.Clear();
            if (pendingScene != null) BuildScene();
            objects.RemoveAll(o => o.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            animators.RemoveAll(a => a.destroyed);
            Input.EndFrame();
        }

        internal static void LoadScene(string name, AsyncOperation op)
        {
            if (!scenes.ContainsKey(name)) throw new ArgumentException("Scene '" + name + "' is not registered");
            pendingScene = name;
            if (op != null) pendingOps.Add(op);
        }

        static void BuildScene()
        {
            string name = pendingScene;
            pendingScene = null;
            foreach (var go in objects.ToArray())
                if (go.transform.parent == null && !kept.Contains(go)) DestroyNow(go);
            building = true;
            try { scenes[name](); }
            finally { building = false; }
            ActiveScene = name;
            foreach (var go in objects.ToArray()) if (go && go.transform.parent == null) AwakeTree(go);
            pendingOps.ForEach(op => op.isDone = true);
            pendingOps.Clear();
        }

        static bool Live(MonoBehaviour mb) => mb && mb.enabled && mb.awoken && mb.gameObject.activeInHierarchy;

        internal static void Register(GameObject go) => objects.Add(go);

        internal static void Added(Component c)
        {
            Track(c);
            // OnEnable and OnDisable are never sent anywhere in this stub, unlike Unity, which
            // sends OnEnable after Awake.
            if (c is MonoBehaviour mb && !building && c.gameObject.activeInHierarchy) { mb.awoken = true; Send(mb, "Awake"); }
        }

        static void Track(Component c)
        {
            if (c is Animator a) animators.Add(a);
            if (c is MonoBehaviour mb) behaviours.Add(mb);
        }

        internal static void AwakeTree(GameObject go)
        {
            if (building || !go.activeInHierarchy) return;
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb && !mb.awoken && !mb.destroyed) { mb.awoken = true; Send(mb, "Awake"); }
            foreach (var child in go.transform.children.ToArray()) AwakeTree(child.gameObject);
        }

        /// <summary>Calls a message by name, private ones too, as Unity does; false when there is none.</summary>
        internal static bool Send(object target, string message)
        {
            var key = (target.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                for (var t = target.GetType(); t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = method;
            }
            if (method == null) return false;
            try { method.Invoke(target, null); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
            return true;
        }

        internal static void MarkDestroy(Object obj)
        {
            if (obj) pendingDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go)
            {
                go.destroyed = true;
                foreach (var c in go.components.ToArray()) DestroyComponent(c);
                foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                go.transform.parentT?.children.Remove(go.transform);
                go.transform.parentT = null;
            }
            else if (obj is Transform t) DestroyNow(t.gameObject);
            else if (obj is Component c)
            {
                c.gameObject.components.Remove(c);
                DestroyComponent(c);
            }
        }

        static void DestroyComponent(Component c)
        {
            c.destroyed = true;
            if (c is MonoBehaviour mb && mb.awoken) Send(mb, "OnDestroy");
        }

        internal static void Keep(Object obj)
        {
            var go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go != null) kept.Add(go);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine.MoveNext()) coroutines.Add(new KeyValuePair<MonoBehaviour, IEnumerator>(owner, routine));
            return new Coroutine();
        }

        /// <summary>
        /// Instantiate: copies the whole tree; fields of the copied components that point into the
        /// original tree are pointed at the copies.
        /// </summary>
        internal static Object Copy(Object original, Vector3? position)
        {
            var source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            var copy = CopyTree(source, map);
            foreach (var pair in map)
                if (pair.Value is Component c && !(c is Transform)) Remap(c, map);
            if (position.HasValue) copy.transform.position = position.Value;
            foreach (var pair in map) if (pair.Value is Component c) Track(c);
            AwakeTree(copy);
            return map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name);
            if (source.transform is RectTransform rect)
            {
                copy.transform.BecomeRect(copy);
                ((RectTransform)copy.transform).sizeDelta = rect.sizeDelta;
            }
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localScale = source.transform.localScale;
            if (!source.activeSelf) copy.SetActive(false);
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (var c in source.components)
            {
                if (c is Transform) continue;
                // MemberwiseClone copies every field, private ones too, and leaves reference
                // fields other than object references shared with the original, unlike Unity,
                // which copies only serialized fields and gives the copy its own copies of them.
                var k = (Component)c.ShallowCopy();
                if (k is MonoBehaviour mb) { mb.awoken = false; mb.started = false; }
                copy.Attach(k);
                k.AfterCopy();
                map[c] = k;
            }
            foreach (var child in source.transform.children)
            {
                var cc = CopyTree(child.gameObject, map);
                cc.transform.parentT = copy.transform;
                copy.transform.children.Add(cc.transform);
            }
            return copy;
        }

        static void Remap(Component c, Dictionary<Object, Object> map)
        {
            for (var t = c.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(c);
                    if (value is Object o && map.TryGetValue(o, out var mapped)) f.SetValue(c, mapped);
                    else if (value is Array array && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
                    {
                        var fresh = (Array)array.Clone();
                        for (int i = 0; i < fresh.Length; i++)
                            if (fresh.GetValue(i) is Object e && map.TryGetValue(e, out var m)) fresh.SetValue(m, i);
                        f.SetValue(c, fresh);
                    }
                    else if (value is IList list && value.GetType().IsGenericType
                        && typeof(Object).IsAssignableFrom(value.GetType().GetGenericArguments()[0]))
                    {
                        var fresh = (IList)Activator.CreateInstance(value.GetType());
                        foreach (var e in list) fresh.Add(e is Object eo && map.TryGetValue(eo, out var m) ? m : e);
                        f.SetValue(c, fresh);
                    }
                }
        }
    }
}
