/// <summary>
/// Marks whether a partial answer belongs to the player or the enemy.
/// </summary>
public enum PartialAnswers
{
	Player, 
	Enemy
}
