/// <summary>
/// Three country codes (Ua, En, Ru), numbered 0 to 2 in order.
/// </summary>
public enum BadWordsCountries
{
	Ua,
	En,
	Ru
}
