/// <summary>
/// Body part slots; Head is 1 and the rest count up to Legs at 5.
/// </summary>
public enum BodyPart

{
	Head = 1,
	LeftHand,
	RightHand,
	TwoHanded,
	Legs
}
