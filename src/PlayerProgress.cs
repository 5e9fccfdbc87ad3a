using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A player's bar: name and health, and an info panel with the skills and the three attacks
/// (strong, neutral, weak) that the book button opens and closes.
/// </summary>
public class PlayerProgress : MonoBehaviour
{
    [SerializeField] private Text playerName;
    [SerializeField] private Text health;
    [SerializeField] private Image healthFill;
    [SerializeField] private GameObject playerInfo;
    [SerializeField] private Text[] skills = new Text[0];
    [SerializeField] private Text[] attacks = new Text[0];

    /// <summary>
    /// Skills not explored yet are hidden. The info panel starts closed.
    /// </summary>
    public void SetPlayerProgress(string name, int health, int maxHealth, int[] sumSkills, int exploredSkillsSum, int[] attacks, bool isLeft)
    {
        playerName.text = name;
        ChangeHealth(health, maxHealth);
        for (int i = 0; i < skills.Length; i++)
        {
            skills[i].gameObject.SetActive(i < exploredSkillsSum);
            skills[i].text = i < sumSkills.Length ? sumSkills[i].ToString() : string.Empty;
        }
        for (int i = 0; i < this.attacks.Length && i < attacks.Length; i++)
        {
            this.attacks[i].text = attacks[i].ToString();
        }
        playerInfo.SetActive(false);
    }

    public void ChangePlayerInfo()
    {
        playerInfo.SetActive(!playerInfo.activeSelf);
    }

    public void ChangeHealth(int newHealth, int maxHealth)
    {
        health.text = newHealth + "/" + maxHealth;
        healthFill.fillAmount = maxHealth > 0 ? (float)newHealth / maxHealth : 0f;
    }
}
