using System;

public static class EnergyTypeExtensions
{
    /// <summary>
    /// The tier the shop sells after this one; INFINITE is the last.
    /// </summary>
    public static EnergyType Next(this EnergyType type)
    {
        if (type == EnergyType.INFINITE)
        {
            throw new ArgumentOutOfRangeException(nameof(type), type, null);
        }
        return type + 1;
    }

    /// <summary>
    /// The lowercase key prefix, as in "greenEnergyShopDescription".
    /// </summary>
    public static string StringValue(this EnergyType type)
    {
        return type.ToString().ToLowerInvariant();
    }
}
