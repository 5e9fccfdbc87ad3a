/// <summary>
/// Four shop sections: common, items, energy and gems, numbered 0 to 3.
/// </summary>
public enum ShopType
{
	Common, 
	Items,
	Energy,
	Gems
}
