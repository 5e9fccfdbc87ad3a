/// <summary>
/// FromLeft is 0 and the default; Player and Enemy are 1 and 2.
/// </summary>
public enum SlideAnimations
{
	FromLeft,
	Player,
	Enemy
}
