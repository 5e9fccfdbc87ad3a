namespace SocialsLowLevel
{
    /// <summary>
    /// Succeed is the same value as Success, the one GooglePlay.LogIn reports.
    /// </summary>
    public enum GooglePlayLoginResult
    {
        Success,
        Failed,
        Succeed = Success
    }
}
