/*
 * Makes the Image ignore clicks on pixels whose alpha is below alphaThreshold.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AlphaButton : MonoBehaviour
{
    public float alphaThreshold = 0.01f;

    void Start()
    {
        GetComponent<Image>().alphaHitTestMinimumThreshold = alphaThreshold;
    }
}
