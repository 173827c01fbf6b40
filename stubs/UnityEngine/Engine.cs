// Stand-in for the Unity engine: the player loop that Unity runs and no script sees. The host calls
// Step (one frame of 1/30 s of game time) or Run (seconds of game time), and Reset for a fresh world.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// Every frame advances game time by exactly this step, so game time depends only on the
        /// frame count; Unity measures the real time between frames.
        /// </summary>
        public const float frameTime = 1f / 30f;
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<double, Object>> toDestroy = new List<KeyValuePair<double, Object>>();
        internal static readonly List<Action> endOfFrame = new List<Action>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        internal static int frame;
        internal static double now { get { return frame * (double)frameTime; } }
        internal static string sceneToLoad;
        internal static bool frameDrawn;

        /// <summary>Exceptions thrown by scripts: Unity logs them and goes on, and so does this loop.</summary>
        public static readonly List<Exception> exceptions = new List<Exception>();

        internal class Invocation
        {
            public readonly MonoBehaviour target;
            public readonly string method;
            public double time;
            public readonly float repeat;
            public Invocation(MonoBehaviour target, string method, double time, float repeat)
            {
                this.target = target;
                this.method = method;
                this.time = time;
                this.repeat = repeat;
            }
        }

        /// <summary>Destroys everything, kept objects too, and starts game time again.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent == null)
                    DestroyNow(go);
            objects.Clear();
            invokes.Clear();
            coroutines.Clear();
            toDestroy.Clear();
            endOfFrame.Clear();
            exceptions.Clear();
            sceneToLoad = null;
            frame = 0;
            Input.EndFrame();
            PlayerPrefs.Load();
            Application.Reset();
            SceneManager.builders.Clear();
        }

        public static void Run(float seconds)
        {
            for (int i = 0, n = (int)Math.Round(seconds / frameTime); i < n && !Application.hasQuit; i++)
                Step();
        }

        /// <summary>
        /// One frame: the scene asked for loads, then Start, Update, due invokes, coroutines, destruction
        /// and the frame's end; so no frame ends before a new scene's Starts have run.
        /// </summary>
        public static void Step()
        {
            frame++;
            if (sceneToLoad != null)
            {
                string scene = sceneToLoad;
                sceneToLoad = null;
                foreach (GameObject go in objects.ToArray())
                    if (go.transform.parent == null && !go.keep)
                        DestroyNow(go);
                SceneManager.builders[scene]();
            }
            foreach (MonoBehaviour b in Live())
            {
                if (!b.started && b.live)
                {
                    b.started = true;
                    Call(b, "Start");
                }
            }
            foreach (MonoBehaviour b in Live())
                if (b.started && b.live)
                    Call(b, "Update");
            RunInvokes();
            RunCoroutines();
            foreach (KeyValuePair<double, Object> d in toDestroy.ToArray())
            {
                if (d.Key <= now + 1e-6)
                {
                    toDestroy.Remove(d);
                    DestroyNow(d.Value);
                }
            }
            Action[] frameEnd = endOfFrame.ToArray();
            endOfFrame.Clear();
            frameDrawn = true;
            foreach (Action action in frameEnd)
                action();
            frameDrawn = false;
            Input.EndFrame();
        }

        static IEnumerable<MonoBehaviour> Live()
        {
            return objects.ToArray().SelectMany(g => g.components.ToArray()).OfType<MonoBehaviour>().Where(b => b.live && !b.destroyed).ToArray();
        }

        /// <summary>Sends the messages that activation, enabling or a new component call for.</summary>
        internal static void Refresh(GameObject go)
        {
            if (go.destroyed)
                return;
            bool active = go.activeInHierarchy;
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour b) || b.destroyed)
                    continue;
                if (active && !b.awoken)
                {
                    b.awoken = true;
                    Call(b, "Awake");
                }
                bool live = active && b.enabled && !b.destroyed;
                if (live != b.live)
                {
                    b.live = live;
                    Call(b, live ? "OnEnable" : "OnDisable");
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
                Refresh(child.gameObject);
        }

        internal static void Destroy(Object obj, float t)
        {
            toDestroy.Add(new KeyValuePair<double, Object>(now + t, obj));
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
                return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray())
                    DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray())
                    if (!(c is Transform))
                        DestroyNow(c);
                go.transform.Attach(null);
                go.transform.destroyed = true;
                objects.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is Transform)
                {
                    DestroyNow(c.gameObject);
                    return;
                }
                if (c is MonoBehaviour b)
                {
                    if (b.live)
                    {
                        b.live = false;
                        Call(b, "OnDisable");
                    }
                    if (b.awoken)
                        Call(b, "OnDestroy");
                    invokes.RemoveAll(i => i.target == b);
                    coroutines.RemoveAll(r => r.owner == b);
                }
                c.gameObject.components.Remove(c);
            }
            obj.destroyed = true;
        }

        /// <summary>Calls a method by name, private ones too, as Unity sends its messages. Missing: nothing.</summary>
        internal static object Call(MonoBehaviour b, string name, params object[] args)
        {
            string key = b.GetType().FullName + "." + name + "/" + args.Length;
            if (!methods.TryGetValue(key, out MethodInfo m))
            {
                for (Type t = b.GetType(); m == null && t != null; t = t.BaseType)
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args.Length);
                methods[key] = m;
            }
            if (m == null)
                return null;
            try
            {
                return m.Invoke(b, args);
            }
            catch (TargetInvocationException e)
            {
                Report(e.InnerException);
                return null;
            }
        }

        static void Report(Exception e)
        {
            exceptions.Add(e);
            Console.WriteLine(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        static void RunInvokes()
        {
            foreach (Invocation i in invokes.OrderBy(x => x.time).ToArray())
            {
                if (i.time > now + 1e-6 || !invokes.Contains(i))
                    continue;
                if (i.repeat > 0)
                    i.time += i.repeat;
                else
                    invokes.Remove(i);
                if (!i.target.destroyed)
                    Call(i.target, i.method);
            }
        }

        /// <summary>
        /// This starts the routine even on an inactive object, and the next frame then drops it;
        /// Unity refuses to start a coroutine on an inactive object and logs an error.
        /// </summary>
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            Advance(co);
            if (!co.done)
                coroutines.Add(co);
            return co;
        }

        static void RunCoroutines()
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy)
                {
                    coroutines.Remove(co);
                    continue;
                }
                bool waiting = co.resumeAt > now + 1e-6 || co.waitFor is WaitForEndOfFrame
                    || (co.waitFor is CustomYieldInstruction y && y.keepWaiting);
                if (waiting)
                    continue;
                Advance(co);
                if (co.done)
                    coroutines.Remove(co);
            }
        }

        static void Advance(Coroutine co)
        {
            co.waitFor = null;
            while (co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Report(e);
                    more = false;
                }
                if (!more)
                {
                    co.stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is WaitForSeconds w)
                    co.resumeAt = now + w.seconds;
                else if (current is CustomYieldInstruction)
                    co.waitFor = current;
                else if (current is WaitForEndOfFrame)
                {
                    co.waitFor = current;
                    endOfFrame.Add(() =>
                    {
                        if (!coroutines.Contains(co))
                            return;
                        Advance(co);
                        if (co.done)
                            coroutines.Remove(co);
                    });
                }
                else if (current is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                // Anything else, including null or a yielded Coroutine, resumes on the next frame;
                // Unity would wait for a yielded Coroutine to finish.
                return;
            }
            co.done = true;
        }

        /// <summary>Copies a GameObject tree with its components' fields; references inside the tree lead to the copies.</summary>
        internal static GameObject Clone(GameObject original, Transform parent = null)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<Component> sources = new List<Component>();
            GameObject copy = CopyTree(original, map, sources);
            foreach (Component source in sources)
                CopyFields(source, (Component)map[source], map);
            copy.transform.Attach(parent);
            Refresh(copy);
            return copy;
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map, List<Component> sources)
        {
            // The copy keeps the source's name; Unity adds "(Clone)" to the name of the copied
            // root.
            GameObject copy = new GameObject(source.name) { active = source.active };
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localScale = source.transform.localScale;
            copy.transform.localEulerAngles = source.transform.localEulerAngles;
            foreach (Component c in source.components)
            {
                if (c is Transform)
                    continue;
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.gameObject = copy;
                copy.components.Add(cc);
                map[c] = cc;
                sources.Add(c);
            }
            foreach (Transform child in source.transform.children)
                CopyTree(child.gameObject, map, sources).transform.Attach(copy.transform);
            return copy;
        }

        /// <summary>What Unity serializes: public and [SerializeField] fields, and the stand-ins' own state.</summary>
        static void CopyFields(Component source, Component copy, Dictionary<Object, Object> map)
        {
            for (Type t = source.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField)) || t.Assembly == typeof(Object).Assembly)
                        f.SetValue(copy, Remap(f.GetValue(source), map));
                }
            }
            if (source is Behaviour b)
                ((Behaviour)copy).isEnabled = b.isEnabled;
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o)
                return map.TryGetValue(o, out Object m) ? m : o;
            if (value is Array a)
            {
                Array copy = (Array)a.Clone();
                for (int i = 0; i < a.Length; i++)
                    copy.SetValue(Remap(a.GetValue(i), map), i);
                return copy;
            }
            // Only arrays and generic lists are rebuilt, so the copy shares any other collection,
            // including a dictionary, with the original; Unity serializes no dictionaries, so its
            // copy keeps whatever its constructor made.
            if (value is IList list && value.GetType().IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                    copy.Add(Remap(item, map));
                return copy;
            }
            return value;
        }
    }
}
