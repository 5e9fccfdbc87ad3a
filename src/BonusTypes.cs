/// <summary>
/// Three bonus kinds: a skill raise, gems, or experience points.
/// </summary>
public enum BonusTypes
{
	SkillUp, 
	Gems,
	Exp
}
