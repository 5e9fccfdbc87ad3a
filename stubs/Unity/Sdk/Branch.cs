// A plain stand-in for the Branch SDK: no link service here, so every short link request answers an error.
using System.Collections.Generic;

public delegate void BranchCallbackWithUrl(string url, string error);

public class BranchUniversalObject
{
    public int contentIndexMode;
    public string title;
    public string contentDescription;
}

public class BranchLinkProperties
{
    public string feature;
    public string channel;
    public Dictionary<string, string> controlParams = new Dictionary<string, string>();
}

public static class Branch
{
    public static void registerView(BranchUniversalObject universalObject) { }

    public static void getShortURL(BranchUniversalObject universalObject, BranchLinkProperties linkProperties, BranchCallbackWithUrl callback) =>
        callback(null, "No link service");
}
