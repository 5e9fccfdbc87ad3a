/// <summary>
/// Four button color choices, from Red at 0 to Transparent at 3.
/// </summary>
public enum ButtonColor
{
	Red,
	Green,
	Neutral,
	Transparent
}
