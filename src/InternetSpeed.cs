/// <summary>
/// Three connection quality grades, from Perfect at 0 to Bad at 2.
/// </summary>
public enum InternetSpeed
{
	Perfect, 
	Good, 
	Bad
}
