using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A social account button in the settings: green with the user's name when linked, red when not.
/// </summary>
public class SettingsSocialButton : MonoBehaviour
{
    [SerializeField] private Image background;
    [SerializeField] private Sprite greenSprite;
    [SerializeField] private Sprite redSprite;
    [SerializeField] private Text label;

    public void SetGreen(string socialName, string userName)
    {
        background.sprite = greenSprite;
        label.text = socialName + ": " + userName;
    }

    public void SetRed(string socialName)
    {
        background.sprite = redSprite;
        label.text = socialName;
    }
}
