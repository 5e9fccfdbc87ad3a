/*
 * Top-list row that adds a prize panel for the first three places and one optional action button.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class DefaultTopListItem : ListItem {
	[SerializeField] private GameObject _button;
	[SerializeField] private Sprite[] _topThreeItemSprites;

	/// <summary>
	/// Positions 1 to 3 select sprite indices 0 to 2.
	/// </summary>
	public void SetPrizeItemPanel (int position) {
		_itemPanel.sprite = _topThreeItemSprites[position - 1];
	}

	public void SetButton (string title, UnityAction action) {
		var button = _button.GetComponent<Button>();
		button.GetComponentInChildren<TextMeshProUGUI>().text = title;
		// Listeners are swapped only for a non-null action; a null action shows the button with
		// its old listeners but not interactable.
		if (action != null) {
			button.onClick.RemoveAllListeners ();
			button.onClick.AddListener (action);
			button.interactable = true;
		} else {
			button.interactable = false;
		}
		_button.SetActive (true);
	}

	public void DisableButton () {
		_button.SetActive (false);
	}
}
