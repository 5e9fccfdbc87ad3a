/*
 * Runs the settings window. It shows music, sound and the BWFHelper preference as green or red
 * buttons and flips them on click. It links or unlinks the player's Google Play and Facebook
 * accounts, and swaps between the settings panel and a language list. Button sprites double as
 * state, so each toggle reads its own image to decide which way to switch. Social actions disable
 * their button, show the loading indicator and hold a hard interaction block until a callback or
 * the dialog's no answer restores them. SetupSocials then redraws both social buttons from the
 * components' link state.
 */
using UnityEngine;
using UnityEngine.UI;
using JSTP.Types;
using JSTP.Constants;
using Localization;
using UnityEngine.Analytics;

public class SettingsInputHandler : MonoBehaviour {

    [SerializeField]
    private GameObject settingsWindow;

    [SerializeField]
    private GameObject musicButton, soundButton;

    [SerializeField]
    private GameObject _safeguardAlert, _nativeSocialButton, _facebookButton, _badLanguageButton;

    [SerializeField]
    private GameObject languageButton, settingsContent, languagesContent;

    [SerializeField]
    private GameObject settingsBackPanel, russianLanguageBackPanel, englishLanguageBackPanel, ukranianLanguageBackPanel;

    [SerializeField]
    private LoadingIndicator _loadingIndicator;

    [SerializeField]
    private Sprite greenButtonSprite, redButtonSprite;

    [SerializeField]
    private Sprite englishFlag, russianFlag, ukranianFlag;

    /// <summary>
    /// Cached in OnEnable. The toggle handlers compare the current sprite with greenButtonSprite,
    /// so these images hold the on or off state between clicks.
    /// </summary>
    private Image _musicButtonImage, _soundButtonImage, _badLanguageButtonImage;

    /// <summary>
    /// Cleared in OnDestroy so social login and unlink callbacks that arrive after the window is
    /// destroyed return before touching its objects; an unlink one first lifts its hard block.
    /// </summary>
    private bool _active;

    /// <summary>
    /// Runs on each enable, so the window always reopens on the settings panel rather than the
    /// language list. It re-reads music, sound and preference state instead of keeping old sprites.
    /// </summary>
    private void OnEnable() {
        _active = true;

        settingsContent.SetActive(true);
        languagesContent.SetActive(false);

        _musicButtonImage = musicButton.GetComponent<Image>();
        _soundButtonImage = soundButton.GetComponent<Image>();
        _badLanguageButtonImage = _badLanguageButton.GetComponent<Image>();

        if (MusicManager.Instance.IsMusicEnabled())
            _musicButtonImage.sprite = greenButtonSprite;
        else
            _musicButtonImage.sprite = redButtonSprite;

        if (MusicManager.Instance.IsSoundEnabled())
            _soundButtonImage.sprite = greenButtonSprite;
        else
            _soundButtonImage.sprite = redButtonSprite;

        // GetInt returns 0 for a missing key, so only a stored 1 shows green; a fresh install
        // shows red.
        if (PlayerPrefs.GetInt(BWFHelper.PrefsKey) == 1)
            _badLanguageButtonImage.sprite = greenButtonSprite;
        else
            _badLanguageButtonImage.sprite = redButtonSprite;

        SetupSocials();
    }

    private void OnDestroy() {
        _active = false;
    }

    /// <summary>
    /// Called from OnEnable and from each social callback. It re-reads IsLinked instead of using
    /// the callback's success flag, so the buttons match the components whatever the outcome.
    /// </summary>
    private void SetupSocials() {
        var hasSocial = false;

        _nativeSocialButton.SetActive(true);

        if (GameController.Instance.GooglePlayComponent.IsLinked) {
            _nativeSocialButton.GetComponent<SettingsSocialButton>().SetGreen("google play", GameController.Instance.GooglePlayComponent.UserName);
            hasSocial = true;
        } else {
            _nativeSocialButton.GetComponent<SettingsSocialButton>().SetRed("google play");
        }

        if (GameController.Instance.FacebookComponent.IsLinked) {
            _facebookButton.GetComponent<SettingsSocialButton>().SetGreen("facebook", GameController.Instance.FacebookComponent.UserName);
            hasSocial = true;
        } else {
            _facebookButton.GetComponent<SettingsSocialButton>().SetRed("facebook");
        }

        // The safeguard alert is shown only when neither account is linked. For example, Google
        // Play linked and Facebook not gives hasSocial true and hides it.
        _safeguardAlert.SetActive(!hasSocial);
    }

    private void Start() {
        // Start runs once per object, so later language changes refresh the flags through
        // LanguageSelectedButton instead.
        SetLocalizedSprites(LocalizationManager.Instance.CurrentLang);
    }

    #region Button Methods
    public void ExitButton() {
        MusicManager.Instance.Click();

        // Looked up before the animation starts and captured by the delegate, which hides it only
        // after the window has scaled down and been destroyed.
        GameObject backPanel = GameObject.FindGameObjectWithTag("Back Panel");

        UIObjectsScaler.Instance.ScaleObject(settingsWindow, ScalingDirections.Down,
                                             ScalingModes.Window, delegate {
                                                 Destroy(settingsWindow);
                                                 backPanel.SetActive(false);
                                             });
    }

    public void MusicButton() {
        MusicManager.Instance.Click();

        // Any sprite other than green counts as off, so a click from that state turns music on and
        // logs SettingsMusicOn.
        if (_musicButtonImage.sprite == greenButtonSprite) {
            _musicButtonImage.sprite = redButtonSprite;
            MusicManager.Instance.DisableMusic();
            Analytics.CustomEvent("SettingsMusicOff");
        } else {
            _musicButtonImage.sprite = greenButtonSprite;
            MusicManager.Instance.EnableMusic();
            Analytics.CustomEvent("SettingsMusicOn");
        }
    }

    public void SoundButton() {
        MusicManager.Instance.Click();

        if (_soundButtonImage.sprite == greenButtonSprite) {
            _soundButtonImage.sprite = redButtonSprite;
            MusicManager.Instance.DisableSound();
            Analytics.CustomEvent("SettingsSoundOff");
        } else {
            _soundButtonImage.sprite = greenButtonSprite;
            MusicManager.Instance.EnableSound();
            Analytics.CustomEvent("SettingsSoundOn");
        }
    }

    public void BadLanguageButton() {
        MusicManager.Instance.Click();

        if (_badLanguageButtonImage.sprite == greenButtonSprite) {
            _badLanguageButtonImage.sprite = redButtonSprite;
            // These 0 and 1 values are what OnEnable reads back to pick the sprite.
            PlayerPrefs.SetInt(BWFHelper.PrefsKey, 0);
        } else {
            _badLanguageButtonImage.sprite = greenButtonSprite;
            PlayerPrefs.SetInt(BWFHelper.PrefsKey, 1);
        }
    }

    public void NativeSocialButton() {
        MusicManager.Instance.Click();

        // The button is disabled and the indicator shown before either branch runs, so a second
        // tap cannot start a parallel request. Each branch that completes while the window exists
        // re-enables the button and hides the indicator.
        _nativeSocialButton.GetComponent<Button>().interactable = false;
        _loadingIndicator.Show();

        var gp = GameController.Instance.GooglePlayComponent;
        if (!gp.IsLinked) {
            Debug.Log("Link googlePlay clicked");
            Analytics.CustomEvent("GooglePlayOn");
            // The hard block set here is lifted in the LogIn callback once the buttons are
            // restored.
            InteractionBlocker.Instance.BlockHard();

            gp.LogIn(delegate (bool success) {
                if (!_active)
                    return;

                SetupSocials();

                _loadingIndicator.Hide();
                _nativeSocialButton.GetComponent<Button>().interactable = true;

                InteractionBlocker.Instance.UnblockHard();
            });
        } else {
            Debug.Log("Unlink googlePlay clicked");
            Analytics.CustomEvent("GooglePlayOff");

            LocalizationManager lm = LocalizationManager.Instance;
            // Unlinking first asks for confirmation with localized texts. The hard block is set
            // only after yes; the no delegate just restores the button and indicator and releases
            // the block.
            DialogBox.Create(
                lm.GetLocalizedValue("notification"),
                lm.GetLocalizedValue("gpUnlinkingWarning"),
                lm.GetLocalizedValue("yes"),
                delegate {
                    InteractionBlocker.Instance.BlockHard();

                    gp.Unlink(delegate (bool success) {
                        if (!_active) {
                            InteractionBlocker.Instance.UnblockHard();
                            return;
                        }

                        SetupSocials();

                        _loadingIndicator.Hide();
                        _nativeSocialButton.GetComponent<Button>().interactable = true;

                        InteractionBlocker.Instance.UnblockHard();
                    });
                },
                lm.GetLocalizedValue("no"),
                delegate {
                    _loadingIndicator.Hide();
                    _nativeSocialButton.GetComponent<Button>().interactable = true;

                    InteractionBlocker.Instance.UnblockHard();
                }
            );
        }
    }

    /// <summary>
    /// Same flow as NativeSocialButton, but for the Facebook component. The one addition is that a
    /// successful login also asks the component to refresh the friends list before the buttons are
    /// redrawn.
    /// </summary>
    public void FacebookButton() {
        MusicManager.Instance.Click();

        var fb = GameController.Instance.FacebookComponent;

        _facebookButton.GetComponent<Button>().interactable = false;
        _loadingIndicator.Show();

        if (!fb.IsLinked) {
            Debug.Log("Link facebook clicked");
            Analytics.CustomEvent("FacebookOn");
            InteractionBlocker.Instance.BlockHard();

            fb.LogIn(delegate (bool success) {
                if (!_active)
                    return;

                if (success) {
                    fb.UpdateFriends();
                }

                SetupSocials();

                _loadingIndicator.Hide();
                _facebookButton.GetComponent<Button>().interactable = true;

                InteractionBlocker.Instance.UnblockHard();
            });
        } else {
            Debug.Log("Unlink facebook clicked");
            Analytics.CustomEvent("FacebookOff");

            LocalizationManager lm = LocalizationManager.Instance;
            DialogBox.Create(
                lm.GetLocalizedValue("notification"),
                lm.GetLocalizedValue("fbUnlinkingWarning"),
                lm.GetLocalizedValue("yes"),
                delegate {
                    InteractionBlocker.Instance.BlockHard();

                    fb.Unlink(delegate (bool success) {
                        if (!_active) {
                            InteractionBlocker.Instance.UnblockHard();
                            return;
                        }

                        SetupSocials();

                        _loadingIndicator.Hide();
                        _facebookButton.GetComponent<Button>().interactable = true;

                        InteractionBlocker.Instance.UnblockHard();
                    });
                },
                lm.GetLocalizedValue("no"),
                delegate {
                    _loadingIndicator.Hide();
                    _facebookButton.GetComponent<Button>().interactable = true;

                    InteractionBlocker.Instance.UnblockHard();
                }
            );
        }
    }

    /// <summary>
    /// Only swaps panels; OnEnable or a finished LanguageSelectedButton switches back to the
    /// settings panel.
    /// </summary>
    public void LanguageButton() {
        MusicManager.Instance.Click();

        settingsContent.SetActive(false);
        languagesContent.SetActive(true);
    }

    public void CreditsButton()
    {
        MusicManager.Instance.Click();
        
        SceneLoader.LoadScene(QZScene.Credits);
    }

    public void ContactUsButton()
    {
        MusicManager.Instance.Click();

        // The body is percent-encoded for the mailto URI: %20 is a space and %0A%0D a line break,
        // with the player id inserted as is.
        string body ="Player%20Id:%20"+GameController.Instance.MyPlayerContext.PlayerId+"%0A%0D";
        // OpenURL hands the mailto link to the system's mail handler.
        Application.OpenURL("mailto:office@studio.example?body="+body);

    }
    #endregion

    /// <summary>
    /// lang arrives from the UI as an int and is cast to Language, so its value must match the
    /// enum. The server is told first. Only in its callback are the local language, flag and panels
    /// updated, after which the object tagged Input Handler is asked to show settings.
    /// </summary>
    public void LanguageSelectedButton(int lang) {
        var language = (Language)lang;
        var serverLanguage = new JSString(language.ToLangString());

        ConnectionController.Instance.ChangeLanguage(serverLanguage, delegate (JSArray args, JSTP.JSTPError error) {
            LocalizationManager.Instance.SetLanguage(language);
            SetLocalizedSprites(language);

            languagesContent.SetActive(false);
            settingsContent.SetActive(true);

            GameObject.FindGameObjectWithTag("Input Handler").GetComponent<InputHandler>().ShowSettings();
        });
    }

    /// <summary>
    /// Exactly one language back panel ends up active and the language button shows the matching
    /// flag. A Language value outside these three cases changes nothing.
    /// </summary>
    private void SetLocalizedSprites(Language lang) {
        switch (lang) {
            case Language.English:
            englishLanguageBackPanel.SetActive(true);

            russianLanguageBackPanel.SetActive(false);
            ukranianLanguageBackPanel.SetActive(false);

            languageButton.GetComponent<Image>().sprite = englishFlag;
            break;

            case Language.Russian:
            russianLanguageBackPanel.SetActive(true);

            englishLanguageBackPanel.SetActive(false);
            ukranianLanguageBackPanel.SetActive(false);

            languageButton.GetComponent<Image>().sprite = russianFlag;
            break;

            case Language.Ukrainian:
            ukranianLanguageBackPanel.SetActive(true);

            englishLanguageBackPanel.SetActive(false);
            russianLanguageBackPanel.SetActive(false);

            languageButton.GetComponent<Image>().sprite = ukranianFlag;
            break;
        }

    }
}
