/// <summary>
/// A reward that also carries the position filled into the month-top message.
/// </summary>
public class MonthTopReward : Reward {
    public int Position { get; set; }

    public MonthTopReward(RewardType type, int gemsAmount, int position) : base(type, gemsAmount)
	{
        Position = position;
	}

}
