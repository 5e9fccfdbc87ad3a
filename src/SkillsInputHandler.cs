/*
 * Passes the reset-skills button press on to ResetSkillsEvent, which SkillsLogicHandler subscribes
 * to in Awake.
 */
using UnityEngine;

public class SkillsInputHandler: MonoBehaviour {
    public delegate void ResetSkillsDelegate();
    public event ResetSkillsDelegate ResetSkillsEvent;



    public void ResetSkills() {
        ResetSkillsEvent();
    }

}
