// A plain stand-in for the Unity engine: objects, components and transforms, with only the members
// that the scripts in src/ call. The frame loop that drives them is in Engine.cs.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// Makes a live copy of original under parent: its tag, transform, a copy of each component and
        /// of each child.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var copy = new GameObject(original.name + "(Clone)") { tag = original.tag };
            copy.transform.position = original.transform.position;
            copy.transform.localScale = original.transform.localScale;
            copy.parent = parent.gameObject;
            parent.gameObject.children.Add(copy);
            foreach (var component in original.components)
                copy.Add(component.Clone());
            foreach (var child in original.children)
                Instantiate(child, copy.transform);
            return copy;
        }

        /// <summary>
        /// A GameObject goes once the current pass of the frame ends; other objects hold nothing of the
        /// engine's here.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
                Engine.Destroy(gameObject);
        }

        /// <summary>
        /// Only one scene is ever loaded, so there is no scene change for the object to survive.
        /// </summary>
        public static void DontDestroyOnLoad(GameObject target) { }
    }

    public class GameObject : Object
    {
        public string name;
        public string tag = "Untagged";
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();
        internal readonly List<GameObject> children = new List<GameObject>();
        internal GameObject parent;
        internal readonly bool live;
        internal bool destroyed;

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool live)
        {
            this.name = name;
            this.live = live;
            transform = new Transform { gameObject = this };
        }

        public T AddComponent<T>() where T : Component, new() => (T)Add(new T());

        internal Component Add(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            if (live)
                Engine.Register(component);
            return component;
        }

        /// <summary>
        /// The object's own components first, then its children's, depth first.
        /// </summary>
        public T GetComponentInChildren<T>() where T : class
        {
            foreach (var component in components)
                if (component is T found)
                    return found;
            foreach (var child in children)
                if (!child.destroyed && child.GetComponentInChildren<T>() is T found)
                    return found;
            return null;
        }
    }

    public class Transform
    {
        public Vector3 position;
        public Vector3 localScale = new Vector3(1, 1, 1);
        internal GameObject gameObject;
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public bool CompareTag(string tag) => gameObject.tag == tag;
        public T GetComponentInChildren<T>() where T : class => gameObject.GetComponentInChildren<T>();
        internal Component Clone() => (Component)MemberwiseClone();
    }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// Runs the routine at once up to its first yield; it stops when this object is destroyed.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        /// <summary>
        /// The routine runs no further; one that has ended is left as it is.
        /// </summary>
        public void StopCoroutine(Coroutine routine) => Engine.StopCoroutine(routine);
    }
}
