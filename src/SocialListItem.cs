/*
 * Social row used by the friends and subscribers lists. On top of ListItem it shows a photo, two
 * badge images and two configurable buttons. ActivateBadge and DisableBadges set the badge images.
 * SetFirstButton and SetSecondButton share one helper that writes the title, click action,
 * background sprite and visibility.
 */
using Galdatro.UI.Button;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SocialListItem : ListItem {
	[SerializeField] private GameObject _firstButton;
	[SerializeField] private GameObject _secondButton;
	[SerializeField] private Image _photo;
	[SerializeField] private Image _bgBadge;
	[SerializeField] private Image _socialBadge;
	[SerializeField] private Sprite _fbBadgeSprite;
	[SerializeField] private Sprite _gcBadgeSprite;
	[SerializeField] private Sprite _gpBadgeSprite;
	[SerializeField] private Sprite _redButtonSprite;
	[SerializeField] private Sprite _greenButtonSprite;
	[SerializeField] private Sprite _neutralButtonSprite;
	[SerializeField] private Sprite _defaultAvatarSprite;

	public void SetAvatar (Sprite friendPhoto) {
		_photo.sprite = friendPhoto;
	}

	public void SetDefaultAvatar() {
		_photo.sprite = _defaultAvatarSprite;
	}

	public void DisableBadges () {
		_bgBadge.enabled = false;
		_socialBadge.enabled = false;
	}

	/// <summary>
	/// BeGeniusFriend shows only the background badge, Facebook and Game Center show only the
	/// social badge with their sprite, and Google Play shows both. Any other status leaves both
	/// badges as they were.
	/// </summary>
	public void ActivateBadge (FriendStatus status) {
		switch (status) {
			case FriendStatus.BeGeniusFriend:
				_bgBadge.enabled = true;
				_socialBadge.enabled = false;
				break;
			case FriendStatus.FacebookFriend:
				_bgBadge.enabled = false;
				_socialBadge.sprite = _fbBadgeSprite;
				_socialBadge.enabled = true;
				break;
			case FriendStatus.GameCenterFriend:
				_bgBadge.enabled = false;
				_socialBadge.sprite = _gcBadgeSprite;
				_socialBadge.enabled = true;
				break;
			case FriendStatus.GooglePlayFriend:
				_bgBadge.enabled = true;
				_socialBadge.sprite = _gpBadgeSprite;
				_socialBadge.enabled = true;
				break;
		}
	}

	public void DisableFirstButton () {
		_firstButton.SetActive(false);
	}

	public void DisableSecondButton () {
		_secondButton.SetActive(false);
	}

	public void SetFirstButton (string title, ButtonColor color, UnityAction action) {
		SetButton(_firstButton, title, color, action);
	}

	public void SetSecondButton (string title, ButtonColor color, UnityAction action) {
		SetButton(_secondButton, title, color, action);
	}

	private void SetButton (GameObject button, string title, ButtonColor color, UnityAction action) {
		var buttonComponent = button.GetComponent<Button>();
		buttonComponent.GetComponentInChildren<TextMeshProUGUI>().text = title;
		// Listeners are replaced only for a non-null action; null keeps the old listeners but
		// makes the button not interactable.
		if (action != null) {
			buttonComponent.onClick.RemoveAllListeners ();
			buttonComponent.onClick.AddListener (action);
			buttonComponent.interactable = true;
		} else {
			buttonComponent.interactable = false;
		}

		// Transparent only disables the background image, so the title stays visible. A colour
		// other than Green, Red or Neutral keeps whatever sprite the image had.
		if (color == ButtonColor.Transparent) {
			button.GetComponent<Image>().enabled = false;
		} else {
			var image = button.GetComponent<Image>();
			image.enabled = true;
			if (color == ButtonColor.Green) {
				image.sprite = _greenButtonSprite;
			} else if (color == ButtonColor.Red) {
				image.sprite = _redButtonSprite;
			} else if (color == ButtonColor.Neutral) {
				image.sprite = _neutralButtonSprite;
			}
		}
		// The button object is activated on every call, undoing an earlier DisableFirstButton or
		// DisableSecondButton.
		button.SetActive (true);
	}
}
