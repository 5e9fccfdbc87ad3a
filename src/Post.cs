/// <summary>
/// Message data: author name and player id, level, character as an int, text and time.
/// </summary>
public struct Post
{
	public string Name;
	public string PlayerId;
	public int Level;
	public int Character;
	public string Message;
	public string Time;
}
