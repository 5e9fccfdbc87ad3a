using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One character in the statistics: its icon and how many fights against it; a click asks for the
/// character's info.
/// </summary>
public class StatisticsItem : MonoBehaviour
{
    [SerializeField] private Image icon;
    [SerializeField] private Text count;

    private Character _character;

    public event Action<Character> Clicked;

    public void Set(Character character, int count)
    {
        _character = character;
        icon.sprite = GeniusesInfo.GetGeniusIcon(character);
        this.count.text = count.ToString();
    }

    public void Click()
    {
        if (Clicked != null)
        {
            Clicked(_character);
        }
    }
}
