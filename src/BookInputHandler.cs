using UnityEngine;

/// <summary>
/// Class that handles user inputs in the book window that opens when player taps on the chat book icon.
/// </summary>
public class BookInputHandler : MonoBehaviour
{
    /// <summary>
    /// Each button method below raises its event with no null check, so BookController must
    /// subscribe before any press.
    /// </summary>
    public delegate void InvenotryTabPressDelegate();
    public event InvenotryTabPressDelegate InventoryTabPressed;
    public delegate void SkillsTabPressDelegate();
    public event SkillsTabPressDelegate SkillsTabPressed;
    public delegate void StatisticsTabPressDelegate();
    public event StatisticsTabPressDelegate StatisticsTabPressed;
    public delegate void ExitPressDelegate();
    public event ExitPressDelegate ExitPressed;
    public void ExitButton()
    {
        ExitPressed();
    }
    public void InventoryTab()
    {
        InventoryTabPressed();
    }
    public void SkillsTab()
    {
        SkillsTabPressed();
    }
    public void StatisticsTab()
    {
        StatisticsTabPressed();
    }
}
