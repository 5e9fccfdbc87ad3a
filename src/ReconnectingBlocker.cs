using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Persistent singleton that, while the game reconnects after a pause, covers the screen with the
/// last frame taken before the pause and runs a loading indicator over it.
/// </summary>
public class ReconnectingBlocker : Singleton<ReconnectingBlocker>
{
    [SerializeField]
    private Image _screenshotPanel;
    [SerializeField]
    private LoadingIndicator _loadingIndicator;

    public void MakeScreenshot()
    {
        var screenshot = ScreenCapture.CaptureScreenshotAsTexture();
        _screenshotPanel.sprite = Sprite.Create(screenshot, new Rect(0, 0, screenshot.width, screenshot.height),
            new Vector2(0.5f, 0.5f), 100);
    }

    /// <summary>
    /// The panel also blocks input until StopReconnectingAnimation.
    /// </summary>
    public void StartReconnectingAnimation()
    {
        _screenshotPanel.enabled = true;
        _loadingIndicator.Show();
    }

    /// <summary>
    /// Does nothing when the animation is not running.
    /// </summary>
    public void StopReconnectingAnimation()
    {
        if (_screenshotPanel.enabled)
        {
            _screenshotPanel.enabled = false;
            _loadingIndicator.Hide();
        }
    }
}
