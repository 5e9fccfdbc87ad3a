/*
 * Fills the character info panel for a character index: the name comes from a localized key built
 * from the index, the categories line joins localized category names, and the description is
 * rebuilt from scratch. The description text is split on '~' into sections, and each section and
 * each divider is instantiated as a child of the element before it, forming one nested chain under
 * the parent object. Each section's height is its rendered line count times the line height, and
 * the scroll content grows by every added height from a base of 200.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Script placed in the Character Info object.
/// </summary>
public class Info : MonoBehaviour
{
	#region Serialized Fields

	[Tooltip("Text component containing character name.")]
	[SerializeField]
	Text geniusName;

	[Tooltip("Text component containing characters category.")]
	[SerializeField]
	Text category;

	[Tooltip("Prefab containing character description section.")]
	[SerializeField]
	GameObject infoText;

	[Tooltip("Content object of character description scroll view.")]
	[SerializeField]
	GameObject infoScrollContent;

	/// <summary>
	/// Only its first child is destroyed on each update; since every later element is nested under
	/// that child, this removes the whole previous description.
	/// </summary>
	[Tooltip("Object that will be parent of character description sections prefabs.")]
	[SerializeField]
	GameObject parent;

	[Tooltip("Divider prefab.")]
	[SerializeField]
	GameObject divider;

	[Tooltip("Initial Y offset in UI units for text sections.")]
	[SerializeField]
	float firstYOffset;

	[Tooltip("Height of a single line.")]
	[SerializeField]
	float lineHeight;

	#endregion
	
	/// <summary>
	/// Sets informstion about character.
	/// </summary>
	/// <param name="charIndex">Character's index.</param>
	/// <returns>None.</returns>
	public void SetCharacterInfo(int charIndex)
    {
		string key = "characterName" + charIndex;
		geniusName.text = Localization.LocalizationManager.Instance.GetLocalizedValue(key);
		category.text = GetCategories((Character)charIndex);

		UpdateInfo(charIndex);
    }

	/// <summary>
	/// Updates character's info.
	/// </summary>
	/// <param name="charIndex">Character's index.</param>
	/// <returns>None.</returns>
	void UpdateInfo(int charIndex)
	{
		string key = "characterDescription" + charIndex;
		string[] sections = Localization.LocalizationManager.Instance.GetLocalizedValue(key).Split('~');
		GameObject lastPrefab = null;

		// Resets the content to the 200-unit base height and scrolls back to the top before the
		// heights of the new elements are added to it.
		infoScrollContent.GetComponent<RectTransform>().sizeDelta = new Vector2(infoScrollContent.GetComponent<RectTransform>().sizeDelta.x, 200f);
		infoScrollContent.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

		if (parent.transform.childCount > 0)
		{
			Destroy(parent.transform.GetChild(0).gameObject);
		}

		for (int i = 0; i < sections.Length; i++)
        {
			GameObject newPrefab = null;

			if (lastPrefab == null)
            {
				newPrefab = Instantiate(infoText, parent.transform);
            }
			else
            {
				newPrefab = Instantiate(infoText, lastPrefab.transform);
            }

			newPrefab.GetComponent<Text>().text = sections[i];

			Canvas.ForceUpdateCanvases(); // Prefab's line count might not update:(
			// For example, a section that renders on 3 lines with a line height of 30 becomes 90
			// units tall, and as the first section it is placed at firstYOffset minus 45.
			float currentLineCount = newPrefab.GetComponent<Text>().cachedTextGenerator.lineCount;
			newPrefab.GetComponent<RectTransform>().sizeDelta = new Vector2(newPrefab.GetComponent<RectTransform>().sizeDelta.x, lineHeight * currentLineCount);

			if (lastPrefab == null)
            {
				newPrefab.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, firstYOffset - (newPrefab.GetComponent<RectTransform>().sizeDelta.y / 2));
			}
			else
            {
				// Later elements are children of the previous element, so their offset is taken
				// from that element rather than from the parent object.
				newPrefab.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 0f - (newPrefab.GetComponent<RectTransform>().sizeDelta.y / 2));
			}

			infoScrollContent.GetComponent<RectTransform>().sizeDelta = new Vector2(infoScrollContent.GetComponent<RectTransform>().sizeDelta.x, infoScrollContent.GetComponent<RectTransform>().sizeDelta.y + newPrefab.GetComponent<RectTransform>().sizeDelta.y);

			lastPrefab = newPrefab;
			
			// A divider goes only between sections, so n sections yield n - 1 dividers, and the
			// next section nests under the divider.
			if (i < sections.Length - 1)
            {
				GameObject newDivider = Instantiate(divider, lastPrefab.transform);
				newDivider.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 0f - (newDivider.GetComponent<RectTransform>().sizeDelta.y / 2));
				infoScrollContent.GetComponent<RectTransform>().sizeDelta = new Vector2(infoScrollContent.GetComponent<RectTransform>().sizeDelta.x, infoScrollContent.GetComponent<RectTransform>().sizeDelta.y + newDivider.GetComponent<RectTransform>().sizeDelta.y);
				lastPrefab = newDivider;
            }
		}
	}

	/// <summary>
	/// Gets all the categories character belongs to.
	/// </summary>
	/// <param name="character">Character's index.</param>
	/// <returns>Localized category names joined with " - ".</returns>
	string GetCategories(Character character)
    {
		Category[] categories = CategoriesInfo.GetCategoriesByCharacter(character);
		string catNames = string.Empty;
		Localization.LocalizationManager localManager = Localization.LocalizationManager.Instance;

		for (int i = 0; i < categories.Length; i++)
        {
			catNames += localManager.GetLocalizedValue(categories[i].StringValue());

			// The separator is added only between names, so two categories give "A - B" and an
			// empty array returns an empty string.
			if (i + 1 < categories.Length)
            {
				catNames += " - ";
            }
        }

		return catNames;
    }
}
