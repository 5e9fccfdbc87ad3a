/// <summary>
/// Exp bonus carrying an amount; its type is always Exp.
/// </summary>
public class ExpBonus : Bonus
{
    public ExpBonus(int id, int amount) : base(id, BonusTypes.Exp)
    {
        Amount = amount;
    }
    public int Amount { get; set; }

}
