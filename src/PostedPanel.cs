/*
 * Fills one chat post panel from a Post and handles its actions: opening the poster's profile, and
 * muting or reporting the poster after a confirmation dialog. Chat creates the panel, calls
 * SetPost, reads GetTextHight to size it, and later calls DisableMuteButton on every panel after a
 * mute succeeds. Server calls go through ConnectionController with callbacks, and failures are
 * only logged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using TMPro;
using JSTP;
using JSTP.Types;
using JSTP.Constants;
using Localization;

public class PostedPanel : MonoBehaviour
{
    [SerializeField] private Image avatar;
    [SerializeField] private TextMeshProUGUI level;
    [SerializeField] private TextMeshProUGUI charName;
    [SerializeField] private TextMeshProUGUI timeOfPost;
    [SerializeField] private TextMeshProUGUI postedText;
    [SerializeField] private GameObject muteButton;

    private Post _postInfo;
    private Chat _chat;


    public void SetPost(Post newPost, Chat chat)
    {
        _chat = chat;
        _postInfo = newPost;
        avatar.sprite = GeniusesInfo.GetGeniusIcon((Character) newPost.Character);
        level.text = newPost.Level.ToString();
        charName.text = newPost.Name;
        var message = newPost.Message;
        // The message is masked through BWFManager.ReplaceAll only when the stored pref is exactly
        // 1; any other value, including a missing key, which GetInt reads as 0, shows the raw
        // text.
        if (PlayerPrefs.GetInt(BWFHelper.PrefsKey) == 1)
        {
            message = Crosstales.BWF.BWFManager.ReplaceAll(newPost.Message, BWFHelper.Mask, BWFHelper.Sources);
        }

        postedText.text = message;
        timeOfPost.text = newPost.Time;

        // The player's own posts never show a mute button.
        if (_postInfo.PlayerId == GameController.Instance.MyPlayerContext.PlayerId)
        {
            muteButton.SetActive(false);
        }
    }

    public int GetTextHight()
    {
        // Forcing a canvas update lays out the text set in SetPost, so lineCount gives the current
        // number of lines.
        Canvas.ForceUpdateCanvases();
        return postedText.textInfo.lineCount;
    }

    public void ShowPlayerInfo()
    {        
        ConnectionController.Instance.GetUserContext(new JSString(_postInfo.PlayerId),
            (JSTP.Types.JSArray args, JSTPError error) => {
            if (error != null)
            {
                Debug.Log("GetUserContext failed!");
            }
            else
            {
                // Both tagged objects are looked up at callback time, so they must exist in the
                // scene when the reply arrives.
                var playerInfoPlace = GameObject.FindGameObjectWithTag("Player Info Place");
                playerInfoPlace.transform.GetChild(0).gameObject.SetActive(true);
                var windowPlayerInfo = GameObject.FindGameObjectWithTag("Main Scene").GetComponent<MainSceneController>().GetPlayerInfoWindow();
                windowPlayerInfo.SetActive(true);
                // Scale is reset to one before ScaleObject runs the upward scaling; args[0] is
                // cast to a JSObject holding the player's data.
                windowPlayerInfo.GetComponent<RectTransform>().localScale = Vector3.one;
                UIObjectsScaler.Instance.ScaleObject(windowPlayerInfo, ScalingDirections.Up, ScalingModes.Window);
                windowPlayerInfo.GetComponent<PlayerInfoController>().SetPlayerInfo((JSTP.Types.JSObject)args[0], true);
            }            
        });
    }

    public void Mute()
    {
        var localization = Localization.LocalizationManager.Instance;
        // The dialog offers mute or report; closing it without choosing is logged as the "Close"
        // action.
        DialogBox.Create(
            localization.GetLocalizedValue("notification"),
            string.Format(localization.GetLocalizedValue("confirmMute"), _postInfo.Name),
            localization.GetLocalizedValue("mutePlayer"), MutePlayer,
            localization.GetLocalizedValue("reportPlayer"), ReportPlayer,  true, delegate()
            {
                Analytics.CustomEvent("ChatMuted", new Dictionary<string, object>
                {
                    {"Action", "Close"}
                });
            });
    }

    private void MutePlayer()
    {
        Analytics.CustomEvent("ChatMuted", new Dictionary<string, object>
        {
            {"Action", "Mute"}
        });
        // Only after the server confirms does the panel ask Chat to hide the mute buttons on every
        // post from this player.
        ConnectionController.Instance.MutePlayer(new JSString(_postInfo.PlayerId), (JSTP.Types.JSArray args, JSTPError error) => {
            if (error != null)
            {
                Debug.Log("MutePlayer failed!");
            }
            else
            {
                _chat.DisableMuteForPlayer(_postInfo.PlayerId);
            }
        });
    }

    private void ReportPlayer()
    {
        // Logged as "Ban" under the same event name; on success nothing in the UI changes.
        Analytics.CustomEvent("ChatMuted", new Dictionary<string, object>
        {
            {"Action", "Ban"}
        });
        ConnectionController.Instance.ReportPlayer(new JSString(_postInfo.PlayerId),
            (JSTP.Types.JSArray args, JSTPError error) => {
                if (error != null)
                {
                    Debug.Log("ReportPlayer failed!");
                }
            });
    }

    public void DisableMuteButton(string playerId)
    {
        if (playerId == _postInfo.PlayerId)
        {
            muteButton.SetActive(false);
        }
    }
}
