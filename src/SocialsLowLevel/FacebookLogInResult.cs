namespace SocialsLowLevel
{
    /// <summary>
    /// Success is the same value as LoggedIn, the one Facebook.LogIn reports.
    /// </summary>
    public enum FacebookLogInResult
    {
        LoggedIn,
        Error,
        Canceled,
        Success = LoggedIn
    }
}
