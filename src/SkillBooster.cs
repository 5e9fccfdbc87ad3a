using System.Collections;
using UnityEngine;
using UnityEngine.UI;

// This class is used to control both info about the skill buff, and that image is not hovering in the middle of nowhere when it's supposed to be in the chat and all.
public class SkillBooster : MonoBehaviour
{
    [SerializeField] 
    private Text boostPlus;
    [SerializeField] 
    private Text boostTimer;

    [SerializeField] 
    private Sprite[] skillIcons;
    
    // This method is used to set both the picture type (based on the skill it aims) and information about the buff.
    public void Boost(SkillBonus skillBonus)
    {
        GetComponent<Image>().sprite = skillIcons[skillBonus.Skill];
        boostPlus.text = "+" + skillBonus.Increase;
        // Server time is estimated as local system time plus the known offset, and the remaining
        // time is converted to seconds. For example, 90000 gives 90 seconds.
        StartCoroutine(LaunchTimer((skillBonus.TimerEnd - (TimeGetter.SystemTime + ConnectionController.Instance.Timediff)) / 1000));
    }

    // This methos is used to launch timer for the time of the buff.
    private IEnumerator LaunchTimer(double timer)
    {
        // The do loop draws the label at least once, even when the boost has already expired. The
        // label is not cleared when it reaches zero.
        do
        {
            boostTimer.text = DoubleSecToTime(timer);
            timer -= Time.deltaTime;
            yield return null;
        } while (timer > 0);
    }
    
    // This method is used to translate seconds into time for timer.
    private string DoubleSecToTime(double seconds)
    {
        // The seconds are truncated to whole seconds before formatting, so 125.7 shows as 02:05.
        return string.Format("{0:00}:{1:00}", ((int) seconds / 60), ((int) seconds % 60));
    }
}
