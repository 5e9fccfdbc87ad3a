/// <summary>
/// Game scenes; Unknown is 0, so a default value means no known scene.
/// </summary>
public enum QZScene
{
  Unknown,
	Logo,
  Loading,
	Login,
	CategoryMenu,
	CharacterSelection,
	PlayerName,
	MainScene,
	Shop,
	Fight,
	Map,
	Credits
}
