// Stand-in for Unity's engine core (engine, not rebuilt): the world of objects, message dispatch by
// reflection, the frame loop with Unity's order of messages, end-of-frame destroys and scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        // clock (Time reads these)
        internal static double s_time, s_unscaledTime, s_fixedTime, s_realtime;
        internal static float s_deltaTime, s_unscaledDeltaTime, s_timeScale = 1f, s_fixedDeltaTime = 0.02f;
        internal static long s_frame, s_endOfFrames;
        internal static bool s_inFixed, s_inStep;

        internal static bool building;   // a scene builder is running: new objects wait for their Awake
        static bool s_loading;
        static int s_pendingScene = -1;

        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<Component> s_loop = new List<Component>();
        static readonly List<Component> s_pendingStart = new List<Component>();
        static readonly List<(Object obj, double due)> s_destroyQueue = new List<(Object, double)>();
        internal static readonly List<ScriptableObject> s_scriptables = new List<ScriptableObject>();

        /// <summary>
        /// Only these eight messages are ever looked up and sent; Unity sends others as well, such
        /// as OnApplicationQuit or OnTriggerEnter, which never reach a component here.
        /// </summary>
        sealed class Messages
        {
            public MethodInfo Awake, OnEnable, Start, Update, FixedUpdate, LateUpdate, OnDisable, OnDestroy;
            public bool loop;
        }

        static readonly Dictionary<Type, Messages> s_messages = new Dictionary<Type, Messages>();
        static readonly Dictionary<(Type, string, bool), MethodInfo> s_methods = new Dictionary<(Type, string, bool), MethodInfo>();
        static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

        static Messages MessagesOf(Type t)
        {
            if (s_messages.TryGetValue(t, out var m)) return m;
            m = new Messages
            {
                Awake = FindMethod(t, "Awake", false), OnEnable = FindMethod(t, "OnEnable", false), Start = FindMethod(t, "Start", false),
                Update = FindMethod(t, "Update", false), FixedUpdate = FindMethod(t, "FixedUpdate", false),
                LateUpdate = FindMethod(t, "LateUpdate", false), OnDisable = FindMethod(t, "OnDisable", false),
                OnDestroy = FindMethod(t, "OnDestroy", false),
            };
            m.loop = m.Start != null || m.Update != null || m.FixedUpdate != null || m.LateUpdate != null;
            return s_messages[t] = m;
        }

        // an instance method of the type or its bases, any access, with no parameter or one
        internal static MethodInfo FindMethod(Type t, string name, bool oneArg)
        {
            var key = (t, name, oneArg);
            if (s_methods.TryGetValue(key, out var found)) return found;
            for (var k = t; k != null && k != typeof(Object) && found == null; k = k.BaseType)
                foreach (var mi in k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && mi.GetParameters().Length == (oneArg ? 1 : 0) && !mi.IsGenericMethodDefinition) { found = mi; break; }
            return s_methods[key] = found;
        }

        // a ScriptableObject type by name, from the loaded assemblies and those the program references
        internal static Type FindType(string name)
        {
            if (s_types.TryGetValue(name, out var t)) return t;
            var entry = Assembly.GetEntryAssembly();
            if (entry != null)
                foreach (var r in entry.GetReferencedAssemblies())
                    try { Assembly.Load(r); } catch (Exception) { }
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    foreach (var k in asm.GetTypes())
                        if ((k.Name == name || k.FullName == name) && typeof(ScriptableObject).IsAssignableFrom(k)) { t = k; break; }
                }
                catch (ReflectionTypeLoadException) { }
                if (t != null) break;
            }
            if (t != null) s_types[name] = t;
            return t;
        }

        // calls a game method; an exception is logged like Unity does and the loop goes on
        internal static object Call(object target, MethodInfo m, object[] args)
        {
            if (m == null) return null;
            try { return m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        // as in Unity: every component of an active object, enabled or not
        internal static bool SendMessage(GameObject go, string name, object value)
        {
            bool any = false;
            if (!go.activeInHierarchy) return false;
            foreach (var c in go.m_components.ToArray())
            {
                if (c.m_destroyed || c is Transform) continue;
                var t = c.GetType();
                MethodInfo m = value != null ? FindMethod(t, name, true) ?? FindMethod(t, name, false) : FindMethod(t, name, false) ?? FindMethod(t, name, true);
                if (m == null) continue;
                any = true;
                var r = Call(c, m, m.GetParameters().Length == 1 ? new[] { value } : null);
                if (r is IEnumerator e && c is MonoBehaviour mb) mb.StartCoroutine(e);
            }
            return any;
        }

        // sends a message (e.g. a Photon callback) to every object live when it starts
        internal static void SendToAll(string name, object value)
        {
            var live = new List<GameObject>();
            foreach (var go in s_objects) if (go.IsLive) live.Add(go);
            foreach (var go in live) SendMessage(go, name, value);
        }

        // ---- the world ----

        internal static void Register(GameObject go) => s_objects.Add(go);
        internal static IEnumerable<GameObject> Objects() => s_objects.ToArray();

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                foreach (var so in s_scriptables.ToArray()) if (!so.m_destroyed && type.IsInstanceOfType(so)) yield return so;
                yield break;
            }
            foreach (var go in s_objects.ToArray())
            {
                if (go.m_destroyed || go.IsAsset || !go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                else foreach (var c in go.m_components.ToArray()) if (!c.m_destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (MessagesOf(c.GetType()).loop) s_loop.Add(c);
            if (c.m_go.IsLive) ActivateComponent(c);
        }

        static void ActivateComponent(Component c)
        {
            if (c.m_destroyed || !c.m_go.IsLive) return;
            var m = MessagesOf(c.GetType());
            if (!c.m_awoken)
            {
                c.m_awoken = true;
                Call(c, m.Awake, null);
                if (c.m_destroyed || !c.m_go.IsLive) return;
            }
            if (c.EnabledFlag && !c.m_enabledState)
            {
                c.m_enabledState = true;
                Call(c, m.OnEnable, null);
                if (!c.m_started && !s_pendingStart.Contains(c)) s_pendingStart.Add(c);
            }
        }

        static void Activate(GameObject go)
        {
            if (!go.IsLive) return;
            foreach (var c in go.m_components.ToArray())
            {
                ActivateComponent(c);
                if (!go.IsLive) return;
            }
            foreach (var t in go.transform.m_children.ToArray()) Activate(t.m_go);
        }

        // an enabled component is no longer: OnDisable
        static void DisableComponent(Component c)
        {
            if (!c.m_enabledState) return;
            c.m_enabledState = false;
            Call(c, MessagesOf(c.GetType()).OnDisable, null);
        }

        // OnDisable down the hierarchy; coroutines stop, invokes are kept
        static void Deactivate(GameObject go)
        {
            foreach (var c in go.m_components.ToArray())
            {
                DisableComponent(c);
                if (c is MonoBehaviour mb) mb.StopAllCoroutines();
            }
            foreach (var t in go.transform.m_children.ToArray()) Deactivate(t.m_go);
        }

        // the object's live state may have changed (SetActive, SetParent): send OnEnable/OnDisable
        internal static void LiveChanged(GameObject go, bool was)
        {
            bool now = go.IsLive;
            if (!was && now) Activate(go);
            else if (was && !now) Deactivate(go);
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (b.m_destroyed || !b.m_awoken || !b.m_go.IsLive) return;
            if (b.enabled && !b.m_enabledState) ActivateComponent(b);
            else if (!b.enabled) DisableComponent(b);
        }

        internal static void ScriptableCreated(ScriptableObject so, bool awaken = true)
        {
            s_scriptables.Add(so);
            if (!awaken) return;
            var m = MessagesOf(so.GetType());
            Call(so, m.Awake, null);
            Call(so, m.OnEnable, null);
        }

        // ---- destroying ----

        internal static void QueueDestroy(Object o, float t) => s_destroyQueue.Add((o, s_time + t));

        internal static void DestroyNow(Object o)
        {
            if ((object)o == null || o.m_destroyed) return;
            switch (o)
            {
                case GameObject go:
                    if (go.IsLive) Deactivate(go);
                    DestroyTree(go);
                    go.transform.m_parent?.m_children.Remove(go.transform);
                    MarkDestroyed(go);
                    break;
                case Transform t:
                    Debug.LogError($"Destroying the transform component is not permitted. Destroy the GameObject '{t.name}' instead.");
                    break;
                case Component c:
                    DisableComponent(c);
                    SendDestroy(c);
                    MarkDestroyed(c);
                    c.m_go.m_components.Remove(c);
                    break;
                case ScriptableObject so:
                    var m = MessagesOf(so.GetType());
                    Call(so, m.OnDisable, null);
                    Call(so, m.OnDestroy, null);
                    so.m_destroyed = true;
                    s_scriptables.Remove(so);
                    break;
                default:
                    o.m_destroyed = true;
                    break;
            }
        }

        // a component about to go: its coroutines and invokes stop; OnDestroy if it had its Awake
        static void SendDestroy(Component c)
        {
            if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); mb.CancelInvoke(); }
            if (c.m_awoken) Call(c, MessagesOf(c.GetType()).OnDestroy, null);
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var c in go.m_components.ToArray()) SendDestroy(c);
            foreach (var t in go.transform.m_children.ToArray()) DestroyTree(t.m_go);
        }

        static void MarkDestroyed(Component c)
        {
            c.m_destroyed = true;
            s_loop.Remove(c);
            s_pendingStart.Remove(c);
        }

        static void MarkDestroyed(GameObject go)
        {
            foreach (var t in go.transform.m_children.ToArray()) MarkDestroyed(t.m_go);
            foreach (var c in go.m_components) MarkDestroyed(c);
            go.m_destroyed = true;
            s_objects.Remove(go);
        }

        static void RunDestroyQueue()
        {
            for (int i = 0; i < s_destroyQueue.Count; i++)
            {
                var (o, due) = s_destroyQueue[i];
                if (due > s_time + 1e-6 && !o.m_destroyed) continue;
                s_destroyQueue.RemoveAt(i--);
                DestroyNow(o);
            }
        }

        // ---- the frame ----

        static void RunStarts()
        {
            while (s_pendingStart.Count > 0)
            {
                var batch = s_pendingStart.ToArray();
                s_pendingStart.Clear();
                foreach (var c in batch)
                {
                    if (c.m_destroyed || c.m_started || !c.m_enabledState || DueToGo(c)) continue;
                    c.m_started = true;
                    if (Call(c, MessagesOf(c.GetType()).Start, null) is IEnumerator e && c is MonoBehaviour mb) mb.StartCoroutine(e);
                }
            }
        }

        // a component whose object or game object is destroyed at this frame's end gets no Start
        static bool DueToGo(Component c) =>
            s_destroyQueue.Exists(d => d.due <= s_time + 1e-6 && (ReferenceEquals(d.obj, c) || ReferenceEquals(d.obj, c.m_go)));

        static void RunLoop(Func<Messages, MethodInfo> pick)
        {
            foreach (var c in s_loop.ToArray())
            {
                if (c.m_destroyed || !c.m_enabledState || !c.m_started) continue;
                var m = pick(MessagesOf(c.GetType()));
                if (m != null) Call(c, m, null);
            }
        }

        internal static void Step()
        {
            if (s_inStep) throw new InvalidOperationException("EngineHost.Step called from inside a frame");
            s_inStep = true;
            try
            {
                float dt = EngineHost.frameDeltaTime;
                s_unscaledDeltaTime = dt;
                s_deltaTime = dt * s_timeScale;
                s_time += s_deltaTime;
                s_unscaledTime += dt;
                // Every clock here, including the real-time one, advances by exactly
                // EngineHost.frameDeltaTime per step. Unity measures real time from the wall
                // clock. For example, three frames at the default 1/30 always add 0.1 to each
                // clock.
                s_realtime += dt;
                s_frame++;

                RunStarts();
                // This loop runs as many fixed steps as the accumulated time allows, with no upper
                // limit. Unity clamps a long frame with Time.maximumDeltaTime. A frameDeltaTime of
                // 0.1 with the default fixed step of 0.02 runs five FixedUpdate passes in one
                // Step.
                while (s_fixedTime + s_fixedDeltaTime <= s_time + 1e-6)
                {
                    s_fixedTime += s_fixedDeltaTime;
                    s_inFixed = true;
                    RunLoop(m => m.FixedUpdate);
                    s_inFixed = false;
                    RunStarts();
                }
                RunLoop(m => m.Update);
                Invoker.Run();
                Coroutines.Run(Coroutine.Wait.Frame);
                RunLoop(m => m.LateUpdate);
                s_endOfFrames++;
                Coroutines.Run(Coroutine.Wait.EndOfFrame);
                RunDestroyQueue();
            }
            finally
            {
                s_inFixed = false;
                s_inStep = false;
            }
            if (s_pendingScene >= 0) LoadScene(s_pendingScene);
        }

        // ---- scenes ----

        internal static void RequestScene(int index)
        {
            // Outside a frame, the old scene is torn down and the new one is built before this
            // call returns. Unity's SceneManager.LoadScene does not finish until the next frame.
            // Inside a frame, or during a load, the request waits until the current Step or load
            // is done.
            if (s_inStep || s_loading) s_pendingScene = index;
            else
            {
                // As at a frame's end: objects already destroyed go before the next scene loads.
                RunDestroyQueue();
                LoadScene(index);
            }
        }

        static void LoadScene(int index)
        {
            s_pendingScene = -1;
            s_loading = true;
            try
            {
                foreach (var go in s_objects.ToArray())
                    if (!go.m_destroyed && go.transform.m_parent == null && !go.m_assetRoot && !go.m_dontDestroy) DestroyNow(go);
                var (name, build) = SceneManager.s_registry[index];
                SceneManager.s_active = new Scene(SceneManager.NextHandle(), name, index);
                building = true;
                try { build?.Invoke(); }
                catch (Exception e) { Debug.LogException(e); }
                finally { building = false; }
                foreach (var go in s_objects.ToArray()) go.m_deferred = false;
                foreach (var go in s_objects.ToArray())
                    if (!go.m_destroyed && go.transform.m_parent == null) Activate(go);
            }
            finally { s_loading = false; }
            SceneManager.RaiseLoaded(SceneManager.s_active);
            if (s_pendingScene >= 0 && !s_inStep) LoadScene(s_pendingScene);
        }

        // ---- reset ----

        internal static void Reset()
        {
            s_inStep = false;
            // A second pass takes the objects that OnDestroy messages made (e.g. a service's runner).
            for (int pass = 0; pass < 2; pass++)
                foreach (var go in s_objects.ToArray()) if (go.transform.m_parent == null) DestroyNow(go);
            foreach (var so in s_scriptables.ToArray()) DestroyNow(so);
            EngineHost.RaiseResetting();
            s_objects.Clear();
            s_loop.Clear();
            s_pendingStart.Clear();
            s_destroyQueue.Clear();
            s_scriptables.Clear();
            Coroutines.s_all.Clear();
            Invoker.Clear();
            s_time = s_unscaledTime = s_fixedTime = s_realtime = 0;
            s_deltaTime = s_unscaledDeltaTime = 0f;
            s_timeScale = 1f;
            s_fixedDeltaTime = 0.02f;
            s_frame = s_endOfFrames = 0;
            s_pendingScene = -1;
            building = s_loading = false;
            SceneManager.Reset();
            Resources.Reset();
            PlayerPrefs.Reset();
        }
    }
}
