/*
 * Passes four statistics screen button actions on to matching events. StatisticsWins always raises
 * its event with isFirstTime false. Each event is invoked directly with no null check, so each
 * needs a subscriber before its button is used.
 */
using UnityEngine;

public class StaticticsInputHandler : MonoBehaviour {

	public delegate void ShowStaticticsContentDelegate();
	public event ShowStaticticsContentDelegate ShowStaticticsContentEvent;
    
	public delegate void ShowStatisticsHelpContentDelegate();
	public event ShowStatisticsHelpContentDelegate ShowStatisticsHelpContentEvent;
    
	public delegate void StatisticsWinsDelegate(bool isFirstTime);
	public event StatisticsWinsDelegate StatisticsWinsEvent;
    
	public delegate void StatisticsLossesDelegate();
	public event StatisticsLossesDelegate StatisticsLossesEvent;



    public void ShowStatisticsContent() {
        ShowStaticticsContentEvent();
    }

    public void ShowStatisticsHelpContent() {
        ShowStatisticsHelpContentEvent();
    }

    public void StatisticsWins() {
        StatisticsWinsEvent(false);
    }

    public void StatisticsLosses() {
        StatisticsLossesEvent();
    }

}
