// A plain stand-in for the game's server: the calls the client makes, one handler each, answered from the players' state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using JSTP.Types;
using static GameServer.Js;

namespace GameServer
{
    public partial class Server
    {
        /// <summary>
        /// Builds the table that maps each client call name to a handler, along with the handlers
        /// themselves. Each handler takes the caller's session and argument array and returns the
        /// reply array. The handlers cover sign-in and account restore, account linking, chat,
        /// friends and challenges, purchases, inventory, skills, academy, achievements and video
        /// bonuses. They read and change the shared player records in Players and the post and
        /// invite collections declared here. They check their arguments and throw Refusal with a
        /// numeric code and a key when a call cannot be served. Messages to this or other sessions
        /// go out through Emit, in places wrapped in Then.
        /// </summary>
        Dictionary<string, Func<Session, JSArray, JSArray>> _handlers;
        readonly HashSet<string> _open = new HashSet<string> { "getServerTime", "checkForUpdates", "checkUpdatesForAssetBundles", "checkObjectId", "signIn", "signUp",
            "signOut", "restoreWithDevice", "restoreWithFacebook", "restoreWithGooglePlay", "changeLanguage", "setFirebaseToken" };
        readonly List<JSObject> _posts = new List<JSObject>();
        readonly Dictionary<(string From, string To), long> _invites = new Dictionary<(string, string), long>();

        static string Str(JSArray a, int i) { return a.Length > i ? (string)(a[i] as JSString) : null; }
        static int Int(JSArray a, int i) { return a.Length > i && a[i] is JSNumber n ? (int)n : 0; }
        static JSArray Ok(params JSValue[] v) { return new JSArray(v); }

        Player Find(string id)
        {
            return id != null && Players.TryGetValue(id, out var p) ? p : throw new Refusal(6, "badId");
        }

        void Pay(Player p, int price)
        {
            if (p.Gems < price)
                throw new Refusal(1, "notEnoughGems");
            p.Gems -= price;
        }

        static string Hex(HashAlgorithm h, string text)
        {
            return Convert.ToHexString(h.ComputeHash(Encoding.UTF8.GetBytes(text)));
        }

        void InitHandlers()
        {
            _handlers = new Dictionary<string, Func<Session, JSArray, JSArray>>
            {
                ["getServerTime"] = (s, a) => Ok(N(Now)),
                ["checkForUpdates"] = CheckForUpdates,
                ["checkUpdatesForAssetBundles"] = (s, a) => Ok(S(Str(a, 0) == Data.Setting("assetsVersion").GetString() ? "" : Data.Setting("assetsVersion").GetString())),
                ["checkObjectId"] = (s, a) => Ok(O(("valid", B(Players.Values.Any(p => p.ObjectId == Str(a, 0)))))),
                ["signIn"] = SignIn,
                ["signUp"] = SignUp,
                ["signOut"] = (s, a) => { Leave(s); s.P = null; return Ok(); },
                ["restoreWithDevice"] = (s, a) => Restore(p => p.Devices.Contains(Str(a, 0))),
                ["restoreWithFacebook"] = (s, a) => Restore(p => p.FbId != null && p.FbId == Str(a, 0)),
                ["restoreWithGooglePlay"] = (s, a) => Restore(p => p.GpId != null && p.GpId == Str(a, 0)),
                ["getContext"] = (s, a) => Ok(O(("userContext", WithMessage(s.P, UserContext(s.P))), ("itemExp", From(Data.Setting("itemExp"))),
                    ("studyRewardsInfo", From(Data.Setting("studyRewards"))), ("studyInfo", StudyInfo(s.P)), ("energyInfo", EnergyInfo(s.P)))),
                ["getUserContext"] = (s, a) => Ok(Profile(s.P, Find(Str(a, 0)))),
                ["reviewShowed"] = (s, a) => { s.P.ShowReview = 0; return Ok(); },
                ["changeLanguage"] = (s, a) => { if (s.P != null) s.P.Language = Str(a, 0); return Ok(); },
                ["setFirebaseToken"] = (s, a) => { if (s.P != null) s.P.Token = Str(a, 0); return Ok(); },
                ["changeCharacter"] = ChangeCharacter,

                ["startOpponentSearching"] = StartSearching,
                ["cancelOpponentSearching"] = (s, a) => { _searching.Remove(s); return Ok(); },
                ["categorySelect"] = (s, a) => Fighting(s).Choose(s, Int(a, 0), Int(a, 1)),
                ["tempAnswerSelect"] = (s, a) => Fighting(s).Answer(s, a[0], Int(a, 1), false),
                ["answerSelect"] = (s, a) => Fighting(s).Answer(s, a[0], Int(a, 1), true),
                ["capitulate"] = (s, a) => Fighting(s).Capitulate(s),
                ["offerRematch"] = (s, a) => Fighting(s).OfferRematch(s),
                ["acceptRematch"] = (s, a) => Fighting(s).OfferRematch(s),
                ["startWatching"] = StartWatching,
                ["stopWatching"] = (s, a) => { if (s.Watching != null) s.Watching.Watchers.Remove(s); s.Watching = null; return Ok(); },
                ["startVinciRound"] = StartVinciRound,
                ["challengePlayer"] = ChallengePlayer,
                ["cancelChallenge"] = (s, a) => { _invites.Remove((s.P.Id, Str(a, 0))); return Ok(N(0)); },
                ["acceptChallenge"] = AcceptChallenge,
                ["declineChallenge"] = (s, a) => { _invites.Remove((Str(a, 0), s.P.Id)); return Ok(); },

                ["friendRequest"] = FriendRequest,
                ["responseOnFriendRequest"] = RespondFriendRequest,
                ["removeFriend"] = (s, a) => { var f = Find(Str(a, 0)); f.Friends.Remove(s.P.Id); s.P.Friends.Remove(f.Id); return Ok(); },
                ["getGlobalTop"] = (s, a) => Ok(Top(s.P, Players.Values)),
                ["getCountryTop"] = (s, a) => Ok(Top(s.P, Players.Values.Where(p => p.CountryCode == s.P.CountryCode))),
                ["getFriendsTop"] = (s, a) => Ok(Top(s.P, Players.Values.Where(p => p == s.P || FriendStatus(s.P, p) >= 3))),
                ["getSubscribers"] = (s, a) => Ok(new JSArray(s.P.Requests.Where(Players.ContainsKey).Select((id, i) => (JSValue)ForTop(s.P, Players[id], i + 1)).ToArray())),
                ["getChampionshipInfo"] = (s, a) => Ok(O(("previousTop", Strs(MonthTop().Select(p => p.Name))),
                    ("endsUpTime", N(new DateTimeOffset(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1, 0, 0, 0, TimeSpan.Zero).AddMonths(1).ToUnixTimeMilliseconds())))),
                ["postMessage"] = PostMessage,
                ["mutePlayer"] = (s, a) => { s.P.Muted.Add(Find(Str(a, 0)).Id); return Ok(); },
                ["reportPlayer"] = (s, a) => { Find(Str(a, 0)).Reports++; return Ok(); },

                ["linkFacebookAccount"] = (s, a) => Link(s.P, Str(a, 0), Str(a, 1), a.Length > 2 && a[2] is JSBool f && f, true),
                ["unlinkFacebookAccount"] = (s, a) => { s.P.FbId = s.P.FbName = null; return Ok(); },
                ["updateFbFriends"] = (s, a) => { s.P.FbFriends = ((JSArray)a[0]).ToStringArray().ToList(); return Ok(); },
                ["linkGooglePlayAccount"] = (s, a) => Link(s.P, Str(a, 0), Str(a, 1), a.Length > 2 && a[2] is JSBool f && f, false),
                ["unlinkGooglePlayAccount"] = (s, a) => { s.P.GpId = s.P.GpName = null; return Ok(); },

                ["buyGems"] = BuyGems,
                ["buyEnergy"] = BuyEnergy,
                ["buyItem"] = BuyItem,
                ["equipItem"] = (s, a) => Equip(s.P, Str(a, 0)),
                ["unequipItem"] = (s, a) => Unequip(s.P, Str(a, 0), -1),
                ["unequipItemTo"] = (s, a) => Unequip(s.P, Str(a, 0), Int(a, 1)),
                ["swapItems"] = SwapItems,
                ["resetSkills"] = ResetSkills,
                ["upSkill"] = UpSkill,
                ["exploreSkill"] = ExploreSkill,
                ["upgradeAcademyLevel"] = UpgradeAcademy,
                ["getAchievementReward"] = AchievementReward,
                ["getGratitudeReward"] = (s, a) =>
                {
                    if (!s.P.Rewards.Remove(Str(a, 0), out var gems))
                        throw new Refusal(11, "noReward");
                    s.P.Gems += gems;
                    return Ok(O(("rewards", Rewards(s.P))));
                },
                ["getRewardedVideoBonus"] = TakeBonus,
                ["refuseRewardedVideoBonus"] = (s, a) => { NextBonus(s.P); s.P.Gems += 1; return Ok(N(1)); },
            };
        }

        JSArray CheckForUpdates(Session s, JSArray a)
        {
            var info = a[0] as JSObject ?? new JSObject();
            s.AppVersion = (string)(info["version"] as JSString);
            var latest = Data.Setting("version").GetString();
            if (latest != "" && Version.TryParse(s.AppVersion, out var have) && have < Version.Parse(latest))
                return Ok(O(("version", S(latest))));
            var reply = new JSObject();
            foreach (var file in Data.ClientFiles)
            {
                var key = System.IO.Path.GetFileNameWithoutExtension(file);
                var sent = (string)(info[(key == "additionalnumbers" ? "additionalNumbers" : key) + "Checksum"] as JSString) ?? "";
                var text = Data.Read(file);
                if (!sent.Equals(Hex(SHA256.Create(), text), StringComparison.OrdinalIgnoreCase) && !sent.Equals(Hex(SHA1.Create(), text), StringComparison.OrdinalIgnoreCase))
                    reply[key] = S(text);
            }
            return Ok(reply);
        }

        JSArray Restore(Func<Player, bool> match)
        {
            var p = Players.Values.FirstOrDefault(match);
            return p != null ? Ok(O(("objId", S(p.ObjectId)))) : throw new Refusal(4, "accountDoesNotExist");
        }

        /// <summary>A player signed in elsewhere is told so and let go; runMain and the chat history follow the reply.</summary>
        JSArray SignIn(Session s, JSArray a)
        {
            var p = Players.Values.FirstOrDefault(x => x.ObjectId == Str(a, 0)) ?? throw new Refusal(5, "badObjectId");
            var other = SessionOf(p);
            if (other != null && other != s)
            {
                Emit(other, "anotherDevice");
                Leave(other);
                other.P = null;
            }
            if (Str(a, 1) != null && !p.Devices.Contains(Str(a, 1)))
                p.Devices.Add(Str(a, 1));
            if (s.AppVersion != null && p.AppVersion != null && s.AppVersion != p.AppVersion)
                p.Rewards["update"] = 10;
            p.AppVersion = s.AppVersion ?? p.AppVersion;
            Enter(s, p);
            return Ok();
        }

        void Enter(Session s, Player p)
        {
            Refresh(p, null);
            MonthTopReward(p);
            s.P = p;
            Then(() =>
            {
                Emit(s, "runMain");
                Emit(s, "chatPosts", new JSArray(_posts.Where(post => !p.Muted.Contains((string)(JSString)post["playerId"])).ToArray()));
            });
        }

        JSArray SignUp(Session s, JSArray a)
        {
            var reg = a[0] as JSObject ?? throw new Refusal(2, "badRegistration");
            var name = (string)(reg["name"] as JSString);
            var categories = (reg["categories"] as JSArray)?.ToStringArray();
            var character = reg["character"] is JSNumber c ? (int)c : -1;
            if (string.IsNullOrWhiteSpace(name) || character < 0 || character > 14 || categories == null || categories.Length < 3 || categories.Any(x => !Data.Categories.Contains(x)))
                throw new Refusal(2, "badRegistration");
            var language = (string)(reg["language"] as JSString) ?? "en";
            var p = new Player
            {
                Id = NewId(), ObjectId = Guid.NewGuid().ToString("N"), Name = name.Trim(), Character = character, Categories = categories,
                Language = language, CountryCode = language == "ru" ? "RU" : language == "ua" ? "UA" : "GB", AppVersion = s.AppVersion,
                Studies = new List<Study> { new Study { Category = categories[0] } }
            };
            Players[p.Id] = p;
            var inviter = (string)(reg["inviterId"] as JSString);
            if (inviter != null && Players.TryGetValue(inviter, out var host))
            {
                host.Invited.Add(p.Name);
                host.Rewards["invites"] = Data.Number("InviteFriend") * host.Invited.Count;
                Achieve(host, 5, host.Invited.Count, true);
                PushContext(host);
            }
            Enter(s, p);
            return Ok(S(p.ObjectId));
        }

        string NewId()
        {
            string id;
            do
                id = new string(Enumerable.Range(0, 8).Select(i => "ABCDEFGHJKLMNPQRSTUVWXYZ23456789"[Rnd.Next(32)]).ToArray());
            while (Players.ContainsKey(id));
            return id;
        }

        JSArray ChangeCharacter(Session s, JSArray a)
        {
            var p = s.P;
            var categories = ((JSArray)a[1]).ToStringArray();
            if (p.ResetCharUsed)
                Pay(p, Data.Number("CharReset"));
            p.ResetCharUsed = true;
            p.Character = Int(a, 0);
            p.Categories = categories;
            Achieve(p, 9, 1);
            Then(() => PushContext(p));
            return Ok(O(("character", N(p.Character)), ("categories", Strs(p.Categories)), ("gems", N(p.Gems)), ("resetCharUsed", B(true))));
        }

        JSArray PostMessage(Session s, JSArray a)
        {
            var post = O(("name", S(s.P.Name)), ("playerId", S(s.P.Id)), ("level", N(s.P.Level)), ("character", N(s.P.Character)),
                ("message", S(Str(a, 0))), ("time", N(Now)));
            _posts.Add(post);
            if (_posts.Count > 20)
                _posts.RemoveAt(0);
            Then(() =>
            {
                foreach (var other in Online.Where(o => !o.P.Muted.Contains(s.P.Id)).ToList())
                    Emit(other, "chatPosts", A(post));
            });
            return Ok();
        }

        JSArray Link(Player p, string id, string name, bool force, bool facebook)
        {
            var owner = Players.Values.FirstOrDefault(x => x != p && (facebook ? x.FbId : x.GpId) == id);
            if (owner != null && !force)
                return Ok(O(("error", S("alreadyLinked")), ("context", O(("objectId", S(owner.ObjectId)), ("name", S(owner.Name)), ("levelInfo", LevelInfo(owner))))));
            if (owner != null && facebook)
                owner.FbId = owner.FbName = null;
            else if (owner != null)
                owner.GpId = owner.GpName = null;
            if (facebook)
                (p.FbId, p.FbName) = (id, name);
            else
                (p.GpId, p.GpName) = (id, name);
            return Ok(new JSObject());
        }

        JSArray FriendRequest(Session s, JSArray a)
        {
            var f = Find(Str(a, 0));
            if (f == s.P || f.Friends.Contains(s.P.Id))
                throw new Refusal(12, "alreadyFriends");
            if (s.P.Requests.Remove(f.Id))
                return RespondFriendRequest(s, A(S(f.Id), B(true)));
            if (!f.Requests.Contains(s.P.Id))
                f.Requests.Add(s.P.Id);
            Emit(f, "subscribersUpdated", N(f.Requests.Count));
            return Ok();
        }

        JSArray RespondFriendRequest(Session s, JSArray a)
        {
            var f = Find(Str(a, 0));
            s.P.Requests.Remove(f.Id);
            if (a.Length > 1 && a[1] is JSBool yes && yes && !s.P.Friends.Contains(f.Id))
            {
                s.P.Friends.Add(f.Id);
                f.Friends.Add(s.P.Id);
                Achieve(s.P, 3, s.P.Friends.Count, true);
                Achieve(f, 3, f.Friends.Count, true);
                Then(() => PushContext(f));
            }
            return Ok(N(s.P.Requests.Count));
        }

        JSArray ChallengePlayer(Session s, JSArray a)
        {
            var f = Find(Str(a, 0));
            var other = SessionOf(f);
            if (other == null || other.Fight != null && !other.Fight.Over)
                throw new Refusal(13, "notAvailable");
            _invites[(s.P.Id, f.Id)] = Now + 30000;
            Then(() => Emit(other, "challengeFromFriendReceived", Invite(s.P, f)));
            return Ok();
        }

        JSObject Invite(Player from, Player to)
        {
            return O(("inviter", O(("playerId", S(from.Id)), ("name", S(from.Name)), ("realName", S(from.FbName ?? from.Name)))), ("timerEnd", N(_invites[(from.Id, to.Id)])));
        }

        JSArray Invites(Player p)
        {
            var list = _invites.Where(i => i.Key.To == p.Id && i.Value > Now && Players.ContainsKey(i.Key.From)).Select(i => (JSValue)Invite(Players[i.Key.From], p)).ToArray();
            return list.Length == 0 ? null : new JSArray(list);
        }

        JSArray AcceptChallenge(Session s, JSArray a)
        {
            var inviter = Find(Str(a, 0));
            var other = SessionOf(inviter);
            if (!_invites.Remove((inviter.Id, s.P.Id), out var end) || end < Now || other == null || other.Fight != null && !other.Fight.Over)
                throw new Refusal(3, "challengeCanceled");
            Then(() => StartFight(other, s, null));
            return Ok();
        }

        static readonly string[] GemPacks = { "PileOfGems", "BagOfGems", "SackOfGems", "BoxOfGems", "ChestOfGems" };

        /// <summary>A store receipt {Store, TransactionID, Payload} whose Payload names the product and its purchaseState (0 paid)
        /// credits that pack's gems (the reply is [null, gems]); any other receipt gets code 1 and nothing.</summary>
        JSArray BuyGems(Session s, JSArray a)
        {
            string pack = null;
            try
            {
                var payload = JsonDocument.Parse(JsonDocument.Parse(Str(a, 0) ?? "").RootElement.GetProperty("Payload").GetString()).RootElement;
                if (payload.GetProperty("purchaseState").GetInt32() == 0)
                    pack = GemPacks.FirstOrDefault(g => payload.GetProperty("productId").GetString().EndsWith("." + g.ToLowerInvariant()));
            }
            catch (Exception e) when (e is JsonException || e is KeyNotFoundException || e is InvalidOperationException || e is ArgumentNullException) { }
            if (pack == null)
                return Ok(O(("code", N(1))));
            s.P.Gems += Data.Number(pack);
            return Ok(null, N(s.P.Gems));
        }

        JSArray BuyEnergy(Session s, JSArray a)
        {
            var p = s.P;
            if (p.Energy >= 4)
                throw new Refusal(14, "maxEnergy");
            Pay(p, Data.Number(new[] { "GreenEnergy", "BlueEnergy", "PurpleEnergy", "InfiniteEnergy" }[p.Energy]));
            p.Energy++;
            p.Games = MaxGames(p);
            p.EnergyTimer = 0;
            return Ok(O(("gems", N(p.Gems)), ("achievements", Achievements(p)), ("energyInfo", EnergyInfo(p))));
        }

        JSArray BuyItem(Session s, JSArray a)
        {
            var p = s.P;
            if (!Data.Items.TryGetValue(Str(a, 0) ?? "", out var item) || item.Default || p.Inventory.Contains(item.Name) || p.Equipped.Contains(item.Name))
                throw new Refusal(15, "badItem");
            Pay(p, item.Price);
            Put(p, item.Name, -1);
            AddExp(p, (int)(Data.Setting("itemExp")[item.Skill].GetDouble() * item.Price));
            Achieve(p, 6, 1);
            return Ok(Gear(p));
        }

        /// <summary>Puts an item into an inventory cell (the first free one when cell is -1), adding a column of two cells (the client's
        /// grid, InventoryLogicHandler.SpawnCells) when none is free.</summary>
        static void Put(Player p, string name, int cell)
        {
            if (cell < 0 || cell >= p.Inventory.Count || p.Inventory[cell] != "")
                cell = p.Inventory.IndexOf("");
            if (cell < 0)
                p.Inventory.AddRange(new[] { name, "" });
            else
                p.Inventory[cell] = name;
        }

        JSArray Equip(Player p, string name)
        {
            int cell = p.Inventory.IndexOf(name ?? "");
            if (cell < 0 || name == "")
                throw new Refusal(15, "badItem");
            var part = Data.Items[name].BodyPart;
            var worn = p.Equipped.FirstOrDefault(e => Data.Items[e].BodyPart == part);
            p.Inventory[cell] = "";
            p.Equipped.Add(name);
            if (worn != null)
            {
                p.Equipped.Remove(worn);
                Put(p, worn, cell);
            }
            Achieve(p, 7, 1);
            return Ok(Gear(p));
        }

        JSArray Unequip(Player p, string name, int cell)
        {
            if (!p.Equipped.Remove(name ?? ""))
                throw new Refusal(15, "badItem");
            if (cell >= 0 && cell < p.Inventory.Count && p.Inventory[cell] != "")
            {
                var moved = p.Inventory[cell];
                p.Inventory[cell] = "";
                Put(p, moved, -1);
            }
            Put(p, name, cell);
            return Ok(Gear(p));
        }

        JSArray SwapItems(Session s, JSArray a)
        {
            var inv = s.P.Inventory;
            int target = Int(a, 0), source = Int(a, 1);
            if (target < 0 || source < 0 || target >= inv.Count || source >= inv.Count)
                throw new Refusal(16, "badCell");
            (inv[target], inv[source]) = (inv[source], inv[target]);
            return Ok(Gear(s.P));
        }

        JSArray ResetSkills(Session s, JSArray a)
        {
            var p = s.P;
            if (p.ResetSkillsUsed)
                Pay(p, Data.Number("SkillsReset"));
            p.ResetSkillsUsed = true;
            p.Skills = new int[8];
            var reply = Gear(p);
            reply["resetSkillsUsed"] = B(true);
            return Ok(reply);
        }

        JSArray UpSkill(Session s, JSArray a)
        {
            var p = s.P;
            int skill = Int(a, 0);
            if (skill < 0 || skill > 7 || p.Explored[skill] == 0 || p.Level - p.Skills.Sum() <= 0)
                throw new Refusal(9, "noSkillPoints");
            p.Skills[skill]++;
            Achieve(p, 8, 1);
            return Ok(Gear(p));
        }

        JSArray ExploreSkill(Session s, JSArray a)
        {
            var p = s.P;
            int skill = Int(a, 0);
            if (skill < 4 || skill > 7 || p.Explored[skill] == 1)
                throw new Refusal(17, "badSkill");
            Pay(p, Data.Number(new[] { "ExploreFury", "ExploreRationalism", "ExploreGuile", "ExploreNarcissism" }[skill - 4]));
            p.Explored[skill] = 1;
            Achieve(p, 2, 1);
            return Ok(O(("exploredSkills", Ints(p.Explored)), ("gems", N(p.Gems))));
        }

        /// <summary>Each academy level opens one more study slot (up to six), its category playable at once.</summary>
        JSArray UpgradeAcademy(Session s, JSArray a)
        {
            var p = s.P;
            var levels = Data.Setting("studyRewards");
            int price = p.AcademyLevel < levels.GetArrayLength() ? levels[p.AcademyLevel].GetProperty("upgradePrice").GetInt32() : 0;
            if (price == 0)
                throw new Refusal(18, "maxAcademyLevel");
            Pay(p, price);
            p.AcademyLevel++;
            if (p.Studies.Count < 6)
                p.Studies.Add(new Study { Category = Data.Categories[Rnd.Next(5)] });
            Achieve(p, 1, p.AcademyLevel, true);
            return Ok(O(("user", O(("gems", N(p.Gems)), ("academyLevel", N(p.AcademyLevel)))), ("studyInfo", StudyInfo(p))));
        }

        JSArray AchievementReward(Session s, JSArray a)
        {
            var p = s.P;
            int i = Int(a, 0);
            if (i < 0 || i > 14 || p.Fresh[i] == 0)
                throw new Refusal(11, "noReward");
            for (int star = p.Stars[i] - p.Fresh[i]; star < p.Stars[i]; star++)
                p.Gems += Data.StarReward(i, star);
            p.Fresh[i] = 0;
            return Ok(O(("gems", N(p.Gems)), ("achievements", Achievements(p))));
        }

        void NextBonus(Player p)
        {
            p.BonusId++;
            p.BonusType = p.BonusId % 3;
            p.BonusAt = Now + Data.Setting("bonusTime").GetInt32();
        }

        JSArray TakeBonus(Session s, JSArray a)
        {
            var p = s.P;
            var bonus = Bonus(p) ?? throw new Refusal(19, "noBonus");
            var reply = O(("type", bonus["type"]));
            if (p.BonusType == 0)
                p.Gems += (JSNumber)bonus["amount"];
            else if (p.BonusType == 1)
            {
                AddExp(p, (JSNumber)bonus["amount"]);
                reply["levelInfo"] = LevelInfo(p);
                reply["achievements"] = Achievements(p);
            }
            else
            {
                p.Boosts.Add(new Boost { Id = p.BonusId, Skill = (JSNumber)bonus["skill"], Increase = (JSNumber)bonus["increase"], TimerEnd = (JSNumber)bonus["timerEnd"] });
                foreach (var key in new[] { "maxHealth", "attacks", "sumSkills", "activeBonuses" })
                    reply[key] = UserContext(p)[key];
            }
            NextBonus(p);
            return Ok(reply);
        }
    }
}
