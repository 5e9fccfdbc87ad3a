/*
 * Base row component holding the shared texts and images of a list row. It switches the panel
 * sprite between the default and own-row looks and binds the row's click.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ListItem : MonoBehaviour {
	public TextMeshProUGUI Place;
	public TextMeshProUGUI Level;
	public TextMeshProUGUI CharName;
	public TextMeshProUGUI CupsNumber;
	public Image Flag;
	public Image CharIcon;

	[SerializeField] private Sprite _myItemSprite;
	[SerializeField] private Sprite _defaultSprite;
	[SerializeField] protected Image _itemPanel;

	public void SetDefaultItemPanel () {
		_itemPanel.sprite = _defaultSprite;
	}

	public void SetGreenItemPanel () {
		_itemPanel.sprite = _myItemSprite;
	}

	public void SetOnClickAction (UnityAction action) {
		var button = gameObject.GetComponent<Button>();
		// Listeners are always cleared first, so passing null leaves the row with no click action.
		button.onClick.RemoveAllListeners ();
		if (action != null) {
			button.onClick.AddListener (action);
		}
	}
}
