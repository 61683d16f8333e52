// Stand-in only, not Unity's surface: the player loop that the host drives (Step) and empties between runs (Reset),
// with the scene list and resources the host registers, as the build settings and asset files would hold them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        static readonly List<Invocation> Invocations = new List<Invocation>();
        static readonly List<Object> DestroyQueue = new List<Object>();
        static readonly List<(Object target, float time)> TimedDestroys = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();
        internal static readonly List<string> SceneNames = new List<string>();
        internal static readonly Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();
        internal static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();

        internal static event Action FixedStepped, Updated, Rendering, Resetting;

        class Invocation { public MonoBehaviour owner; public string method; public float time, repeat; }

        /// <summary>Adds a scene to the build list (its index is the order of registration); build creates its objects.</summary>
        public static void RegisterScene(string name, Action build = null)
        {
            if (!SceneNames.Contains(name)) SceneNames.Add(name);
            SceneBuilders[name] = build;
        }

        /// <summary>Makes a prefab: an object that is not in the scene and does not wake, whose copies are.</summary>
        public static GameObject CreatePrefab(string name)
        {
            var prefab = new GameObject(name, false);
            Objects.Remove(prefab);
            return prefab;
        }

        /// <summary>Puts an asset (a prefab, a sprite, a text) where Resources.Load finds it.</summary>
        public static void RegisterResource(string path, Object asset) => Assets[path] = asset;

        /// <summary>Runs one frame: fixed steps, Start, Update, Invoke, coroutines, LateUpdate, rendering, OnGUI, end of frame.</summary>
        public static void Step(float deltaTime)
        {
            Time.BeginFrame(deltaTime);
            RunStarts();
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Time.inFixedTimeStep = true;
                foreach (var b in Live()) if (b.isActiveAndEnabled) Call(b, "FixedUpdate");
                FixedStepped?.Invoke();
                Time.inFixedTimeStep = false;
                ResumeCoroutines(Coroutine.Phase.FixedUpdate);
            }
            foreach (var b in Live()) if (b.isActiveAndEnabled) Call(b, "Update");
            RunInvokes();
            ResumeCoroutines(Coroutine.Phase.Frame);
            Updated?.Invoke();
            foreach (var b in Live()) if (b.isActiveAndEnabled) Call(b, "LateUpdate");
            Rendering?.Invoke();
            GUI.Labels.Clear();
            foreach (var b in Live()) if (b.isActiveAndEnabled) Call(b, "OnGUI");
            ResumeCoroutines(Coroutine.Phase.EndOfFrame);
            foreach (var due in TimedDestroys.Where(d => d.time <= Time.time).ToArray())
            {
                TimedDestroys.Remove(due);
                DestroyQueue.Add(due.target);
            }
            // Queued destroys run only here, after LateUpdate, rendering, OnGUI and the
            // end-of-frame coroutines; Unity destroys such objects before rendering, so here a
            // target queued during Update still takes part in that frame's rendering and OnGUI.
            while (DestroyQueue.Count > 0)
            {
                var target = DestroyQueue[0];
                DestroyQueue.RemoveAt(0);
                if (target) DestroyNow(target);
            }
            SceneManagement.SceneManager.LoadPending();
            Input.EndFrame();
        }

        /// <summary>Empties the scene, the clock, the device's state and the registries, for a new run.</summary>
        public static void Reset()
        {
            // The scene unloads as on quitting: every object gets its OnDisable and OnDestroy, so statics they keep are emptied;
            // objects those make or detach go in the next round.
            for (GameObject[] roots; (roots = Objects.Where(g => g.transform.parent == null).ToArray()).Length > 0;)
                foreach (var go in roots)
                {
                    try { DestroyNow(go); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            Objects.Clear();
            Coroutines.Clear();
            Invocations.Clear();
            DestroyQueue.Clear();
            TimedDestroys.Clear();
            SceneNames.Clear();
            SceneBuilders.Clear();
            Assets.Clear();
            Time.Reset();
            Input.Reset();
            PlayerPrefs.DeleteAll();
            Random.Reset();
            Screen.SetResolution(1920, 1080, true);
            Application.Reset();
            SceneManagement.SceneManager.Reset();
            Resetting?.Invoke();
        }

        internal static void Register(GameObject go) => Objects.Add(go);

        static IEnumerable<MonoBehaviour> Live() =>
            Objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<MonoBehaviour>()
                .Where(b => b.started && b.enabledSelf).ToArray();

        static void RunStarts()
        {
            foreach (var b in Objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<MonoBehaviour>().Where(b => !b.started && b.enabledSelf).ToArray())
            {
                if (!b.isActiveAndEnabled) continue;
                b.started = true;
                if (Invoke(b, "Start", null) is IEnumerator routine) StartCoroutine(b, routine);
            }
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            var components = Objects.Where(g => includeInactive || g.activeInHierarchy).ToArray();
            if (type == typeof(GameObject) || type == typeof(Object)) return components;
            return components.SelectMany(g => g.components).Where(c => type.IsInstanceOfType(c) && !c.destroyed);
        }

        // Messages: a method of that name on the script's class or its bases, whatever its access.
        static MethodInfo Find(Type type, string name)
        {
            if (Methods.TryGetValue((type, name), out var method)) return method;
            for (var t = type; t != null && method == null; t = t.BaseType)
                method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.GetParameters().Length <= 1).OrderBy(m => m.GetParameters().Length).FirstOrDefault();
            return Methods[(type, name)] = method;
        }

        internal static bool Call(Component target, string name, object value = null)
        {
            if (Find(target.GetType(), name) == null) return false;
            Invoke(target, name, value);
            return true;
        }

        internal static object Invoke(Component target, string name, object value)
        {
            var method = Find(target.GetType(), name);
            if (method == null) return null;
            var parameters = method.GetParameters();
            try
            {
                return method.Invoke(target, parameters.Length == 0 ? null : new[] { value ?? (parameters[0].HasDefaultValue ? parameters[0].DefaultValue : null) });
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        // Lifecycle
        internal static void Awaken(Component c)
        {
            if (c.destroyed) return;
            if (!c.awoken)
            {
                c.awoken = true;
                Call(c, "Awake");
            }
            if (c is Behaviour b && b.enabledSelf && !b.onEnableCalled && !c.destroyed && c.gameObject.activeInHierarchy)
            {
                b.onEnableCalled = true;
                Call(c, "OnEnable");
            }
        }

        internal static void SetEnabled(Behaviour b, bool value)
        {
            if (value) Awaken(b);
            else Disable(b);
        }

        static void Disable(Component c)
        {
            if (c is Behaviour b && b.onEnableCalled)
            {
                b.onEnableCalled = false;
                Call(c, "OnDisable");
            }
        }

        internal static void Activate(GameObject go, bool active)
        {
            foreach (var c in go.components.ToArray())
            {
                if (!active)
                {
                    Disable(c);
                    if (c is MonoBehaviour m) StopCoroutines(m, co => true);
                }
                else if (go.activeInHierarchy) Awaken(c);
            }
            foreach (Transform child in go.transform)
                if (child.gameObject.activeSelf) Activate(child.gameObject, active);
        }

        // Destroy
        internal static void DestroyAtEndOfFrame(Object target)
        {
            if (!DestroyQueue.Contains(target)) DestroyQueue.Add(target);
        }

        internal static void DestroyLater(Object target, float delay) => TimedDestroys.Add((target, Time.time + delay));

        internal static void DestroyNow(Object target)
        {
            switch (target)
            {
                case GameObject go:
                    if (go.activeInHierarchy) Activate(go, false);
                    go.transform.SetParentSilently(null);
                    DestroyTree(go);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    Disable(c);
                    if (c is MonoBehaviour m) StopCoroutines(m, co => true);
                    if (c.awoken) Call(c, "OnDestroy");
                    c.destroyed = true;
                    c.gameObject.components.Remove(c);
                    break;
                default:
                    target.destroyed = true;
                    break;
            }
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform) DestroyTree(child.gameObject);
            // Each OnDestroy still finds the object's other components, as in Unity; one that throws is logged and the object still goes.
            foreach (var c in go.components.ToArray())
            {
                try { if (c.awoken && !(c is Transform)) Call(c, "OnDestroy"); }
                catch (Exception e) { Debug.LogException(e); }
            }
            foreach (var c in go.components) c.destroyed = true;
            go.destroyed = true;
            Objects.Remove(go);
        }

        // Coroutines and Invoke
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName = null)
        {
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine, methodName);
            Coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> which)
        {
            foreach (var co in Coroutines.Where(c => c.owner == (object)owner && which(c)).ToArray())
            {
                co.done = true;
                Coroutines.Remove(co);
            }
        }

        static void ResumeCoroutines(Coroutine.Phase phase)
        {
            foreach (var co in Coroutines.ToArray())
                if (!co.done && co.phase == phase && (co.wait == null || co.wait()))
                    Advance(co);
        }

        static void Advance(Coroutine co)
        {
            co.wait = null;
            co.phase = Coroutine.Phase.Frame;
            while (!co.done)
            {
                var top = co.stack.Peek();
                if (!top.MoveNext())
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) StopCoroutines(co.owner, c => c == co);
                    continue;
                }
                int frame = Time.frameCount;
                switch (top.Current)
                {
                    case IEnumerator nested:
                        co.stack.Push(nested);
                        continue;
                    case Coroutine other:
                        if (!other.done) co.wait = () => other.done;
                        else continue;
                        return;
                    case WaitForSeconds wait:
                        float until = Time.time + wait.seconds;
                        co.wait = () => Time.frameCount > frame && Time.time >= until;
                        return;
                    case WaitForEndOfFrame _:
                        co.phase = Coroutine.Phase.EndOfFrame;
                        return;
                    case WaitForFixedUpdate _:
                        co.phase = Coroutine.Phase.FixedUpdate;
                        return;
                    default:
                        co.wait = () => Time.frameCount > frame;
                        return;
                }
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat) =>
            Invocations.Add(new Invocation { owner = owner, method = method, time = Time.time + time, repeat = repeat });

        internal static void CancelInvokes(MonoBehaviour owner, string method) =>
            Invocations.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));

        internal static bool IsInvoking(MonoBehaviour owner, string method) =>
            Invocations.Any(i => i.owner == (object)owner && (method == null || i.method == method));

        static void RunInvokes()
        {
            foreach (var i in Invocations.ToArray())
            {
                if (!i.owner) { Invocations.Remove(i); continue; }
                if (Time.time < i.time) continue;
                if (i.repeat < 0f) Invocations.Remove(i);
                else i.time += Math.Max(i.repeat, 1e-4f);
                Call(i.owner, i.method);
            }
        }
    }
}
