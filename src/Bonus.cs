/// <summary>
/// Base bonus holding an id and the type that each subclass sets.
/// </summary>
public class Bonus
{
    public Bonus(int id, BonusTypes bonusType)
    {
        Id = id;
        BonusType = bonusType;
    }
    
    public int Id { get; set; }
    public BonusTypes BonusType { get; set; }
}
