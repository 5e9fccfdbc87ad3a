/*
 * Keeps the client-side state of one quiz fight and routes server messages to whichever scene
 * shows it. The constructor subscribes private handlers to events on the ConnectionController
 * singleton; each handler parses its JSArray arguments into the public properties and then either
 * drives the fight scene or, for map rounds, raises one of the public C# events. Calls to the
 * fight scene go through FightSceneControllerJob, which runs them at once when a controller is
 * found. Otherwise it queues them and loads the fight scene, so CheckUndoneJob must be called once
 * that scene is up. The roundType property, set only by BeginRound, decides between the two paths.
 */
using System;
using System.Collections.Generic;
using Controllers;
using Fight;
using Friends;
using JSTP.Constants;
using JSTP.Infrastructure;
using JSTP.Types;
using Localization;
using UnityEngine;

public class FightComponent
{
    public CommonPlayerContext LeftPlayer { get; private set; }
    public CommonPlayerContext RightPlayer { get; private set; }
    public bool VinciRound { get; set; }
    public string Question { get; private set; }
    public string QuestionId { get; private set; }
    public string[] Answers { get; private set; }
    public int Step { get; private set; }
    public int QuestionType { get; private set; }
    public int NumbersRoundQuestionCounter { get; private set; }
    public int NumbersRoundTotalQuestionCounter { get; private set; }
    public long TimerEnd { get; private set; }
    public bool IsImage { get; private set; }
    public Sprite Image { get; private set; }
    public int ImageWidth { get; private set; }
    public int ImageHeight { get; private set; }
    public float ImageAspect { get; private set; }
    public int BaseVinciReward { get; private set; }
    public int RecievedVinciReward { get; set; }
    public int MyTurn { get; private set; }
    public int CurrentTurn { get; private set; }

    public delegate void EnemyAnswerArrivedDelegate();

    public delegate void TempPlayerAnswerArrivedDelegate();

    public delegate void PlayerAnswerArrivedDelegate();

    public delegate void CorrectAnswerArrivedDelegate();

    public delegate void EnemySelectedCategoryDelegate();

    public delegate void UpdateEnemyHealthDelegate(int newHealth);

    public delegate void UpdatePlayerHealthDelegate(int newHealth);

    public delegate void MarkupWinnerDelegate(int index);

    public delegate void RematchOfferedDelegate();

    public delegate void ChallengeAcceptedDelegate();

    public event CorrectAnswerArrivedDelegate CorrectAnswerArrivedEvent;

    public event EnemyAnswerArrivedDelegate EnemyAnswerArrivedEvent;

    public event PlayerAnswerArrivedDelegate PlayerAnswerArrivedEvent;

    public event TempPlayerAnswerArrivedDelegate TempPlayerAnswerArrivedEvent;

    public event EnemySelectedCategoryDelegate SelectedCategoryEvent;

    public event UpdateEnemyHealthDelegate UpdateEnemyHealthEvent;

    public event UpdatePlayerHealthDelegate UpdatePlayerHealthEvent;

    public event MarkupWinnerDelegate MarkupWinnerEvent;

    public event RematchOfferedDelegate RematchOfferedEvent;

    public event ChallengeAcceptedDelegate ChallengeAcceptedEvent;

    private FightSceneController _fightSceneController;

    /// <summary>
    /// Work queued while the fight scene is not loaded; filled by FightSceneControllerJob and
    /// emptied, in insertion order, by CheckUndoneJob.
    /// </summary>
    private readonly List<Action> _actionsToDoAfterLoadingFight;

    public int NewLeftHealth { get; set; }
    public int NewRightHealth { get; set; }
    public int PlayerScore { get; private set; }
    public int EnemyScore { get; private set; }
    public bool PlayerIsWinner { get; private set; }
    public bool Capitulated { get; private set; }
    public int RematchStatus { get; private set; }
    public int LastCategory { get; set; }
    public bool HaveGemsReward { get; set; }
    public bool HaveExpReward { get; set; }
    public int GemsReward { get; private set; }
    public int ExpReward { get; private set; }
    public int FightType { get; private set; }
    public bool IsWatching { get; private set; }
    public bool IsFriend { get; private set; }
    public int PlayerPlusMinusCups { get; private set; }
    public int EnemyPlusMinusCups { get; private set; }
    public int VinciGemsReward { get; private set; }
    public int VinciExpReward { get; private set; }

    public JSObject TempPlayerAnswer { get; private set; }
    public JSObject PlayerAnswer { get; private set; }
    public JSObject EnemyAnswer { get; private set; }
    public JSObject CorrectAnswer { get; private set; }
    public JSArray AvailableAnswers { get; private set; }
    
    /// <summary>
    /// Answers starts as four null strings, so readers see an array before the first simple
    /// question arrives. The handlers below stay subscribed to the connection for the lifetime of
    /// this object.
    /// </summary>
    public FightComponent()
    {
        _actionsToDoAfterLoadingFight = new List<Action>();
        Answers = new string[4];
        var connectionController = ConnectionController.Instance;
        connectionController.OnFightContextEvent += FightContextHandler;
        connectionController.OnCategoryEvent += CategoryHandler;
        connectionController.OnQuestionEvent += QuestionHandler;
        connectionController.OnTempPlayerAnswerEvent += TempPlayerAnswerHandler;
        connectionController.OnPlayerAnswerEvent += PlayerAnswerHandler;
        connectionController.OnEnemyAnswerEvent += EnemyAnswerHandler;
        connectionController.OnRemoveWrongAnswersEvent += RemoveWrongAnswersHandler;
        connectionController.OnContinueFirstRoundEvent += ContinueFirstRoundHandler;
        connectionController.OnUpdateAttacksEvent += UpdateAttacksHandler;
        connectionController.OnUpdateVinciRewardsEvent += UpdateVinciRewardsHandler;
        connectionController.OnCorrectAnswerEvent += CorrectAnswerHandler;
        connectionController.OnVinciRewardEvent += VinciRewardHandler;
        connectionController.OnGemsRewardEvent += GemsRewardHandler;
        connectionController.OnExpRewardEvent += ExpRewardHandler;
        connectionController.OnEnemyFoundEvent += EnemyFoundHandler;
        connectionController.OnUpdateEnemyHealthEvent += UpdateEnemyHealthHandler;
        connectionController.OnSelectedCategoryEvent += SelectedCategoryHandler;
        connectionController.OnUpdatePlayerHealthEvent += UpdatePlayerHealthHandler;
        connectionController.OnMarkupWinnerEvent += MarkupWinnerHandler;
        connectionController.OnRematchSceneEvent += RematchSceneHandler;
        connectionController.OnOfferRematchEvent += OfferRematchHandler;
        connectionController.OnChallengeAcceptedEvent += ChallengeAcceptedHandler;
    }

    /// <summary>
    /// Runs the queued scene work in the order it was queued and then empties the list. Each queued
    /// job starts with a lookup of the scene controller, so the jobs after it find a non-null
    /// controller.
    /// </summary>
    public void CheckUndoneJob()
    {
        foreach (var action in _actionsToDoAfterLoadingFight)
        {
            action.Invoke();
        }

        _actionsToDoAfterLoadingFight.Clear();
    }
    
        /// <summary>
        /// args[0] is the question object, args[1] the step, args[2] the timer end and the optional
        /// args[3] the side whose turn it is. The question type picks the round: 0 is a simple
        /// round with answer strings, 1 is a numbers round, 2 is a map round. Any other type
        /// updates the fields but begins no round.
        /// </summary>
        private void QuestionHandler(JSArray args)
        {
            Debug.Log(args);
            
            // Clears the answers of the previous question, so code that checks them for null sees
            // nothing stale before the new step's answers arrive.
            EnemyAnswer = null;
            PlayerAnswer = null;
            CorrectAnswer = null;
            AvailableAnswers = null;
            var questionObject = (JSObject) args[0];
            Question = (JSString) questionObject["text"];
            QuestionId = (JSString) questionObject["id"];
            // A missing category is stored as -1, the same value CategoryHandler uses before a
            // category is picked.
            if (questionObject["category"] != null)
                LastCategory = (JSNumber) questionObject["category"];
            else
            {
                LastCategory = -1;
            }

            if (questionObject["image"] != null)
            {
                var image = (JSObject)questionObject["image"];
                ImageWidth = (JSNumber) image["width"];
                ImageHeight = (JSNumber) image["height"];
                // The cast to float avoids integer division; for example 640 by 480 gives 1.333
                // rather than 1.
                ImageAspect = (float)ImageWidth / ImageHeight;
                IsImage = true;
                var imageArray = Convert.FromBase64String((JSString) image["base64"]);
                // LoadImage decodes the base64 bytes and resizes the texture to the encoded
                // image's size, so the sprite rect below reads the texture's own width and height
                // and not the sizes sent by the server.
                var texture2D = new Texture2D(ImageWidth, ImageHeight);
                texture2D.LoadImage(imageArray);
                var rect = new Rect(0,0,texture2D.width, texture2D.height);
                // The zero Vector2 puts the sprite pivot at its bottom-left corner, and 100 is the
                // pixels-per-unit value.
                Image = Sprite.Create(texture2D, rect, new Vector2(), 100);
            }
            else
            {
                IsImage = false;
            }

            Step = (JSNumber) args[1];
            TimerEnd = (JSNumber) args[2];
            // The turn is optional here, so CurrentTurn keeps its last value when only three
            // arguments arrive.
            if (args.Length > 3 && args[3] != null)
            {
                CurrentTurn = (JSNumber) args[3];
            }

            QuestionType = (JSNumber) questionObject["type"];
            switch (QuestionType)
            {
                case 0:
                    var answersArray = (JSArray)questionObject["answers"];
                    Answers = answersArray.ToStringArray();
                    BeginRound(RoundType.Simple);
                    break;
                case 1:
                    NumbersRoundQuestionCounter = (JSNumber) questionObject["numberRoundStep"];
                    BeginRound(RoundType.Numbers);
                    break;
                case 2:
                    BeginRound(RoundType.Map);
                    break;
            }
        }

        private void VinciRewardHandler(JSArray args)
        {
            Debug.Log(args);
            BaseVinciReward = (JSNumber) args[0];
            RecievedVinciReward = (JSNumber) args[1];
        }

        private void GemsRewardHandler(JSArray args)
        {
            Debug.Log(args);
            HaveGemsReward = true;
            GemsReward = (JSNumber) args[0];
        }

        private void ExpRewardHandler(JSArray args)
        {
            Debug.Log(args);
            HaveExpReward = true;
            ExpReward = (JSNumber) args[0];
        }

        /// <summary>
        /// Type 2 marks a fight that is only being watched. Type 3 switches to the round against
        /// the built-in opponent and returns early, so the player contexts, turn and timer in the
        /// message are not read for that type. When startWatchingFight is set the pre-fight round
        /// starts. Otherwise, outside map rounds, the fight scene gets the parsed attacks and
        /// health.
        /// </summary>
        public void FightContextHandler(JSArray args, bool startWatchingFight)
        {
            Debug.Log(args);
            var fightContext = (JSObject) args[0];
            FightType = (JSNumber) fightContext["type"];
            if (FightType == 2)
            {
                SetWatching(true);
            }
            else if (FightType == 3)
            {
                SetWatching(false);
                SetVinciRound();
                return;
            }
            else
            {
                SetWatching(false);
            }

            LeftPlayer = new CommonPlayerContext();
            LeftPlayer.ParseCommonContext((JSObject) fightContext["player"]);
            RightPlayer = new CommonPlayerContext();
            RightPlayer.ParseCommonContext((JSObject) fightContext["enemy"]);
            // The health values start from the fight health in the contexts and are later replaced
            // by the health-update handlers.
            NewLeftHealth = LeftPlayer.PlayerHealthForFight;
            NewRightHealth = RightPlayer.PlayerHealthForFight;
            MyTurn = (JSNumber) fightContext["turn"];
            NumbersRoundTotalQuestionCounter = (JSNumber) fightContext["numberRoundMaxSteps"];
            // TimerEnd keeps its earlier value when the context has no start time.
            if (fightContext["startTime"] != null)
            {
                TimerEnd = (JSNumber) fightContext["startTime"];
            }
            
            if (startWatchingFight)
            {
                BeginRound(RoundType.PreFight);
            }
            else if (roundType != RoundType.Map)
            {
                // The scene is only refreshed here and not moved to a new round, because no
                // BeginRound call happens on this path.
                FightSceneControllerJob(() =>
                {
                    if (_fightSceneController != null)
                    {
                        _fightSceneController.UpdatePlayersAttacks(LeftPlayer.Attacks, RightPlayer.Attacks);
                        _fightSceneController.UpdatePlayerHealth(NewLeftHealth);
                        _fightSceneController.UpdateEnemyHealth(NewRightHealth);
                    }
                });
            }
        }

        /// <summary>
        /// A found opponent ends matchmaking. Pending friend challenges are dropped, both music
        /// tracks stop, and the pre-fight round starts with the timer from args[0].
        /// </summary>
        private void EnemyFoundHandler(JSArray args)
        {
            Debug.Log(args);
            GameController.Instance.IsSearching = false;
            GameController.Instance.FriendChallengesComponent.CancelAllChallenges();
            MusicManager.Instance.StopMenuMusic();
            MusicManager.Instance.StopBattleMusic();

            TimerEnd = (JSNumber) args[0];
            BeginRound(RoundType.PreFight);
        }

        /// <summary>
        /// Starts the category countdown: args give the turn, the step and the timer end.
        /// LastCategory stays -1 until SelectedCategoryHandler stores the pick for this step.
        /// </summary>
        private void CategoryHandler(JSArray args)
        {
            Debug.Log(args);
            CurrentTurn = (JSNumber) args[0];
            Step = (JSNumber) args[1];
            TimerEnd = (JSNumber) args[2];
            LastCategory = -1;
            BeginRound(RoundType.Countdown);
        }

        /// <summary>
        /// Answers are tagged with the step they belong to in args[1]; a message for any other step
        /// than the current one is dropped, so late answers to an earlier question cannot show up
        /// on the new one.
        /// </summary>
        private void EnemyAnswerHandler(JSArray args)
        {
            Debug.Log(args);
            var questionStep = (JSNumber) args[1];
            if (questionStep == Step)
            {
                EnemyAnswer = (JSObject) args[0];
                if (roundType == RoundType.Map)
                {
                    if (EnemyAnswerArrivedEvent != null)
                        EnemyAnswerArrivedEvent();
                    return;
                }

                FightSceneControllerJob(() =>
                {
                    if (_fightSceneController != null)
                    {
                        _fightSceneController.FightEnemyAnswered();
                    }
                });
            }
        }

        /// <summary>
        /// The temporary answer is stored for any matching step, but only map rounds are told about
        /// it; in other rounds it is kept without notifying the scene.
        /// </summary>
        private void TempPlayerAnswerHandler(JSArray args)
        {
            Debug.Log(args);
            var questionStep = (JSNumber) args[1];
            if (questionStep == Step)
            {
                TempPlayerAnswer = (JSObject) args[0];
                if (roundType == RoundType.Map)
                {
                    if (TempPlayerAnswerArrivedEvent != null)
                        TempPlayerAnswerArrivedEvent();
                    return;
                }
            }
        }

        private void PlayerAnswerHandler(JSArray args)
        {
            Debug.Log(args);
            var questionStep = (JSNumber) args[1];
            if (questionStep == Step)
            {
                PlayerAnswer = (JSObject) args[0];
                if (roundType == RoundType.Map)
                {
                    if (PlayerAnswerArrivedEvent != null)
                        PlayerAnswerArrivedEvent();
                    return;
                }

                FightSceneControllerJob(() =>
                {
                    if (_fightSceneController != null)
                    {
                        _fightSceneController.FightPlayerAnswered();
                    }
                });
            }
        }

        /// <summary>
        /// Map rounds learn of the correct answer through CorrectAnswerArrivedEvent. Other rounds
        /// have the fight scene reveal it, and CorrectAnswer stays readable until the next question
        /// clears it.
        /// </summary>
        private void CorrectAnswerHandler(JSArray args)
        {
            Debug.Log(args);
            var questionStep = (JSNumber) args[1];
            if (Step == questionStep)
            {
                CorrectAnswer = (JSObject) args[0];
                if (roundType == RoundType.Map)
                {
                    if (CorrectAnswerArrivedEvent != null)
                        CorrectAnswerArrivedEvent();
                    return;
                }

                FightSceneControllerJob(() =>
                {
                    if (_fightSceneController != null)
                    {
                        _fightSceneController.FightCorrectAnswer();
                    }
                });
            }
        }

        /// <summary>
        /// Carries no data from args; the fight scene decides which answers to hide.
        /// </summary>
        private void RemoveWrongAnswersHandler(JSArray args)
        {
            Debug.Log(args);
            FightSceneControllerJob(() =>
            {
                if (_fightSceneController != null)
                {
                    _fightSceneController.FightRemoveWrongAnswers();
                }
            });
        }

        /// <summary>
        /// args[0] lists the answer indices still offered, converted to ints for the scene. For
        /// example [0, 2] leaves the scene two answers. The raw JSArray is kept in
        /// AvailableAnswers, and args[1] and args[2] give the new step and timer.
        /// </summary>
        private void ContinueFirstRoundHandler(JSArray args)
        {
            Debug.Log(args);
            AvailableAnswers = (JSArray) args[0];
            var availableAnswers = new int[AvailableAnswers.Length];
            for (var i = 0; i < AvailableAnswers.Length; i++)
            {
                availableAnswers[i] = (JSNumber) AvailableAnswers[i];
            }

            Step = (JSNumber) args[1];
            TimerEnd = (JSNumber) args[2];
            FightSceneControllerJob(() =>
            {
                if (_fightSceneController != null)
                {
                    _fightSceneController.FightContinueFirstRound(availableAnswers);
                }
            });
        }

        /// <summary>
        /// Each side has three attack slots. A value of -1 leaves the stored attack in the player
        /// context unchanged. The scene still receives the arrays as sent, -1 values included. For
        /// example [-1, 4, -1] changes only slot 1 of the context.
        /// </summary>
        private void UpdateAttacksHandler(JSArray args)
        {
            Debug.Log(args);
            var data = (JSObject) args[0];
            var leftPlayerArray = (JSArray) data["player"];
            var rightPlayerArray = (JSArray) data["enemy"];
            var leftPlayerAttacks = new int[3];
            var rightPlayerAttacks = new int[3];
            for (var i = 0; i < 3; i++)
            {
                leftPlayerAttacks[i] = (JSNumber) leftPlayerArray[i];
                rightPlayerAttacks[i] = (JSNumber) rightPlayerArray[i];
                if (leftPlayerAttacks[i] != -1)
                {
                    LeftPlayer.Attacks[i] = leftPlayerAttacks[i];
                }

                if (rightPlayerAttacks[i] != -1)
                {
                    RightPlayer.Attacks[i] = rightPlayerAttacks[i];
                }
            }

            if (roundType != RoundType.Map)
            {
                FightSceneControllerJob(() =>
                {
                    if (_fightSceneController != null)
                    {
                        _fightSceneController.UpdatePlayersAttacks(leftPlayerAttacks, rightPlayerAttacks);
                    }
                });
            }
        }

        private void UpdateVinciRewardsHandler(JSArray args)
        {
            Debug.Log(args);
            var data = (JSObject) args[0];
            VinciGemsReward = (JSNumber) data["gems"];
            VinciExpReward = (JSNumber) data["exp"];
            if (roundType != RoundType.Map)
            {
                FightSceneControllerJob(() =>
                {
                    if (_fightSceneController != null)
                    {
                        _fightSceneController.UpdateVinciRewards(VinciGemsReward, VinciExpReward);
                    }
                });
            }
        }

        /// <summary>
        /// The value is stored before either path runs, so map listeners and the fight scene both
        /// read the same NewRightHealth.
        /// </summary>
        private void UpdateEnemyHealthHandler(JSArray args)
        {
            Debug.Log(args);
            NewRightHealth = (JSNumber) args[0];
            if (roundType == RoundType.Map)
            {
                if (UpdateEnemyHealthEvent != null)
                    UpdateEnemyHealthEvent(NewRightHealth);
                return;
            }

            FightSceneControllerJob(() =>
            {
                if (_fightSceneController != null)
                    _fightSceneController.UpdateEnemyHealth(NewRightHealth);
            });
        }

        private void UpdatePlayerHealthHandler(JSArray args)
        {
            Debug.Log(args);
            NewLeftHealth = (JSNumber) args[0];
            if (roundType == RoundType.Map)
            {
                if (UpdatePlayerHealthEvent != null)
                    UpdatePlayerHealthEvent(NewLeftHealth);
                return;
            }

            FightSceneControllerJob(() =>
            {
                if (_fightSceneController != null)
                    _fightSceneController.UpdatePlayerHealth(NewLeftHealth);
            });
        }

        /// <summary>
        /// args[0] is the winner index passed on unchanged; args[1] is the step, and marks for
        /// other steps are ignored. Map rounds get it through MarkupWinnerEvent and all other
        /// rounds through the fight scene.
        /// </summary>
        private void MarkupWinnerHandler(JSArray args)
        {
            Debug.Log(args);
            var questionStep = (JSNumber) args[1];
            if (Step == questionStep)
            {
                if (roundType == RoundType.Map)
                {
                    if (MarkupWinnerEvent != null)
                        MarkupWinnerEvent((JSNumber) args[0]);
                    return;
                }

                FightSceneControllerJob(() =>
                {
                    if (_fightSceneController != null)
                    {
                        _fightSceneController.MarkupWinner((JSNumber) args[0]);
                    }
                });
            }
            
        }

        /// <summary>
        /// The pick is stored only when its step matches the current one, so a stale selection
        /// cannot overwrite LastCategory.
        /// </summary>
        private void SelectedCategoryHandler(JSArray args)
        {
            var questionStep = (JSNumber) args[1];
            if (Step == questionStep)
            {
                LastCategory = (JSNumber) args[0];
                FightSceneControllerJob(() =>
                {
                    if (_fightSceneController != null)
                    {
                        _fightSceneController.CountdownCategorySelected(LastCategory);
                    }
                });
            }
        }

        /// <summary>
        /// Fills the result screen: the score pair, winner and capitulation flags, the new cup
        /// counts, streaks, rematch status and timer. Then it starts the rematch round.
        /// </summary>
        private void RematchSceneHandler(JSArray args)
        {
            Debug.Log(args);
            var result = (JSObject) args[0];
            PlayerScore = (JSNumber) ((JSArray) result["score"])[0];
            EnemyScore = (JSNumber) ((JSArray) result["score"])[1];
            PlayerIsWinner = (JSBool) result["playerIsWinner"];
            Capitulated = (JSBool) result["capitulated"];
            // The cup changes must be computed before the contexts are overwritten below; for
            // example 100 stored cups and 112 in the result give +12.
            PlayerPlusMinusCups = (JSNumber) result["playerCups"] - LeftPlayer.CupsNumber;
            EnemyPlusMinusCups = (JSNumber) result["enemyCups"] - RightPlayer.CupsNumber;
            LeftPlayer.CupsNumber = (JSNumber) result["playerCups"];
            RightPlayer.CupsNumber = (JSNumber) result["enemyCups"];
            LeftPlayer.CurrentStreak = (JSNumber) result["playerStreak"];
            RightPlayer.CurrentStreak = (JSNumber) result["enemyStreak"];
            RematchStatus = (JSNumber) result["rematchStatus"];
            TimerEnd = (JSNumber) result["timerEnd"];
            // IsFriend keeps its previous value when the result has no isFriend field.
            if (result["isFriend"] != null)
            {
                IsFriend = (JSBool) result["isFriend"];
            }

            BeginRound(RoundType.Rematch);
        }

        private void OfferRematchHandler(JSArray args)
        {
            FightSceneControllerJob(() =>
            {
                if (_fightSceneController != null)
                    _fightSceneController.RematchChallengeOffered();
            });
        }

        private void ChallengeAcceptedHandler(JSArray args)
        {
            FightSceneControllerJob(() =>
            {
                if (_fightSceneController != null)
                    _fightSceneController.RematchChallengeAccepted();
            });
        }


        /// <summary>
        /// Map rounds live in their own scene, so they load it directly. Every other round type
        /// goes to the fight scene, which may first have to be loaded through
        /// FightSceneControllerJob.
        /// </summary>
        private void BeginRound(RoundType round)
        {
            roundType = round;
            if (roundType == RoundType.Map)
            {
                SceneLoader.LoadScene(QZScene.Map, null);
            }
            else
            {
                FightSceneControllerJob(() =>
                {
                    if (_fightSceneController != null)
                        _fightSceneController.SetRoundOfType(roundType);
                });
            }
        }

        /// <summary>
        /// Runs the action when a fight scene controller is cached or can be found by tag.
        /// Otherwise it queues a lookup followed by the action and starts loading the fight scene.
        /// Each call that finds no controller queues again and starts another load.
        /// </summary>
        private void FightSceneControllerJob(Action action)
        {
            if (_fightSceneController == null)
            {
                if (TryFindFightSceneController())
                {
                    action();
                }
                else
                {
                    // The lookup is queued first so the action after it sees the controller once
                    // CheckUndoneJob runs them.
                    _actionsToDoAfterLoadingFight.Add(()=>TryFindFightSceneController());
                    _actionsToDoAfterLoadingFight.Add(action);
                    SceneLoader.LoadScene(QZScene.Fight, null);
                }
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// Caches the FightSceneController of the object tagged "Fight Scene Controller" and
        /// reports whether such an object was found; a miss leaves the cached reference unchanged.
        /// </summary>
        private bool TryFindFightSceneController()
        {
            var fightControllerObject = GameObject.FindGameObjectWithTag("Fight Scene Controller");
            if (fightControllerObject != null)
            {
                _fightSceneController = fightControllerObject.GetComponent<FightSceneController>();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Set only by BeginRound; the handlers compare it with RoundType.Map to choose between
        /// raising events and calling the fight scene.
        /// </summary>
        public RoundType roundType { get; private set; }

        /// <summary>
        /// Makes the local player the left side and builds a fixed right-side opponent in code
        /// instead of reading one from the server, then stops both music tracks.
        /// </summary>
        public void SetVinciRound()
        {
            VinciRound = true;
            SetWatching(false);
            LeftPlayer = GameController.Instance.MyPlayerContext;
            RightPlayer = new CommonPlayerContext
            {
                PlayerName = "Leonardo", GeniusIndex = 30, MaxHealth = 100, Level = 80,
                SumSkills = new int[0], ExploredSkillsSum = 0, Categories = new string[3]
            };
            MusicManager.Instance.StopMenuMusic();
            MusicManager.Instance.StopBattleMusic();
        }

        public void SetWatching(bool watchingStatus)
        {
            IsWatching = watchingStatus;
        }
    }
