using UnityEngine;

public static class ScreenSizeChecker
{
    /// <summary>
    /// Tablet screens are squarer than phone screens: a long side under 1.6 times the short side
    /// counts as a tablet (4:3 and 16:10 do, 16:9 does not).
    /// </summary>
    public static bool IsTablet()
    {
        float longSide = Mathf.Max(Screen.width, Screen.height);
        float shortSide = Screen.width + Screen.height - longSide;
        return longSide < 1.6f * shortSide;
    }
}
