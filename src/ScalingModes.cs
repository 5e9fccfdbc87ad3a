/// <summary>
/// Two scaling modes, Window and MarkUp, which ScalingKoefs gives separate speeds for.
/// </summary>
public enum ScalingModes
{
	Window,
	MarkUp
}
