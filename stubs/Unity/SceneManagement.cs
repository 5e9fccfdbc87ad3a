// A plain stand-in for the Unity engine: UnityEngine.SceneManagement (scene loads from the host's scene table, the active scene, sceneLoaded)
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public bool isLoaded { get; internal set; }

        /// <summary>The live objects without a parent, DontDestroyOnLoad ones left out.</summary>
        public GameObject[] GetRootGameObjects() => GameObject.all.Where(g => g.transform.parent == null && !g.dontDestroyOnLoad).ToArray();
    }

    public static class SceneManager
    {
        internal static Scene active = new Scene { name = "", isLoaded = true };

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => active;

        /// <summary>At the end of the frame: the scene's objects go (not DontDestroyOnLoad ones), the scene table builds
        /// the named scene, Awake and OnEnable run, then sceneLoaded.</summary>
        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName);

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            Player.sceneToLoad = sceneName;
            return Player.sceneOperation = new AsyncOperation { isDone = false };
        }

        internal static void RaiseSceneLoaded() => sceneLoaded?.Invoke(active, LoadSceneMode.Single);
    }
}
