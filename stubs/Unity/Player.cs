// A plain stand-in for the Unity engine: the player loop the host drives (frames, lifecycle messages, deferred Destroy, the scene and prefab tables, placeholders)
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Player
    {
        /// <summary>The scene table the host registers: a scene's name and what builds its root objects.</summary>
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        /// <summary>The prefab table for Resources.Load: a path and what builds the prefab's root.</summary>
        public static readonly Dictionary<string, Func<GameObject>> Prefabs = new Dictionary<string, Func<GameObject>>();

        internal static int frameCount;
        /// <summary>While above 0, new components wait for Awake and OnEnable until the whole scene or copy is built.</summary>
        internal static int building;
        /// <summary>While above 0, new GameObjects are assets (prefabs): outside the scene, without lifecycle.</summary>
        internal static int assets;
        static readonly List<MonoBehaviour> pending = new List<MonoBehaviour>();
        static readonly List<Component> unfilled = new List<Component>();
        static readonly List<Object> destroying = new List<Object>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        internal static string sceneToLoad;
        internal static AsyncOperation sceneOperation;

        /// <summary>One frame: Start for new behaviours, Update, coroutines, OnGUI, end-of-frame coroutines, Destroy, then a requested scene load.</summary>
        public static void Frame()
        {
            frameCount++;
            Time.time += Time.deltaTime;
            foreach (var b in Behaviours()) if (b.live && !b.started && !b.destroyed) { b.started = true; if (Send(b, "Start") is IEnumerator e) b.StartCoroutine(e); }
            foreach (var b in Behaviours()) if (b.live && b.started && !b.destroyed) Send(b, "Update");
            foreach (var b in Behaviours()) b.RunCoroutines(false);
            foreach (var b in Behaviours()) if (b.live && b.started && !b.destroyed) Send(b, "OnGUI");
            foreach (var b in Behaviours()) b.RunCoroutines(true);
            var doomed = destroying.ToArray();
            destroying.Clear();
            foreach (var o in doomed) DestroyNow(o);
            if (sceneToLoad != null) LoadScene();
        }

        /// <summary>The host's pause and resume: OnApplicationPause to every live behaviour.</summary>
        public static void Pause(bool pause)
        {
            foreach (var b in Behaviours()) if (b.live) Send(b, "OnApplicationPause", pause);
        }

        static MonoBehaviour[] Behaviours() => GameObject.all.ToArray().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToArray();

        /// <summary>Calls the message method (private ones too) the behaviour's class declares; an exception is logged, as the player does.</summary>
        internal static object Send(MonoBehaviour b, string message, params object[] args)
        {
            var type = b.GetType();
            if (!methods.TryGetValue((type, message), out var method))
            {
                for (var t = type; method == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args.Length);
                methods[(type, message)] = method;
            }
            if (method == null) return null;
            try { return method.Invoke(b, args); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
            return null;
        }

        internal static void Refresh(MonoBehaviour b)
        {
            if (building > 0) { if (!pending.Contains(b)) pending.Add(b); return; }
            b.Refresh();
        }

        /// <summary>Builds with Awake held back; then Awake and OnEnable run for all that was built, in order.</summary>
        internal static T Build<T>(Func<T> build)
        {
            building++;
            try { return build(); }
            finally
            {
                if (building == 1)
                {
                    for (int i = 0; i < unfilled.Count; i++) Fill(unfilled[i]);
                    unfilled.Clear();
                }
                if (--building == 0)
                {
                    var ready = pending.ToArray();
                    pending.Clear();
                    foreach (var b in ready) b.Refresh();
                }
            }
        }

        internal static GameObject BuildAsset(Func<GameObject> build)
        {
            assets++;
            try { return Build(build); }
            finally { assets--; }
        }

        internal static void Destroy(Object obj)
        {
            if (!Object.IsNull(obj) && !destroying.Contains(obj)) destroying.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            if (obj is GameObject go)
            {
                foreach (var c in go.components.ToArray()) if (!(c is Transform)) DestroyNow(c);
                foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                go.transform.SetParent(null);
                go.transform.destroyed = go.destroyed = true;
                GameObject.all.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is Transform) return;
                if (c is MonoBehaviour b)
                {
                    if (b.live) { b.live = false; Send(b, "OnDisable"); }
                    b.StopAllCoroutines();
                    if (b.awoken) Send(b, "OnDestroy");
                }
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else obj.destroyed = true;
        }

        static void LoadScene()
        {
            var name = sceneToLoad;
            var operation = sceneOperation;
            sceneToLoad = null;
            sceneOperation = null;
            if (!Scenes.TryGetValue(name, out var build)) { Debug.LogError("Scene '" + name + "' is not in the scene table"); return; }
            foreach (var root in GameObject.all.Where(g => g.transform.parent == null && !g.dontDestroyOnLoad).ToArray()) DestroyNow(root);
            SceneManager.active = new Scene { name = name, isLoaded = true };
            Build(() => { build(); return 0; });
            if (operation != null) operation.isDone = true;
            try { SceneManager.RaiseSceneLoaded(); }
            catch (Exception e) { Debug.LogError(e); }
        }

        /// <summary>Blank art for what is not written: a sprite, texture or other asset with that name.</summary>
        internal static Object Blank(Type type, string name)
        {
            Object blank;
            if (type == typeof(Sprite) || type == typeof(Object)) blank = Sprite.Create(new Texture2D(100, 100), new Rect(0, 0, 100, 100), new Vector2(0.5f, 0.5f));
            else if (type == typeof(Texture2D) || type == typeof(Texture)) blank = new Texture2D(100, 100);
            else if (type == typeof(Material)) blank = new Material(Shader.Find(name));
            else if (type.IsAbstract || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null) return null;
            else blank = (Object)Activator.CreateInstance(type, true);
            blank.name = name;
            return blank;
        }

        /// <summary>The fields Unity serializes: public or [SerializeField], not static, readonly or [NonSerialized], from the game's classes.</summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (var t = type; t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute))) yield return f;
        }

        /// <summary>Fills the null serialized reference fields of a new component; in a scene or prefab that is being built, at its
        /// end, so that they find what was built with them.</summary>
        internal static void FillPlaceholders(Component component)
        {
            if (building > 0) unfilled.Add(component);
            else Fill(component);
        }

        static IEnumerable<GameObject> Tree(Transform top) => top.gameObject.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject);

        /// <summary>The object a placeholder stands in for: its nearest ancestor that is no placeholder.</summary>
        static Transform Holder(GameObject placeholder)
        {
            var t = placeholder.transform;
            while (t.gameObject.placeholderDepth > 0 && t.parent != null) t = t.parent;
            return t;
        }

        static string Bare(string name) => name.TrimStart('_').Replace(" ", "").ToLowerInvariant();

        /// <summary>A field of a game class gets a live one, a GameObject or Transform field a live object named after it (spaces aside; in the
        /// prefab, for a prefab; under the object it stands in for, for a placeholder); else a blank placeholder named after the field
        /// (a child of the component's object). A null array of objects gets ten placeholders; other null arrays and lists get empty ones.</summary>
        static void Fill(Component component)
        {
            var owner = component.gameObject;
            if (Object.IsNull(owner) || owner.placeholderDepth > 2) return;
            var scope = owner.asset ? Tree(owner.transform.root) : GameObject.all;
            foreach (var f in SerializedFields(component.GetType()))
            {
                var ft = f.FieldType;
                if (f.GetValue(component) != null) continue;
                object value = null;
                if (ft.IsArray)
                {
                    var array = Array.CreateInstance(ft.GetElementType(), typeof(Object).IsAssignableFrom(ft.GetElementType()) ? 10 : 0);
                    for (int i = 0; i < array.Length; i++) array.SetValue(Placeholder(ft.GetElementType(), f.Name + "[" + i + "]", owner), i);
                    value = array;
                }
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) value = Activator.CreateInstance(ft);
                else if (ft.Assembly != typeof(Object).Assembly && typeof(Component).IsAssignableFrom(ft)
                    && (value = scope.SelectMany(g => g.components).FirstOrDefault(c => c != component && ft.IsInstanceOfType(c))) != null) { }
                else if ((ft == typeof(GameObject) || typeof(Transform).IsAssignableFrom(ft))
                    && (value = (owner.placeholderDepth > 0 ? Tree(Holder(owner)) : scope).FirstOrDefault(g => g.placeholderDepth == 0 && Bare(g.name) == Bare(f.Name))) != null)
                    value = ft == typeof(GameObject) ? value : ((GameObject)value).GetComponent(ft);
                else value = Placeholder(ft, f.Name, owner);
                if (value != null) f.SetValue(component, value);
            }
        }

        /// <summary>A blank GameObject (a child of the owner) with the component asked for, or blank art; null for other types.</summary>
        internal static object Placeholder(Type type, string name, GameObject owner)
        {
            if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type)) return typeof(Object).IsAssignableFrom(type) ? Blank(type, name) : null;
            var concrete = type.IsAbstract ? type.Assembly.GetTypes().FirstOrDefault(t => type.IsAssignableFrom(t) && !t.IsAbstract) : type;
            if (concrete == null) return null;
            var go = new GameObject(name, owner.asset) { placeholderDepth = owner.placeholderDepth + 1 };
            go.transform.SetParent(owner.transform, false);
            return type == typeof(GameObject) ? go : (object)(go.GetComponent(concrete) ?? go.AddComponent(concrete));
        }

        /// <summary>Copies a GameObject with its children and components; references inside the copied tree point into the copy.</summary>
        internal static GameObject Clone(GameObject original, Transform parent)
        {
            return Build(() =>
            {
                var map = new Dictionary<Object, Object>();
                var copy = CloneTree(original, map);
                foreach (var pair in map) if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
                copy.transform.SetParent(parent, false);
                return copy;
            });
        }

        static GameObject CloneTree(GameObject original, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(original.name, false) { tag = original.tag, hideFlags = original.hideFlags, placeholderDepth = original.placeholderDepth };
            copy.SetActiveQuietly(original.activeSelf);
            map[original] = copy;
            foreach (var c in original.components)
                map[c] = c is Transform && c.GetType() == copy.transform.GetType() ? copy.transform : copy.AddComponent(c.GetType(), false);
            foreach (var child in original.transform.children) CloneTree(child.gameObject, map).transform.SetParent(copy.transform, false);
            return copy;
        }

        static object Remap(object value, Dictionary<Object, Object> map) => value is Object o && map.TryGetValue(o, out var m) ? m : value;

        /// <summary>The engine's own state (values, strings, objects) and the game's serialized fields, as Instantiate copies them.</summary>
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (var t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
            {
                if (t.Assembly != typeof(Object).Assembly) continue;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.GetValue(from) is Events.UnityEventBase e) f.SetValue(to, e.Copy(o => (Object)Remap(o, map)));
                    else if (f.Name != nameof(Transform.parent_) && !f.IsInitOnly && (f.FieldType.IsValueType || f.FieldType == typeof(string) || typeof(Object).IsAssignableFrom(f.FieldType)))
                        f.SetValue(to, Remap(f.GetValue(from), map));
            }
            if (from is Behaviour b) ((Behaviour)to).enabledField = b.enabledField;
            foreach (var f in SerializedFields(from.GetType()))
            {
                var value = f.GetValue(from);
                if (value is Array array)
                {
                    var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++) copy.SetValue(Remap(array.GetValue(i), map), i);
                    value = copy;
                }
                else if (value is IList list && f.FieldType.IsGenericType)
                {
                    var copy = (IList)Activator.CreateInstance(f.FieldType);
                    foreach (var item in list) copy.Add(Remap(item, map));
                    value = copy;
                }
                f.SetValue(to, Remap(value, map));
            }
        }
    }
}
