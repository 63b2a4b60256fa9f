// Stand-in for Unity's object model (UnityEngine.CoreModule): Object, GameObject, Component, Behaviour,
// MonoBehaviour, ScriptableObject, Transform, Resources and the inspector attributes, with only the
// members that the scripts and the host call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int count;
        internal readonly int id = ++count;
        internal bool destroyed;

        public virtual string name { get; set; }

        // A destroyed object tests false and equals null, as in Unity.
        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => id;
        public override string ToString() => $"{name} ({GetType().FullName})";

        /// <summary>
        /// Only a GameObject is handled here: a component passed in reaches World.Destroy as null,
        /// whereas Unity would remove just that component.
        /// </summary>
        public static void Destroy(Object obj) => World.Destroy(obj as GameObject);

        public static GameObject Instantiate(GameObject original) => World.Copy(original, null, null);

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) =>
            World.Copy(original, null, t => { t.position = position; t.rotation = rotation; });

        public static GameObject Instantiate(GameObject original, Transform parent) => World.Copy(original, parent, null);

        public static T[] FindObjectsOfType<T>() where T : Object =>
            World.Live().SelectMany(o => o.components).OfType<T>().ToArray();
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public int layer;
        bool active = true;
        internal bool inScene;
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
        }

        public Transform transform { get; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value)
                return;
            active = value;
            // Turning an object off calls nothing here, whereas Unity calls OnDisable on its
            // active scripts.
            if (value && inScene && activeInHierarchy)
                World.Wake(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (!components.Any(required.m_Type0.IsInstanceOfType))
                    AddComponent(required.m_Type0);
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            if (inScene && activeInHierarchy)
                World.Wake(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => Tree(true).SelectMany(o => o.components).OfType<T>().ToArray();

        internal IEnumerable<GameObject> Tree(bool activeOnly)
        {
            if (activeOnly && !active)
                yield break;
            yield return this;
            foreach (var child in transform.children.ToList())
                foreach (var o in child.gameObject.Tree(activeOnly))
                    yield return o;
        }

        /// <summary>
        /// A name containing slashes is matched whole here, whereas Unity treats it as a path
        /// through the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => World.Live().FirstOrDefault(o => o.name == name);

        public static GameObject FindGameObjectWithTag(string tag) => World.Live().FirstOrDefault(o => o.tag == tag);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine) => World.StartCoroutine(this, routine);
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => Activator.CreateInstance<T>();
    }

    public class Transform : Component
    {
        Vector3 local;
        Quaternion localTurn = Quaternion.identity;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }

        public Vector3 localPosition { get => local; set => local = value; }
        public Quaternion localRotation { get => localTurn; set => localTurn = value; }

        public Vector3 position
        {
            get => parent == null ? local : parent.position + parent.rotation * local;
            set => local = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localTurn : parent.rotation * localTurn;
            set => localTurn = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        // Keeps the world pose, as Unity's SetParent does by default.
        public void SetParent(Transform newParent)
        {
            var (p, r) = (position, rotation);
            Attach(newParent);
            (position, rotation) = (p, r);
        }

        internal void Attach(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        /// <summary>
        /// Only a direct child with exactly this name is found; Unity's Transform.Find also follows
        /// a slash-separated path into deeper children.
        /// </summary>
        public Transform Find(string n) => children.FirstOrDefault(c => c.name == n);
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object => assets.TryGetValue(path, out var asset) ? asset as T : null;

        // The host's call: what the editor would keep in a Resources folder under that path.
        public static void Register(string path, Object asset) => assets[path] = asset;

        internal static void Clear() => assets.Clear();
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) => m_Type0 = requiredComponent;
    }

    public class HideInInspector : Attribute { }

    public class SerializeField : Attribute { }

    public class TextAreaAttribute : Attribute { }

    public class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
    }
}
