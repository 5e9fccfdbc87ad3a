/*
 * Declares a Reward subclass that adds nothing beyond its base constructor.
 */
using UnityEngine;

public class UpdateReward : Reward
{
    public UpdateReward(RewardType type, int gemsAmount) : base(type, gemsAmount) { }
}
