/// <summary>
/// Ways to restore an account: three external services, or the device itself.
/// </summary>
public enum RestoreWay
{
	Facebook, 
	GameCenter, 
	GooglePlay,
	Device
}
