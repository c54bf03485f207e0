// Stands in for Unity's object model: Object, GameObject, Component, Behaviour, MonoBehaviour, Transform,
// ScriptableObject, SerializeField and WaitForSeconds (finds are lenient, since the scenes are not written).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName;

        public virtual string name { get => objectName; set => objectName = value; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull == bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();

        public static Object Instantiate(Object original) => Engine.Clone(original);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            var g = (GameObject)Engine.Clone(original);
            g.transform.position = position;
            g.transform.rotation = rotation;
            return g;
        }
        public static void Destroy(Object obj, float t = 0f) => Engine.QueueDestroy(obj, t);
        public static void DontDestroyOnLoad(Object target)
        {
            var t = (target as GameObject)?.transform ?? ((Component)target).transform;
            while (t.parent != null) t = t.parent;
            t.gameObject.keep = true;
        }
        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (var g in Engine.objects)
                if (g.activeInHierarchy)
                    foreach (var c in g.components)
                        if (c is T found) return found;
            return null;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly bool asset;
        internal bool keep;
        bool active = true;

        public GameObject(string name) : this(name, false) { }
        internal GameObject(string name, bool asset)
        {
            this.name = name;
            this.asset = asset;
            transform = (Transform)Attach(new Transform());
            if (!asset) Engine.objects.Add(this);
        }

        public Transform transform { get; }
        public int layer { get; set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            active = value;
            if (value) Engine.AwakeTree(this);
        }
        internal void SetActiveRaw(bool value) => active = value;

        internal Component Attach(Component c)
        {
            c.owner = this;
            components.Add(c);
            if (c is MonoBehaviour b) Engine.behaviours.Add(b);
            if (c is Animator a) Engine.animators.Add(a);
            return c;
        }

        public Component AddComponent(Type componentType)
        {
            var c = Attach((Component)Activator.CreateInstance(componentType, true));
            if (c is MonoBehaviour b && !asset && activeInHierarchy) { b.awoken = true; b.Send("Awake"); }
            return c;
        }
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        // Lenient: a missing component of a concrete type is added.
        internal Component Get(Type type)
        {
            foreach (var c in components)
                if (type.IsInstanceOfType(c)) return c;
            return typeof(Component).IsAssignableFrom(type) && !type.IsAbstract ? AddComponent(type) : null;
        }
        /// <summary>
        /// Unity's GetComponent returns null when no such component exists. This one goes through
        /// Get, which adds the missing component instead.
        /// </summary>
        public T GetComponent<T>() => (T)(object)Get(typeof(T));
        public Component GetComponent(string type)
        {
            foreach (var c in components)
                if (c.GetType().Name == type) return c;
            var t = FindType(type);
            return t == null ? null : Get(t);
        }
        public T[] GetComponents<T>()
        {
            var found = new List<T>();
            foreach (var c in components)
                if (c is T t) found.Add(t);
            return found.ToArray();
        }
        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>();
            Collect(found);
            return found.ToArray();
        }
        void Collect<T>(List<T> found)
        {
            if (!activeInHierarchy) return;
            found.AddRange(GetComponents<T>());
            foreach (var t in transform.children) t.gameObject.Collect(found);
        }

        /// <summary>
        /// Unity logs an error when no component has the method, because RequireReceiver is its
        /// default. This stub ignores a missing receiver silently.
        /// </summary>
        public void SendMessage(string methodName) => Send(methodName, Array.Empty<object>());
        public void SendMessage(string methodName, object value) => Send(methodName, new[] { value });
        void Send(string methodName, object[] args)
        {
            if (!activeInHierarchy) return;
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour b && !b.destroyed) b.Send(methodName, args);
        }

        // Lenient: returns the object of that name (active ones first), or makes an empty one.
        public static GameObject Find(string name)
        {
            // Unity's GameObject.Find skips inactive objects and returns null when nothing
            // matches.
            GameObject hidden = null;
            foreach (var g in Engine.objects)
                if (g.name == name)
                {
                    if (g.activeInHierarchy) return g;
                    hidden ??= g;
                }
            return hidden ?? new GameObject(name);
        }

        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static Type FindType(string name)
        {
            if (types.TryGetValue(name, out var found)) return found;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                foreach (var t in asm.GetTypes())
                    if (t.Name == name && typeof(Component).IsAssignableFrom(t)) found = t;
            return types[name] = found;
        }
    }

    public class Component : Object
    {
        internal GameObject owner;
        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public override string name { get => owner.name; set => owner.name = value; }
        public T GetComponent<T>() => owner.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        internal bool Runs => !destroyed && enabled && !owner.asset && owner.activeInHierarchy;

        internal void Send(string method, params object[] args)
        {
            var m = Engine.Method(GetType(), method, args.Length);
            if (m != null) Engine.Guard(() => m.Invoke(this, m.GetParameters().Length == 0 ? null : args));
        }

        public void StartCoroutine(IEnumerator routine) => Engine.StartRoutine(this, routine);
        public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time);
        public void CancelInvoke(string methodName) => Engine.CancelInvoke(this, methodName);
        public static void print(object message) => Debug.Log(message);
    }

    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);
        public Quaternion rotation { get; set; } = Quaternion.identity;

        Vector3 lossyScale => parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale);
        public Vector3 position
        {
            get => parentTransform == null ? localPosition : parentTransform.position + Vector3.Scale(parentTransform.lossyScale, localPosition);
            set => localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value, localPosition);
        }
        public Vector3 InverseTransformPoint(Vector3 position) => InverseTransformPoint(position, position);
        Vector3 InverseTransformPoint(Vector3 p, Vector3 fallback) => Vector3.Divide(p - position, lossyScale, fallback);

        // Setting the parent keeps the world position and scale, as Unity does.
        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 pos = position, scale = lossyScale;
                Adopt(value);
                position = pos;
                if (parentTransform != null) localScale = Vector3.Divide(scale, parentTransform.lossyScale, localScale);
                Engine.AwakeTree(gameObject);
            }
        }
        internal void Adopt(Transform p)
        {
            parentTransform?.children.Remove(this);
            parentTransform = p;
            p?.children.Add(this);
        }

        public void Rotate(Vector3 axis, float angle) => rotation = rotation * Quaternion.AngleAxis(angle, axis);

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        // Lenient: a missing child is made, empty and active.
        public Transform Find(string name)
        {
            // Unity's Transform.Find also follows paths such as "a/b" and returns null for a
            // missing child. Here the whole name is matched against direct children only, so a
            // path makes one new child with that name.
            foreach (var c in children)
                if (c.name == name) return c;
            var g = new GameObject(name, gameObject.asset);
            g.transform.Adopt(this);
            return g.transform;
        }
        public Transform FindChild(string name) => Find(name);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => Activator.CreateInstance<T>();
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }
}
