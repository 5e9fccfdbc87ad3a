/// <summary>
/// Five gem pack sizes, ordered from the smallest pile to the largest chest.
/// </summary>
public enum GemPack
{
	PileOfGems, 
	BagOfGems, 
	SackOfGems, 
	BoxOfGems, 
	ChestOfGems
}
