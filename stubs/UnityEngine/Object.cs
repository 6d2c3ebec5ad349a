// Stand-in for the Unity engine: the object model (Object, GameObject, Component, Transform,
// MonoBehaviour). Not Unity's code; only the members the game calls. The frame loop that drives it
// is in Engine.cs.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        internal bool Destroyed { get; set; }

        public static implicit operator bool(Object o) => o != null && !o.Destroyed;

        public static void Destroy(Object o)
        {
            switch (o)
            {
                case GameObject go: Engine.DestroyObject(go); break;
                case Component c: Engine.DestroyComponent(c); break;
            }
        }

        public static void DontDestroyOnLoad(Object o)
        {
            var go = o as GameObject ?? (o as Component)?.gameObject;
            if (go != null) go.KeepOnLoad = true;
        }

        public override string ToString() => $"{name} ({GetType().Name})";
    }

    public class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();

        internal bool KeepOnLoad { get; set; }
        internal IReadOnlyList<Component> Components => _components;

        public bool activeSelf { get; private set; } = true;
        public Transform transform { get; private set; }

        public GameObject(string name)
        {
            this.name = name;
            Engine.Register(this);
            AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            component.gameObject = this;
            component.name = name;
            if (component is Transform t)
            {
                if (transform != null) _components.Remove(transform);
                transform = t;
            }
            _components.Add(component);
            if (activeSelf) Engine.Activate(component);
            return component;
        }

        public T GetComponent<T>() where T : class
        {
            foreach (var c in _components)
                if (c is T t && !c.Destroyed) return t;
            return null;
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            foreach (var c in _components.ToArray())
            {
                if (value) Engine.Activate(c);
                else Engine.Deactivate(c);
            }
        }

        public static GameObject Find(string name) => Engine.Find(name);

        /// <summary>
        /// Calls the named method, public or private, on every component that has it, at once.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            foreach (var c in _components.ToArray())
                Engine.CallMessage(c, methodName, value);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();

        internal bool Awoken { get; set; }
        internal bool Started { get; set; }
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        /// <summary>
        /// Here position is the same field as localPosition and no parent is added in, unlike
        /// Unity, where position is the world position through the parent chain.
        /// </summary>
        public Vector3 position
        {
            get => localPosition;
            set => localPosition = value;
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        public Vector2 sizeDelta;
        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = value;
        }

        /// <summary>
        /// The rect always sits at (0, 0) and is as large as sizeDelta, unlike Unity, where the
        /// pivot places it and the anchors also shape its size.
        /// </summary>
        public Rect rect => new Rect(0, 0, sizeDelta.x, sizeDelta.y);

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            if (axis == Axis.Horizontal) sizeDelta.x = size;
            else sizeDelta.y = size;
        }
    }

    public class Behaviour : Component
    {
    }

    public class Coroutine
    {
        internal IEnumerator Routine;
        internal float Wait;
        internal int Frame;
        internal bool Stopped;
    }

    public class WaitForSeconds
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal readonly List<Coroutine> Coroutines = new List<Coroutine>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { Routine = routine };
            Coroutines.Add(coroutine);
            Engine.Step(this, coroutine);
            return coroutine;
        }

        public void StopAllCoroutines()
        {
            foreach (var c in Coroutines) c.Stopped = true;
            Coroutines.Clear();
        }
    }
}
