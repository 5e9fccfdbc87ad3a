using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// A short message that appears over the UI and goes away by itself.
/// </summary>
public class QuickNotificationManager : MonoBehaviour
{
    private const float ShowTime = 2f;

    private static GameObject _notificationPrefab;

    [SerializeField]
    private TextMeshProUGUI _text;

    /// <summary>
    /// Creates nothing if no object is tagged "UI Canvas".
    /// </summary>
    public static void CreateQuickNotification(string text)
    {
        var canvas = GameObject.FindGameObjectWithTag("UI Canvas");
        if (canvas)
        {
            if (_notificationPrefab == null)
            {
                _notificationPrefab = Resources.Load<GameObject>("Quick Notification");
            }
            var notification = Instantiate(_notificationPrefab, canvas.transform);
            notification.GetComponentInChildren<QuickNotificationManager>()._text.text = text;
        }
    }

    private IEnumerator Start()
    {
        yield return new WaitForSeconds(ShowTime);
        Destroy(gameObject);
    }
}
