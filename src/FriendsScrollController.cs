/*
 * Fills friends rows from PlayerForTop data. SetItem sets the row texts, then branches on whether
 * the row is the local player. The own row gets the green panel, an optional Facebook photo and no
 * badges or buttons. Other rows get a friend badge, an avatar and a second button chosen by
 * Availability, and each press can move a row through several button states, traced at each case
 * below. A row click fetches the player's context and hands it to the CupsLogicHandler.
 */
using System.Collections;
using System.Collections.Generic;
using Galdatro.UI.Button;
using JSTP;
using JSTP.Constants;
using JSTP.Types;
using Localization;
using UnityEngine;

/// <summary>
/// Friends rows; the second button reflects availability and callbacks mutate the shared
/// PlayerForTop, then redraw the same cell while it still shows that player.
/// </summary>
public class FriendsScrollController : SmoothScrollController {
	private readonly CupsLogicHandler _cupsLogicHandler;

	public FriendsScrollController (SmoothScroll scroll, GameObject cellItemPrefab, CupsLogicHandler cupsLogicHandler) : base (scroll, cellItemPrefab) {
		_cupsLogicHandler = cupsLogicHandler;
		Offset = 4;
	}

	public void UpdateList (IList<PlayerForTop> friends) {
		Items = (IList) friends;
	}

	protected override void SetItem (GameObject cell, int index, object info) {
		var playerInfo = (PlayerForTop) info;

		var listItem = cell.GetComponent<SocialListItem>();
		listItem.Place.text = playerInfo.Position.ToString();
		listItem.CharName.text = playerInfo.Name;
		listItem.CupsNumber.text = playerInfo.Cups.ToString();
		listItem.Level.text = playerInfo.Level.ToString();
		listItem.CharIcon.sprite = GeniusesInfo.GetGeniusIcon(playerInfo.Character);
		listItem.Flag.sprite = Resources.Load<Sprite> ("Flags/" + playerInfo.CountryCode);
		var isMe = playerInfo.PlayerId == GameController.Instance.MyPlayerContext.PlayerId;
		if (isMe) {
			listItem.SetGreenItemPanel ();
			// The default avatar is set first so it stays when the player is not logged in to
			// Facebook or no photo is loaded.
			listItem.SetDefaultAvatar ();
			if (GameController.Instance.FacebookComponent.IsLoggedIn) {
				var userPhoto = GameController.Instance.FacebookComponent.UserPhoto;
				if (userPhoto != null) {
					listItem.SetAvatar(userPhoto);
				}
			}
			listItem.DisableBadges();
			listItem.DisableFirstButton();
			listItem.DisableSecondButton();
		} else {
			listItem.SetDefaultItemPanel ();
			listItem.ActivateBadge(playerInfo.FriendStatus);
			// The first button is hidden on every row here; only the second one carries actions.
			listItem.DisableFirstButton();
			if (playerInfo.FriendStatus == FriendStatus.FacebookFriend) {
				var friendPhoto = GameController.Instance.FacebookComponent.GetFriendPhoto (playerInfo.FacebookInfo.Id);
				// Without a loaded photo the default avatar is shown, so a recycled cell keeps no
				// other player's photo.
				if (friendPhoto != null) {
					listItem.SetAvatar(friendPhoto);
				} else {
					listItem.SetDefaultAvatar();
				}
			} else {
				listItem.SetDefaultAvatar();
			}
			var localization = LocalizationManager.Instance;
			switch (playerInfo.Availability) {
				// Offline and ReadyForFight share the green fight-now button. The challenge is
				// sent from the delegate given to CheckFightAvailability. Success sets
				// AlreadyInvited, which on redraw shows the red cancel button; failure sets
				// Unknown, which hides the button.
				case TopPlayerAvailability.Offline:
				case TopPlayerAvailability.ReadyForFight:
					listItem.SetSecondButton(localization.GetLocalizedValue ("fightNow"), ButtonColor.Green, (delegate {
						UnityEngine.Analytics.Analytics.CustomEvent("CupsGoFight");
						GameController.Instance.CheckFightAvailability(delegate {
							ConnectionController.Instance.ChallengePlayer(new JSString(playerInfo.PlayerId), new Callback(delegate(JSArray args, JSTPError error) {
								if (error == null) {
									playerInfo.Availability = TopPlayerAvailability.AlreadyInvited;
									// Redraws the captured cell only while it still shows this
									// player; a list update may have given it another one.
									SetItemIfShown(cell, index, info);
								} else {
									playerInfo.Availability = TopPlayerAvailability.Unknown;
									SetItemIfShown(cell, index, info);
								}
							}));
						}, null);
					}));
					break;
				case TopPlayerAvailability.Fighting:
					// Watching resets Availability to Unknown whether or not it succeeds, so the
					// redrawn row has no second button. On success the music is stopped before the
					// fight context is handled.
					listItem.SetSecondButton(localization.GetLocalizedValue ("watch"), ButtonColor.Neutral, (delegate {
						UnityEngine.Analytics.Analytics.CustomEvent("CupsWatchFight");
						ConnectionController.Instance.StartWatching(new JSString(playerInfo.PlayerId),
							new Callback(delegate(JSArray args, JSTPError error) {
								if (error != null) {
									Debug.Log("StartWatching failed");
									playerInfo.Availability = TopPlayerAvailability.Unknown;
									SetItemIfShown(cell, index, info);
								} else {
									Debug.Log("args:" + args);
									MusicManager.Instance.StopBattleMusic();
									MusicManager.Instance.StopMenuMusic();
									playerInfo.Availability = TopPlayerAvailability.Unknown;
									SetItemIfShown(cell, index, info);
									var fightComponent = GameController.Instance.FightComponent;
									fightComponent.FightContextHandler(args, true);
								}
							}));
					}));
					break;
				case TopPlayerAvailability.AlreadyInvited:
					// A successful cancel reads args[0] into BanTime and sets
					// NotAvailableCauseBan, so the redraw shows the wait label; for example,
					// args[0] = 5 formats the waitMin text with 5.
					listItem.SetSecondButton(localization.GetLocalizedValue("cancel"), ButtonColor.Red, (delegate {
						ConnectionController.Instance.CancelChallenge(new JSString(playerInfo.PlayerId), new Callback(delegate(JSArray args, JSTPError error) {
							Debug.Log ("args: " + args + ", error: " + error);
							if (error == null) {
								var timePassedFromCancel = (int) (JSNumber) args[0];
								playerInfo.Availability = TopPlayerAvailability.NotAvailableCauseBan;
								playerInfo.BanTime = timePassedFromCancel;
								SetItemIfShown(cell, index, info);
							} else {
								playerInfo.Availability = TopPlayerAvailability.Unknown;
								SetItemIfShown(cell, index, info);
							}
						}));
					}));
					break;
				case TopPlayerAvailability.NotAvailableCauseBan:
					// With a null action the label is shown but not interactable, and Transparent
					// hides its background image.
					listItem.SetSecondButton(string.Format(localization.GetLocalizedValue("waitMin"), playerInfo.BanTime), ButtonColor.Transparent, null);
					break;
				case TopPlayerAvailability.Studying:
					listItem.SetSecondButton(localization.GetLocalizedValue("studying"), ButtonColor.Transparent, null);
					break;
				case TopPlayerAvailability.Unknown:
					listItem.DisableSecondButton();
					break;
			}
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

	/// <summary>
	/// Items[index] == info compares references, so a redraw happens only while that slot holds the
	/// same PlayerForTop object. If UpdateList installed a new list whose entry at that index is a
	/// freshly parsed object for the same player, nothing is redrawn. The bounds check covers a
	/// shorter new list.
	/// </summary>
	private void SetItemIfShown (GameObject cell, int index, object info) {
		if (Items != null && index < Items.Count && Items[index] == info) {
			SetItem(cell, index, info);
		}
	}
}
