/*
 * Sets the Image texture's mip bias to 3, sampling smaller, blurrier mip levels.
 */
using UnityEngine;
using UnityEngine.UI;

public class GBlur : MonoBehaviour
{
    private Image background;

    void Start()
    {
        background = GetComponent<Image>();
        background.material.mainTexture.mipMapBias = 3;
    }
}
