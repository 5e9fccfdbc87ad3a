public enum RewardType
{
	Update, 
	MonthTop, 
	Invites
}
