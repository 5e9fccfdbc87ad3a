/// <summary>
/// Lists fifteen achievement identifiers, which AchievementsLocalizationInfo maps to localization
/// keys.
/// </summary>
public enum Achievements
{
	Student,
	Professional,
	Alchemist, 
	Friend, 
	Nerd,
	Legacy,
	Shopaholic, 
	Fashionist, 
	Geek,
	Pretender,
	Unstoppable, 
	Alpha,
	Regicide,
	Sniper,
	Untouchable
}
