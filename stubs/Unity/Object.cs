// Stand-in for Unity's object model: objects, game objects, components, behaviours and transforms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public string name { get; set; }

        private static bool Alive(Object o) => o is not null && !o.destroyed;

        // Unity's null semantics: a destroyed object equals null and is false.
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => base.Equals(o);
        public override int GetHashCode() => base.GetHashCode();

        internal Object Copy() => (Object)MemberwiseClone();

        public static void Destroy(Object o) => Engine.Destroy(o);

        public static void DontDestroyOnLoad(Object o)
        {
            var go = o as GameObject ?? (o as Component)?.gameObject;
            if (go != null) go.kept = true;
        }

        /// <summary>
        /// Only components are searched, so asking for a GameObject type finds nothing here, while
        /// Unity can return one.
        /// </summary>
        public static T FindFirstObjectByType<T>() where T : Object =>
            Engine.objects.SelectMany(g => g.components).OfType<T>().FirstOrDefault(c => c);

        /// <summary>
        /// Unity also clones a component passed in and returns the clone's matching component; this
        /// stub passes only a GameObject on, so a component original reaches Engine.Instantiate as
        /// null.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Engine.Instantiate(original as GameObject, position, rotation) as T;
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool inScene, kept;

        public Transform transform { get; }

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this, name = name };
            components.Add(transform);
            inScene = true;
            Engine.objects.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this, name = name };
            components.Add(c);
            if (inScene && !Engine.loading && c is MonoBehaviour b) Engine.Wake(new[] { b });
            return c;
        }

        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();

        public T[] GetComponents<T>() where T : class => components.OfType<T>().ToArray();

        public T GetComponentInChildren<T>() where T : class =>
            GetComponent<T>() ?? transform.children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);

        public static GameObject Find(string name) => Engine.objects.FirstOrDefault(g => g.name == name);
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();

        public bool TryGetComponent<T>(out T component) where T : class => (component = GetComponent<T>()) != null;

        public T GetComponentInChildren<T>() where T : class => gameObject.GetComponentInChildren<T>();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        /// <summary>
        /// Position and rotation are plain world values: a child does not move or turn with its
        /// parent as it would in Unity.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }
    }

    public class Behaviour : Component
    {
        private bool isEnabled = true;
        internal bool awoken, active;

        public bool enabled
        {
            get => isEnabled;
            set
            {
                isEnabled = value;
                if (this is MonoBehaviour b && awoken && value != active)
                {
                    active = value;
                    Engine.Call(b, value ? "OnEnable" : "OnDisable");
                }
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
    }

    // Runs an IEnumerator as Unity does: a yielded IEnumerator runs nested, anything else waits a frame.
    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Step()
        {
            try
            {
                while (stack.Count > 0)
                {
                    var top = stack.Peek();
                    if (!top.MoveNext()) stack.Pop();
                    else if (top.Current is IEnumerator nested) stack.Push(nested);
                    else return true;
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            return false;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        public DefaultExecutionOrder(int order) => this.order = order;

        public int order { get; }
    }
}
