using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Persistent singleton that fades the screen out before a scene load and back in after it.
/// </summary>
public class LevelChanger : Singleton<LevelChanger>
{
    private const float FadeTime = 0.3f;

    [SerializeField]
    private CanvasGroup _fadePanel;

    /// <summary>
    /// lastBreath runs after the fade-out, while the old scene still exists, just before the load.
    /// </summary>
    public void FadeToLevel(string sceneName, Action lastBreath)
    {
        StartCoroutine(Fade(1, () =>
        {
            if (lastBreath != null)
            {
                lastBreath();
            }
            SceneManager.LoadScene(sceneName);
        }));
    }

    public void InitialLevelFade(Action onFaded = null)
    {
        StartCoroutine(Fade(0, onFaded));
    }

    /// <summary>
    /// The panel blocks input for the whole fade and after a fade-out.
    /// </summary>
    private IEnumerator Fade(float targetAlpha, Action onFaded)
    {
        _fadePanel.blocksRaycasts = true;
        var startAlpha = _fadePanel.alpha;
        for (var time = 0f; time < FadeTime; time += Time.deltaTime)
        {
            _fadePanel.alpha = Mathf.Lerp(startAlpha, targetAlpha, time / FadeTime);
            yield return null;
        }
        _fadePanel.alpha = targetAlpha;
        _fadePanel.blocksRaycasts = targetAlpha > 0;

        if (onFaded != null)
        {
            onFaded();
        }
    }
}
