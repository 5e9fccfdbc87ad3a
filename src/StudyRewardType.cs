/// <summary>
/// GemsPlusExp is its own value 2, not Gems | Exp, which is 1.
/// </summary>
public enum StudyRewardType
{
	Gems, 
	Exp, 
	GemsPlusExp
}
