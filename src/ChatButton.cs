/*
 * Switches the chat button's icon between its open and close sprites and turns clicking on and
 * off; Chat calls it around the open and close animation.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChatButton : MonoBehaviour
{
    [SerializeField] private Sprite _closeChatSprite;
    [SerializeField] private Sprite _openChatSprite;

    private Image _buttonImage;
    private Button _button;

    private void Start()
    {
        // Both components are fetched in Start, so the other methods work only after Start has
        // run.
        _buttonImage = GetComponent<Image>();
        _button = GetComponent<Button>();
    }

    public void SetCloseChatSprite()
    {
        _buttonImage.sprite = _closeChatSprite;
    }

    public void SetOpenChatSprite()
    {
        _buttonImage.sprite = _openChatSprite;
    }

    public void Enable()
    {
        _button.interactable = true;
    }
    
    public void Disable()
    {
        _button.interactable = false;
    }
}
