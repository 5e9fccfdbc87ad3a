/*
 * Holds the local player's state on top of CommonPlayerContext. ParseMyContext fills it from a
 * server user-context object, reading each field and calling the bonus, reward, achievement and
 * skill parsers. The constructor subscribes to ConnectionController.SubscribersUpdated, so later
 * server pushes update the subscriber count through the Subscribers setter. That setter raises
 * SubscribersCounterChanged only when the value changes. AvailableSkills is derived from Level
 * minus spent skill points and is recomputed after skills are parsed and on level up.
 */
using System.Collections.Generic;
using JSTP.Types;
using Localization;
using UnityEngine;

public class MyPlayerContext : CommonPlayerContext
{
    public SocialInfo GameCenterInfo;
    public SocialInfo FacebookInfo;
    public SocialInfo GooglePlayInfo;
    public int Tutorial;
    public string Language;
    public int Gems;
    public bool ResetSkillsUsed;
    public bool ResetCharUsed;
    public int AcademyLevel;
    public int ShowReview;
    public string ServerMessage;
    public List<Reward> Rewards;
    public JSArray FightInvites;
    public List<SkillBonus> ActiveBonuses;
    public Bonus NewBonus;
    public bool ReportEnable;
    public int AchievementsNotificationNumber;
    public int AvailableSkills;

    private int _subscribers;

    public delegate void SubscribersCounterChangedHandler(int subscribers);

    public event SubscribersCounterChangedHandler SubscribersCounterChanged;

    public int Subscribers
    {
        get { return _subscribers; }
        set
        {
            // Equal values raise nothing: setting 5 to 5 is silent, while setting 5 to 6 notifies
            // with 6.
            if (value != _subscribers)
            {
                _subscribers = value;
                if (SubscribersCounterChanged != null)
                {
                    SubscribersCounterChanged(_subscribers);
                }
            }
        }
    }

    public bool InfinityEnergyDay { get; set; }

    /// <summary>
    /// Fixed sizes of 8 skills and 15 achievement slots; the parsers write into these arrays by
    /// index rather than replacing them.
    /// </summary>
    public int[] PlayerSkills = new int[8];
    public int[] Stars = new int[15];
    public int[] FreshStars = new int[15];
    public int[] Progress = new int[15];

    public MyPlayerContext()
    {
        ConnectionController.Instance.SubscribersUpdated += SubscribersUpdatedHandler;
    }

    #region Handlers

    private void SubscribersUpdatedHandler(JSArray args)
    {
        // The first argument is the new count, passed through the setter so that listeners hear
        // only real changes.
        Subscribers = (int) (JSNumber) args[0];
    }

    #endregion

    #region Parsers

    public void ParseMyContext(JSObject userContext)
    {
        ParseCommonContext(userContext);

        // Social blocks are optional: a missing or non-object value leaves the matching info null.
        var socialObj = userContext["gcInfo"] as JSObject;
        GameCenterInfo = socialObj == null ? null : SocialInfo.Parse(socialObj);

        socialObj = userContext["fbInfo"] as JSObject;
        FacebookInfo = socialObj == null ? null : SocialInfo.Parse(socialObj);

        socialObj = userContext["gpInfo"] as JSObject;
        GooglePlayInfo = socialObj == null ? null : SocialInfo.Parse(socialObj);

        // Fields read with direct casts must be present with the right type; only the social
        // blocks, rewards and serverMessage are optional.
        Tutorial = (int) (JSNumber) userContext["tutorial"];

        Gems = (int) (JSNumber) userContext["gems"];

        Language = (JSString) userContext["language"];
        // The language is applied as soon as it is read.
        LocalizationManager.Instance.SetLanguage(Language);

        ResetSkillsUsed = (JSBool) userContext["resetSkillsUsed"];

        ResetCharUsed = (JSBool) userContext["resetCharUsed"];

        ShowReview = (int) (JSNumber) userContext["showReview"];

        AcademyLevel = (int) (JSNumber) userContext["academyLevel"];

        JSObject newBonus = (JSObject) userContext["newBonus"];
        JSArray activeBonuses = (JSArray) userContext["activeBonuses"];
        ParseNewBonus(newBonus);
        ParseActiveBonuses(activeBonuses);

        Subscribers = (int) (JSNumber) userContext["subscribers"];

        ReportEnable = (JSBool) userContext["reportEnable"];

        JSObject achievements = (JSObject) userContext["achievements"];
        ParseAchievements(achievements);

        JSArray skills = (JSArray) userContext["skills"];
        ParseSkills(skills);

        // When rewards or serverMessage are absent, Rewards and ServerMessage keep whatever they
        // held before.
        if (userContext["rewards"] != null)
        {
            ParseRewards((JSObject) userContext["rewards"]);
        }

        FightInvites = (JSArray) userContext["fightInvites"];

        InfinityEnergyDay = (JSBool) userContext["infinityEnergyDay"];

        if (userContext["serverMessage"] != null)
        {
            ServerMessage = (JSString) userContext["serverMessage"];
        }
    }

    private Bonus ParseOneBonus(JSObject bonusObj)
    {
        Bonus bonus = null;
        string type = (JSString) bonusObj["type"];
        // An unknown type matches no case and yields null.
        switch (type)
        {
            case "skillUp":
                bonus = new SkillBonus((int) (JSNumber) bonusObj["id"],
                    (int) (JSNumber) bonusObj["skill"],
                    (int) (JSNumber) bonusObj["increase"],
                    (double) (JSNumber) bonusObj["timerEnd"]);
                break;
            case "gems":
                bonus = new GemsBonus((int) (JSNumber) bonusObj["id"],
                    (int) (JSNumber) bonusObj["amount"]);
                break;
            case "exp":
                bonus = new ExpBonus((int) (JSNumber) bonusObj["id"], (int) (JSNumber) bonusObj["amount"]);
                break;
        }
        return bonus;
    }

    public void ParseNewBonus(JSObject newBonus)
    {
        // A null input leaves NewBonus cleared.
        NewBonus = null;
        if (newBonus != null)
        {
            NewBonus = ParseOneBonus(newBonus);
        }
    }

    public void ParseRewards(JSObject rewards)
    {
        // A fresh list is built on each call. Each of update, monthTop and invites is added only
        // when its key is present, in that order.
        Rewards = new List<Reward>();
        if (rewards["update"] != null)
        {
            var update = (JSObject) rewards["update"];
            Rewards.Add(new UpdateReward(RewardType.Update,
                (int) (JSNumber) update["gems"]));
        }
        if (rewards["monthTop"] != null)
        {
            var monthTop = (JSObject) rewards["monthTop"];
            Rewards.Add(new MonthTopReward(RewardType.MonthTop,
                (int) (JSNumber) monthTop["gems"], (int) (JSNumber) monthTop["position"]));
        }
        if (rewards["invites"] != null)
        {
            var invites = (JSObject) rewards["invites"];
            var users = (JSArray) invites["users"];
            var count = users.Length;
            var userIds = new string[count];
            for (var i = 0; i < count; i++)
            {
                userIds[i] = (JSString) users[i];
            }
            Rewards.Add(new InvitesReward(RewardType.Invites,
                (int) (JSNumber) invites["gems"],
                userIds));
        }
    }

    public void ParseActiveBonuses(JSArray activeBonuses)
    {
        ActiveBonuses = new List<SkillBonus>();
        var count = activeBonuses.Length;
        for (var i = 0; i < count; i++)
        {
            var bonusObj = (JSObject) activeBonuses[i];
            // Every entry must parse as a skillUp bonus: gems or exp entries fail the cast, while
            // an unknown type adds null.
            var bonus = (SkillBonus) ParseOneBonus(bonusObj);
            ActiveBonuses.Add(bonus);
        }
    }

    public void ParseAchievements(JSObject achievements)
    {
        var progress = (JSArray) achievements["progress"];
        // Values are copied by index into the fixed 15-slot arrays. A longer array throws
        // IndexOutOfRangeException, and a shorter one leaves later slots at their old values.
        for (var i = 0; i < progress.Length; i++)
        {
            Progress[i] = (int) (JSNumber) progress[i];
        }

        AchievementsNotificationNumber = 0;
        var freshStars = (JSArray) achievements["freshStars"];
        for (var i = 0; i < freshStars.Length; i++)
        {
            FreshStars[i] = (int) (JSNumber) freshStars[i];
            // The notification number is the sum of fresh stars; for example [1, 0, 2] gives 3.
            AchievementsNotificationNumber += FreshStars[i];
        }

        var stars = (JSArray) achievements["stars"];
        for (var i = 0; i < stars.Length; i++)
        {
            Stars[i] = (int) (JSNumber) stars[i];
        }
    }

    public void ParseSkills(JSArray skills)
    {
        // Loops over the 8 local slots, so the server array needs at least 8 entries, and any
        // extra entries are ignored.
        for (var i = 0; i < PlayerSkills.Length; i++)
        {
            PlayerSkills[i] = (int) (JSNumber) skills[i];
        }
        CheckAvailableSkills();
    }

    #endregion

    #region Methods

    public void CheckAvailableSkills()
    {
        var sum = 0;
        for (var i = 0; i < PlayerSkills.Length; i++)
        {
            sum += PlayerSkills[i];
        }
        // Level minus spent points: level 10 with skills summing to 7 leaves 3.
        AvailableSkills = Level - sum;
    }

    protected override void OnLevelUp()
    {
        base.OnLevelUp();

        CheckAvailableSkills();
    }

    #endregion
}
