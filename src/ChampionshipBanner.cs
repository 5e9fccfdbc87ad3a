/*
 * Shows the top three names of the previous month and counts down once per second until the
 * current period ends, then raises TimerEnded.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using JSTP.Types;
using Localization;

public class ChampionshipBanner : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _previousMonthTop;
    [SerializeField] private Text _endsInText;

    public event Action TimerEnded;

    public void SetUp(string[] top, int endsInSeconds)
    {
        // top must hold at least three entries; only the first three are shown, one numbered line
        // each.
        _previousMonthTop.text = System.String.Format("1) {0}\n2) {1}\n3) {2}", top[0], top[1], top[2]);
        // A coroutine can only start on an active object, so on a hidden banner the names are set
        // but no countdown runs.
        if (gameObject.activeSelf && gameObject.activeInHierarchy)
        {
            StartCoroutine(RunTimer(endsInSeconds));
        }
    }

    private IEnumerator RunTimer(int endsInSeconds)
    {
        while (endsInSeconds > 0)
        {
            var timeLeft = TimeSpan.FromSeconds(endsInSeconds);
            // From one day up the localized format gets days and hours, e.g. 93784 seconds gives 1
            // and 2; below a day it shows hh:mm:ss.
            if (timeLeft.Days > 0)
            {
                _endsInText.text = System.String.Format(LocalizationManager.Instance.GetLocalizedValue("endsInTime"), timeLeft.Days, timeLeft.Hours);
            }
            else
            {
                _endsInText.text = System.String.Format("{0:00}:{1:00}:{2:00}", (int)timeLeft.TotalHours, timeLeft.Minutes, timeLeft.Seconds);
            }
            endsInSeconds--;
            yield return new WaitForSeconds(1);
        }

        // Reached as soon as the loop ends, so a start value of zero or less fires the event at
        // once.
        if (TimerEnded != null)
        {
            TimerEnded();
        }

    }
}
