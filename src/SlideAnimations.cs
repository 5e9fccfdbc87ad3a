public enum SlideAnimations
{
	Player,
	Enemy
}
