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
        /// <summary>A prefab's object: outside the scene, without lifecycle.</summary>
        internal readonly bool asset;
        /// <summary>Above 0 for a blank placeholder (the depth of placeholders within placeholders); it adds a component it is asked for.</summary>
        internal int placeholderDepth;
        bool active = true;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, Player.assets > 0) { }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            this.asset = asset;
            if (!asset) all.Add(this);
            AddComponent(typeof(Transform));
        }

        public string tag { get; set; } = "Untagged";
        public Transform transform { get; private set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !asset && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>Sends Awake, OnEnable or OnDisable to the behaviours below whose state changes.</summary>
        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            foreach (var b in GetComponentsInChildren<MonoBehaviour>(true)) Player.Refresh(b);
        }

        internal void SetActiveQuietly(bool value) => active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType) => AddComponent(componentType, true);

        /// <summary>A Transform type replaces the object's Transform (as a RectTransform does in Unity).</summary>
        internal Component AddComponent(Type componentType, bool placeholders)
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
            if (placeholders) Player.FillPlaceholders(component);
            if (component is MonoBehaviour b) Player.Refresh(b);
            return component;
        }

        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType) ?? Placeholder(type);

        public T GetComponent<T>()
        {
            var found = components.OfType<T>().FirstOrDefault();
            return found != null ? found : (T)(object)Placeholder(typeof(T));
        }

        /// <summary>A placeholder adds a concrete component it lacks; any other object answers null.</summary>
        Component Placeholder(Type type) =>
            placeholderDepth > 0 && !destroyed && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract ? AddComponent(type) : null;

        /// <summary>Searches the object itself, active or not (the game relies on that), then its active children.</summary>
        public T GetComponentInChildren<T>()
        {
            var found = GetComponentsInChildren<T>().FirstOrDefault();
            return found != null ? found : (T)(object)Placeholder(typeof(T));
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = components.OfType<T>().ToList();
            foreach (var child in transform.children)
                if (includeInactive || child.gameObject.activeSelf) found.AddRange(child.gameObject.GetComponentsInChildren<T>(includeInactive));
            return found.ToArray();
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
    }
}
