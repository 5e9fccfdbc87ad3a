// A plain stand-in for the Unity engine: UnityEngine.SceneManagement (the active scene and its sceneLoaded event)
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public bool isLoaded { get; internal set; }

        /// <summary>The live objects without a parent.</summary>
        public GameObject[] GetRootGameObjects() => GameObject.all.Where(g => g.transform.parent == null).ToArray();
    }

    public static class SceneManager
    {
        static Scene active = new Scene { name = "", isLoaded = true };

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;
    }
}
