/// <summary>
/// Three attack strengths numbered 2 to 4, from Strong down to Weak.
/// </summary>
public enum AttacksMembers
{
	Strong = 2,
	Medium = 3,
	Weak = 4
}
