/*
 * Routes the main scene's UI button presses to the chat, the pop-up windows, the shop scene and
 * match-making, and plays a click sound first for every press except the chat background panel.
 * Each Show method asks the scene controller to create its window on first use, caches it in a
 * field, then on every press activates the shared back panel and the window and scales it up with
 * the UIObjectsScaler singleton cached in Start. The shop methods set GameController's
 * ShopTypeToOpen before loading the shop scene, so that scene can read which section to open.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class InputHandler : MonoBehaviour
{
    [SerializeField] private MainSceneController main;
    [SerializeField] private Chat chat;
    [SerializeField] private GameObject backPanel;
    [SerializeField] private GameObject uiCanvas;
    [SerializeField] private Transform playerBookPlace;

    /// <summary>
    /// Cached window instances, each filled on the first press of its Show method and reused after
    /// that.
    /// </summary>
    private GameObject _createdCupsWindow;
    private GameObject _createdSettingsWindow;
    private GameObject _createdAchievementsWindow;
    private GameObject _createdStudiesWindow;
    private GameObject _createdPlayerPanel;

    private UIObjectsScaler _objectScaler;
    /// <summary>
    /// The Show methods call the scaler without a null check, so they rely on Start having run
    /// first.
    /// </summary>
    void Start()
    {
        _objectScaler = UIObjectsScaler.Instance;
    }

    public void ChatButton()
    {
        MusicManager.Instance.Click();
        chat.ShowCloseChat();
    }

    /// <summary>
    /// Same toggle as ChatButton, but without the click sound.
    /// </summary>
    public void ChatBackgroundPanel()
    {
        chat.ShowCloseChat();
    }

    public void ChatPostButton()
    {
        MusicManager.Instance.Click();
        chat.PostMessage();
    }

    public void ShowCups()
    {
        // Unity's overloaded null check also treats a destroyed window as null, so a destroyed
        // window is created again here.
        if (_createdCupsWindow == null)
        {
            _createdCupsWindow = main.CreateWindow("Cups Window");
        }
        MusicManager.Instance.Click();
        backPanel.SetActive(true);
        _createdCupsWindow.SetActive(true);
        // Only the Cups and Book windows pass a completion callback, which sets their CanvasGroup
        // interactable once the scale-up finishes.
        _objectScaler.ScaleObject(_createdCupsWindow, ScalingDirections.Up, ScalingModes.Window, () =>
                _createdCupsWindow.GetComponent<CanvasGroup>().interactable = true);
    }

    public void ShowSettings()
    {
        if (_createdSettingsWindow == null)
        {
            _createdSettingsWindow = main.CreateWindow("Settings Window");
        }
        MusicManager.Instance.Click();
        backPanel.SetActive(true);
        _createdSettingsWindow.SetActive(true);
        _objectScaler.ScaleObject(_createdSettingsWindow, ScalingDirections.Up);
    }

    public void ShowAchievements()
    {
        if (_createdAchievementsWindow == null)
        {
            _createdAchievementsWindow = main.CreateWindow("Achievements Window");
        }
        MusicManager.Instance.Click();
        backPanel.SetActive(true);
        _createdAchievementsWindow.SetActive(true);
        _objectScaler.ScaleObject(_createdAchievementsWindow, ScalingDirections.Up);

        // The analytics event records only whether notifications were pending: 3 gives true, 0
        // gives false.
        var notifications = GameController.Instance.MyPlayerContext.AchievementsNotificationNumber;
        var notification = notifications > 0;
        Analytics.CustomEvent("MainAchievments", new Dictionary<string, object>{
          {"Notification", notification }
        });
    }

    public void ShowStudies()
    {
        if (_createdStudiesWindow == null)
        {
            _createdStudiesWindow = main.CreateWindow("Study Window");
        }
        MusicManager.Instance.Click();
        backPanel.SetActive(true);
        _createdStudiesWindow.SetActive(true);
        _objectScaler.ScaleObject(_createdStudiesWindow, ScalingDirections.Up);
    }

    public void ShowBook()
    {
        if (_createdPlayerPanel == null)
        {
            _createdPlayerPanel = main.CreateWindow("Book Window");
        }
        MusicManager.Instance.Click();
        backPanel.SetActive(true);
        _createdPlayerPanel.SetActive(true);
        _objectScaler.ScaleObject(_createdPlayerPanel, ScalingDirections.Up, ScalingModes.Window, () =>
             _createdPlayerPanel.GetComponent<CanvasGroup>().interactable = true);
        // Expects an object tagged Genius in the scene and moves it into the book's slot each time
        // the book opens. Passing false keeps its local values, and zeroing anchoredPosition puts
        // it on the slot's anchor.
        var newGenius = GameObject.FindGameObjectWithTag("Genius");
        newGenius.transform.SetParent(_createdPlayerPanel.GetComponent<TheBook>().GetGeniusPlace(), false);
        newGenius.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
    }

    public void GoShopping()
    {
        PassPlayerWindow();
        MusicManager.Instance.Click();
        // The shop type must be stored before LoadScene, because the shop scene reads it from the
        // shared GameController.
        GameController.Instance.ShopTypeToOpen = ShopType.Common;
        SceneLoader.LoadScene(QZScene.Shop);
    }

    public void GoShoppingGems()
    {
        PassPlayerWindow();
        MusicManager.Instance.Click();
        GameController.Instance.ShopTypeToOpen = ShopType.Gems;
        SceneLoader.LoadScene(QZScene.Shop);
    }

    public void CheckEnegy()
    {
        MusicManager.Instance.Click();
        var energyType = GameController.Instance.EnergyComponent.Type;
        var energyComponent = GameController.Instance.EnergyComponent;
        // Only these four energy types show the dialog; for any other type the press just plays
        // the click.
        if (energyType == EnergyType.BLUE ||
           energyType == EnergyType.GREEN ||
           energyType == EnergyType.YELLOW ||
           energyType == EnergyType.PURPLE)
        {
            var localization = Localization.LocalizationManager.Instance;
            // The dialog shows the localized title and remaining game count, and its shop button
            // opens the shop at the Energy section, logging an analytics event first.
            DialogBox.Create(localization.GetLocalizedValue("energy"),
                             localization.GetLocalizedValue("gamesLeft") + ": " + energyComponent.GamesRemaining,
                             localization.GetLocalizedValue("shop"),
                             () =>
                             {
                                 PassPlayerWindow();
                                 GameController.Instance.ShopTypeToOpen = ShopType.Energy;
                                 Analytics.CustomEvent("MainEnergyHolderShop");
                                 SceneLoader.LoadScene(QZScene.Shop);
                             },
                             true);
        }
    }
    /// <summary>
    /// Opens the energy shop straight away, without the dialog that CheckEnegy shows.
    /// </summary>
    public void GoShoppingEnergy()
    {
        MusicManager.Instance.Click();
        GameController.Instance.ShopTypeToOpen = ShopType.Energy;
        SceneLoader.LoadScene(QZScene.Shop);
    }
    /// <summary>
    /// This method and CancelSearching only add the click sound and hand the work to the scene
    /// controller.
    /// </summary>
    public void GoFight()
    {
        MusicManager.Instance.Click();
        main.GoFight();
    }

    public void CancelSearching()
    {
        MusicManager.Instance.Click();
        main.CancelSearching();
    }

    private void PassPlayerWindow()
    {
    }


}
