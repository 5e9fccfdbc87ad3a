using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A genius's mouth: closed, or moving through the lip shapes while it talks.
/// </summary>
public class Lips : MonoBehaviour
{
    // closed, then the shapes a, s, y, z
    private Sprite[] _lips;
    private Coroutine _talking;

    public void SetLips(Sprite[] lips, int geniusIndex)
    {
        _lips = lips;
        GetComponent<Image>().sprite = _lips[0];
    }

    public void Talk()
    {
        if (_talking != null)
        {
            StopCoroutine(_talking);
        }
        _talking = StartCoroutine(Talking());
    }

    private IEnumerator Talking()
    {
        var image = GetComponent<Image>();
        var frame = new WaitForSeconds(0.1f);
        for (int i = 0; i < 15; i++)
        {
            image.sprite = _lips[Random.Range(1, _lips.Length)];
            yield return frame;
        }
        image.sprite = _lips[0];
    }
}
