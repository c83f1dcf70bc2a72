// Stand-in for Unity's player loop (not Unity's code): the scene's root objects, the lifecycle messages
// (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy), coroutines, Instantiate and Destroy.
// The host (player/) and the tests call Engine.RunFrame() once a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, float at)> toDestroy = new List<(Object, float)>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static readonly FrameContext context = new FrameContext();
        public static bool quitRequested;

        /// <summary>
        /// Runs posted continuations, Start, Update, coroutines, LateUpdate, end-of-frame
        /// coroutines and due destroys, in that order; unlike Unity, no FixedUpdate or physics step
        /// runs.
        /// </summary>
        public static void RunFrame(float deltaTime = 1f / 30)
        {
            SynchronizationContext.SetSynchronizationContext(context);
            Time.Advance(deltaTime);
            context.RunPending();
            foreach (MonoBehaviour b in behaviours.ToList())
                if (!b.started && b.isActiveAndEnabled && !b.destroyed)
                {
                    b.started = true;
                    Call(b, "Start");
                }
            foreach (MonoBehaviour b in behaviours.ToList())
                if (b.started && b.isActiveAndEnabled && !b.destroyed) Call(b, "Update");
            foreach (Coroutine c in coroutines.ToList()) Step(c, false);
            foreach (MonoBehaviour b in behaviours.ToList())
                if (b.started && b.isActiveAndEnabled && !b.destroyed) Call(b, "LateUpdate");
            foreach (Coroutine c in coroutines.ToList()) if (c.waiting is WaitForEndOfFrame) Step(c, true);
            coroutines.RemoveAll(c => c.done || c.stopped);
            foreach (var d in toDestroy.ToList())
                if (d.at <= Time.time) { toDestroy.Remove(d); DestroyNow(d.obj); }
            Input.EndFrame();
            Screen.EndFrame();
        }

        // Builds the scene from a scene view (the host's part in Unity's scene file), then wakes its objects.
        public static void LoadScene(string file)
        {
            List<GameObject> loaded = Prefab.Load(file, true);
            foreach (GameObject g in loaded) { SetAsset(g, false); roots.Add(g); }
            foreach (GameObject g in loaded)
                foreach (Transform t in g.transform.SelfAndDescendants().ToList())
                    if (t.gameObject.activeInHierarchy)
                        foreach (MonoBehaviour b in t.gameObject.components.OfType<MonoBehaviour>().ToList()) Wake(b);
        }

        internal static IEnumerable<GameObject> AllSceneObjects() =>
            roots.ToList().SelectMany(r => r.transform.SelfAndDescendants()).Select(t => t.gameObject).Where(g => !g.destroyed);

        internal static MethodInfo FindMethod(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return methods[(type, name)] = m;
        }

        static void Call(MonoBehaviour b, string message)
        {
            MethodInfo m = FindMethod(b.GetType(), message);
            if (m == null) return;
            try
            {
                object r = m.Invoke(b, null);
                if (r is IEnumerator e) StartCoroutine(b, e);
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
        }

        // --- lifecycle ---
        internal static void ComponentAdded(Component c)
        {
            if (c is MonoBehaviour b && c.go.inScene && c.go.activeInHierarchy) Wake(b);
        }

        static void Wake(MonoBehaviour b)
        {
            if (SynchronizationContext.Current == null) SynchronizationContext.SetSynchronizationContext(context);
            if (!b.awoken)
            {
                b.awoken = true;
                behaviours.Add(b);
                Call(b, "Awake");
            }
            if (b.isEnabled && !b.onEnabled && b.go.activeInHierarchy && !b.destroyed)
            {
                b.onEnabled = true;
                Call(b, "OnEnable");
            }
        }

        static void Sleep(MonoBehaviour b)
        {
            if (!b.onEnabled) return;
            b.onEnabled = false;
            // Disabling a component stops its coroutines here, unlike Unity, where coroutines keep
            // running when the component is disabled and stop only when its GameObject is
            // deactivated or destroyed.
            StopCoroutines(b, null);
            Call(b, "OnDisable");
        }

        internal static void EnabledChanged(MonoBehaviour b)
        {
            if (!b.go.inScene || !b.go.activeInHierarchy) return;
            if (b.isEnabled) Wake(b); else Sleep(b);
        }

        internal static void HierarchyActiveChanged(GameObject g, bool nowActive)
        {
            if (!g.inScene) return;
            foreach (Transform t in g.transform.SelfAndDescendants().ToList())
                foreach (MonoBehaviour b in t.gameObject.components.OfType<MonoBehaviour>().ToList())
                    if (nowActive && t.gameObject.activeInHierarchy) Wake(b);
                    else if (!nowActive) Sleep(b);
        }

        internal static void SetAsset(GameObject g, bool asset)
        {
            foreach (Transform t in g.transform.SelfAndDescendants()) t.gameObject.isAsset = asset;
        }

        // --- destroy ---
        internal static void QueueDestroy(Object obj, float t) { toDestroy.Add((obj, Time.time + t)); }

        /// <summary>
        /// A Transform given here destroys its whole GameObject, unlike Unity, which refuses to
        /// destroy a Transform and logs an error.
        /// </summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject g)
            {
                foreach (Transform t in g.transform.SelfAndDescendants().Reverse().ToList())
                    foreach (Component c in t.gameObject.components.ToList()) DestroyComponent(c);
                foreach (Transform t in g.transform.SelfAndDescendants().ToList()) t.gameObject.destroyed = true;
                if (g.transform.parentT != null) g.transform.parentT.children.Remove(g.transform);
                roots.Remove(g);
            }
            else if (obj is Transform tr) DestroyNow(tr.gameObject);
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.go.components.Remove(c);
            }
            else obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour b)
            {
                Sleep(b);
                if (b.awoken) Call(b, "OnDestroy");
                behaviours.Remove(b);
            }
            c.destroyed = true;
        }

        // --- coroutines ---
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            if (routine == null) { c.done = true; return c; }
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c, true);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine c in coroutines)
                if (c.owner == owner && (routine == null || c.stack.Contains(routine))) c.stopped = true;
        }

        static bool Waiting(Coroutine c)
        {
            switch (c.waiting)
            {
                case WaitForSeconds w: return Time.time < w.seconds;
                case Coroutine other: return !other.done && !other.stopped;
                case AsyncOperation op: return !op.isDone;
                case CustomYieldInstruction y: return y.keepWaiting;
                default: return false;
            }
        }

        static void Step(Coroutine c, bool now)
        {
            if (c.done || c.stopped) return;
            if (c.owner.destroyed || !c.owner.go.activeInHierarchy) { c.stopped = true; return; }
            if (!now && (c.waiting is WaitForEndOfFrame || Waiting(c))) return;
            while (c.stack.Count > 0)
            {
                IEnumerator e = c.stack.Peek();
                bool more;
                try { more = e.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); c.done = true; return; }
                if (!more) { c.stack.Pop(); continue; }
                object y = e.Current;
                if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { c.stack.Push(nested); continue; }
                if (y is WaitForSeconds w) y = new WaitForSeconds(Time.time + w.seconds);
                c.waiting = y;
                return;
            }
            c.done = true;
        }

        // --- Instantiate ---
        internal static Object Clone(Object original, Transform parent, Vector3? position, bool worldSpace)
        {
            GameObject source = original is Component oc ? oc.gameObject : original as GameObject;
            if (source == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CopyTree(source, map);
            foreach (var pair in map.ToList())
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, pair.Value, map, 0);
            copy.name = source.name + "(Clone)";
            if (parent != null) copy.transform.SetParent(parent, worldSpace);
            if (position.HasValue) copy.transform.position = position.Value;
            if (!copy.isAsset)
            {
                roots.Remove(copy);
                if (parent == null) roots.Add(copy);
                foreach (Transform t in copy.transform.SelfAndDescendants().ToList())
                    if (t.gameObject.activeInHierarchy)
                        foreach (MonoBehaviour b in t.gameObject.components.OfType<MonoBehaviour>().ToList()) Wake(b);
            }
            return original is Component ? (Object)map[original] : copy;
        }

        static GameObject CopyTree(GameObject s, Dictionary<object, object> map)
        {
            var g = new GameObject(s.name, true) { tag = s.tag, layer = s.layer };
            g.isAsset = false;
            if (!s.activeSelf) g.SetActive(false);
            ((RectTransform)g.transform).CopyFrom((RectTransform)s.transform);
            map[s] = g;
            map[s.transform] = g.transform;
            foreach (Component c in s.components.Skip(1))
            {
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                if (c is Behaviour sb) ((Behaviour)n).isEnabled = sb.isEnabled;
                g.Attach(n);
                map[c] = n;
            }
            foreach (Transform child in s.transform.children)
            {
                GameObject cg = CopyTree(child.gameObject, map);
                cg.transform.parentT = g.transform;
                g.transform.children.Add(cg.transform);
            }
            return g;
        }

        // As Unity's serializer leaves them: serialized strings, arrays, lists and serializable classes are never null.
        internal static void InitSerialized(object c, int depth = 0)
        {
            for (Type t = c.GetType(); t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!Serialized(f) || f.GetValue(c) != null || !Copyable(f.FieldType, out bool deep) || typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                    Type ft = f.FieldType;
                    if (ft == typeof(string)) f.SetValue(c, "");
                    else if (ft.IsArray) f.SetValue(c, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (deep && depth < 7 && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
                    {
                        object v = Activator.CreateInstance(ft, true);
                        f.SetValue(c, v);
                        if (!(v is IList)) InitSerialized(v, depth + 1);
                    }
                }
        }

        internal static bool Serialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsDefined(typeof(NonSerializedAttribute), false)
            && (f.IsPublic || f.IsDefined(typeof(SerializeField), true));

        static void CopyFields(object from, object to, Dictionary<object, object> map, int depth)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Serialized(f) && Copyable(f.FieldType, out bool _))
                        f.SetValue(to, CloneValue(f.GetValue(from), f.FieldType, map, depth));
        }

        static bool Copyable(Type t, out bool deep)
        {
            deep = false;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) { deep = true; return Copyable(t.GetElementType(), out _); }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) { deep = true; return Copyable(t.GetGenericArguments()[0], out _); }
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract && !typeof(Events.UnityEventBase).IsAssignableFrom(t)) return false;
            // Every struct counts as copyable here, unlike Unity, which serializes a custom struct
            // only when it is marked [Serializable].
            if (t.IsValueType) return true;
            deep = true;
            return t.IsDefined(typeof(SerializableAttribute), false) || typeof(Events.UnityEventBase).IsAssignableFrom(t);
        }

        static object CloneValue(object v, Type declared, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
            Type t = v.GetType();
            if (v is string || t.IsPrimitive || t.IsEnum || !Copyable(t, out bool deep)) return v;
            if (!deep && t.IsValueType) { if (depth < 7) { object boxed = v; CopyStructRefs(boxed, map, depth); return boxed; } return v; }
            if (depth > 7) return null;
            if (v is Array a)
            {
                Array n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(CloneValue(a.GetValue(i), t.GetElementType(), map, depth + 1), i);
                return n;
            }
            if (v is IList list && t.IsGenericType)
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (object item in list) n.Add(CloneValue(item, t.GetGenericArguments()[0], map, depth + 1));
                return n;
            }
            object copy = Activator.CreateInstance(t, true);
            CopyFields(v, copy, map, depth + 1);
            return copy;
        }

        static void CopyStructRefs(object boxed, Dictionary<object, object> map, int depth)
        {
            foreach (FieldInfo f in boxed.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (!f.FieldType.IsPrimitive && Serialized(f))
                    f.SetValue(boxed, CloneValue(f.GetValue(boxed), f.FieldType, map, depth + 1));
        }

        // Runs async continuations on the frame loop's thread, as Unity's main-thread context does.
        sealed class FrameContext : SynchronizationContext
        {
            readonly Queue<(SendOrPostCallback, object)> pending = new Queue<(SendOrPostCallback, object)>();
            public override void Post(SendOrPostCallback d, object state) { lock (pending) pending.Enqueue((d, state)); }
            /// <summary>
            /// Send runs the callback at once on the calling thread, unlike Unity's main-thread
            /// context, which, when called from another thread, queues it for the main thread and
            /// waits.
            /// </summary>
            public override void Send(SendOrPostCallback d, object state) { d(state); }
            internal void RunPending()
            {
                while (true)
                {
                    (SendOrPostCallback d, object s) item;
                    lock (pending) { if (pending.Count == 0) return; item = pending.Dequeue(); }
                    try { item.d(item.s); } catch (Exception ex) { Debug.LogException(ex); }
                }
            }
        }
    }
}
