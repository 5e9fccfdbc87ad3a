/*
 * Fades a black overlay image in to 0.4 alpha or out to fully transparent, with at most one fade
 * running at a time. Starting either fade stops the one in progress. If the image's alpha is away
 * from the fade's usual start, the new fade continues from the current alpha instead of jumping.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class ConcentrationPanel : MonoBehaviour
{
	[SerializeField]
	private Image _image;
	[SerializeField]
	private float _speed;

    private Coroutine _lastRoutine;
	private readonly float _minimumAlpha = 0f;
    private readonly float _maximumAlpha = 0.4f;
    private readonly float _alphaTolerance = 0.025f;

	void Start ()
	{
	}

    public void TimeToConcentrate()
    {
        if (_lastRoutine != null)
        {
            StopCoroutine(_lastRoutine);
        }
        _lastRoutine = StartCoroutine(ConcentrateAnimation(true));
    }

    public void TimeToRelax()
    {
        if (_lastRoutine != null)
        {
            StopCoroutine(_lastRoutine);
        }
        _lastRoutine = StartCoroutine(ConcentrateAnimation(false));
    }

    /// <summary>
    /// t grows by _speed per second, so a fade lasts about 1/_speed seconds; a _speed of 2 gives
    /// half a second. The loop exits before drawing t = 1, so the final assignment pins the alpha
    /// exactly to the target.
    /// </summary>
    IEnumerator ConcentrateAnimation(bool isConcentrating)
	{
	    float startAlpha, targetAlpha;
	    if (isConcentrating)
	    {
	        startAlpha = _minimumAlpha;
	        targetAlpha = _maximumAlpha;
	    }
	    else
	    {
            startAlpha = _maximumAlpha;
	        targetAlpha = _minimumAlpha;
        }

	    float currentAlpha = _image.color.a;
	    // If TimeToRelax is called at alpha 0.2 mid fade-in, |0.2 - 0.4| exceeds 0.025, so the
	    // fade-out starts from 0.2 rather than snapping to 0.4.
	    if (Mathf.Abs(currentAlpha - startAlpha) > _alphaTolerance)
	    {
	        startAlpha = currentAlpha;
	    }

        float t = 0f;
	    while (t < 1f)
	    {
	        _image.color = new Color(0, 0, 0, Mathf.Lerp(startAlpha, targetAlpha, t));
            t += _speed * Time.deltaTime;
            yield return 0;
	    }
        _image.color = new Color(0, 0, 0, Mathf.Lerp(startAlpha, targetAlpha, 1f));
        _lastRoutine = null;
    }
}
