/*
 * Scene-persistent singleton that holds two overlay images, a call-blocking one and a
 * hard-blocking one. Each Block/Unblock pair only enables or disables one of them. The first
 * instance becomes Instance, and any later copy destroys its own GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

public class InteractionBlocker : MonoBehaviour
{
    public static InteractionBlocker Instance { get; private set; }
    [SerializeField]
    private Image _callsBlockingPanel;
    [SerializeField]
    private Image _hardBlockingPanel;


    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }

        DontDestroyOnLoad(gameObject);
    }

    public void BlockCall()
    {
        _callsBlockingPanel.enabled = true;
    }

    public void UnblockCall()
    {
        _callsBlockingPanel.enabled = false;
    }

    public void BlockHard()
    {
        _hardBlockingPanel.enabled = true;
    }

    public void UnblockHard()
    {
        _hardBlockingPanel.enabled = false;
    }
}
