/*
 * Turns the login screen's button clicks into events: public parameterless click handlers raise
 * CreateAccountChoosed, or RestoreAccountChoosed with the matching RestoreWay. A listener uses the
 * public methods to open the choice panel and to show or hide the loading indicator.
 */
using System;
using UnityEngine;

/// <summary>
/// Login screen: offers a new account or restoring an existing one and reports the choice through
/// its events.
/// </summary>
public class LoginSceneController : MonoBehaviour
{
    [SerializeField]
    private GameObject _newOrRestoreChoice;
    [SerializeField]
    private LoadingIndicator _loadingIndicator;

    public event Action CreateAccountChoosed;
    public event Action<RestoreWay> RestoreAccountChoosed;

    public void ShowNewOrRestoreChoice()
    {
        _newOrRestoreChoice.SetActive(true);
    }

    public void ShowLoadingIndicator()
    {
        _loadingIndicator.Show();
    }

    public void HideLoadingIndicator()
    {
        _loadingIndicator.Hide();
    }

    public void OnNewAccountButtonClicked()
    {
        // With no subscriber, ?.Invoke does nothing, so a click made before anyone subscribes is
        // lost.
        CreateAccountChoosed?.Invoke();
    }

    public void OnRestoreWithDeviceButtonClicked()
    {
        RestoreAccountChoosed?.Invoke(RestoreWay.Device);
    }

    public void OnRestoreWithFacebookButtonClicked()
    {
        RestoreAccountChoosed?.Invoke(RestoreWay.Facebook);
    }

    public void OnRestoreWithGooglePlayButtonClicked()
    {
        RestoreAccountChoosed?.Invoke(RestoreWay.GooglePlay);
    }
}
