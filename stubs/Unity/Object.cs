// A plain stand-in for the Unity engine: UnityEngine.Object (destroyed objects equal null), Instantiate, Destroy, the attributes, Debug
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum HideFlags { None = 0, DontSave = 52 }

    public class Object
    {
        internal bool destroyed;
        string objectName;

        public virtual string name { get => objectName; set => objectName = value; }
        public HideFlags hideFlags { get; set; }

        public override string ToString() => name + " (" + GetType().Name + ")";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && this == null;
        public override int GetHashCode() => base.GetHashCode();

        internal static bool IsNull(Object o) => o is null || o.destroyed;
        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        /// <summary>Destroys the object (a GameObject with its components and children) at the end of the frame.</summary>
        public static void Destroy(Object obj) => Player.Destroy(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            if (target is Component c) target = c.gameObject;
            // Marks the root of the hierarchy instead; Unity warns and ignores a call on an object
            // that is not a root.
            if (target is GameObject go) go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null);

        /// <summary>Copies a GameObject (or a component's GameObject) with its children and its components' fields.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            // The copy keeps the original's name, unlike Unity, which appends "(Clone)".
            if (original is GameObject go) return Player.Clone(go, parent) as T;
            if (original is Component c) { var copy = Player.Clone(c.gameObject, parent); return copy.components[c.gameObject.components.IndexOf(c)] as T; }
            return (T)original.MemberwiseClone();
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute
    {
        public readonly string tooltip;
        public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
    }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TextAreaAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute
    {
        public readonly Type m_Type0, m_Type1;
        public RequireComponent(Type requiredComponent, Type requiredComponent2 = null) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
    }

    public interface ILogger { bool logEnabled { get; set; } }

    public static class Debug
    {
        class Logger : ILogger { public bool logEnabled { get; set; } = true; }

        public static ILogger unityLogger { get; } = new Logger();
        /// <summary>
        /// Always true here, as in the Editor; a Unity player that is not a development build gives
        /// false.
        /// </summary>
        public static bool isDebugBuild => true;

        public static void Log(object message) { if (unityLogger.logEnabled) Console.WriteLine("log: " + message); }
        public static void LogError(object message) { if (unityLogger.logEnabled) Console.WriteLine("log: error: " + message); }
    }
}
