/// <summary>
/// A reward that also carries the invited users named in the thanks message.
/// </summary>
public class InvitesReward : Reward {
    public string[] Users { get; set; }

    public InvitesReward(RewardType type, int gemsAmount, string[] users) : base (type, gemsAmount)
	{
        Users = users;
	}
}
