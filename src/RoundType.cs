/// <summary>
/// Round kinds in order, with Undefined as the last value, 6, not zero.
/// </summary>
public enum RoundType
{
	Simple,
	Numbers,
	Map,
	Countdown,
	PreFight,
	Rematch,
	Undefined
}
