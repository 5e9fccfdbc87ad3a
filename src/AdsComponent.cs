using JSTP.Types;

/// <summary>
/// Takes the new ad bonus the server announces; the main scene shows the bonus button for it on
/// its next setup.
/// </summary>
public class AdsComponent
{
    public bool NewBonusArrived { get; set; }

    public AdsComponent()
    {
        ConnectionController.Instance.OnNewBonusEvent += NewBonusHandler;
    }

    private void NewBonusHandler(JSArray args)
    {
        GameController.Instance.MyPlayerContext.ParseNewBonus((JSObject)args[0]);
        NewBonusArrived = true;
    }
}
