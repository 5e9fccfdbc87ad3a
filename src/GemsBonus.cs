/// <summary>
/// Gems bonus carrying an amount; its type is always Gems.
/// </summary>
public class GemsBonus : Bonus
{
    public GemsBonus(int id, int amount) : base(id, BonusTypes.Gems)
    {
        Amount = amount;
    }
    public int Amount { get; set; }

}
