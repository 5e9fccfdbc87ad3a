// A plain stand-in for the game's server: a player as kept in players.json, and the shapes the client reads about one.
using System;
using System.Collections.Generic;
using System.Linq;
using JSTP.Types;
using static GameServer.Js;

namespace GameServer
{
    public class Study
    {
        public string Category;
        public long TimerEnd;
    }

    public class Boost
    {
        public int Id, Skill, Increase;
        public long TimerEnd;
    }

    public class Player
    {
        public string Id, ObjectId, Name, Language = "en", CountryCode = "GB", FbId, FbName, GpId, GpName, Token, AppVersion, Message, TopMonth;
        public int Character, Gems = 100, Cups, Level = 1, Exp, Wins, Losses, WinStreak, CurrentStreak, AcademyLevel, ShowReview, Reports, TopPosition;
        public string[] Categories = { "history", "geography", "art" };
        public int[] Skills = new int[8], Explored = { 1, 1, 1, 1, 0, 0, 0, 0 };
        public int[] StrongChars = new int[15], WeakChars = new int[15], StrongCats = new int[5], WeakCats = new int[5];
        public int[] Progress = new int[15], Stars = new int[15], Fresh = new int[15];
        public List<string> Equipped = new List<string>(), Inventory = Enumerable.Repeat("", 8).ToList();
        public List<string> Devices = new List<string>(), FbFriends = new List<string>(), Friends = new List<string>(), Requests = new List<string>(), Muted = new List<string>(), Invited = new List<string>();
        public bool ResetSkillsUsed, ResetCharUsed;
        public int Energy, Games = 5, BonusId, BonusType;
        public long EnergyTimer, BonusAt;
        public List<Study> Studies = new List<Study> { new Study { Category = "history" } };
        public List<Boost> Boosts = new List<Boost>();
        public Dictionary<string, int> Rewards = new Dictionary<string, int>();
    }

    public partial class Server
    {
        public int[] SumSkills(Player p)
        {
            var sum = (int[])p.Skills.Clone();
            foreach (var name in p.Equipped)
                if (Data.Items.TryGetValue(name, out var item) && item.Skill < 8)
                    sum[item.Skill] += item.Value;
            foreach (var b in p.Boosts)
                sum[b.Skill] += b.Increase;
            return sum.Select((v, i) => p.Explored[i] == 1 ? v : 0).ToArray();
        }

        public int MaxHealth(Player p)
        {
            return 100 + 10 * SumSkills(p)[0];
        }

        /// <summary>Strong, neutral and weak attack from strength, enlightenment, charisma and the explored skills.</summary>
        public int[] Attacks(Player p)
        {
            var s = SumSkills(p);
            return new[] { 20 + 3 * s[1] + 2 * s[4], 15 + 2 * s[1] + s[2] + s[5], 10 + s[1] + s[3] + s[6] + s[7] };
        }

        public static int MaxExp(int level)
        {
            return 100 * level;
        }

        public void AddExp(Player p, int exp)
        {
            p.Exp += exp;
            while (p.Exp >= MaxExp(p.Level))
            {
                p.Exp -= MaxExp(p.Level);
                p.Level++;
                // A level-up refills energy, as the client's level-up does (EnergyComponent.Refill).
                if (p.Games < MaxGames(p))
                {
                    p.Games = MaxGames(p);
                    p.EnergyTimer = 0;
                }
            }
        }

        /// <summary>Moves an achievement's progress on (or sets it) and gives the stars whose milestones are reached.</summary>
        public void Achieve(Player p, int index, int value, bool absolute = false)
        {
            p.Progress[index] = absolute ? Math.Max(p.Progress[index], value) : p.Progress[index] + value;
            while (p.Stars[index] < 3 && p.Progress[index] >= Data.Milestone(index, p.Stars[index]))
            {
                p.Stars[index]++;
                p.Fresh[index]++;
            }
        }

        /// <summary>The top list of the championship banner (and of its month-top rewards).</summary>
        public IEnumerable<Player> MonthTop()
        {
            return Players.Values.OrderByDescending(p => p.Cups).Take(3);
        }

        public JSObject Achievements(Player p)
        {
            return O(("progress", Ints(p.Progress)), ("freshStars", Ints(p.Fresh)), ("stars", Ints(p.Stars)));
        }

        public JSObject Equipment(Player p)
        {
            return O(("equipped", Strs(p.Equipped)), ("inventory", Strs(p.Inventory)));
        }

        /// <summary>The keys CommonPlayerContext parses, for the player and for fight players (health given in fights).</summary>
        public JSObject Common(Player p, int? health = null)
        {
            var o = O(("playerId", S(p.Id)), ("name", S(p.Name)), ("character", N(p.Character)), ("countryCode", S(p.CountryCode)),
                ("cups", N(p.Cups)), ("categories", Strs(p.Categories)), ("levelInfo", LevelInfo(p)), ("maxHealth", N(MaxHealth(p))),
                ("attacks", Ints(Attacks(p))), ("sumSkills", Ints(SumSkills(p))), ("exploredSkills", Ints(p.Explored)), ("equipment", Equipment(p)),
                ("statistics", O(("wins", N(p.Wins)), ("losses", N(p.Losses)), ("winStreak", N(p.WinStreak)), ("currentStreak", N(p.CurrentStreak)),
                    ("strongCharacterHistogram", Ints(p.StrongChars)), ("weakCharacterHistogram", Ints(p.WeakChars)),
                    ("strongCategoryHistogram", Ints(p.StrongCats)), ("weakCategoryHistogram", Ints(p.WeakCats)))));
            if (health != null)
                o["health"] = N(health.Value);
            return o;
        }

        public JSObject LevelInfo(Player p)
        {
            return O(("lvl", N(p.Level)), ("exp", N(p.Exp)), ("maxExp", N(MaxExp(p.Level))));
        }

        /// <summary>The reply to the calls that change equipment or skills.</summary>
        public JSObject Gear(Player p)
        {
            return O(("equipment", Equipment(p)), ("sumSkills", Ints(SumSkills(p))), ("attacks", Ints(Attacks(p))), ("maxHealth", N(MaxHealth(p))),
                ("skills", Ints(p.Skills)), ("levelInfo", LevelInfo(p)), ("gems", N(p.Gems)), ("achievements", Achievements(p)));
        }

        static JSObject Social(string id, string name)
        {
            return id == null ? null : O(("id", S(id)), ("name", S(name)));
        }

        public JSObject UserContext(Player p)
        {
            var o = Common(p);
            o["fbInfo"] = Social(p.FbId, p.FbName);
            o["gpInfo"] = Social(p.GpId, p.GpName);
            o["tutorial"] = N(0);
            o["gems"] = N(p.Gems);
            o["language"] = S(p.Language);
            o["resetSkillsUsed"] = B(p.ResetSkillsUsed);
            o["resetCharUsed"] = B(p.ResetCharUsed);
            o["showReview"] = N(p.ShowReview);
            o["academyLevel"] = N(p.AcademyLevel);
            o["newBonus"] = Bonus(p);
            o["activeBonuses"] = new JSArray(p.Boosts.Select(b => (JSValue)O(("type", S("skillUp")), ("id", N(b.Id)), ("skill", N(b.Skill)), ("increase", N(b.Increase)), ("timerEnd", N(b.TimerEnd)))).ToArray());
            o["subscribers"] = N(p.Requests.Count);
            o["reportEnable"] = B(true);
            o["achievements"] = Achievements(p);
            o["skills"] = Ints(p.Skills);
            o["rewards"] = Rewards(p);
            o["fightInvites"] = Invites(p);
            o["infinityEnergyDay"] = B(false);
            return o;
        }

        public JSObject Rewards(Player p)
        {
            var o = new JSObject();
            foreach (var r in p.Rewards)
                o[r.Key] = r.Key == "invites" ? O(("gems", N(r.Value)), ("users", Strs(p.Invited))) : r.Key == "monthTop" ? O(("gems", N(r.Value)), ("position", N(p.TopPosition))) : O(("gems", N(r.Value)));
            return o;
        }

        /// <summary>A player of the championship's top list gets its reward for their place, once a month.</summary>
        public void MonthTopReward(Player p)
        {
            int place = MonthTop().ToList().IndexOf(p) + 1;
            var month = DateTime.UtcNow.ToString("yyyy-MM");
            if (place > 0 && p.TopMonth != month)
            {
                p.TopMonth = month;
                p.TopPosition = place;
                p.Rewards["monthTop"] = Data.Setting("monthTopGems")[place - 1].GetInt32();
            }
        }

        /// <summary>The message setting of server.json goes to each player once, in the context the game asks for.</summary>
        public JSObject WithMessage(Player p, JSObject userContext)
        {
            var message = Data.Setting("message").GetString();
            if (message != "" && p.Message != message)
            {
                userContext["serverMessage"] = S(message);
                p.Message = message;
            }
            return userContext;
        }

        static readonly string[] BonusTypes = { "gems", "exp", "skillUp" };

        public JSObject Bonus(Player p)
        {
            if (p.BonusAt > Now)
                return null;
            var o = O(("type", S(BonusTypes[p.BonusType])), ("id", N(p.BonusId)), ("amount", N(p.BonusType == 0 ? 10 : 50)));
            if (p.BonusType == 2)
                o = O(("type", S("skillUp")), ("id", N(p.BonusId)), ("skill", N(p.BonusId % 4)), ("increase", N(3)), ("timerEnd", N(Now + 1800000)));
            return o;
        }

        public JSObject EnergyInfo(Player p)
        {
            return O(("type", N(p.Energy)), ("gamesRemaining", N(p.Games)), ("maxGames", N(MaxGames(p))),
                ("fillOneTime", N(Data.Setting("fillOneTime").GetInt32())), ("timerEnd", N(p.EnergyTimer)));
        }

        public int MaxGames(Player p)
        {
            return Data.Setting("maxGames")[p.Energy].GetInt32();
        }

        public JSArray StudyInfo(Player p)
        {
            return new JSArray(p.Studies.Select(s => (JSValue)(s.Category != null ? O(("category", S(s.Category))) : O(("timerEnd", N(s.TimerEnd))))).ToArray());
        }

        /// <summary>A friend-status number (FriendStatus) of p as the viewer sees it.</summary>
        public int FriendStatus(Player viewer, Player p)
        {
            if (viewer.Friends.Contains(p.Id))
                return 3;
            if (p.FbId != null && viewer.FbFriends.Contains(p.FbId))
                return 4;
            return viewer.Requests.Contains(p.Id) ? 2 : p.Requests.Contains(viewer.Id) ? 1 : 0;
        }

        public JSObject Profile(Player viewer, Player p)
        {
            var o = Common(p);
            o["friendStatus"] = N(FriendStatus(viewer, p));
            return o;
        }

        /// <summary>A row of a top list (PlayerForTop); available: 0 offline, 1 fighting, 2 ready, 3 challenged by the viewer and not answered yet.</summary>
        public JSObject ForTop(Player viewer, Player p, int position)
        {
            var s = SessionOf(p);
            bool invited = _invites.TryGetValue((viewer.Id, p.Id), out var end) && end > Now;
            return O(("position", N(position)), ("playerId", S(p.Id)), ("name", S(p.Name)), ("character", N(p.Character)),
                ("countryCode", S(p.CountryCode)), ("cups", N(p.Cups)), ("levelInfo", LevelInfo(p)), ("fbInfo", Social(p.FbId, p.FbName)),
                ("gpInfo", Social(p.GpId, p.GpName)), ("available", N(s == null ? 0 : s.Fight != null && !s.Fight.Over ? 1 : invited ? 3 : 2)),
                ("friendStatus", N(FriendStatus(viewer, p))));
        }

        public JSObject Top(Player viewer, IEnumerable<Player> players)
        {
            return O(("top", new JSArray(players.OrderByDescending(p => p.Cups).Take(50).Select((p, i) => (JSValue)ForTop(viewer, p, i + 1)).ToArray())));
        }

        /// <summary>Pushes the player's whole context (the client applies it in place).</summary>
        public void PushContext(Player p)
        {
            Emit(p, "updateGameContext", O(("userContext", UserContext(p)), ("studyInfo", StudyInfo(p)), ("energyInfo", EnergyInfo(p))));
        }

        /// <summary>Once a second: energy refills, study slots and ad bonuses whose timers ran out, expired skill boosts.</summary>
        void Tick()
        {
            foreach (var s in Online.ToList())
                Refresh(s.P, s);
        }

        /// <summary>Applies the timers that ran out, telling the session (none while signing in: the context follows).</summary>
        public void Refresh(Player p, Session s)
        {
            while (p.EnergyTimer > 0 && p.EnergyTimer <= Now)
            {
                p.Games = Math.Min(p.Games + 1, MaxGames(p));
                p.EnergyTimer = p.Games < MaxGames(p) ? p.EnergyTimer + Data.Setting("fillOneTime").GetInt32() : 0;
                Emit(s, "energyInfo", EnergyInfo(p));
                Changed();
            }
            for (int i = 0; i < p.Studies.Count; i++)
                if (p.Studies[i].Category == null && p.Studies[i].TimerEnd <= Now)
                {
                    p.Studies[i].Category = Data.Categories[Rnd.Next(5)];
                    Emit(s, "endStudy", N(i), O(("category", S(p.Studies[i].Category))));
                    Changed();
                }
            if (p.BonusAt > 0 && p.BonusAt <= Now)
            {
                p.BonusAt = 0;
                Emit(s, "newBonus", Bonus(p));
                Changed();
            }
            if (p.Boosts.RemoveAll(b => b.TimerEnd <= Now) > 0)
            {
                if (s != null)
                    PushContext(p);
                Changed();
            }
        }
    }
}
