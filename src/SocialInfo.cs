/*
 * Parse builds it from a server object's "id" and "name" strings, stored as Id and UserName.
 */
using JSTP.Types;

public class SocialInfo
{
    public string Id;
    public string UserName;

    #region Public methods

    public static SocialInfo Parse(JSObject jsInfo)
    {
        return new SocialInfo
        {
            Id = (string) (JSString) jsInfo["id"],
            UserName = (string) (JSString) jsInfo["name"]
        };
    }

    #endregion
}
