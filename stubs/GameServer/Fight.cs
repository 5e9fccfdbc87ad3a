// A plain stand-in for the game's server: a fight (two players, or a player and a bot) and a study round against Leonardo.
using System;
using System.Collections.Generic;
using System.Linq;
using JSTP.Types;
using static GameServer.Js;

namespace GameServer
{
    /// <summary>One side of a fight; S is null for the bot (and for Leonardo, whose P is null too; he answers numbers and map questions).</summary>
    public class Side
    {
        public Session S;
        public Player P;
        public int Turn, Health, Score;
        public JSValue Answer;
        public long AnsweredAt = long.MaxValue;
        public bool Final, Rematch, Bot;
    }

    public class Fight
    {
        const int Rounds = 9, VinciQuestions = 5, R = 6378137;
        static readonly string[] Types = { "simple", "numbers", "map" };

        readonly Server _srv;
        public readonly Side[] Sides;
        public readonly int Type, Slot;
        public bool Over;
        public readonly Dictionary<Session, int> Watchers = new Dictionary<Session, int>();
        readonly HashSet<string> _used = new HashSet<string>();
        readonly List<int> _wrong = new List<int>();
        int _step, _round, _asked, _curTurn, _qType, _correct, _right;
        bool _chosen, _resolved;
        string _category;
        Question _q;
        long _rematchEnd;

        /// <summary>type 0 is a fight, 3 a study round on study slot `slot` (the second side is Leonardo).</summary>
        public Fight(Server srv, Side a, Side b, int type, int slot = 0)
        {
            _srv = srv;
            Sides = new[] { a, b };
            Type = type;
            Slot = slot;
            foreach (var side in Sides.Where(x => x.S != null))
            {
                side.S.Fight = this;
                side.S.Turn = side.Turn;
            }
        }

        Side Other(Side s) { return s == Sides[0] ? Sides[1] : Sides[0]; }
        Side SideOf(Session s) { return Sides.FirstOrDefault(x => x.S == s) ?? throw new Refusal(20, "notInFight"); }
        Side Chooser { get { return Sides.First(x => x.Turn == _curTurn % 2); } }
        bool Vinci { get { return Type == 3; } }
        int[] Left { get { return Enumerable.Range(0, 4).Except(_wrong).ToArray(); } }

        static readonly HashSet<string> Private = new HashSet<string> { "gemsReward", "expReward", "offerRematch", "challengeAccepted" };

        void Emit(Side side, string name, params JSValue[] args)
        {
            _srv.Emit(side.S, name, args);
            if (!Private.Contains(name))
                foreach (var w in Watchers.Where(w => Sides[w.Value] == side).ToList())
                    _srv.Emit(w.Key, name, args);
        }

        void EmitAll(string name, params JSValue[] args)
        {
            foreach (var side in Sides)
                Emit(side, name, args);
        }

        public JSObject Context(Side me, int type)
        {
            var other = Other(me);
            return O(("type", N(type)), ("player", _srv.Common(me.P, me.Health)), ("enemy", _srv.Common(other.P, other.Health)),
                ("turn", N(me.Turn)), ("numberRoundMaxSteps", N(1)), ("startTime", N(_srv.In(3000))));
        }

        public void Start()
        {
            foreach (var side in Sides)
                side.Health = side.P == null ? 100 : _srv.MaxHealth(side.P);
            if (Vinci)
            {
                _category = Sides[0].P.Studies[Slot].Category;
                _curTurn = Sides[0].Turn;
                Emit(Sides[0], "updatePlayerHealth", N(Sides[0].Health));
                Emit(Sides[0], "updateEnemyHealth", N(Sides[1].Health));
                _srv.At(_srv.In(2000), Ask);
                return;
            }
            foreach (var side in Sides.Where(x => x.S != null))
            {
                var p = side.P;
                if (p.Energy < 4)
                {
                    if (p.Games == _srv.MaxGames(p))
                        p.EnergyTimer = Server.Now + _srv.Data.Setting("fillOneTime").GetInt32();
                    p.Games--;
                }
                Emit(side, "fightContext", Context(side, 0));
                Emit(side, "enemyFound", N(_srv.In(3000)));
            }
            _srv.At(_srv.In(3000), NextRound);
        }

        void NextRound()
        {
            if (Over)
                return;
            if (++_round > Rounds)
            {
                var best = Sides.OrderByDescending(x => x.Health).ThenByDescending(x => x.Score).First();
                End(best, false);
                return;
            }
            _curTurn = _round - 1;
            _chosen = false;
            int step = ++_step;
            long end = _srv.In(10000);
            EmitAll("category", N(_curTurn), N(step), N(end));
            if (Chooser.S == null)
                _srv.At(_srv.In(2000), () => Chosen(step, _srv.Rnd.Next(5)));
            _srv.At(end, () => Chosen(step, _srv.Rnd.Next(5)));
        }

        public JSArray Choose(Session s, int category, int step)
        {
            if (Over || step != _step || _chosen || SideOf(s) != Chooser || category < 0 || category > 4)
                throw new Refusal(7, "badStep");
            Chosen(step, category);
            return new JSArray();
        }

        void Chosen(int step, int category)
        {
            if (Over || step != _step || _chosen)
                return;
            _chosen = true;
            _category = Data.Categories[category];
            EmitAll("selectedCategory", N(category), N(step));
            _srv.At(_srv.In(2000), Ask);
        }

        /// <summary>Rounds go simple, numbers, map; the question is one of the chosen category not asked yet in this fight.</summary>
        void Ask()
        {
            if (Over)
                return;
            _qType = _asked++ % 3;
            var all = _srv.Data.Questions[Types[_qType]];
            var fresh = all.Where(q => !_used.Contains(q.id)).ToArray();
            var pool = fresh.Where(q => q.category == _category).ToArray();
            pool = pool.Length > 0 ? pool : fresh.Length > 0 ? fresh : all;
            _q = pool[_srv.Rnd.Next(pool.Length)];
            _used.Add(_q.id);
            _wrong.Clear();
            var question = O(("text", S(_q.text)), ("id", S(_q.id)), ("type", N(_qType)), ("category", N(Array.IndexOf(Data.Categories, _q.category))));
            if (_qType == 0)
            {
                var order = Enumerable.Range(0, 4).OrderBy(i => _srv.Rnd.Next()).ToArray();
                _correct = Array.IndexOf(order, 0);
                question["answers"] = Strs(order.Select(i => _q.answers[i]));
            }
            else if (_qType == 1)
                question["numberRoundStep"] = N(1);
            int step = ++_step;
            long end = _srv.In(_qType == 2 ? 25000 : 15000);
            EmitAll("question", question, N(step), N(end), N(_curTurn));
            Open(step, end);
        }

        /// <summary>Takes answers for the step until its end (or until every side has answered).</summary>
        void Open(int step, long end)
        {
            _resolved = false;
            foreach (var side in Sides)
            {
                side.Answer = null;
                side.Final = false;
                side.AnsweredAt = long.MaxValue;
            }
            foreach (var bot in Sides.Where(x => x.Bot && (x.P != null || _qType != 0)))
                _srv.At(_srv.In(_srv.Rnd.Next(3000, 9000)), () => { if (step == _step && !_resolved) Record(bot, BotAnswer()); });
            _srv.At(end, () => Resolve(step));
        }

        JSValue BotAnswer()
        {
            var rnd = _srv.Rnd;
            if (_qType == 0)
                return N(rnd.Next(10) < 6 ? _correct : Left[rnd.Next(Left.Length)]);
            if (_qType == 1)
                return N(Math.Round(_q.answer * (0.85 + rnd.NextDouble() * 0.3)));
            var (x, y) = Miller(_q.lat + rnd.Next(-15, 16), _q.lon + rnd.Next(-25, 26));
            return A(N(x), N(y));
        }

        public JSArray Answer(Session s, JSValue answer, int step, bool final)
        {
            var side = SideOf(s);
            if (Over || step != _step || _resolved || side.Final || (_qType == 2 ? !(answer is JSArray a && a.Length == 2) : !(answer is JSNumber n) || _qType == 0 && !Left.Contains((int)n)))
                throw new Refusal(7, "badStep");
            Record(side, answer, final);
            return new JSArray();
        }

        void Record(Side side, JSValue answer, bool final = true)
        {
            side.Answer = answer;
            Emit(side, final ? "playerAnswer" : "tempPlayerAnswer", O(("answer", answer)), N(_step));
            if (!final)
                return;
            side.Final = true;
            side.AnsweredAt = Server.Now;
            int step = _step;
            if (Sides.All(x => x.Final || x.P == null && _qType == 0))
                _srv.At(_srv.In(500), () => Resolve(step));
        }

        /// <summary>How far off an answer is (simple: 0 right, null wrong; numbers: the difference; map: km), null if none.</summary>
        double? Miss(Side side)
        {
            if (side.Answer == null)
                return null;
            if (_qType == 0)
                return (int)(JSNumber)side.Answer == _correct ? 0 : null;
            if (_qType == 1)
                return Math.Abs((JSNumber)side.Answer - _q.answer);
            var point = (JSArray)side.Answer;
            return Km(point[0] as JSNumber, point[1] as JSNumber);
        }

        void Resolve(int step)
        {
            if (Over || step != _step || _resolved)
                return;
            _resolved = true;
            var winner = Sides.Where(x => Miss(x) != null).OrderBy(x => Miss(x)).ThenBy(x => x.AnsweredAt).FirstOrDefault();
            if (_qType == 0 && winner == null && Sides.Any(x => x.Answer != null))
            {
                _wrong.AddRange(Sides.Where(x => x.Answer != null).Select(x => (int)(JSNumber)x.Answer));
                if (Left.Length >= 2)
                {
                    // Both missed: the simple round goes on with the answers nobody has picked yet.
                    int next = ++_step;
                    long end = _srv.In(10000);
                    EmitAll("continueFirstRound", Ints(Left), N(next), N(end));
                    Open(next, end);
                    return;
                }
            }
            var (cx, cy) = Miller(_q.lat, _q.lon);
            int category = Array.IndexOf(Data.Categories, _q.category);
            foreach (var me in Sides)
            {
                var other = Other(me);
                if (other.Answer != null)
                    Emit(me, "enemyAnswer", O(("answer", other.Answer)), N(step));
                var correct = _qType == 0 ? O(("answer", N(_correct))) : _qType == 1 ? O(("answer", N(_q.answer)))
                    : O(("answer", A(N(cx), N(cy))), ("playerDist", N(Math.Round(Miss(me) ?? 20000))), ("enemyDist", N(Math.Round(Miss(other) ?? 20000))));
                Emit(me, "correctAnswer", correct, N(step));
                Emit(me, "markupWinner", N(winner == null ? -1 : winner.Turn), N(step));
                if (winner != null && me.S != null)
                {
                    (winner == me ? me.P.StrongCats : me.P.WeakCats)[category]++;
                    if (winner == me)
                        _srv.Achieve(me.P, _qType == 2 ? 13 : 4, 1);
                }
            }
            if (winner != null)
            {
                var loser = Other(winner);
                winner.Score++;
                loser.Health = Math.Max(0, loser.Health - (Vinci ? 100 / VinciQuestions : Damage(winner, loser)));
                if (Vinci && winner == Sides[0])
                    _right++;
                foreach (var me in Sides)
                {
                    Emit(me, "updatePlayerHealth", N(me.Health));
                    Emit(me, "updateEnemyHealth", N(Other(me).Health));
                }
            }
            if (Vinci)
            {
                var reward = Reward();
                Emit(Sides[0], "updateVinciRewards", O(("gems", N(reward.Gems * _right / VinciQuestions)), ("exp", N(reward.Exp * _right / VinciQuestions))));
                _srv.At(_srv.In(3000), _asked < VinciQuestions ? Ask : EndVinci);
            }
            else if (Sides.Any(x => x.Health == 0))
                _srv.At(_srv.In(3000), () => End(winner, false));
            else
                _srv.At(_srv.In(4000), NextRound);
        }

        /// <summary>The chooser of the category hits with the attack its place among the loser's categories gives (first two strong,
        /// third weak, else neutral); the other side hits neutral.</summary>
        int Damage(Side winner, Side loser)
        {
            var attacks = _srv.Attacks(winner.P);
            int place = Array.IndexOf(loser.P.Categories, _category);
            return winner != Chooser ? attacks[1] : place == 0 || place == 1 ? attacks[0] : place == 2 ? attacks[2] : attacks[1];
        }

        public void End(Side winner, bool capitulated)
        {
            if (Over)
                return;
            Over = true;
            _rematchEnd = _srv.In(15000);
            if (Vinci)
                return;
            // Alpha counts a win over a player with more cups, Regicide one over a player of the top list, as the fight found them.
            var loser = Other(winner).P;
            bool stronger = loser.Cups > winner.P.Cups, fromTop = _srv.MonthTop().Contains(loser);
            foreach (var me in Sides)
            {
                var p = me.P;
                var other = Other(me).P;
                bool won = me == winner;
                p.Cups = Math.Max(0, p.Cups + (won ? 10 : -5));
                p.CurrentStreak = won ? p.CurrentStreak + 1 : 0;
                p.WinStreak = Math.Max(p.WinStreak, p.CurrentStreak);
                if (won)
                    p.Wins++;
                else
                    p.Losses++;
                if (other.Character >= 0 && other.Character < 15)
                    (won ? p.StrongChars : p.WeakChars)[other.Character]++;
            }
            foreach (var me in Sides)
            {
                var p = me.P;
                var other = Other(me);
                bool won = me == winner;
                if (me.S != null)
                {
                    int gems = won ? 5 : 1, exp = won ? 40 : 15;
                    p.Gems += gems;
                    _srv.AddExp(p, exp);
                    if (won)
                    {
                        _srv.Achieve(p, 11, stronger ? 1 : 0);
                        _srv.Achieve(p, 10, p.CurrentStreak, true);
                        _srv.Achieve(p, 12, fromTop ? 1 : 0);
                        _srv.Achieve(p, 14, me.Health == _srv.MaxHealth(p) ? 1 : 0);
                        if (p.Wins == 5)
                            p.ShowReview = 1;
                    }
                    Emit(me, "gemsReward", N(gems));
                    Emit(me, "expReward", N(exp));
                    _srv.PushContext(p);
                }
                Emit(me, "rematchScene", O(("score", A(N(me.Score), N(other.Score))), ("playerIsWinner", B(won)), ("capitulated", B(capitulated)),
                    ("playerCups", N(p.Cups)), ("enemyCups", N(other.P.Cups)), ("playerStreak", N(p.CurrentStreak)), ("enemyStreak", N(other.P.CurrentStreak)),
                    ("rematchStatus", N(0)), ("timerEnd", N(_rematchEnd)), ("isFriend", B(p.Friends.Contains(other.P.Id)))));
            }
            _srv.Changed();
        }

        (int Gems, int Exp) Reward()
        {
            var levels = _srv.Data.Setting("studyRewards");
            var reward = levels[Math.Min(Sides[0].P.AcademyLevel, levels.GetArrayLength() - 1)].GetProperty("rewards")[Slot];
            return (reward.GetProperty("gems").GetInt32(), reward.GetProperty("exp").GetInt32());
        }

        /// <summary>The study slot cools down; the gems and exp earned are the slot's reward times the share of right answers.</summary>
        void EndVinci()
        {
            if (Over)
                return;
            Over = true;
            var me = Sides[0];
            var p = me.P;
            var reward = Reward();
            int gems = reward.Gems * _right / VinciQuestions;
            p.Gems += gems;
            _srv.AddExp(p, reward.Exp * _right / VinciQuestions);
            p.Studies[Slot] = new Study { TimerEnd = Server.Now + _srv.Data.Setting("studyTime").GetInt32() };
            _srv.Achieve(p, 0, 1);
            Emit(me, "vinciReward", N(reward.Gems), N(gems));
            _srv.PushContext(p);
            Emit(me, "rematchScene", O(("score", A(N(_right), N(VinciQuestions - _right))), ("playerIsWinner", B(_right * 2 > VinciQuestions)),
                ("capitulated", B(false)), ("playerCups", N(p.Cups)), ("enemyCups", N(0)), ("playerStreak", N(p.CurrentStreak)), ("enemyStreak", N(0)),
                ("rematchStatus", N(4)), ("timerEnd", N(_srv.In(5000)))));
            _srv.Changed();
        }

        public JSArray Capitulate(Session s)
        {
            var side = SideOf(s);
            if (Over)
                throw new Refusal(21, "fightOver");
            _srv.Then(() =>
            {
                if (Vinci)
                    EndVinci();
                else
                    End(Other(side), true);
            });
            return new JSArray();
        }

        /// <summary>Offer and accept are the same wish; when both sides have it (the bot agrees after a moment) a new fight starts.</summary>
        public JSArray OfferRematch(Session s)
        {
            var side = SideOf(s);
            var other = Other(side);
            if (!Over || Vinci || Server.Now > _rematchEnd || side.Rematch)
                throw new Refusal(22, "rematchNotAvailable");
            side.Rematch = true;
            if (other.Bot)
                _srv.At(_srv.In(1500), () => { if (side.S != null && side.S.Fight == this) Rematch(); });
            else if (other.S == null)
                throw new Refusal(22, "rematchNotAvailable");
            else if (other.Rematch)
                _srv.Then(Rematch);
            else
                _srv.Then(() => Emit(other, "offerRematch"));
            return new JSArray();
        }

        void Rematch()
        {
            foreach (var side in Sides)
                Emit(side, "challengeAccepted");
            var humans = Sides.Where(x => !x.Bot).ToArray();
            _srv.StartFight(humans[0].S, humans.Length > 1 ? humans[1].S : null, Sides.FirstOrDefault(x => x.Bot)?.P);
        }

        /// <summary>The player leaves (disconnects, signs out, starts something else): a running fight is lost.</summary>
        public void Leave(Session s)
        {
            if (!Over)
            {
                if (Vinci)
                    Over = true;
                End(Other(SideOf(s)), true);
            }
            SideOf(s).S = null;
        }

        public static (double X, double Y) Miller(double lat, double lon)
        {
            return (R * lon * Math.PI / 180, R * 1.25 * Math.Log(Math.Tan(Math.PI / 4 + 0.4 * lat * Math.PI / 180)));
        }

        /// <summary>Great-circle km between a projected map point and the question's place.</summary>
        double Km(double x, double y)
        {
            double lat = 2.5 * Math.Atan(Math.Exp(0.8 * y / R)) - 0.625 * Math.PI, lon = x / R;
            double lat0 = _q.lat * Math.PI / 180, lon0 = _q.lon * Math.PI / 180;
            double h = Math.Pow(Math.Sin((lat - lat0) / 2), 2) + Math.Cos(lat) * Math.Cos(lat0) * Math.Pow(Math.Sin((lon - lon0) / 2), 2);
            return 2 * 6371 * Math.Asin(Math.Sqrt(h));
        }
    }

    public partial class Server
    {
        readonly HashSet<Session> _searching = new HashSet<Session>();

        Fight Fighting(Session s)
        {
            return s.Fight ?? throw new Refusal(20, "notInFight");
        }

        /// <summary>Starts a fight between a and b, or a and a bot playing as `bot` when b is null.</summary>
        public void StartFight(Session a, Session b, Player bot)
        {
            foreach (var s in new[] { a, b }.Where(x => x != null))
                Leave(s);
            int first = Rnd.Next(2);
            var fight = new Fight(this, new Side { S = a, P = a.P, Turn = first }, new Side { S = b, P = b != null ? b.P : bot, Turn = 1 - first, Bot = b == null }, 0);
            fight.Start();
        }

        /// <summary>Two searching players meet at once; a player still alone after three seconds meets a bot playing as an offline player.</summary>
        JSArray StartSearching(Session s, JSArray a)
        {
            var p = s.P;
            if (p.Energy < 4 && p.Games <= 0)
                throw new Refusal(23, "notEnoughEnergy");
            var other = _searching.FirstOrDefault(x => x != s && x.P != null);
            if (other != null)
            {
                _searching.Remove(other);
                Then(() => StartFight(other, s, null));
                return Ok();
            }
            _searching.Add(s);
            At(In(3000), () =>
            {
                if (!_searching.Remove(s) || s.P != p)
                    return;
                var offline = Players.Values.Where(x => x != p && SessionOf(x) == null).ToList();
                StartFight(s, null, offline.Count > 0 ? offline[Rnd.Next(offline.Count)] : new Player { Id = "BOT00000", Name = "Bot" });
            });
            return Ok();
        }

        JSArray StartWatching(Session s, JSArray a)
        {
            var target = SessionOf(Find(Str(a, 0)));
            var fight = target != null ? target.Fight : null;
            if (fight == null || fight.Over || fight.Type != 0)
                throw new Refusal(24, "notFighting");
            Leave(s);
            int side = fight.Sides[0].S == target ? 0 : 1;
            fight.Watchers[s] = side;
            s.Watching = fight;
            return Ok(fight.Context(fight.Sides[side], 2));
        }

        JSArray StartVinciRound(Session s, JSArray a)
        {
            int slot = Int(a, 0);
            if (slot < 0 || slot >= s.P.Studies.Count || s.P.Studies[slot].Category == null)
                throw new Refusal(25, "studyNotReady");
            Leave(s);
            var fight = new Fight(this, new Side { S = s, P = s.P, Turn = s.Turn }, new Side { Turn = 1 - s.Turn, Bot = true }, 3, slot);
            Then(fight.Start);
            return Ok();
        }

        /// <summary>Stops what the session was doing: searching, watching, fighting.</summary>
        void Leave(Session s)
        {
            _searching.Remove(s);
            if (s.Watching != null)
                s.Watching.Watchers.Remove(s);
            s.Watching = null;
            if (s.Fight != null)
                s.Fight.Leave(s);
            s.Fight = null;
        }
    }
}
