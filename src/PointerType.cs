/// <summary>
/// Pointer kinds marking the player's pick, the enemy's pick, or the correct answer.
/// </summary>
public enum PointerType
{
	Player,
	Enemy,
	Correct
}
