/// <summary>
/// Handles a lost connection after loading: the reconnecting blocker shows while it reconnects, a
/// reconnect logs in again, and when reconnecting fails a few times in a row loading restarts.
/// </summary>
public class ConnectionComponent
{
    private const int MaxAttempts = 3;
    private int _failedAttempts;

    public void EnableDisconnectHandling()
    {
        ConnectionController.Instance.SetDisconnectionHandler(Reconnect);
    }

    public void DisableDisconnectHandling()
    {
        ConnectionController.Instance.SetDisconnectionHandler(null);
    }

    public void ResetConnectionProblemHandling()
    {
        _failedAttempts = 0;
    }

    private void Reconnect()
    {
        ReconnectingBlocker.Instance.StartReconnectingAnimation();
        ConnectionController.Instance.Connect(() =>
        {
            _failedAttempts = 0;
            GameController.Instance.StartLogin();
        }, error =>
        {
            if (++_failedAttempts < MaxAttempts)
            {
                Reconnect();
                return;
            }
            _failedAttempts = 0;
            ReconnectingBlocker.Instance.StopReconnectingAnimation();
            GameController.Instance.StartLoading();
        });
    }
}
