/*
 * Works out the size of a map made of two sprites side by side, taken from AssetsLoader.GetMap.
 * Awake puts the two sprites on the renderers. Size reads the renderers when both have sprites and
 * otherwise asks the loader again, so it gives the same answer before Awake has run.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapInfo : MonoBehaviour
{
    [SerializeField] 
    private SpriteRenderer _leftPart;
    
    [SerializeField]
    private SpriteRenderer _rightPart;
    
    /// <summary>
    /// Width is the sum of both halves' widths, while height comes from the left half only.
    /// </summary>
    public Vector2 Size => ImagesLoaded() ? GetImagesSizes() : GetRawImagesSizes();

    /// <summary>
    /// Подгрузка картинок в спрайты
    /// </summary>
    private void Awake()
    {
        // GetMap must return at least two sprites: index 0 goes to the left half and index 1 to
        // the right.
        var images = AssetsLoader.Instance.GetMap();
        _leftPart.sprite = images[0];
        _rightPart.sprite = images[1];
    }

    private bool ImagesLoaded()
    {
        return _leftPart.sprite != null && _rightPart.sprite != null;
    }
    
    private Vector2 GetImagesSizes()
    {
        return new Vector2(_leftPart.sprite.bounds.size.x + _rightPart.sprite.bounds.size.x,
            _leftPart.sprite.bounds.size.y);
    }

    private Vector2 GetRawImagesSizes()
    {
        var raw = AssetsLoader.Instance.GetMap();
        return new Vector2(raw[0].bounds.size.x + raw[1].bounds.size.x, raw[0].bounds.size.y);
    }
}
