/// <summary>
/// Five energy kinds: four colors, then INFINITE as the last value, 4.
/// </summary>
public enum EnergyType
{
	YELLOW,
	GREEN,
	BLUE,
	PURPLE,
	INFINITE
}
