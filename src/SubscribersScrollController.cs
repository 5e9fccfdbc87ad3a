/*
 * Fills rows of players who sent friend requests. Each row shows texts, no badges, a green accept
 * button and a red decline button, and a row click passes the fetched player context to the
 * CupsLogicHandler. Both buttons send ResponseOnFriendRequest with true or false and update the
 * local player's Subscribers count from the reply.
 */
using System.Collections;
using System.Collections.Generic;
using Galdatro.UI.Button;
using JSTP;
using JSTP.Constants;
using JSTP.Types;
using Localization;
using UnityEngine;

public class SubscribersScrollController : SmoothScrollController {
	private readonly CupsLogicHandler _cupsLogicHandler;

	public SubscribersScrollController (SmoothScroll scroll, GameObject cellItemPrefab, CupsLogicHandler cupsLogicHandler) : base (scroll, cellItemPrefab) {
		_cupsLogicHandler = cupsLogicHandler;
		Offset = 4;
	}

	/// <summary>
	/// The list is stored as given; the cast needs an object that also implements the non-generic
	/// IList, such as an array.
	/// </summary>
	public void UpdateList (IList<PlayerForTop> playersForTop) {
		Items = (IList) playersForTop;
	}

	protected override void SetItem (GameObject cell, int index, object info) {
		var playerInfo = (PlayerForTop) info;

		var listItem = cell.GetComponent<SocialListItem>();
		listItem.Place.text = playerInfo.Position + string.Empty;
		listItem.CharName.text = playerInfo.Name;
		listItem.CupsNumber.text = playerInfo.Cups + string.Empty;
		listItem.Level.text = playerInfo.Level + string.Empty;
		listItem.CharIcon.sprite = GeniusesInfo.GetGeniusIcon(playerInfo.Character);
		listItem.Flag.sprite = Resources.Load<Sprite> ("Flags/" + playerInfo.CountryCode);
		listItem.DisableBadges ();
		var localization = LocalizationManager.Instance;
		listItem.SetFirstButton(localization.GetLocalizedValue("accept"), ButtonColor.Green, delegate {
			UnityEngine.Analytics.Analytics.CustomEvent("CupsFriendsInvite", new Dictionary<string, object> {{ "Action", "Accept" }});
			// On success args[0] replaces Subscribers with the server's count; on error the local
			// count drops by one, so 5 becomes 4. The row itself is not redrawn or removed here.
			ConnectionController.Instance.ResponseOnFriendRequest(new JSString(playerInfo.PlayerId), new JSBool(true), new Callback(delegate (JSArray args, JSTPError error) {
				if (error == null) {
					var subscribers = (int) (JSNumber) args[0];
					GameController.Instance.MyPlayerContext.Subscribers = subscribers;
				} else {
					GameController.Instance.MyPlayerContext.Subscribers--;
				}
			}));
		});
		listItem.SetSecondButton(localization.GetLocalizedValue("decline"), ButtonColor.Red, delegate {
			UnityEngine.Analytics.Analytics.CustomEvent("CupsFriendsInvite", new Dictionary<string, object> {{ "Action", "Decline" }});
			// The handling matches accept, with false as the answer.
			ConnectionController.Instance.ResponseOnFriendRequest(new JSString(playerInfo.PlayerId), new JSBool(false), new Callback(delegate (JSArray args, JSTPError error) {
				if (error == null) {
					var subscribers = (int) (JSNumber) args[0];
					GameController.Instance.MyPlayerContext.Subscribers = subscribers;
				} else {
					GameController.Instance.MyPlayerContext.Subscribers--;
				}
			}));
		});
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
