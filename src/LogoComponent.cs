/*
 * Loads the logo scene, starts the logo music and passes the given callback on to the controller's
 * RunBlik.
 */
using System;
using JSTP.Types;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LogoComponent
{
    private LogoSceneController _sceneController;

    #region Public methods

    public void Run(Action callback)
    {
        SceneLoader.LoadScene<LogoSceneController>(QZScene.Logo, controller =>
        {
            Debug.Log("LOGO LOADED");
            _sceneController = controller;
            MusicManager.Instance.LogoMusic();
            _sceneController.RunBlik(() => callback());
        });
    }

    #endregion
}
