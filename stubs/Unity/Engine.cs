// Stands in for the Unity engine's player loop (frame step, lifecycle calls, coroutines, Invoke, destroys,
// scene loading). The Engine class itself is not Unity API: it is the host-control hook for the player and tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 30f;
        public static List<string> Errors = new List<string>();

        class Routine { public MonoBehaviour owner; public IEnumerator it; public int frame; public double until; }
        class Call { public MonoBehaviour owner; public string method; public int frame; public double due; }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Animator> animators = new List<Animator>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<Call> invokes = new List<Call>();
        static readonly List<(Object obj, double due)> destroys = new List<(Object, double)>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        internal static string pendingScene;
        static int frame;

        public static void Step()
        {
            frame++;
            Input.BeginFrame();
            Time.Advance();
            behaviours.RemoveAll(b => b.destroyed);
            var now = behaviours.ToArray();
            foreach (var b in now)
                if (b.Runs && !b.started) { b.started = true; b.Send("Start"); }
            foreach (var b in now)
                if (b.Runs && b.started) b.Send("Update");
            foreach (var r in routines.ToArray())
            {
                if (r.owner.destroyed || !r.owner.gameObject.activeInHierarchy) routines.Remove(r);
                else if (frame >= r.frame && Time.now >= r.until - 1e-5 && !Advance(r)) routines.Remove(r);
            }
            foreach (var c in invokes.ToArray())
                if (frame > c.frame && Time.now >= c.due - 1e-5)
                {
                    invokes.Remove(c);
                    if (!c.owner.destroyed) c.owner.Send(c.method);
                }
            animators.RemoveAll(a => a.destroyed);
            foreach (var a in animators.ToArray())
                if (a.enabled && !a.gameObject.asset && a.gameObject.activeInHierarchy) a.Tick(Time.deltaTime);
            DueDestroys();
            if (pendingScene != null)
            {
                string name = pendingScene;
                pendingScene = null;
                foreach (var g in objects.ToArray())
                    if (g.transform.parent == null && !g.keep) DestroyNow(g);
                SceneManager.Loaded(name);
                DueDestroys();
            }
            Input.EndFrame();
        }

        public static void RunSeconds(float seconds)
        {
            for (int i = (int)Math.Round(seconds / FrameTime); i > 0; i--) Step();
        }

        public static List<GameObject> AllObjects() => new List<GameObject>(objects);

        public static void Reset()
        {
            foreach (var g in objects.ToArray()) DestroyNow(g);
            behaviours.Clear(); animators.Clear(); routines.Clear(); invokes.Clear(); destroys.Clear();
            pendingScene = null;
            frame = 0;
            Errors.Clear();
            Time.Reset();
            Input.Reset();
            SceneManager.Reset();
            Screen.width = 640;
            Screen.height = 1136;
            Animator.Reset();
            Application.Reset();
            PlayerPrefs.Reset();
            Resources.Reset();
        }

        internal static void Guard(Action action)
        {
            try { action(); }
            catch (Exception e) { Report(e); }
        }

        static void Report(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            string at = "";
            foreach (var f in new StackTrace(e).GetFrames())
            {
                var type = f.GetMethod()?.DeclaringType;
                if (type == null) continue;
                string asm = type.Assembly.GetName().Name;
                if (type.Assembly == typeof(Engine).Assembly || asm.StartsWith("System") || asm.StartsWith("Newtonsoft")) continue;
                at = " (at " + type.FullName + "." + f.GetMethod().Name + ")";
                break;
            }
            string line = e.GetType().Name + ": " + e.Message + at;
            Errors.Add(line);
            Console.Error.WriteLine("Exception: " + line);
        }

        // The method a message of that name reaches, private ones and those of base classes included.
        internal static MethodInfo Method(Type type, string name, int argc)
        {
            if (methods.TryGetValue((type, name, argc), out var found)) return found;
            for (var t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length <= argc && (found == null || m.GetParameters().Length == argc)) found = m;
            return methods[(type, name, argc)] = found;
        }

        internal static void AwakeTree(GameObject g)
        {
            if (g.asset || !g.activeInHierarchy) return;
            foreach (var c in g.components.ToArray())
                if (c is MonoBehaviour b && !b.awoken && !b.destroyed) { b.awoken = true; b.Send("Awake"); }
            foreach (var t in g.transform.children.ToArray()) AwakeTree(t.gameObject);
        }

        internal static void StartRoutine(MonoBehaviour owner, IEnumerator it)
        {
            var r = new Routine { owner = owner, it = it };
            if (Advance(r)) routines.Add(r);
        }

        static bool Advance(Routine r)
        {
            bool more = false;
            Guard(() => more = r.it.MoveNext());
            if (!more) return false;
            r.frame = frame + 1;
            // Yielding a nested IEnumerator or Coroutine resumes this routine on the next frame
            // without waiting for the inner one, unlike Unity, which waits until that coroutine
            // finishes.
            r.until = r.it.Current is WaitForSeconds w ? Time.now + w.seconds : 0;
            return true;
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay) =>
            invokes.Add(new Call { owner = owner, method = method, frame = frame, due = Time.now + delay });

        internal static void CancelInvoke(MonoBehaviour owner, string method) =>
            invokes.RemoveAll(c => c.owner == owner && c.method == method);

        internal static void QueueDestroy(Object obj, float delay) => destroys.Add((obj, Time.now + delay));

        static void DueDestroys()
        {
            foreach (var d in destroys.ToArray())
                if (Time.now >= d.due - 1e-5) { destroys.Remove(d); DestroyNow(d.obj); }
        }

        /// <summary>
        /// Destroyed behaviours get no OnDisable or OnDestroy message here, unlike Unity, which
        /// sends both.
        /// </summary>
        static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            if (obj is GameObject g)
            {
                foreach (var t in g.transform.children.ToArray()) DestroyNow(t.gameObject);
                g.transform.parent?.children.Remove(g.transform);
                foreach (var c in g.components) c.destroyed = true;
                objects.Remove(g);
            }
            else if (obj is Transform) return;
            else if (obj is Component c) c.gameObject.components.Remove(c);
            obj.destroyed = true;
        }

        internal static Object Clone(Object original)
        {
            // Only a GameObject can be cloned: instantiating a component throws an
            // InvalidCastException here, whereas Unity copies the component's whole object and
            // returns the copied component.
            var src = (GameObject)original;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var root = CloneTree(src, map);
            root.name = src.name + "(Clone)";
            root.transform.localPosition = src.transform.position;
            root.transform.rotation = src.transform.rotation;
            foreach (var pair in map)
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
            AwakeTree(root);
            return root;
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var g = new GameObject(src.name) { layer = src.layer };
            g.SetActiveRaw(src.activeSelf);
            map[src] = g;
            map[src.transform] = g.transform;
            g.transform.localPosition = src.transform.localPosition;
            g.transform.localScale = src.transform.localScale;
            g.transform.rotation = src.transform.rotation;
            foreach (var c in src.components)
                if (!(c is Transform)) map[c] = g.Attach((Component)Activator.CreateInstance(c.GetType(), true));
            foreach (var t in src.transform.children)
                CloneTree(t.gameObject, map).transform.Adopt(g.transform);
            return g;
        }

        // Shallow memberwise copy; references into the copied hierarchy point at the copies, and lists and
        // arrays get their own container.
        static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            if (from is Behaviour b) ((Behaviour)to).enabled = b.enabled;
            // Every instance field is copied, including private and unserialized ones, and other
            // reference objects such as dictionaries or plain class instances end up shared with
            // the original, whereas Unity copies only serialized fields and gives serializable
            // class instances their own copies.
            for (var t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    f.SetValue(to, Remap(f.GetValue(from), map));
        }

        static object Remap(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            if (map.TryGetValue(v, out var copy)) return copy;
            if (v is Array a && a.Rank == 1)
            {
                var n = (Array)a.Clone();
                for (int i = 0; i < n.Length; i++) n.SetValue(Remap(n.GetValue(i), map), i);
                return n;
            }
            if (v is IList list && v.GetType().IsGenericType)
            {
                var n = (IList)Activator.CreateInstance(v.GetType());
                foreach (var e in list) n.Add(Remap(e, map));
                return n;
            }
            return v;
        }
    }
}
