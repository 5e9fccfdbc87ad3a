/// <summary>
/// Four cloud kinds: gems, experience, charisma and book, numbered 0 to 3.
/// </summary>
public enum CloudTypes
{
	Gems, 
	Exp, 
	Charisma, 
	Book
}
