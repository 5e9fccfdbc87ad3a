/*
 * Fills and closes the player profile window from a server JSObject. SetPlayerInfo writes the
 * name, cups, wins, best streak, flag and summed skills, and picks the strong and weak icons with
 * ChooseStrongAndWeak. Unless the profile is the local player's, it sets up the friend button
 * through SetFriendButton. It then dresses a character preview in the equipped items.
 * SetFriendButton rebinds the button for each friendship state and calls itself again when a
 * server request succeeds, and ClosePlayerInfo shrinks the window before unloading character
 * assets.
 */
using System;
using System.Collections.Generic;
using JSTP;
using JSTP.Constants;
using JSTP.Types;
using Localization;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

/// <summary>
/// Controller for the player info window that appears when player taps a player icon.
/// </summary>
public class PlayerInfoController : MonoBehaviour
{
    [SerializeField] private GameObject genius;
    [SerializeField] private TextMeshProUGUI playerName;
    [SerializeField] private Text cups;
    [SerializeField] private Text[] skills;
    [SerializeField] private Text totalWins;
    [SerializeField] private Text bestSeries;
    [SerializeField] private Image strongVs;
    [SerializeField] private Image weakVs;
    [SerializeField] private Image flag;
    // It's the button thing from friend tab, I'm very busy to rename it now.
    [SerializeField] private GameObject _friendButton;
    [SerializeField] private Sprite _socialFriendSprite;
    [SerializeField] private Sprite _unfriendSprite;
    [SerializeField] private Sprite _addFriendSprite;

    private string _playerId;
    private GameObject geniusPreview;
    private bool inChat;

    // This method is used to assign both friends and random people's stats to the window.
    public void SetPlayerInfo(JSObject info, bool isInChat = false)
    {
        // Remembered for this window but read nowhere.
        inChat = isInChat;
        Debug.Log(info);
        playerName.text = (JSString) info["name"];
        cups.text = ((JSNumber) info["cups"]).ToString();
        JSObject statistics = (JSObject) info["statistics"];
        totalWins.text = ((JSNumber) statistics["wins"]).ToString();
        bestSeries.text = ((JSNumber) statistics["winStreak"]).ToString();
        // The flag is loaded from Resources under Flags/ by country code; Resources.Load returns
        // null when no such sprite exists.
        flag.sprite = Resources.Load<Sprite>("Flags/" + (JSString)info["countryCode"]);
        int[] recievedSkills = ((JSArray) info["sumSkills"]).ToIntegerArray();
        // One label is filled per received skill, so skills must be at least as long as sumSkills.
        for (var i = 0; i < recievedSkills.Length; i++)
        {
            skills[i].text = recievedSkills[i].ToString();
        }

        var strongsArray = ((JSArray) statistics["strongCharacterHistogram"]).ToIntegerArray();
        var weaksArray = ((JSArray) statistics["weakCharacterHistogram"]).ToIntegerArray();
        int strong, weak;
        // Each result is a histogram index, cast to Character for the icon, or -1 when there is no
        // data; -1 only disables the Image and keeps its object active.
        ChooseStrongAndWeak(strongsArray, weaksArray, out strong, out weak);
        strongVs.gameObject.SetActive(true);
        weakVs.gameObject.SetActive(true);
        if (strong == -1)
        {
            strongVs.enabled = false;
        }
        else
        {
            strongVs.enabled = true;
            strongVs.sprite = GeniusesInfo.GetGeniusIcon((Character) strong);
        }

        if (weak == -1)
        {
            weakVs.enabled = false;
        }
        else
        {
            weakVs.enabled = true;
            weakVs.sprite = GeniusesInfo.GetGeniusIcon((Character) weak);
        }

        _playerId = (JSString) info["playerId"];
        // On the local player's own profile the friend button is hidden; for anyone else the
        // server's friendStatus number is cast to FriendStatus.
        if (_playerId != GameController.Instance.MyPlayerContext.PlayerId)
        {
            var friendStatus = (FriendStatus) (int) (JSNumber) info["friendStatus"];
            SetFriendButton(friendStatus);
        }
        else
        {
            _friendButton.SetActive(false);
        }

        // gets used equipment.
        var values = ((JSArray) ((JSObject) info["equipment"])["equipped"]).ToStringArray();
        // Empty slot strings are dropped in two passes, a count and then a copy; for example ["a",
        // "", "b"] gives a count of 2 and the equipment ["a", "b"].
        int count = 0;
        for (int i = 0; i < values.Length; i++)
        {
            if (values[i] != string.Empty)
            {
                count++;
            }
        }

        var equipment = new string[count];
        int index = 0;
        for (int x = 0; x < values.Length; x++)
        {
            if (values[x] != string.Empty)
            {
                equipment[index++] = values[x];
            }
        }

        // The preview is created only once, and later calls re-dress, rescale and reposition the
        // same object.
        if (geniusPreview == null)
        {
            geniusPreview = Instantiate(genius, gameObject.transform);
        }

        var character = (Character) (int) (JSNumber) info["character"];
        geniusPreview.GetComponent<Genius>().SetGenius(equipment, character, false, false);
        geniusPreview.GetComponent<RectTransform>().localScale = new Vector3(.65f, .65f, 1);
        geniusPreview.GetComponent<RectTransform>().anchoredPosition = new Vector2(-95, 65);
    }

    private void SetFriendButton(FriendStatus friendStatus)
    {
        var iconImage = _friendButton.GetComponent<Image>();
        var buttonText = _friendButton.GetComponentInChildren<Text>();
        var button = _friendButton.GetComponent<Button>();
        // Listeners are cleared on every call, so a change of state replaces the click action
        // instead of stacking a second request.
        button.onClick.RemoveAllListeners();
        var localizationManager = LocalizationManager.Instance;

        _friendButton.SetActive(true);
        switch (friendStatus)
        {
            case FriendStatus.NotFriend:
                iconImage.sprite = _addFriendSprite;
                buttonText.text = localizationManager.GetLocalizedValue("addFriend");
                button.enabled = true;
                // A successful request redraws the button as Requested; on an error it stays as it
                // was.
                button.onClick.AddListener(delegate {
                    Analytics.CustomEvent("AddFriend", new Dictionary<string, object> {
                        {"From", "PlayerInfoWindow"}
                    });
                    ConnectionController.Instance.FriendRequest(new JSString(_playerId), delegate (JSArray args,
                        JSTPError error) {
                        if (error == null)
                        {
                            SetFriendButton(FriendStatus.Requested);
                        }
                    });
                });
                break;
            case FriendStatus.Requested:
                iconImage.sprite = _addFriendSprite;
                buttonText.text = localizationManager.GetLocalizedValue("invited");
                // The button component is disabled, so the label shows but clicks do nothing.
                button.enabled = false;
                break;
            case FriendStatus.Subscriber:
                iconImage.sprite = _addFriendSprite;
                buttonText.text = localizationManager.GetLocalizedValue("addFriend");
                button.enabled = true;
                button.onClick.AddListener(delegate {
                    Analytics.CustomEvent("AddFriend", new Dictionary<string, object>
                    {
                        {"From", "PlayerInfoWindow"}
                    });
                    // A subscriber is accepted by answering their request with true, and on
                    // success the button switches to the unfriend state.
                    ConnectionController.Instance.ResponseOnFriendRequest(new JSString(_playerId), new JSBool(true), delegate (JSArray args,
                        JSTPError error) {
                        if (error == null)
                        {
                            SetFriendButton(FriendStatus.BeGeniusFriend);
                        }
                    });
                });
                break;
            case FriendStatus.BeGeniusFriend:
                iconImage.sprite = _unfriendSprite;
                buttonText.text = localizationManager.GetLocalizedValue("unfriend");
                button.enabled = true;
                button.onClick.AddListener(delegate {
                    ConnectionController.Instance.RemoveFriend(new JSString(_playerId), delegate (JSArray args,
                        JSTPError error) {
                        if (error == null)
                        {
                            // After a removal the button returns to the add-friend state, and this
                            // path sends no analytics event.
                            SetFriendButton(FriendStatus.NotFriend);
                        }
                    });
                });
                break;
            case FriendStatus.FacebookFriend:
            case FriendStatus.GameCenterFriend:
            case FriendStatus.GooglePlayFriend:
                // Social-network friends cannot be changed here, so the button shows only a label.
                iconImage.sprite = _socialFriendSprite;
                buttonText.text = " " + localizationManager.GetLocalizedValue("friend");
                button.enabled = false;
                break;
            default:
                // Any other status hides the button.
                _friendButton.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// Both arrays need at least 15 entries. For each index, strong over strong-plus-weak is
    /// compared; the highest share wins, ties keep the lowest index, and empty indexes are skipped.
    /// For example, strongs[0]=1 and weaks[0]=3 give 0.25, while strongs[3]=2 and weaks[3]=0 give
    /// 1.0, so strong is 3.
    /// </summary>
    private void ChooseStrongAndWeak(int[] strongs, int[] weaks, out int strong, out int weak)
    {
        var strongTotal = 0;
        var weakTotal = 0;
        var totals = new int[15];
        for (int i = 0; i < 15; i++)
        {
            strongTotal += strongs[i];
            weakTotal += weaks[i];
            totals[i] = strongs[i] + weaks[i];
        }
        
        strong = 0;
        // Starting at -1 when index 0 is empty lets the first non-empty index win even with a
        // share of 0.
        var relativeMax = totals[0] == 0 ? -1f : (float)strongs[0] / totals[0];
        for (int i = 0; i < 15; i++)
        {
            if (totals[i] == 0)
            {
                continue;
            }

            var share = (float) strongs[i] / totals[i];
            if (share > relativeMax)
            {
                relativeMax = share;
                strong = i;
            }
        }
        // -1 means either no index had any games or there were no strong results at all; a zero
        // total overrides an index that was picked with a share of 0.
        if (relativeMax < 0 || strongTotal == 0)
        {
            strong = -1;
        }

        weak = 0;
        // The weak side repeats the same search using the weak share.
        relativeMax = totals[0] == 0 ? -1f : (float)weaks[0] / totals[0];
        for (int i = 0; i < 15; i++)
        {
            if (totals[i] == 0)
                continue;
            var share = (float) weaks[i] / totals[i];
            if (share > relativeMax)
            {
                relativeMax = share;
                weak = i;
            }
        }
        if (relativeMax < 0 || weakTotal == 0)
        {
            weak = -1;
        }
    }

    public void ClosePlayerInfo()
    {
        UIObjectsScaler.Instance.ScaleObject(
            gameObject, ScalingDirections.Down, ScalingModes.Window, delegate
            {
                gameObject.SetActive(false);
                // After the shrink, both this window and the parent's first child are deactivated
                // before assets are unloaded.
                gameObject.transform.parent.GetChild(0).gameObject.SetActive(false);
                UnloadInfo();
            });
    }

    private void UnloadInfo()
    {
        Singleton<AssetsLoader>.Instance.UnloadCharacters();
        Resources.UnloadUnusedAssets();
    }
}
