public enum SlideAnimations
{
	FromLeft,
	FromRight
}
