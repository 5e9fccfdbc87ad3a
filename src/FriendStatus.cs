/// <summary>
/// Numbered by position: NotFriend is 0 and the default, while Unknown is 7, not 0.
/// </summary>
public enum FriendStatus
{
	// This player is not your friend.
	NotFriend,

	// You have requested friendship with this player (awaiting response).
	Requested,

	// This player is a BeGenius friend.
	Subscriber,

	// This player is a Begenius friend and also FriendStatus == Subscriber, BeGeniusStatus == Subscriber.
	BeGeniusFriend,

	// This player is a Facebook friend.
	FacebookFriend,

	// This player is a GameCenter friend.
	GameCenterFriend,

	// this player is a GooglePlay friend.
	GooglePlayFriend,

	// This player's friend status is unknown.
	Unknown
}
