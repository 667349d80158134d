// Stand-in for the Unity engine: the player loop. Unity itself calls the scripts' messages
// (Awake, OnEnable, Start, Update, coroutines, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit)
// in this order; here the host program (player/ or a test) drives it with Step and builds scenes
// through the builders it registers. Also Time, Input and KeyCode, which the loop feeds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> sceneObjects = new List<GameObject>();
        internal static float time, deltaTime;
        internal static int frame;
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
        private static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly Dictionary<string, Action> sceneBuilders = new Dictionary<string, Action>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> methodCache = new Dictionary<(Type, string, int), MethodInfo>();
        private static int loading;
        private static bool buildingAsset, stepping, quitHandled;
        private static string sceneToLoad;
        internal static string activeScene = "";

        /// <summary>The folder that holds Resources/ (Application.dataPath).</summary>
        public static string DataPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StayThyBlade_Data");
        public static bool QuitRequested { get; private set; }

        public static void RegisterScene(string sceneName, Action build) => sceneBuilders[sceneName] = build;

        /// <summary>Builds objects as a scene file would hold them: fields are set before any Awake runs.</summary>
        public static void Build(Action build)
        {
            loading++;
            try { build(); }
            finally { loading--; }
            if (loading == 0) foreach (GameObject go in sceneObjects.ToArray()) if (go.transform.parent == null) Refresh(go);
        }

        /// <summary>Builds a prefab asset: it lives outside the scene until Instantiate clones it.</summary>
        public static GameObject Prefab(Func<GameObject> build)
        {
            buildingAsset = true;
            try
            {
                GameObject prefab = build();
                foreach (Transform t in AllTransforms(prefab.transform)) t.gameObject.isAsset = true;
                return prefab;
            }
            finally { buildingAsset = false; }
        }

        public static void PressKey(KeyCode key) => pendingKeys.Add(key);

        /// <summary>Runs one frame of dt seconds.</summary>
        public static void Step(float dt)
        {
            frame++;
            deltaTime = dt;
            time += dt;
            keysDown.Clear();
            keysDown.UnionWith(pendingKeys);
            pendingKeys.Clear();
            stepping = true;
            try
            {
                Behaviour[] behaviours = LiveBehaviours().ToArray();
                // Only Start, Update and LateUpdate run each frame; there is no FixedUpdate pass,
                // which Unity calls on its fixed physics timestep.
                foreach (Behaviour b in behaviours) if (b.live && !b.started) { b.started = true; SendMessage(b, "Start"); }
                foreach (Behaviour b in behaviours) if (b.live && b.started) SendMessage(b, "Update");
                // Coroutines run only for live behaviours, so disabling a component pauses its
                // coroutines; Unity keeps a MonoBehaviour's coroutines running after enabled is
                // set false, stopping them only when the GameObject goes inactive.
                foreach (MonoBehaviour m in behaviours.OfType<MonoBehaviour>()) RunCoroutines(m);
                foreach (Behaviour b in behaviours) if (b.live && b.started) SendMessage(b, "LateUpdate");
            }
            finally { stepping = false; }
            EndOfFrame();
        }

        /// <summary>Steps frames of dt seconds until the given game time has passed.</summary>
        public static void Run(float seconds, float dt = 1f / 60f)
        {
            float end = time + seconds - dt * 0.5f;
            while (time < end && !QuitRequested) Step(dt);
        }

        /// <summary>Ends the session: every object is destroyed and the loop starts again from nothing.</summary>
        public static void Reset()
        {
            foreach (GameObject go in sceneObjects.ToArray()) DestroyNow(go);
            sceneObjects.Clear();
            destroyQueue.Clear();
            pendingKeys.Clear();
            keysDown.Clear();
            Resources.cache.Clear();
            QuitRequested = quitHandled = false;
            sceneToLoad = null;
            activeScene = "";
            time = 0f;
            frame = 0;
        }

        internal static void Quit()
        {
            QuitRequested = true;
            if (!stepping) HandleQuit();
        }

        private static void HandleQuit()
        {
            if (quitHandled) return;
            quitHandled = true;
            // Only OnApplicationQuit is sent and the objects stay; Unity, on quitting, then
            // disables and destroys everything, sending OnDisable and OnDestroy.
            foreach (Behaviour b in LiveBehaviours().ToArray()) SendMessage(b, "OnApplicationQuit");
        }

        internal static void LoadScene(string sceneName)
        {
            if (!sceneBuilders.ContainsKey(sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            // Outside Step the old scene is torn down and the new one built before this returns,
            // its Awake and OnEnable included; Unity always finishes a LoadScene call in a later
            // frame.
            if (stepping) { sceneToLoad = sceneName; return; }
            foreach (GameObject go in sceneObjects.ToArray()) if (go.transform.parent == null && !go.keptOnLoad) DestroyNow(go);
            activeScene = sceneName;
            Build(sceneBuilders[sceneName]);
        }

        private static void EndOfFrame()
        {
            while (destroyQueue.Count > 0)
            {
                Object[] queued = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object o in queued) DestroyNow(o);
            }
            if (QuitRequested) HandleQuit();
            if (sceneToLoad != null)
            {
                string next = sceneToLoad;
                sceneToLoad = null;
                LoadScene(next);
            }
        }

        internal static void Register(GameObject go)
        {
            if (!buildingAsset) sceneObjects.Add(go);
        }

        internal static IEnumerable<T> LiveComponents<T>() where T : Object
        {
            return sceneObjects.Where(go => go.activeInHierarchy).SelectMany(go => go.components).Where(c => !c.destroyed).OfType<T>();
        }

        private static IEnumerable<Behaviour> LiveBehaviours() => sceneObjects.SelectMany(go => go.components).OfType<Behaviour>().Where(b => b.live);

        internal static IEnumerable<Transform> AllTransforms(Transform root)
        {
            yield return root;
            foreach (Transform child in root.children.ToArray())
                foreach (Transform t in AllTransforms(child)) yield return t;
        }

        /// <summary>Brings each behaviour under go in line with its activation: Awake, OnEnable, OnDisable.</summary>
        internal static void Refresh(GameObject root)
        {
            if (loading > 0 || buildingAsset || root.isAsset || root.destroyed) return;
            foreach (Transform t in AllTransforms(root.transform))
            {
                GameObject go = t.gameObject;
                foreach (Behaviour b in go.components.OfType<Behaviour>().ToArray())
                {
                    if (b.destroyed) continue;
                    bool active = go.activeInHierarchy;
                    if (active && !b.awoken)
                    {
                        b.awoken = true;
                        SendMessage(b, "Awake");
                    }
                    if (b.destroyed) continue;
                    bool shouldLive = go.activeInHierarchy && b.enabled;
                    if (shouldLive && !b.live)
                    {
                        b.live = true;
                        SendMessage(b, "OnEnable");
                    }
                    else if (!shouldLive && b.live)
                    {
                        b.live = false;
                        SendMessage(b, "OnDisable");
                    }
                    if (!go.activeInHierarchy && b is MonoBehaviour m) m.StopAllCoroutines();
                }
            }
        }

        internal static void Destroy(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (!destroyQueue.Contains(obj)) destroyQueue.Add(obj); // as in Unity, destruction waits for the end of the frame
        }

        private static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform t in AllTransforms(go.transform).Reverse())
                {
                    foreach (Component c in t.gameObject.components.ToArray()) DestroyComponent(c);
                    t.gameObject.destroyed = true;
                    sceneObjects.Remove(t.gameObject);
                }
                go.transform.parent?.children.Remove(go.transform);
            }
            else if (obj is Transform tr) DestroyNow(tr.gameObject);
            else if (obj is Component c) DestroyComponent(c);
            else obj.destroyed = true;
        }

        private static void DestroyComponent(Component c)
        {
            if (c.destroyed) return;
            if (c is Behaviour b)
            {
                if (b.live) { b.live = false; SendMessage(b, "OnDisable"); }
                if (b is MonoBehaviour m) m.StopAllCoroutines();
                if (b.awoken) SendMessage(b, "OnDestroy");
            }
            c.destroyed = true;
        }

        internal static GameObject Clone(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            loading++;
            GameObject clone;
            try
            {
                clone = CloneTree(original, map);
                clone.name = original.name + "(Clone)";
                foreach (Object copy in map.Values) RemapFields(copy, map);
                if (parent != null) clone.transform.SetParent(parent, false);
            }
            finally { loading--; }
            Refresh(clone);
            return clone;
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var transform = (Transform)source.transform.CloneRaw();
            transform.ResetForClone();
            var go = new GameObject(source.name, transform) { tag = source.tag };
            go.activeSelfValue = source.activeSelfValue;
            map[source] = go;
            map[source.transform] = transform;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                var copy = (Component)c.CloneRaw();
                copy.ResetForClone();
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.SetParent(transform, false);
            }
            return go;
        }

        private static void RemapFields(Object copy, Dictionary<Object, Object> map)
        {
            for (Type type = copy.GetType(); type != null && type.Assembly != typeof(Engine).Assembly; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Only references held directly in a field are redirected to the copies; Unity
                    // also remaps references inside serialized arrays, lists and nested
                    // serializable objects, which here keep pointing at the original's objects.
                    if (field.GetValue(copy) is Object value && map.TryGetValue(value, out Object mapped)) field.SetValue(copy, mapped);
                }
            }
        }

        internal static void RunCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in owner.coroutines.ToArray())
            {
                if (c.done || owner.destroyed || !owner.gameObject.activeInHierarchy) continue;
                bool ready = c.waitingOn switch
                {
                    Coroutine other => other.done,
                    AsyncOperation op => op.isDone,
                    _ => frame >= c.resumeFrame && time >= c.resumeTime - 1e-5f
                };
                if (ready) Advance(c);
            }
            owner.coroutines.RemoveAll(c => c.done);
        }

        internal static void Advance(Coroutine c)
        {
            c.waitingOn = null;
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    c.done = true;
                    return;
                }
                if (!moved)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) c.done = true;
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested:
                        c.stack.Push(nested);
                        continue;
                    case WaitForSeconds wait:
                        c.resumeFrame = frame + 1;
                        c.resumeTime = time + wait.seconds;
                        return;
                    case Coroutine other when !other.done:
                        c.waitingOn = other;
                        return;
                    case Coroutine _:
                        continue;
                    case AsyncOperation op:
                        c.waitingOn = op;
                        return;
                    // Any other yielded object is handled as null, resuming next frame, whereas
                    // Unity gives its other yield instructions, such as WaitForEndOfFrame, their
                    // own timing.
                    default:
                        c.resumeFrame = frame + 1;
                        c.resumeTime = 0f;
                        return;
                }
            }
        }

        internal static MethodInfo FindMethod(Type type, string name, int parameterCount)
        {
            var key = (type, name, parameterCount);
            if (methodCache.TryGetValue(key, out MethodInfo cached)) return cached;
            MethodInfo found = null;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameterCount);
            }
            return methodCache[key] = found;
        }

        internal static void SendMessage(object target, string message)
        {
            MethodInfo method = FindMethod(target.GetType(), message, 0);
            if (method == null) return;
            object result = Invoke(target, method);
            if (result is IEnumerator routine && target is MonoBehaviour m) m.StartCoroutine(routine);
        }

        internal static object Invoke(object target, MethodInfo method, params object[] args)
        {
            try { return method.Invoke(target, args.Length == 0 ? null : args); }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }
    }

    public static class Time
    {
        public static float deltaTime => Engine.deltaTime;
        public static float time => Engine.time;
    }

    public enum KeyCode
    {
        None = 0,
        Return = 13,
        Escape = 27,
        Space = 32,
        R = 114
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Engine.keysDown.Contains(key);
        public static bool anyKeyDown => Engine.keysDown.Count > 0;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);
        public static Scene GetActiveScene() => new Scene { name = Engine.activeScene };
    }
}
