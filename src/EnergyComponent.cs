using JSTP.Types;

/// <summary>
/// Holds the player's energy: its type, the games left and the refill timer, as the server sends
/// them in energyInfo (context, buyEnergy reply and the energyInfo push).
/// </summary>
public class EnergyComponent
{
    public delegate void EnergyDelegate();
    public event EnergyDelegate EnergyArrivedEvent;
    public event EnergyDelegate EnergyRefill;

    public EnergyType Type { get; private set; }
    public int GamesRemaining { get; private set; }
    public int MaxGames { get; private set; }
    // The count before the level-up refill, which the refill animation starts from.
    public int GamesRemainingBeforeLevelUp { get; private set; }
    // Milliseconds to refill one game.
    public double FillOneTime { get; private set; }
    // Server milliseconds when the next game arrives; 0 when full.
    public double TimerEnd { get; private set; }
    public bool IsEnergyRefill { get; set; }

    public bool EnoughForFight
    {
        get { return Type == EnergyType.INFINITE || GamesRemaining > 0; }
    }

    public EnergyComponent()
    {
        ConnectionController.Instance.OnEnergyInfoEvent += args => ParseEnergyInfo((JSObject)args[0]);
    }

    public void ParseEnergyInfo(JSObject energyInfo)
    {
        GamesRemainingBeforeLevelUp = GamesRemaining;
        Type = (EnergyType)(int)(JSNumber)energyInfo["type"];
        GamesRemaining = (int)(JSNumber)energyInfo["gamesRemaining"];
        MaxGames = (int)(JSNumber)energyInfo["maxGames"];
        FillOneTime = (double)(JSNumber)energyInfo["fillOneTime"];
        TimerEnd = (double)(JSNumber)energyInfo["timerEnd"];
        if (EnergyArrivedEvent != null)
        {
            EnergyArrivedEvent();
        }
    }

    /// <summary>
    /// A level-up fills the energy; the gauge replays the refill once if no gauge is listening.
    /// </summary>
    public void Refill()
    {
        if (GamesRemaining < MaxGames)
        {
            GamesRemainingBeforeLevelUp = GamesRemaining;
            GamesRemaining = MaxGames;
            TimerEnd = 0;
        }
        IsEnergyRefill = true;
        if (EnergyRefill != null)
        {
            EnergyRefill();
        }
    }
}
