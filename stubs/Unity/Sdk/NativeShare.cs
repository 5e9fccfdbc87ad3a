// A plain stand-in for the NativeShare plugin: no share sheet here, so the shared text goes to the log.
using UnityEngine;

public static class NativeShare
{
    public static void Share(string body, string filePath = null, string url = null, string subject = "", string mimeType = "text/html", bool chooser = false, string chooserText = "Select sharing app") =>
        Debug.Log("NativeShare: " + body);
}
