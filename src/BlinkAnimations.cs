/// <summary>
/// Two blink animation kinds, one for a correct answer, one for a wrong one.
/// </summary>
public enum BlinkAnimations
{
	CorrectAnswer,
	WrongAnswer
}
