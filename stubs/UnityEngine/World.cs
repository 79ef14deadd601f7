// Stand-in for the Unity engine's player loop: a simulated clock of fixed 1/30 s frames, scene
// loading through builders that the start registers, activation callbacks, coroutines, invokes,
// 2D triggers and cloning. Not Unity's code: only the rules the game's scripts rely on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class World
    {
        /// <summary>
        /// Every frame advances the clock by exactly this step, whereas Unity's deltaTime varies
        /// with the real frame time.
        /// </summary>
        public const float frameTime = 1f / 30;
        internal static List<GameObject> objects = new List<GameObject>();
        internal static int frame;
        internal static double time;
        static int building;
        static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static List<string> sceneOrder = new List<string>();
        static string pendingLevel;
        static bool quitRequested;
        static HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)>();
        static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Set once Application.Quit has ended the run.</summary>
        public static bool quit { get; private set; }

        /// <summary>The live objects in creation order.</summary>
        public static IEnumerable<GameObject> Objects { get { return objects.Where(o => !o.destroyed); } }

        public static void RegisterScene(string name, Action build)
        {
            scenes[name] = build;
            sceneOrder.Add(name);
        }

        /// <summary>
        /// Destroys the scene's objects but those kept with DontDestroyOnLoad, builds the scene with
        /// its callbacks held back until every field is set, then sends OnLevelWasLoaded to the
        /// active objects.
        /// </summary>
        public static void LoadLevel(string name)
        {
            foreach (var root in objects.Where(o => o.transform.parentT == null && !o.keep).ToArray())
            {
                Destroy(root);
            }
            objects.RemoveAll(o => o.destroyed);
            int first = objects.Count;
            building++;
            scenes[name]();
            building--;
            foreach (var o in objects.Skip(first).ToArray()) { RefreshOne(o); }
            foreach (var b in Behaviours(objects.Where(o => o.activeInHierarchy).ToArray()))
            {
                Call(b, "OnLevelWasLoaded", sceneOrder.IndexOf(name));
            }
        }

        internal static void RequestLevel(string name) { pendingLevel = name; }
        internal static void RequestQuit() { quitRequested = true; }

        static void Destroy(GameObject go)
        {
            foreach (var child in go.transform.children.ToArray()) { Destroy(child.gameObject); }
            foreach (var b in go.components.OfType<MonoBehaviour>())
            {
                // Destroying here sends OnDisable but never OnDestroy, which Unity sends to each
                // destroyed behaviour that was awoken.
                if (b.isOn) { b.isOn = false; Call(b, "OnDisable"); }
                b.StopAllCoroutines();
                b.invokes.Clear();
            }
            go.destroyed = true;
            foreach (var c in go.components) { c.destroyed = true; }
        }

        static IEnumerable<MonoBehaviour> Behaviours(IEnumerable<GameObject> list)
        {
            return list.Where(o => !o.destroyed).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToArray();
        }

        /// <summary>
        /// Runs one frame: Start, Update, coroutines, invokes, LateUpdate, bodies and triggers, OnGUI.
        /// </summary>
        public static void Step()
        {
            frame++;
            time = frame * (double)frameTime;
            var running = Behaviours(objects.ToArray()).Where(b => b.isOn).ToArray();
            foreach (var b in running.Where(b => b.isOn && !b.started))
            {
                b.started = true;
                if (Invoke(b, "Start", null) is IEnumerator routine) { b.StartCoroutine(routine); }
            }
            foreach (var b in running.Where(b => b.isOn && b.started)) { Call(b, "Update"); }
            foreach (var b in Behaviours(objects.ToArray()).Where(b => b.gameObject.activeInHierarchy))
            {
                foreach (var co in b.coroutines.ToArray())
                {
                    if (!co.done && co.lastFrame < frame && time + 1e-4 >= co.resumeAt) { Step(b, co); }
                }
            }
            foreach (var b in Behaviours(objects.ToArray()).Where(b => b.gameObject.activeInHierarchy))
            {
                foreach (var inv in b.invokes.Where(i => time + 1e-4 >= i.Value).ToArray())
                {
                    if (b.invokes.Remove(inv)) { Call(b, inv.Key); }
                }
            }
            foreach (var b in running.Where(b => b.isOn && b.started)) { Call(b, "LateUpdate"); }
            // Physics and trigger callbacks run after LateUpdate here, while Unity runs them in
            // its fixed-update phase before Update.
            Physics2D.Simulate();
            Triggers();
            GUI.Begin();
            foreach (var b in Behaviours(objects.ToArray()).Where(b => b.isOn))
            {
                GUI.Reset();
                Call(b, "OnGUI");
            }
            Input.EndFrame();
            if (quitRequested)
            {
                foreach (var b in Behaviours(objects.ToArray())) { Call(b, "OnApplicationQuit"); }
                quit = true;
            }
            if (pendingLevel != null)
            {
                string level = pendingLevel;
                pendingLevel = null;
                LoadLevel(level);
            }
        }

        internal static void Step(MonoBehaviour b, Coroutine co)
        {
            co.lastFrame = frame;
            bool more;
            try { more = co.routine.MoveNext(); }
            catch (Exception e) { Report(e); more = false; }
            if (!more || co.done)
            {
                co.done = true;
                b.coroutines.Remove(co);
                return;
            }
            var wait = co.routine.Current as WaitForSeconds;
            // Any yielded value other than WaitForSeconds resumes on the next frame, and that
            // includes a Coroutine. Yielding a started coroutine therefore does not wait for it to
            // finish, as it does in Unity.
            co.resumeAt = wait == null ? 0 : time + wait.seconds;
        }

        /// <summary>
        /// A new contact between two enabled circle colliders on active objects sends
        /// OnTriggerEnter2D to both, unless their layers ignore each other.
        /// </summary>
        static void Triggers()
        {
            // Only circle colliders are tested, and no isTrigger flag or Rigidbody2D is checked.
            // Only an enter message is sent. Unity needs a rigidbody on one side and also sends
            // OnTriggerStay2D and OnTriggerExit2D.
            var colliders = objects.Where(o => o.activeInHierarchy)
                .SelectMany(o => o.components.OfType<CircleCollider2D>()).Where(c => c.enabled).ToArray();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Length; i++)
            {
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    var a = colliders[i];
                    var b = colliders[j];
                    if (Physics2D.Ignores(a.gameObject.layer, b.gameObject.layer)) { continue; }
                    Vector3 d = a.transform.position - b.transform.position;
                    float r = a.radius + b.radius;
                    if (d.x * d.x + d.y * d.y < r * r) { now.Add((a, b)); }
                }
            }
            foreach (var pair in now.Where(p => !contacts.Contains(p)).ToArray())
            {
                foreach (var b in pair.Item1.gameObject.components.OfType<MonoBehaviour>().ToArray()) { Call(b, "OnTriggerEnter2D", pair.Item2); }
                foreach (var b in pair.Item2.gameObject.components.OfType<MonoBehaviour>().ToArray()) { Call(b, "OnTriggerEnter2D", pair.Item1); }
            }
            contacts = now;
        }

        internal static MethodInfo FindMethod(Type type, string name)
        {
            MethodInfo m;
            if (!methods.TryGetValue((type, name), out m))
            {
                for (var t = type; t != null && m == null; t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
                }
                methods[(type, name)] = m;
            }
            return m;
        }

        /// <summary>Calls a script's method by name, printing what it throws; false when it has none.</summary>
        internal static bool Call(MonoBehaviour b, string name, object arg = null)
        {
            if (FindMethod(b.GetType(), name) == null) { return false; }
            Invoke(b, name, arg);
            return true;
        }

        static object Invoke(MonoBehaviour b, string name, object arg)
        {
            var m = FindMethod(b.GetType(), name);
            if (m == null) { return null; }
            try { return m.Invoke(b, m.GetParameters().Length == 1 ? new[] { arg } : null); }
            catch (TargetInvocationException e) { Report(e.InnerException); }
            return null;
        }

        static void Report(Exception e) { Debug.Log(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace); }

        /// <summary>Awake on first activation, OnEnable and OnDisable on each change, for the whole subtree.</summary>
        internal static void Refresh(GameObject go)
        {
            RefreshOne(go);
            foreach (var child in go.transform.children.ToArray()) { Refresh(child.gameObject); }
        }

        static void RefreshOne(GameObject go)
        {
            foreach (var b in go.components.OfType<MonoBehaviour>().ToArray()) { RefreshBehaviour(b); }
        }

        internal static void RefreshBehaviour(MonoBehaviour b)
        {
            if (building > 0 || b.destroyed) { return; }
            bool active = b.gameObject.activeInHierarchy;
            if (active && !b.awoken)
            {
                b.awoken = true;
                Call(b, "Awake");
                active = b.gameObject.activeInHierarchy;
            }
            bool on = active && b.enabledFlag && b.awoken;
            if (on != b.isOn)
            {
                b.isOn = on;
                Call(b, on ? "OnEnable" : "OnDisable");
            }
            if (!active) { b.StopAllCoroutines(); }
        }

        /// <summary>
        /// Clones an object and its children as a prefab instance: public and [SerializeField] fields
        /// are copied, references into the original point at the clone's parts.
        /// </summary>
        internal static Object Clone(Object original)
        {
            var source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            building++;
            var clone = CloneTree(source, map);
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)).ToArray())
            {
                CopyFields(pair.Key, pair.Value, map);
            }
            building--;
            clone.name = source.name + "(Clone)";
            clone.transform.localPosition = source.transform.position;
            clone.transform.localRotation = source.transform.rotation;
            Refresh(clone);
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { layer = source.layer, activeSelfFlag = source.activeSelfFlag };
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            go.transform.localScale = source.transform.localScale;
            foreach (var c in source.components.Where(c => !(c is Transform)))
            {
                map[c] = go.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            }
            foreach (var child in source.transform.children)
            {
                CloneTree(child.gameObject, map).transform.SetParent(go.transform);
            }
            return go;
        }

        static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
        {
            bool engine = from.GetType().Assembly == typeof(World).Assembly;
            for (var t = from.GetType(); t != typeof(Component) && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Public fields marked NonSerialized are copied too. A List or other
                    // reference-type value is shared with the original, where Unity's
                    // serialization would give the clone its own copy.
                    if (engine || f.IsPublic || f.IsDefined(typeof(SerializeField)))
                    {
                        f.SetValue(to, Remap(f.GetValue(from), map));
                    }
                }
            }
            if (from is Behaviour behaviour) { ((Behaviour)to).enabledFlag = behaviour.enabledFlag; }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            Object mapped;
            if (value is Object o && map.TryGetValue(o, out mapped)) { return mapped; }
            if (value is Array array && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
            {
                var copy = (Array)array.Clone();
                for (int i = 0; i < copy.Length; i++) { copy.SetValue(Remap(copy.GetValue(i), map), i); }
                return copy;
            }
            return value;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }
}
