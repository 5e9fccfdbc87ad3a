/*
 * Row model for the top, friends and subscribers lists. ParseMany builds it from a server JSArray,
 * one PlayerForTop per element in the same order; an empty array gives an empty result.
 */
using JSTP.Types;

public class PlayerForTop {
	/// <summary>
	/// Availability and FriendStatus start as Unknown, and they keep that value when the server
	/// omits them.
	/// </summary>
	public PlayerForTop () {
		FriendStatus = FriendStatus.Unknown;
		Availability = TopPlayerAvailability.Unknown;
	}

	public int Position { get; set; }
	public string PlayerId { get; set; }
	public SocialInfo FacebookInfo { get; set; }
	public SocialInfo GameCenterInfo { get; set; }
	public SocialInfo GooglePlayInfo { get; set; }
	public string Name { get; set; }
	public Character Character { get; set; }
	public string CountryCode { get; set; }
	public int Cups { get; set; }
	public int Level { get; set; }
	public TopPlayerAvailability Availability { get; set; }
	public int BanTime { get; set; }
	public FriendStatus FriendStatus { get; set; }

	public static PlayerForTop[] ParseMany (JSArray array) {
		var players = new PlayerForTop[array.Length];
		for (var i = 0; i < array.Length; i++) {
			var player = new PlayerForTop ();
			var context = (JSObject) array[i];
			player.Position = (int) (JSNumber) context["position"];
			player.PlayerId = (string) (JSString) context["playerId"];
			// The three social infos are optional: `as` yields null when the value is not a
			// JSObject, and the info then stays null. Fields without such a check are cast
			// directly.
			var gcObject = context["gcInfo"] as JSObject;
			player.GameCenterInfo = gcObject == null ? null : SocialInfo.Parse(gcObject);
			var fbObject = context["fbInfo"] as JSObject;
			player.FacebookInfo = fbObject == null ? null : SocialInfo.Parse(fbObject);
			var gpObject = context["gpInfo"] as JSObject;
			player.GooglePlayInfo = gpObject == null ? null : SocialInfo.Parse(gpObject);
			player.Name = (string) (JSString) context["name"];
			player.Character = (Character) (int) (JSNumber) context["character"];
			player.CountryCode = (string) (JSString) context["countryCode"];
			player.Cups = (int) (JSNumber) context["cups"];
			var levelInfo = (JSObject) context["levelInfo"];
			player.Level = (int) (JSNumber) levelInfo["lvl"];

			// The available value is read only when it is present. timeLeftInMin is read only for
			// NotAvailableCauseBan, so BanTime stays 0 for any other availability.
			if (context["available"] != null) {
				player.Availability = (TopPlayerAvailability) (int) (JSNumber) context["available"];
				if (player.Availability == TopPlayerAvailability.NotAvailableCauseBan) {
					player.BanTime = (int) (JSNumber) context["timeLeftInMin"];
				}
			}
			if (context["friendStatus"] != null) {
				player.FriendStatus = (FriendStatus) (int) (JSNumber) context["friendStatus"];
			}

			players[i] = player;
		}
		return players;
	}
}
