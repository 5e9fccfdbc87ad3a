/*
 * Turns button clicks on the cups screen into events. Each public method plays the click sound
 * through MusicManager and then raises its one matching event, so listeners react to buttons
 * without holding references to the UI. Every event, whether it has its own delegate type or uses
 * System.Action, takes no arguments, so the same kind of parameterless handler fits all of them.
 */
using UnityEngine;
using UnityEngine.UI;

public class CupsInputHandler : MonoBehaviour
{
    [SerializeField] private InputField findField;

    public event ExitDelegate ExitPressed;
    public delegate void ExitDelegate();

    public event TopButtonDelegate TopButtonPressed;
    public delegate void TopButtonDelegate();

    public event SocialButtonDelegate SocialButtonPressed;
    public delegate void SocialButtonDelegate();

    public event WorldButtonDelegate WorldButtonPressed;
    public delegate void WorldButtonDelegate();

    public event CountryButtonDelegate CountryButtonPressed;
    public delegate void CountryButtonDelegate();

    public event FriendsButtonDelegate FriendsButtonPressed;
    public delegate void FriendsButtonDelegate();

    public event QueriesButtonDelegate QueriesButtonPressed;
    public delegate void QueriesButtonDelegate();

    public event InviteButtonDelegate InviteButtonPressed;
    public delegate void InviteButtonDelegate();

    public event FindRequestDelegate FindPressed;
    public delegate void FindRequestDelegate();

    /// <summary>
    /// These two use System.Action instead of a custom delegate, but they are subscribed to the
    /// same way as the others.
    /// </summary>
    public event System.Action InviteViaShareActionPressed;
    public event System.Action LoginWithFacebookPressed;
    
    public void ExitButton()
    {
        // The sound always plays before the event is raised, so the click is heard whatever the
        // listeners then do.
        MusicManager.Instance.Click();
        ExitPressed();
    }

    public void TopButton()
    {
        MusicManager.Instance.Click();
        TopButtonPressed();
    }

    public void SocialButton()
    {
        MusicManager.Instance.Click();
        SocialButtonPressed();
    }

    public void WorldButton()
    {
        MusicManager.Instance.Click();
        WorldButtonPressed();
    }

    public void CountryButton()
    {
        MusicManager.Instance.Click();
        CountryButtonPressed();
    }

    public void FriendsButton()
    {
        MusicManager.Instance.Click();
        FriendsButtonPressed();
    }

    public void QueriesButton()
    {
        MusicManager.Instance.Click();
        QueriesButtonPressed();
    }

    public void InviteButton()
    {
        MusicManager.Instance.Click();
        InviteButtonPressed();
    }

    public void FindRequest()
    {
        // FindPressed carries no arguments, so listeners get none of the text typed into findField
        // through this event.
        MusicManager.Instance.Click();
       FindPressed();
    }

    public void InviteViaShareAction()
    {
        MusicManager.Instance.Click();
        InviteViaShareActionPressed();
    }

    public void LoginWithFacebook()
    {
        MusicManager.Instance.Click();
        LoginWithFacebookPressed();
    }
}
