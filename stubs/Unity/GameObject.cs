// A plain stand-in for the Unity engine: GameObject with its components, tag and active state
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        /// <summary>Every GameObject not yet destroyed, in creation order.</summary>
        internal static readonly List<GameObject> all = new List<GameObject>();

        internal readonly List<Component> components = new List<Component>();
        internal bool dontDestroyOnLoad;
        bool active = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name)
        {
            this.name = name;
            all.Add(this);
            AddComponent(typeof(Transform));
        }

        public string tag { get; set; } = "Untagged";
        public Transform transform { get; private set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value) => active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>A Transform type replaces the object's Transform (as a RectTransform does in Unity).</summary>
        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObject = this;
            if (component is Transform t)
            {
                if (transform != null) { transform.MoveTo(t); components.Remove(transform); }
                transform = t;
                components.Insert(0, t);
            }
            else components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy) return default;
            var own = GetComponent<T>();
            if (own != null) return own;
            foreach (var child in transform.children)
            {
                var found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default;
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        public static GameObject FindGameObjectWithTag(string tag) => all.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
        public static GameObject[] FindGameObjectsWithTag(string tag) => all.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();

        internal void DestroyHierarchy()
        {
            if (destroyed) return;
            foreach (var child in transform.children.ToArray()) child.gameObject.DestroyHierarchy();
            transform.SetParent(null);
            foreach (var c in components) c.destroyed = true;
            destroyed = true;
            all.Remove(this);
        }

        /// <summary>A copy with copies of the components (fields copied as they are) and of the children.</summary>
        internal GameObject Clone(Transform parent)
        {
            var copy = new GameObject(name) { tag = tag, active = active, hideFlags = hideFlags };
            copy.components.Clear();
            foreach (var c in components)
            {
                var cc = c.Copy();
                cc.gameObject = copy;
                copy.components.Add(cc);
                if (cc is Transform t) { t.parent = null; t.children.Clear(); copy.transform = t; }
            }
            copy.transform.SetParent(parent, false);
            foreach (var child in transform.children) child.gameObject.Clone(copy.transform);
            return copy;
        }
    }
}
