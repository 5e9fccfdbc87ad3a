/// <summary>
/// Shared float scaling constants: size factors and markups, a speed for each of the two modes, and
/// a small tolerance.
/// </summary>
public static class ScalingKoefs
{
	public const float SmallWindow = 0.5f;
	public const float LittleSizeOffset = 1.035f; 
	public const float MiddleSizeOffset = 1.15f; 
	public const float BigMarkUp = 1.3f; 
	public const float SmallMarkUp = 0.7f; 
	public const float WindowModeSpeed = 15f;
	public const float MarkUpModeSpeed = 3f;
	public const float Epsilon = 0.05f;
}
