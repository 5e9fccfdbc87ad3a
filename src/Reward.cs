/*
 * Defines the reward kinds, their string keys for server requests, and a base reward holding its
 * type and gem amount; subclasses add invite users or a top position.
 */
using System;

public enum RewardType{
    Update,
    Invites,
    MonthTop
}

public static class RewardTypeExtensions {
    public static string ToRewardTypeString(this RewardType type){
        switch (type)
        {
            case RewardType.Update:
                return "update";
            case RewardType.MonthTop:
                return "monthTop";
            case RewardType.Invites:
                return "invites";
            default:
                // Any value outside the three named members returns null.
                return null;
        }
    }
}

public class Reward {
	public Reward(RewardType type, int gemsAmount)
	{
        Type = type;
        GemsAmount = gemsAmount;
	}

    public RewardType Type { get; set; }
	public int GemsAmount { get; set; }
}
