/*
 * Fills rows of the cups top list from PlayerForTop data. UpdateList hands the list and a divider
 * position to the SmoothScrollController base, which then calls SetItem with each cell and its
 * item. SetItem writes the row texts and sprites and picks the panel colour. It adds a watch
 * button for top-ten players who are fighting, and binds a row click that fetches the player's
 * context and passes it to the CupsLogicHandler.
 */
using System.Collections;
using System.Collections.Generic;
using JSTP;
using JSTP.Constants;
using JSTP.Types;
using Localization;
using UnityEngine;

internal class CupsTopScrollController : SmoothScrollController {
	private readonly CupsLogicHandler _cupsLogicHandler;

	public CupsTopScrollController (SmoothScroll scroll, GameObject cellItemPrefab, CupsLogicHandler cupsLogicHandler) : base (scroll, cellItemPrefab) {
		_cupsLogicHandler = cupsLogicHandler;
		Offset = 4;
		DividerOffset = 20;
	}

	/// <summary>
	/// Only a playerPosition of exactly 102 sets DividerPosition to 100; any other value, 101
	/// included, stores -1. The cast to the non-generic IList throws unless the list object also
	/// implements it, as arrays and List&lt;T&gt; do.
	/// </summary>
	public void UpdateList (IList<PlayerForTop> list, int playerPosition) {
		if (playerPosition == 102) {
			DividerPosition = 100;
		} else {
			DividerPosition = -1;
		}
		Items = (IList) list;
	}

	protected override void SetItem (GameObject cell, int index, object info) {
		var playerInfo = (PlayerForTop) info;

		var listItem = cell.GetComponent<DefaultTopListItem>();
		listItem.Place.text = playerInfo.Position + string.Empty;
		listItem.CharName.text = playerInfo.Name;
		listItem.CupsNumber.text = playerInfo.Cups + string.Empty;
		listItem.Level.text = playerInfo.Level + string.Empty;
		listItem.CharIcon.sprite = GeniusesInfo.GetGeniusIcon (playerInfo.Character);
		listItem.Flag.sprite = Resources.Load<Sprite> ("Flags/" + playerInfo.CountryCode);
		var isMe = playerInfo.PlayerId == GameController.Instance.MyPlayerContext.PlayerId;
		// The own row is green even when it sits in the top three; otherwise positions 1 to 3 get
		// a prize panel.
		if (isMe) {
			listItem.SetGreenItemPanel ();
		} else if (playerInfo.Position <= 3) {
			listItem.SetPrizeItemPanel (playerInfo.Position);
		} else {
			listItem.SetDefaultItemPanel ();
		}
		// Every other row hides the button, so a cell set earlier for a fighting player loses its
		// watch button.
		if (playerInfo.Position < 10 && playerInfo.Availability == TopPlayerAvailability.Fighting) {
			listItem.SetButton (
				LocalizationManager.Instance.GetLocalizedValue ("watch"),
				delegate {
					Debug.Log ("_button clicked");
					UnityEngine.Analytics.Analytics.CustomEvent ("CupsWatchFight");
					ConnectionController.Instance.StartWatching (new JSString (playerInfo.PlayerId), new Callback (delegate (JSArray args, JSTPError error) {
						if (error != null) {
							Debug.Log ("StartWatching failed");
						} else {
							Debug.Log ("args:" + args);
							MusicManager.Instance.StopBattleMusic ();
							MusicManager.Instance.StopMenuMusic ();
							var fightComponent = GameController.Instance.FightComponent;
							fightComponent.FightContextHandler (args, true);
						}
					}));
				});
		} else {
			// Hiding here also covers top-ten players whose Availability is anything but Fighting.
			listItem.DisableButton ();
		}

		listItem.SetOnClickAction (delegate {
			ConnectionController.Instance.GetUserContext (new JSString (playerInfo.PlayerId), new Callback (delegate (JSArray args, JSTPError error) {
				if (error == null) {
					var context = (JSObject) args[0];
					_cupsLogicHandler.ShowPlayerInfo(context);
				}
			}));
		});
	}
}
