/// <summary>
/// Two half-slide variants: a simultaneous hit, or pushing, numbered 0 and 1.
/// </summary>
public enum HalfSlideVariations
{
	SimultaneousHit, 
	Pushing
}
