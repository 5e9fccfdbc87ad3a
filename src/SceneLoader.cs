/*
 * Maps QZScene values to scene names and loads scenes through a fade, handing the caller the new
 * scene's controller. Each load replaces one static sceneLoaded handler. On the first sceneLoaded
 * event, that handler unblocks input, starts the fade-in and unsubscribes itself. LoadProcess
 * remembers the last requested scene to decide whether to start a fade to a new level.
 */
using System;
using JSTP.Types;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public static class QZSceneExtensions
{
    /// <summary>
    /// These strings are passed to LevelChanger.FadeToLevel and compared with the active scene name
    /// elsewhere, for example "Main Scene". They must match the scene names exactly.
    /// </summary>
    public static string Name(this QZScene scene)
    {
        switch (scene)
        {
            case QZScene.Unknown:
                return "Unknown";

            case QZScene.Logo:
                return "Logo";
            case QZScene.Loading:
                return "Loading";
            case QZScene.Login:
                return "Login";
            case QZScene.CategoryMenu:
                return "Category Menu";
            case QZScene.CharacterSelection:
                return "Character Selection";
            case QZScene.PlayerName:
                return "Player Name";
            case QZScene.MainScene:
                return "Main Scene";
            case QZScene.Shop:
                return "Shop";
            case QZScene.Fight:
                return "Fight";
            case QZScene.Map:
                return "Map";
            case QZScene.Credits:
                return "Credits";

            default:
                throw new ArgumentOutOfRangeException("scene", scene, null);
        }
    }
}

public class SceneLoader
{
    /// <summary>
    /// Only one pending handler is kept; starting a new load before the previous one finishes
    /// unsubscribes the earlier handler and replaces it.
    /// </summary>
    private static UnityAction<Scene, LoadSceneMode> _sceneLoadedHandler;
    private static QZScene _lastLoadedScene;

    /// <summary>
    /// Checks only root objects and returns the first one carrying TController, or null if none
    /// does. In that case the caller's callback receives null.
    /// </summary>
    private static TController FindSceneController<TController>(Scene scene) where TController : class
    {
        var rootObjects = scene.GetRootGameObjects();
        foreach(var rootObject in rootObjects)
        {
            var controller = rootObject.GetComponent<TController>();
            if(controller != null)
            {
                return controller;
            }
        }
        return null;
    }

    public static void LoadScene<TController>(QZScene scene, Action<TController> sceneLoaded, bool waitForNewSceneToCompleteFade = false, Action lastBreath = null) where TController : class
    {
        // Removing the old handler first keeps only one pending callback. Removing a null delegate
        // has no effect.
        SceneManager.sceneLoaded -= _sceneLoadedHandler;
        _sceneLoadedHandler = (loadedScene, mode) =>
        {
            InteractionBlocker.Instance.UnblockHard();
            // With waitForNewSceneToCompleteFade set, the controller callback runs after the
            // fade-in finishes. Otherwise it runs at once and the fade starts afterwards.
            if (waitForNewSceneToCompleteFade)
            {
                LevelChanger.Instance.InitialLevelFade(() => { sceneLoaded(FindSceneController<TController>(loadedScene)); });
            }
            else
            {
                sceneLoaded(FindSceneController<TController>(loadedScene));
                LevelChanger.Instance.InitialLevelFade();
            }
            // Removing itself makes the handler fire for only one sceneLoaded event.
            SceneManager.sceneLoaded -= _sceneLoadedHandler;
        };
        
        SceneManager.sceneLoaded += _sceneLoadedHandler;
        LoadProcess(scene, lastBreath);
    }

    public static void LoadScene(QZScene scene, Action lastBreath = null)
    {
        // Same flow as the generic overload, but without a controller lookup or callback.
        Debug.Log("LoadScene: " + scene.Name());
        SceneManager.sceneLoaded -= _sceneLoadedHandler;
        _sceneLoadedHandler = (loadedScene, mode) =>
        {
            InteractionBlocker.Instance.UnblockHard();
            LevelChanger.Instance.InitialLevelFade();
            SceneManager.sceneLoaded -= _sceneLoadedHandler;
        };
        SceneManager.sceneLoaded += _sceneLoadedHandler;
        LoadProcess(scene, lastBreath);
    }

    private static void LoadProcess(QZScene scene, Action lastBreath)
    {
        // Reloading the same scene is skipped, except MainScene, which may reload only while the
        // active scene is fully loaded. In the skipped case the sceneLoaded handler waits for a
        // load under way, or for the next load request, which unsubscribes it.
        if(_lastLoadedScene != scene)
        {
            _lastLoadedScene = scene;
            LevelChanger.Instance.FadeToLevel(scene.Name(), lastBreath);
        }
        else if(_lastLoadedScene == QZScene.MainScene)
        {
            if(SceneManager.GetActiveScene().isLoaded)
                LevelChanger.Instance.FadeToLevel(QZScene.MainScene.Name(), lastBreath);
        }
    }
}
