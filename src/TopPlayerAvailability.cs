/// <summary>
/// Unknown is 6; the default 0 reads as Offline, not Unknown.
/// </summary>
public enum TopPlayerAvailability
{
	// Player is offline, fighting another player or consuming a store purchase.
	Offline,

	// The player is online, but is fighting against another player at the moment.
	Fighting,

	// The player is waiting to be challenged, or restarted a match with the same opponent.
	ReadyForFight,

	// This player is online, but has pending invitation to fight with different opponent.
	AlreadyInvited,

	// This player is online, but is now banned.
	NotAvailableCauseBan,

	// Player is studying in School.
	Studying,

	// For unknow statuses.
	Unknown
}
