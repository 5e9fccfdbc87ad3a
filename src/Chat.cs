/*
 * Runs the chat window: it keeps a scroll list of post panels in step with the shared
 * ChatComponent, shows an unread badge while closed, and sends typed messages to the server.
 * Opening and closing take two steps: ShowCloseChat starts the animator and locks the chat button,
 * and OnChatOpened or OnChatClosed then set _isOpen and unlock it. Posts are laid out by hand,
 * with the newest placed at the top and all older panels pushed down by its height. Mute results
 * flow back from PostedPanel through DisableMuteForPlayer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using JSTP.Types;
using JSTP;
using JSTP.Constants;
using TMPro;
using Crosstales.BWF;

public class Chat : MonoBehaviour
{
    [SerializeField] private ChatButton chatButton;
    [SerializeField] private GameObject backgroundPanel;
    [SerializeField] private TMP_InputField messageField;
    [SerializeField] private GameObject postPanel;
    [SerializeField] private GameObject scrollContent;

    [SerializeField] private float firstPostYOffset;
    /// <summary>
    /// Layout values for AddOnePost in scroll content units: the gap between posts, the extra
    /// height per text line beyond the first, and the fixed x of every post.
    /// </summary>
    [SerializeField] private float postYLittleOffset;
    [SerializeField] private float plusExtraPostStringSize;
    [SerializeField] private float postRectXPos;

    [SerializeField] private GameObject chatNotification;

    private Animator _animator;
    /// <summary>
    /// True only between OnChatOpened and OnChatClosed, so messages that arrive while the open
    /// animation plays still go to the badge.
    /// </summary>
    private bool _isOpen;
    private ChatComponent _chatComponent;

    /// <summary>
    /// Update reads the value stored in the previous frame, so a Return press is still sent even if
    /// the field has lost focus by the time this frame checks it.
    /// </summary>
    private bool _isFocused;

    public void OnEnable()
    {
        // Subscribed on each enable and removed on disable, so a hidden chat gets no events;
        // CheckNotifications then shows the count gathered meanwhile.
        _chatComponent = GameController.Instance.ChatComponent;
        _chatComponent.NewMessageArivedEvent += NewMessagesArivedHandler;
        CheckNotifications();
    }

    public void OnDisable()
    {
        _chatComponent.NewMessageArivedEvent -= NewMessagesArivedHandler;
    }

    public void Start()
    {
        _animator = GetComponent<Animator>();
        _isOpen = false;
        // The text is measured with wrapping on: text that would overflow when wrapped is top
        // aligned, shorter text is centred on the left. Wrapping is then turned off again for
        // display.
        messageField.onValueChanged.AddListener(delegate(string str)
        {
            messageField.textComponent.enableWordWrapping = true;
            messageField.textComponent.ForceMeshUpdate();
            if (messageField.textComponent.isTextOverflowing)
            {
                messageField.textComponent.alignment = TextAlignmentOptions.TopLeft;
            }
            else
            {
                messageField.textComponent.alignment = TextAlignmentOptions.Left;
            }

            messageField.textComponent.enableWordWrapping = false;
            messageField.textComponent.ForceMeshUpdate();
        });
    }

    public void Update()
    {
        if (_isFocused && messageField.text != string.Empty && Input.GetKeyDown(KeyCode.Return))
        {
            PostMessage();
        }

        _isFocused = messageField.isFocused;
    }

    private void NewMessagesArivedHandler(int numberOfMessages, Post newPost)
    {
        // While open, the counter is reset and the post is added straight away; while closed, only
        // the badge shows numberOfMessages.
        if (_isOpen)
        {
            _chatComponent.NewMessagesCounter = 0;
            AddOnePost(newPost);
        }
        else
        {
            ActivateNotificationBadge(numberOfMessages);
        }
    }

    public void ShowCloseChat()
    {
        // In both directions the chat button stays disabled until the open or close callback
        // enables it again, and the background stays non-interactable until OnChatOpened.
        if (_isOpen)
        {
            backgroundPanel.SetActive(false);
            chatButton.Disable();
            chatButton.SetOpenChatSprite();
            _animator.SetBool("Open", false);
        }
        else
        {
            // Panels are built before the animation starts, so the list is already filled while
            // the window opens.
            AddAllPosts();
            backgroundPanel.SetActive(true);
            backgroundPanel.GetComponent<Button>().interactable = false;
            chatButton.Disable();
            chatButton.SetCloseChatSprite();
            _animator.SetBool("Open", true);
            Analytics.CustomEvent("MainChat");
        }
    }

    public void OnChatClosed()
    {
        _isOpen = false;
        RemoveAllPosts();
        chatButton.Enable();
    }

    public void OnChatOpened()
    {
        _isOpen = true;
        backgroundPanel.GetComponent<Button>().interactable = true;
        // A zero anchored position scrolls back to the top, where the newest post sits.
        scrollContent.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
        chatNotification.SetActive(false);
        chatButton.Enable();
    }

    public void PostMessage()
    {
        if (messageField.text != string.Empty)
        {
            Analytics.CustomEvent("ChatSMS");
            var message = messageField.text;
            // Line breaks in the platform's NewLine form are removed before sending.
            message = message.Replace(Environment.NewLine, string.Empty);
            
            ConnectionController.Instance.PostMessage(new JSString(message), 
                (JSTP.Types.JSArray args,JSTPError error) => {
                if (error == null)
                {
                    // The field is cleared only on success, so the text is kept if sending fails
                    // and can be sent again.
                    messageField.text = string.Empty;
                    scrollContent.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
                }                
            });
        }
    }

    public void CheckNotifications()
    {
        if (_chatComponent.NewMessagesCounter > 0)
        {
            ActivateNotificationBadge(_chatComponent.NewMessagesCounter);
        }
        else
        {
            chatNotification.SetActive(false);
        }
    }

    public void DisableMuteForPlayer(string playerId)
    {
        // Each panel compares the id itself, so every post from the muted player loses its mute
        // button.
        foreach (Transform child in scrollContent.transform)
        {
            child.gameObject.GetComponent<PostedPanel>().DisableMuteButton(playerId);
        }
    }

    private void ActivateNotificationBadge(int counter)
    {
        chatNotification.SetActive(true);
        // The badge label is the first child of chatNotification; the count is turned into text by
        // appending an empty string.
        chatNotification.transform.GetChild(0).gameObject.GetComponent<Text>().text = counter + string.Empty;
    }


    private void AddOnePost(Post post)
    {
        var currentPostPanel = Instantiate(postPanel, scrollContent.transform);
        currentPostPanel.GetComponent<PostedPanel>().SetPost(post, this);

        // Example: with a base height of 60, three lines and 20 per extra line, the panel becomes
        // 100 tall. Every child, the new one included, then moves down by 100 plus the gap. The
        // new one is then placed at y = -50, so its centre is half its height below the top and it
        // sits above the older posts.
        int extraLines = currentPostPanel.GetComponent<PostedPanel>().GetTextHight() - 1;

        var currentPostRect = currentPostPanel.GetComponent<RectTransform>();
        currentPostRect.sizeDelta = new Vector2(currentPostRect.sizeDelta.x,
            currentPostRect.sizeDelta.y + plusExtraPostStringSize * extraLines);

        foreach (Transform child in scrollContent.transform)
        {
            var childRect = child.gameObject.GetComponent<RectTransform>();
            childRect.anchoredPosition = new Vector2(postRectXPos,
                childRect.anchoredPosition.y - currentPostRect.sizeDelta.y - postYLittleOffset);
        }

        currentPostRect.anchoredPosition = new Vector2(postRectXPos, -currentPostRect.sizeDelta.y / 2);

        // Content height grows by the same amount the older posts moved, so the scroll range
        // covers the whole list.
        scrollContent.GetComponent<RectTransform>().sizeDelta = new Vector2(0,
            scrollContent.GetComponent<RectTransform>().sizeDelta.y + currentPostRect.sizeDelta.y +
            postYLittleOffset);
    }

    private void AddAllPosts()
    {
        // Opening counts as reading every message, so the counter is reset and the content height
        // starts again at zero before the list is rebuilt.
        _chatComponent.NewMessagesCounter = 0;
        scrollContent.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 0);
        foreach (var post in _chatComponent.Posts)
        {
            AddOnePost(post);
        }
    }

    private void RemoveAllPosts()
    {
        foreach (Transform child in scrollContent.transform)
        {
            Destroy(child.gameObject);
        }
    }
}
