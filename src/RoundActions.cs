/// <summary>
/// Six steps a round can take, from preparing answers to revealing the correct one.
/// </summary>
public enum RoundActions
{
	PrepareAnswers,
	PlayerAnswered,
	EnemyAnswered,
	DoubleAnswer,
	RemoveWrongAnswers,
	ShowCorrectAnswer
}
