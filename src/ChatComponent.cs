using System;
using System.Collections.Generic;
using JSTP.Types;

/// <summary>
/// Keeps the chat posts the server sends (the recent history on entering, then each new post) and
/// counts the ones not read yet.
/// </summary>
public class ChatComponent
{
    public delegate void NewMessageArivedDelegate(int numberOfMessages, Post newPost);
    public event NewMessageArivedDelegate NewMessageArivedEvent;

    public List<Post> Posts { get; private set; }
    public int NewMessagesCounter { get; set; }

    public ChatComponent()
    {
        Posts = new List<Post>();
        ConnectionController.Instance.OnChatPostsEvent += ChatPostsHandler;
    }

    private void ChatPostsHandler(JSArray args)
    {
        var posts = (JSArray)args[0];
        for (int i = 0; i < posts.Length; i++)
        {
            var post = ParsePost((JSObject)posts[i]);
            Posts.Add(post);
            NewMessagesCounter++;
            if (NewMessageArivedEvent != null)
            {
                NewMessageArivedEvent(NewMessagesCounter, post);
            }
        }
    }

    /// <summary>
    /// The time is server milliseconds, shown as the local hour and minute.
    /// </summary>
    private static Post ParsePost(JSObject postObj)
    {
        Post post;
        post.Name = (JSString)postObj["name"];
        post.PlayerId = (JSString)postObj["playerId"];
        post.Level = (int)(JSNumber)postObj["level"];
        post.Character = (int)(JSNumber)postObj["character"];
        post.Message = (JSString)postObj["message"];
        post.Time = DateTimeOffset.FromUnixTimeMilliseconds((long)(double)(JSNumber)postObj["time"])
            .ToLocalTime().ToString("HH:mm");
        return post;
    }
}
