// A plain stand-in for the Unity engine: Component and Behaviour
namespace UnityEngine
{
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool enabledField = true;

        /// <summary>Switching a MonoBehaviour sends OnEnable or OnDisable.</summary>
        public bool enabled
        {
            get => enabledField;
            set { enabledField = value; if (this is MonoBehaviour b) Player.Refresh(b); }
        }
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }
}
