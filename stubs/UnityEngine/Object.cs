// Stand-in for the Unity engine (not Unity itself): objects, components, messages and the frame loop.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class Object
    {
        internal bool destroyed;
        public virtual string name { get; set; }

        // A destroyed object compares equal to null, as in the engine.
        public static bool operator ==(Object a, Object b)
        {
            bool anull = a is null || a.destroyed, bnull = b is null || b.destroyed;
            return anull || bnull ? anull && bnull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Clone(original, t => { t.position = position; t.rotation = rotation; });

        /// <summary>Takes effect at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (obj != null && !Engine.destroyQueue.Contains(obj))
            {
                Engine.destroyQueue.Add(obj);
            }
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive = false)
        {
            return Engine.objects.Where(g => includeInactive || g.activeInHierarchy)
                .SelectMany(g => g.components.OfType<T>()).ToArray();
        }

        static Object Clone(Object original, Action<Transform> pose)
        {
            if (original is Material m)
            {
                return new Material(m);
            }
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, null, map);
            foreach (var pair in map)
            {
                if (pair.Key is Component c)
                {
                    CopyFields(c, (Component)pair.Value, map);
                }
            }
            if (pose != null)
            {
                pose(copy.transform);
            }
            if (copy.activeInHierarchy)
            {
                Engine.Propagate(copy, true);
            }
            return map[original];
        }

        static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(parent == null ? source.name + "(Clone)" : source.name, source.transform is RectTransform);
            copy.layer = source.layer;
            copy.activeSelf = source.activeSelf;
            copy.transform.SetParentLocal(parent);
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.components.Skip(1))
            {
                var clone = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(clone);
                map[c] = clone;
            }
            foreach (Transform child in source.transform.children)
            {
                CopyTree(child.gameObject, copy.transform, map);
            }
            return copy;
        }

        // Engine components copy all their state; the game's scripts copy public and
        // [SerializeField] fields, as the engine serializes them.
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsDefined(typeof(NonSerializedAttribute)) && (engine || f.IsPublic || f.IsDefined(typeof(SerializeField))))
                    {
                        f.SetValue(to, Remap(f.GetValue(from), map));
                    }
                }
            }
        }

        /// <summary>
        /// Only Object references found in the clone map and arrays get new values here. A List or
        /// an instance of a nested serializable class is handed to the clone as the same reference,
        /// so the original and the clone share it. Unity's Instantiate instead gives the clone its
        /// own copy of such serialized fields.
        /// </summary>
        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o && map.TryGetValue(o, out Object clone))
            {
                return clone;
            }
            if (value is Array array)
            {
                var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(Remap(array.GetValue(i), map), i);
                }
                return copy;
            }
            return value;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public int layer;
        public bool activeSelf { get; internal set; } = true;
        public Transform transform { get; }
        public GameObject gameObject => this;

        public GameObject(string name) : this(name, false) { }

        /// <summary>Created with a RectTransform when the types hold it, as UI objects are.</summary>
        public GameObject(string name, params Type[] types) : this(name, types.Contains(typeof(RectTransform)))
        {
            foreach (Type t in types.Where(t => t != typeof(RectTransform)))
            {
                AddComponent(t);
            }
        }

        internal GameObject(string name, bool rect)
        {
            this.name = name;
            transform = rect ? new RectTransform() : new Transform();
            Attach(transform);
            Engine.objects.Add(this);
        }

        internal void Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            if (c is Collider col)
            {
                Engine.colliders.Add(col);
            }
        }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    if (!t.gameObject.activeSelf)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value)
            {
                return;
            }
            bool was = activeInHierarchy;
            activeSelf = value;
            if (was != activeInHierarchy)
            {
                Engine.Propagate(this, value);
            }
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        /// <summary>
        /// This searches depth first through inactive children as well. Unity's
        /// GetComponentInChildren skips inactive objects unless it is asked to include them.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            T found = GetComponent<T>();
            foreach (Transform child in transform.children)
            {
                if (found != null)
                {
                    break;
                }
                found = child.gameObject.GetComponentInChildren<T>();
            }
            return found;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (activeInHierarchy)
            {
                Engine.Wake(c);
            }
            return c;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject owner;
        [NonSerialized] internal bool awoken, started;

        public GameObject gameObject { get => owner; internal set => owner = value; }
        public Transform transform => owner.transform;
        public override string name { get => owner.name; set => owner.name = value; }
        public T GetComponent<T>() => owner.GetComponent<T>();
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
    }

    public class Behaviour : Component
    {
        bool isEnabled = true;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value)
                {
                    return;
                }
                isEnabled = value;
                if (awoken && gameObject.activeInHierarchy && this is MonoBehaviour mb)
                {
                    Engine.Send(mb, value ? "OnEnable" : "OnDisable");
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour { }

    /// <summary>
    /// The host's part of the engine: the loaded objects, their messages and one frame at a time.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Forgets every object and all input, as a new run of the program would.</summary>
        public static void Reset()
        {
            objects.Clear();
            colliders.Clear();
            destroyQueue.Clear();
            Input.Reset();
            EventSystems.EventSystem.current = null;
        }

        /// <summary>Start for new scripts, pointer events, Update, LateUpdate, then pending destroys.</summary>
        public static void Frame()
        {
            // Unlike Unity's player loop, a frame here sends no FixedUpdate and no collision or
            // trigger messages.
            bool again = true;
            while (again)
            {
                again = false;
                foreach (MonoBehaviour mb in Live())
                {
                    if (!mb.started && !destroyQueue.Contains(mb.gameObject))
                    {
                        mb.started = again = true;
                        Send(mb, "Start");
                    }
                }
            }
            EventSystems.EventSystem.current?.Process();
            if (Camera.main != null && !(EventSystems.EventSystem.current?.IsPointerOverGameObject() ?? false)
                && Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit))
            {
                MonoBehaviour[] over = hit.collider.gameObject.components.OfType<MonoBehaviour>().Where(m => m.enabled).ToArray();
                foreach (MonoBehaviour mb in over.Where(m => Input.GetMouseButtonDown(0)))
                {
                    Send(mb, "OnMouseDown");
                }
                foreach (MonoBehaviour mb in over)
                {
                    Send(mb, "OnMouseOver");
                }
            }
            foreach (string message in new[] { "Update", "LateUpdate" })
            {
                foreach (MonoBehaviour mb in Live().Where(m => m.started))
                {
                    if (!mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy)
                    {
                        Send(mb, message);
                    }
                }
            }
            while (destroyQueue.Count > 0)
            {
                Object[] queue = destroyQueue.ToArray();
                destroyQueue.Clear();
                foreach (Object o in queue)
                {
                    Kill(o);
                }
            }
            Input.EndFrame();
        }

        static List<MonoBehaviour> Live()
        {
            var live = new List<MonoBehaviour>();
            foreach (GameObject go in objects.ToArray())
            {
                if (go.activeInHierarchy)
                {
                    live.AddRange(go.components.OfType<MonoBehaviour>().Where(m => m.enabled));
                }
            }
            return live;
        }

        internal static void Propagate(GameObject go, bool active)
        {
            if (!go.activeSelf)
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                if (active)
                {
                    Wake(c);
                }
                else if (c is MonoBehaviour mb && mb.awoken && mb.enabled)
                {
                    Send(mb, "OnDisable");
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                Propagate(child.gameObject, active);
            }
        }

        /// <summary>Awake the first time an object is active, then OnEnable.</summary>
        internal static void Wake(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                if (!mb.awoken)
                {
                    mb.awoken = true;
                    Send(mb, "Awake");
                }
                if (mb.enabled && mb.gameObject.activeInHierarchy)
                {
                    Send(mb, "OnEnable");
                }
            }
            else if (c is EventSystems.EventSystem es)
            {
                EventSystems.EventSystem.current = es;
            }
        }

        static void Kill(Object o)
        {
            if (o.destroyed)
            {
                return;
            }
            if (o is GameObject go)
            {
                KillTree(go, go.activeInHierarchy);
                go.transform.SetParentLocal(null);
            }
            else if (o is Component c)
            {
                if (c is MonoBehaviour mb && mb.awoken)
                {
                    if (mb.enabled && mb.gameObject.activeInHierarchy)
                    {
                        Send(mb, "OnDisable");
                    }
                    Send(mb, "OnDestroy");
                }
                c.gameObject.components.Remove(c);
            }
            o.destroyed = true;
        }

        static void KillTree(GameObject go, bool active)
        {
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().Where(m => m.awoken && m.enabled && active))
            {
                Send(mb, "OnDisable");
            }
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().Where(m => m.awoken))
            {
                Send(mb, "OnDestroy");
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                KillTree(child.gameObject, active && child.gameObject.activeSelf);
            }
            foreach (Component c in go.components)
            {
                c.destroyed = true;
            }
            go.destroyed = true;
            objects.Remove(go);
        }

        /// <summary>Calls the named message if the script has it; an exception is logged and the frame goes on.</summary>
        internal static void Send(MonoBehaviour mb, string message)
        {
            // Only parameterless methods are found, and whatever the call returns is dropped. So a
            // Start written as an IEnumerator never runs its body here, whereas Unity runs it as a
            // coroutine.
            Type type = mb.GetType();
            if (!messages.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                }
                messages[(type, message)] = method;
            }
            if (method != null)
            {
                Guard(() => method.Invoke(mb, null));
            }
        }

        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e);
            }
        }
    }
}
