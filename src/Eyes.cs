/*
 * Animates a genius's eyes from a four-sprite set: closed, half-closed, open and turned. SetEyes
 * picks the resting sprite and restarts the blink loop. Every 2 to 5 seconds the loop plays
 * half-closed, closed and half-closed for 0.05 s each, then returns to rest.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A genius's eyes: open (turned aside in a fight), blinking now and then.
/// </summary>
public class Eyes : MonoBehaviour
{
    // closed, half-closed, open, turned
    private Sprite[] _eyes;
    private int _openIndex;
    private Coroutine _blinking;

    public void SetEyes(Sprite[] eyes, bool isFightSession)
    {
        _eyes = eyes;
        // The turned sprite (index 3) is the resting look in a fight, the open sprite (index 2)
        // elsewhere.
        _openIndex = isFightSession ? 3 : 2;
        GetComponent<Image>().sprite = _eyes[_openIndex];
        if (_blinking != null)
        {
            // Stops the previous loop so repeated calls never run two loops at once.
            StopCoroutine(_blinking);
        }
        // Unity does not start coroutines on inactive objects. An inactive object keeps the static
        // sprite until SetEyes runs again while it is active.
        if (gameObject.activeInHierarchy)
        {
            _blinking = StartCoroutine(Blinking());
        }
    }

    private IEnumerator Blinking()
    {
        var image = GetComponent<Image>();
        var frame = new WaitForSeconds(0.05f);
        while (true)
        {
            // Each pause is drawn anew, so blinks are not evenly spaced.
            yield return new WaitForSeconds(Random.Range(2f, 5f));
            image.sprite = _eyes[1];
            yield return frame;
            image.sprite = _eyes[0];
            yield return frame;
            image.sprite = _eyes[1];
            yield return frame;
            image.sprite = _eyes[_openIndex];
        }
    }
}
