/*
 * Parses study slots and reward tiers from server arrays, and updates a slot when the server
 * reports that a study has ended. StudyInfo keeps parallel arrays indexed by slot. StudyRewards
 * holds one tier of rewards with its level range and price. StudyComponent counts the slots that
 * have a category in studiesNotificationNumber. The constructor subscribes to
 * ConnectionController's end-of-study event, so ConnectionController.Instance must exist before a
 * StudyComponent is created.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using JSTP.Types;

public struct StudyInfo
{
    public string[] categories;
    public double[] timers;
    public int length;
    public StudyInfo(int n)
    {
        this.categories = new string[n];
        this.timers = new double[n];
        this.length = n;
    }
}

public struct StudyRewards
{
    public StudyReward[] rewards;
    public int startLvl;
    public int endLvl;
    public int price;
    public StudyRewards(int n)
    {
        this.rewards = new StudyReward[n];
        this.startLvl = this.endLvl = 0;
        this.price = 0;
    }
}

public struct StudyReward
{
    public StudyRewardType type;
    public int gemsReward;
    public int expReward;

    /// <summary>
    /// If both rewards are non-zero, the type is GemsPlusExp. Zero gems gives Exp, even when exp is
    /// also zero. Otherwise the type is Gems. Example: gems 5 and exp 0 give Gems.
    /// </summary>
    public void SetType()
    {
        if(gemsReward != 0 && expReward != 0)
        {
            this.type = StudyRewardType.GemsPlusExp;
        }
        else if(gemsReward == 0)
        {
            this.type = StudyRewardType.Exp;
        }
        else
        {
            this.type = StudyRewardType.Gems;
        }
    }
}
public class StudyComponent
{
    public StudyInfo studyInfo;
    public StudyRewards[] studyRewards;
    public int studiesNotificationNumber = 0;

    public delegate void StudyEndedDelegate();
    public event StudyEndedDelegate StudyEndedEvent;

    public StudyComponent()
    {
        ConnectionController.Instance.OnEndStudyEvent += OnEndStudyHandler;
    }

    public void ParseStudyInfo(JSArray sInfo)
    {
        this.studyInfo = new StudyInfo(sInfo.Length);
        studiesNotificationNumber = 0;
        for(int i = 0; i < sInfo.Length; i++)
        {
            // A slot with a category keeps timers[i] at 0 and is counted. A slot without one keeps
            // categories[i] null and stores its timerEnd.
            this.studyInfo.categories[i] = null;
            var slot = (JSObject)sInfo[i];

            if(slot["category"] != null)
            {
                this.studyInfo.categories[i] = (JSString)slot["category"];
                ++studiesNotificationNumber;
            }
            else
            {
                this.studyInfo.timers[i] = (JSNumber)slot["timerEnd"];
            }
        }
    }
    public void OnEndStudyHandler(JSArray sEndInfo)
    {
        // The event array carries the slot index first and an object with the category second.
        int index = (int)(JSNumber)sEndInfo[0];
        JSObject info = (JSObject)sEndInfo[1];
        this.studyInfo.categories[index] = (JSString)info["category"];
        ++studiesNotificationNumber;
        // The scene name "Main Scene" matches QZScene.MainScene.Name(). The notification check
        // runs only while that scene is active.
        if(SceneManager.GetActiveScene().name == "Main Scene")
        {
            GameObject.FindGameObjectWithTag("Main Scene").GetComponent<MainSceneController>().CheckStudiesNotification();
        }
        if(StudyEndedEvent != null)
        {
            StudyEndedEvent();
        }
    }
    public void ParseStudyRewards(JSArray sRewards)
    {
        this.studyRewards = new StudyRewards[sRewards.Length];
        for(int i = 0; i < sRewards.Length; i++)
        {
            var tier = (JSObject)sRewards[i];
            var rList = (JSArray)tier["rewards"];
            this.studyRewards[i] = new StudyRewards(rList.Length);
            for(int j = 0; j < rList.Length; j++)
            {
                var item = (JSObject)rList[j];
                // Array elements are variables, so these writes change the stored structs in place
                // rather than copies.
                this.studyRewards[i].rewards[j].gemsReward = (int)(JSNumber)item["gems"];
                this.studyRewards[i].rewards[j].expReward = (int)(JSNumber)item["exp"];
                this.studyRewards[i].rewards[j].SetType();
            }
            this.studyRewards[i].startLvl = (int)(JSNumber)tier["startLvl"];
            this.studyRewards[i].endLvl = (int)(JSNumber)tier["endLvl"];
            this.studyRewards[i].price = (int)(JSNumber)tier["upgradePrice"];
        }

    }
}
