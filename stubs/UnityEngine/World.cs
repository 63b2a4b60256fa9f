// Stand-in for Unity's player loop and scene (UnityEngine.CoreModule): messages sent by name in Unity's
// order, coroutines, awaited work resumed on the main thread, Instantiate and end-of-frame Destroy. The
// public members are the host's calls: put an authored object into the scene, run one frame, click a GUI
// button, clear the world.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Each Frame starts pending behaviours, sends FixedUpdate, steps physics, calls OnAnimatorMove
    /// for enabled animators, sends Update, resumes due coroutines and posted async work, then
    /// LateUpdate and OnGUI, advances the frame count, and sends OnDestroy to objects destroyed
    /// that frame before dropping them. Handlers are found by reflection and cached per type, name
    /// and argument count.
    /// </summary>
    public static class World
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<MonoBehaviour> unstarted = new List<MonoBehaviour>();
        static readonly List<GameObject> doomed = new List<GameObject>();
        static readonly List<(MonoBehaviour owner, IEnumerator routine, float at, int frame)> routines = new List<(MonoBehaviour, IEnumerator, float, int)>();
        static readonly Dictionary<(Type, string, int), MethodInfo> messages = new Dictionary<(Type, string, int), MethodInfo>();
        internal static readonly HashSet<string> clicks = new HashSet<string>();
        static MainThread mainThread = new MainThread();

        // Puts an authored object and its children into the scene: Awake and OnEnable at once, Start before its first frame.
        public static void Add(GameObject root)
        {
            foreach (var o in root.Tree(false))
            {
                o.inScene = true;
                objects.Add(o);
            }
            if (root.activeInHierarchy)
                Wake(root);
        }

        public static void Click(string text) => clicks.Add(text);

        public static void Frame()
        {
            SynchronizationContext.SetSynchronizationContext(mainThread);
            Start();
            // FixedUpdate and physics run exactly once per frame here; Unity runs them as often as
            // elapsed time needs, possibly zero times.
            Broadcast("FixedUpdate");
            Physics.Simulate();
            foreach (var animator in Object.FindObjectsOfType<Animator>().Where(a => a.enabled))
                Send(animator.gameObject, "OnAnimatorMove");
            Start();
            Broadcast("Update");
            foreach (var r in routines.ToList())
                if (!r.owner || !r.owner.gameObject.activeInHierarchy)
                    routines.Remove(r);
                else if (Time.time >= r.at && Time.frameCount > r.frame)
                {
                    routines.Remove(r);
                    Step(r.owner, r.routine);
                }
            // A frame takes time: work on other threads that waits for the update loop gets to see it and come back.
            Thread.Sleep(1);
            mainThread.Run();
            Broadcast("LateUpdate");
            Broadcast("OnGUI");
            clicks.Clear();
            Time.frameCount++;
            var dying = doomed.SelectMany(o => o.Tree(false)).Distinct().ToList();
            foreach (var b in dying.SelectMany(o => o.components).OfType<MonoBehaviour>().Where(b => b.awoken && b))
                Send(b, "OnDestroy");
            foreach (var o in doomed)
                o.transform.Attach(null);
            dying.ForEach(Forget);
            doomed.Clear();
        }

        public static void Clear()
        {
            objects.ToList().ForEach(Forget);
            unstarted.Clear();
            doomed.Clear();
            routines.Clear();
            clicks.Clear();
            Physics.Clear();
            Resources.Clear();
            mainThread = new MainThread();
        }

        static void Forget(GameObject o)
        {
            o.destroyed = o.transform.destroyed = true;
            o.components.ForEach(c => c.destroyed = true);
            objects.Remove(o);
        }

        internal static IEnumerable<GameObject> Live() => objects.Where(o => o.activeInHierarchy).ToList();

        internal static void Destroy(GameObject o)
        {
            if (o)
                doomed.Add(o);
        }

        internal static void Wake(GameObject root)
        {
            foreach (var o in root.Tree(true).ToList())
                foreach (var c in o.components.ToList())
                    Wake(c);
        }

        internal static void Wake(Component c)
        {
            if (!(c is MonoBehaviour b))
                return;
            if (!b.awoken)
            {
                b.awoken = true;
                Send(b, "Awake");
            }
            if (b.enabled)
                Send(b, "OnEnable");
            if (!b.started && !unstarted.Contains(b))
                unstarted.Add(b);
        }

        // Start for each behaviour that is now enabled and active, including those that Start itself creates.
        static void Start()
        {
            for (var ran = true; ran;)
            {
                ran = false;
                foreach (var b in unstarted.ToList())
                    if (!b)
                        unstarted.Remove(b);
                    else if (b.enabled && b.gameObject.activeInHierarchy)
                    {
                        unstarted.Remove(b);
                        b.started = ran = true;
                        Send(b, "Start");
                    }
            }
        }

        // The most recently enabled behaviour first, as Unity's player calls them.
        static void Broadcast(string message)
        {
            foreach (var b in Object.FindObjectsOfType<MonoBehaviour>().Reverse())
                if (b.started && b.enabled && b.gameObject.activeInHierarchy)
                    Send(b, message);
        }

        internal static void Send(GameObject o, string message, params object[] args)
        {
            foreach (var b in o.components.OfType<MonoBehaviour>().ToList())
                if (b.started && b.enabled)
                    Send(b, message, args);
        }

        // Calls the most derived method of that name, private ones included; an exception is logged.
        static void Send(MonoBehaviour b, string message, params object[] args)
        {
            var key = (b.GetType(), message, args.Length);
            if (!messages.TryGetValue(key, out var method))
            {
                for (var t = key.Item1; method == null && t != null; t = t.BaseType)
                    method = t.GetMethods(Declared).FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                messages[key] = method;
            }
            try
            {
                method?.Invoke(b, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException);
            }
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Step(owner, routine);
            return new Coroutine();
        }

        static void Step(MonoBehaviour owner, IEnumerator routine)
        {
            try
            {
                // Any yielded value but WaitForSeconds, a nested IEnumerator included, only waits
                // for the next frame's Update; Unity would first run a nested routine to its end.
                if (routine.MoveNext())
                    routines.Add((owner, routine, Time.time + (routine.Current is WaitForSeconds w ? w.seconds : 0), Time.frameCount));
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }
        }

        // Instantiate: copies the hierarchy with its public and [SerializeField] fields; references into the
        // copied hierarchy point at the copies, others stay. The copy joins the scene.
        internal static GameObject Copy(GameObject original, Transform parent, Action<Transform> pose)
        {
            var map = new Dictionary<object, object>();
            var copy = Clone(original, map);
            copy.name = original.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component c && !(c is Transform))
                    CopyFields(c, pair.Value, c.GetType(), map);
            copy.transform.Attach(parent);
            pose?.Invoke(copy.transform);
            Add(copy);
            return copy;
        }

        static GameObject Clone(GameObject original, Dictionary<object, object> map)
        {
            var o = new GameObject(original.name) { tag = original.tag, layer = original.layer };
            o.SetActive(original.activeSelf);
            o.transform.localPosition = original.transform.localPosition;
            o.transform.localRotation = original.transform.localRotation;
            map[original] = o;
            map[original.transform] = o.transform;
            foreach (var c in original.components)
            {
                var component = (Component)Activator.CreateInstance(c.GetType(), true);
                component.gameObject = o;
                o.components.Add(component);
                map[c] = component;
            }
            foreach (var child in original.transform.children)
                Clone(child.gameObject, map).transform.Attach(o.transform);
            return o;
        }

        static void CopyFields(object from, object to, Type type, Dictionary<object, object> map)
        {
            for (var t = type; t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(Declared))
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField)))
                        f.SetValue(to, CopyValue(f.GetValue(from), map));
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out var copy) ? copy : o;
                case Array array:
                    var a = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (var i = 0; i < a.Length; i++)
                        a.SetValue(CopyValue(array.GetValue(i), map), i);
                    return a;
                case IList list:
                    var l = (IList)Activator.CreateInstance(list.GetType());
                    foreach (var item in list)
                        l.Add(CopyValue(item, map));
                    return l;
            }
            var type = value?.GetType();
            // A class without [Serializable] is passed by reference, so original and copy share
            // it; Unity skips such fields, leaving the copy's own value.
            if (type == null || !type.IsDefined(typeof(SerializableAttribute), false) || type.IsPrimitive || type.IsEnum ||
                type.FullName.StartsWith("System."))
                return value;
            var clone = RuntimeHelpers.GetUninitializedObject(type);
            CopyFields(value, clone, type, map);
            return clone;
        }

        // Awaited work posted here runs after Update, on the thread that runs the frames.
        sealed class MainThread : SynchronizationContext
        {
            readonly ConcurrentQueue<(SendOrPostCallback, object)> work = new ConcurrentQueue<(SendOrPostCallback, object)>();

            public override void Post(SendOrPostCallback d, object state) => work.Enqueue((d, state));

            public override SynchronizationContext CreateCopy() => this;

            public void Run()
            {
                for (var n = work.Count; n > 0 && work.TryDequeue(out var w); n--)
                    try
                    {
                        w.Item1(w.Item2);
                    }
                    catch (Exception e)
                    {
                        Debug.Log(e);
                    }
            }
        }
    }
}
