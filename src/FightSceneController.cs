/*
 * Drives the Fight scene's UI from the state held in GameController's FightComponent. Awake
 * gathers the components, and Start draws both players, starts the countdown timer and then runs
 * the work FightComponent queued while the scene loaded. The public methods are entry points for
 * round changes, answers, health, attacks, winners and rematch offers. They mostly read
 * FightComponent's fields rather than their own arguments. The player's answers, rematch choices
 * and surrender go to the server through ConnectionController. Answer buttons are disabled locally
 * and the server's events redraw the results.
 */
using System;
using System.Collections;
using Localization;
using TMPro;
using UnityEngine;
using JSTP.Types;
using UnityEngine.UI;

/// <summary>
/// Runs the Fight scene: shows the players, the category choice, simple and numbers questions and
/// the rematch screen from FightComponent, and sends the player's answers, surrender and rematch
/// choices to the server.
/// </summary>
public class FightSceneController : MonoBehaviour
{
    [SerializeField]
    private Countdown countdown;

    [SerializeField]
    private ConcentrationPanel concentrationPanel;

    [SerializeField]
    private GameObject leftProgressBar;

    [SerializeField]
    private GameObject rightProgressBar;

    /// <summary>
    /// answerA to answerD sit at indices 0 to 3 of _answers. Those indices are the answer numbers
    /// sent to and received from the server.
    /// </summary>
    [SerializeField]
    private GameObject answerA;

    [SerializeField]
    private GameObject answerB;

    [SerializeField]
    private GameObject answerC;

    [SerializeField]
    private GameObject answerD;

    /// <summary>
    /// The player's mark slides in from the left and the enemy's mark from the enemy side. Marks on
    /// the same answer use a half slide.
    /// </summary>
    [SerializeField]
    private Sprite playerAnswerSprite;

    [SerializeField]
    private Sprite enemyAnswerSprite;

    [SerializeField]
    private Sprite correctAnswerSprite;

    [SerializeField]
    private Sprite wrongAnswerSprite;

    [SerializeField]
    private Image questionImage;

    [SerializeField]
    private TMP_InputField numberInput;

    [SerializeField]
    private Button confirmNumberButton;

    [SerializeField]
    private Button offerRematchButton;

    [SerializeField]
    private Button acceptRematchButton;

    [SerializeField]
    private Button backButton;

    [SerializeField]
    private GameObject backPanel;

    [SerializeField]
    private TextMeshProUGUI questionText;

    [SerializeField]
    private TextMeshProUGUI numbersCounterText;

    [SerializeField]
    private TextMeshProUGUI timerText;

    [SerializeField]
    private TextMeshProUGUI playerAnswerText;

    [SerializeField]
    private TextMeshProUGUI enemyAnswerText;

    [SerializeField]
    private TextMeshProUGUI correctAnswerText;

    [SerializeField]
    private TextMeshProUGUI winnerText;

    [SerializeField]
    private TextMeshProUGUI leftLevelText;

    [SerializeField]
    private TextMeshProUGUI rightLevelText;

    [SerializeField]
    private TextMeshProUGUI leftAttacksText;

    [SerializeField]
    private TextMeshProUGUI rightAttacksText;

    [SerializeField]
    private TextMeshProUGUI scoreText;

    [SerializeField]
    private TextMeshProUGUI leftCupsText;

    [SerializeField]
    private TextMeshProUGUI rightCupsText;

    [SerializeField]
    private TextMeshProUGUI vinciRewardsText;

    /// <summary>
    /// Taken from GameController in Awake. This scene only keeps a reference to it.
    /// </summary>
    public FightComponent fightComponent;
    private GameObject[] _answers;
    private PlayerProgress _leftProgress;
    private PlayerProgress _rightProgress;
    /// <summary>
    /// The rematch state the buttons last showed. RematchChallengeOffered checks it before changing
    /// anything.
    /// </summary>
    private RematchStatus _rematchStatus;

    void Awake()
    {
        // Awake runs before Start, so every method below can rely on these references.
        fightComponent = GameController.Instance.FightComponent;
        _answers = new[] { answerA, answerB, answerC, answerD };
        _leftProgress = leftProgressBar.GetComponent<PlayerProgress>();
        _rightProgress = rightProgressBar.GetComponent<PlayerProgress>();
    }

    void Start()
    {
        MusicManager.Instance.BattleMusic();
        SetPlayers();
        // The timer runs for the whole life of the scene and follows whatever TimerEnd the current
        // round sets.
        StartCoroutine(Timer());
        // The work queued while this scene loaded runs now, the round setup among it.
        fightComponent.CheckUndoneJob();
    }

    /// <summary>
    /// Shows only the parts of the given round; the texts of the previous round are cleared.
    /// </summary>
    public void SetRoundOfType(RoundType roundType)
    {
        countdown.gameObject.SetActive(roundType == RoundType.Countdown);
        foreach (var answer in _answers)
            answer.SetActive(roundType == RoundType.Simple);
        numberInput.gameObject.SetActive(roundType == RoundType.Numbers);
        // Spectators get the input field but no confirm button.
        confirmNumberButton.gameObject.SetActive(roundType == RoundType.Numbers && !fightComponent.IsWatching);
        // Always hidden here. SetQuestion shows it again for image questions.
        questionImage.gameObject.SetActive(false);
        // One chained assignment clears every text. The round-specific branch below fills in only
        // the ones it needs.
        questionText.text = numbersCounterText.text = playerAnswerText.text = enemyAnswerText.text =
            correctAnswerText.text = winnerText.text = scoreText.text = leftCupsText.text = rightCupsText.text = "";
        // The rematch buttons are hidden each round. SetRematch shows them again on the rematch
        // screen.
        SetRematchButtons(RematchStatus.NotAvailable);
        backButton.gameObject.SetActive(roundType == RoundType.Rematch);

        switch (roundType)
        {
            case RoundType.PreFight:
                // Redraws names, health and attacks for the found opponent, and plays the found
                // sound before the battle music.
                SetPlayers();
                MusicManager.Instance.Found();
                MusicManager.Instance.BattleMusic();
                break;
            case RoundType.Countdown:
                // Category keys are turned into indices for Countdown, one array per side.
                countdown.Init(fightComponent, this,
                    Array.ConvertAll(fightComponent.LeftPlayer.Categories, CategoriesInfo.GetCategoryIndexByKey),
                    Array.ConvertAll(fightComponent.RightPlayer.Categories, CategoriesInfo.GetCategoryIndexByKey), null);
                break;
            case RoundType.Simple:
            case RoundType.Numbers:
                SetQuestion(roundType);
                break;
            case RoundType.Rematch:
                SetRematch();
                break;
        }
    }

    private void SetPlayers()
    {
        var left = fightComponent.LeftPlayer;
        var right = fightComponent.RightPlayer;
        // Health comes from FightComponent's New*Health values, so a redraw shows the latest
        // health the fight has reported.
        _leftProgress.SetPlayerProgress(left.PlayerName, fightComponent.NewLeftHealth, left.MaxHealth,
            left.SumSkills, left.ExploredSkillsSum, left.Attacks, true);
        _rightProgress.SetPlayerProgress(right.PlayerName, fightComponent.NewRightHealth, right.MaxHealth,
            right.SumSkills, right.ExploredSkillsSum, right.Attacks, false);
        leftLevelText.text = left.Level.ToString();
        rightLevelText.text = right.Level.ToString();
        // The arguments are unused; the texts come from the stored attacks.
        UpdatePlayersAttacks(null, null);
    }

    private void SetQuestion(RoundType roundType)
    {
        questionText.text = fightComponent.Question;
        if (fightComponent.IsImage)
        {
            questionImage.sprite = fightComponent.Image;
            questionImage.gameObject.SetActive(true);
        }

        if (roundType == RoundType.Simple)
        {
            for (var i = 0; i < _answers.Length; i++)
            {
                // Button i gets Answers[i], so Answers needs at least four entries.
                _answers[i].GetComponentInChildren<TextMeshProUGUI>().text = fightComponent.Answers[i];
                // Spectators see the answers but cannot press them.
                _answers[i].GetComponent<Button>().interactable = !fightComponent.IsWatching;
            }
        }
        else
        {
            // Example: question 2 of 5 shows "2/5".
            numbersCounterText.text = fightComponent.NumbersRoundQuestionCounter + "/" +
                                      fightComponent.NumbersRoundTotalQuestionCounter;
            numberInput.text = "";
        }

        concentrationPanel.TimeToConcentrate();
    }

    /// <summary>
    /// Simple round: one of the four answers, by index, while it is on the board. Spectators cannot answer.
    /// </summary>
    public void SelectAnswer(int answer)
    {
        // Answers taken off the board by FightRemoveWrongAnswers or FightContinueFirstRound are
        // inactive, so a click on them is ignored.
        if (fightComponent.IsWatching || !_answers[answer].activeSelf)
            return;

        MusicManager.Instance.Click();
        // The buttons are locked before sending, so one question takes at most one answer from
        // this screen.
        DisableAnswering();
        SendAnswer(answer);
    }

    /// <summary>
    /// Numbers round: the number typed into the input field; anything that is not a number is not
    /// sent.
    /// </summary>
    public void ConfirmNumber()
    {
        int number;
        // TryParse accepts "12" or "-3" but rejects "", "1.5" and text, which leaves the input
        // unlocked.
        if (fightComponent.IsWatching || !int.TryParse(numberInput.text, out number))
            return;

        MusicManager.Instance.Click();
        DisableAnswering();
        SendAnswer(number);
    }

    private void SendAnswer(int answer)
    {
        // A simple round sends the button index 0 to 3, and a numbers round sends the typed value.
        // Both carry the current Step.
        ConnectionController.Instance.AnswerSelect(new JSNumber(answer), new JSNumber(fightComponent.Step),
            (args, error) =>
            {
                // A failure is only logged, and the buttons stay locked.
                if (error != null)
                    Debug.Log("AnswerSelect failed!");
            });
    }

    private void DisableAnswering()
    {
        foreach (var answer in _answers)
            answer.GetComponent<Button>().interactable = false;
        confirmNumberButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Answers are {answer: index} in simple rounds and {answer: number} in numbers rounds.
    /// </summary>
    private int AnswerOf(JSObject answer)
    {
        // The same field holds an index in simple rounds and a value in numbers rounds.
        return (JSNumber) answer["answer"];
    }

    private string AnswerText(JSObject answer)
    {
        // Example: in a simple round, answer 2 shows the text of Answers[2]. In a numbers round,
        // answer 42 shows "42".
        return fightComponent.roundType == RoundType.Simple
            ? fightComponent.Answers[AnswerOf(answer)]
            : AnswerOf(answer).ToString();
    }

    /// <summary>
    /// In a simple round the mark slides over the chosen answer; a second mark on the same answer
    /// pushes the first one to half.
    /// </summary>
    private void MarkAnswer(JSObject answer, JSObject otherAnswer, SlideAnimations side, Sprite sprite)
    {
        // Numbers rounds have no buttons to mark.
        if (fightComponent.roundType != RoundType.Simple)
            return;

        var animator = _answers[AnswerOf(answer)].GetComponent<AnswerImageAnimator>();
        // Example: the enemy chose 1 and the player then also chooses 1. The player's mark uses
        // the pushing half slide instead of a full slide.
        if (otherAnswer != null && AnswerOf(otherAnswer) == AnswerOf(answer))
            animator.StartHalfSlideAnimation(side, HalfSlideVariations.Pushing, sprite);
        else
            animator.StartSlideAnimation(side, sprite);
    }

    public void FightPlayerAnswered()
    {
        DisableAnswering();
        playerAnswerText.text = AnswerText(fightComponent.PlayerAnswer);
        // The enemy's answer is passed so a shared choice is drawn as two half marks.
        MarkAnswer(fightComponent.PlayerAnswer, fightComponent.EnemyAnswer, SlideAnimations.FromLeft, playerAnswerSprite);
    }

    public void FightEnemyAnswered()
    {
        enemyAnswerText.text = AnswerText(fightComponent.EnemyAnswer);
        MarkAnswer(fightComponent.EnemyAnswer, fightComponent.PlayerAnswer, SlideAnimations.Enemy, enemyAnswerSprite);
    }

    public void FightCorrectAnswer()
    {
        // Locks answering even if the player never answered.
        DisableAnswering();
        correctAnswerText.text = AnswerText(fightComponent.CorrectAnswer);
        concentrationPanel.TimeToRelax();
        // In a numbers round only the correct number's text is shown.
        if (fightComponent.roundType != RoundType.Simple)
            return;

        var correct = AnswerOf(fightComponent.CorrectAnswer);
        for (var i = 0; i < _answers.Length; i++)
        {
            // An answer counts as chosen when either side picked it. A side with no answer
            // contributes nothing.
            var chosen = (fightComponent.PlayerAnswer != null && AnswerOf(fightComponent.PlayerAnswer) == i) ||
                         (fightComponent.EnemyAnswer != null && AnswerOf(fightComponent.EnemyAnswer) == i);
            // The correct answer blinks even if nobody chose it. A chosen wrong answer blinks only
            // while it is still on the board.
            if (i == correct)
                _answers[i].GetComponent<AnswerImageAnimator>().StartBlinkAnimation(BlinkAnimations.CorrectAnswer, correctAnswerSprite, null);
            else if (chosen && _answers[i].activeSelf)
                _answers[i].GetComponent<AnswerImageAnimator>().StartBlinkAnimation(BlinkAnimations.WrongAnswer, wrongAnswerSprite, null);
        }
    }

    /// <summary>
    /// Both players missed in the first round: the answers they chose leave the board.
    /// </summary>
    public void FightRemoveWrongAnswers()
    {
        // A side that did not answer removes nothing. If both picked the same answer, it is hidden
        // once.
        if (fightComponent.PlayerAnswer != null)
            _answers[AnswerOf(fightComponent.PlayerAnswer)].SetActive(false);
        if (fightComponent.EnemyAnswer != null)
            _answers[AnswerOf(fightComponent.EnemyAnswer)].SetActive(false);
    }

    /// <summary>
    /// The first round goes on with a new step: only the listed answers can be chosen.
    /// </summary>
    public void FightContinueFirstRound(int[] availableAnswers)
    {
        playerAnswerText.text = enemyAnswerText.text = "";
        for (var i = 0; i < _answers.Length; i++)
        {
            // Example: availableAnswers [0, 2] shows A and C and hides B and D. This can bring
            // back answers hidden earlier.
            var available = Array.IndexOf(availableAnswers, i) >= 0;
            _answers[i].SetActive(available);
            // Answering is unlocked again for the player, but never for spectators.
            _answers[i].GetComponent<Button>().interactable = available && !fightComponent.IsWatching;
        }

        concentrationPanel.TimeToConcentrate();
    }

    /// <summary>
    /// The attacks shown are FightComponent's stored ones, which already hold the update; -1 in the
    /// given arrays only means "unchanged".
    /// </summary>
    public void UpdatePlayersAttacks(int[] left, int[] right)
    {
        // Example: attacks {5, 3, 1} show as "5 3 1".
        leftAttacksText.text = string.Join(" ", fightComponent.LeftPlayer.Attacks);
        rightAttacksText.text = string.Join(" ", fightComponent.RightPlayer.Attacks);
    }

    public void UpdatePlayerHealth(int newHealth)
    {
        MusicManager.Instance.HpBurn();
        // The left bar is always the player's and the right bar the enemy's, each measured against
        // that side's MaxHealth.
        _leftProgress.ChangeHealth(newHealth, fightComponent.LeftPlayer.MaxHealth);
    }

    public void UpdateEnemyHealth(int newHealth)
    {
        MusicManager.Instance.HpBurn();
        _rightProgress.ChangeHealth(newHealth, fightComponent.RightPlayer.MaxHealth);
    }

    public void UpdateVinciRewards(int gems, int exp)
    {
        // Example: 10 gems and 25 exp show as "10 / 25".
        vinciRewardsText.text = gems + " / " + exp;
    }

    /// <summary>
    /// The index is the winning side's turn parity, so it equals MyTurn when the player won the
    /// round; -1 means nobody did.
    /// </summary>
    public void MarkupWinner(int index)
    {
        // Example: with MyTurn 0, index 0 names the left player, index 1 the right player, and -1
        // shows "-".
        if (index == -1)
            winnerText.text = "-";
        else
            winnerText.text = index == fightComponent.MyTurn
                ? fightComponent.LeftPlayer.PlayerName
                : fightComponent.RightPlayer.PlayerName;
    }

    public void CountdownCategorySelected(int category)
    {
        // Only forwards the choice; Countdown does the drawing.
        countdown.CategorySelected(category);
    }

    public void CountdownCategorySelectedByPlayer()
    {
        MusicManager.Instance.Click();
    }

    private void SetRematch()
    {
        // Shown as "player : enemy", for example "3 : 1".
        scoreText.text = fightComponent.PlayerScore + " : " + fightComponent.EnemyScore;
        winnerText.text = fightComponent.PlayerIsWinner
            ? fightComponent.LeftPlayer.PlayerName
            : fightComponent.RightPlayer.PlayerName;
        // The format "+0;-0;0" gives "+12" for 12, "-8" for -8 and "0" for 0.
        leftCupsText.text = fightComponent.PlayerPlusMinusCups.ToString("+0;-0;0");
        rightCupsText.text = fightComponent.EnemyPlusMinusCups.ToString("+0;-0;0");
        if (fightComponent.PlayerIsWinner)
            MusicManager.Instance.Won();
        else
            MusicManager.Instance.Lost();

        // Spectators and study rounds get no rematch.
        SetRematchButtons(fightComponent.IsWatching || fightComponent.VinciRound
            ? RematchStatus.NotAvailable
            : (RematchStatus) fightComponent.RematchStatus);
    }

    /// <summary>
    /// Offering is possible while nobody has offered, accepting while only the enemy has.
    /// </summary>
    private void SetRematchButtons(RematchStatus status)
    {
        // Stored so RematchChallengeOffered can tell whether the player has already offered.
        _rematchStatus = status;
        // Of the statuses used here, None shows only the offer button and Enemy only the accept
        // button. Player, Both and NotAvailable hide both buttons.
        offerRematchButton.gameObject.SetActive(status == RematchStatus.None);
        acceptRematchButton.gameObject.SetActive(status == RematchStatus.Enemy);
    }

    public void RematchChallengeOffered()
    {
        // Only a None state becomes Enemy. An offer that arrives after the player offered, or
        // after both agreed, changes nothing.
        if (_rematchStatus == RematchStatus.None)
            SetRematchButtons(RematchStatus.Enemy);
    }

    public void RematchChallengeAccepted()
    {
        // Both sides agreed, so both buttons are hidden.
        SetRematchButtons(RematchStatus.Both);
    }

    public void OfferRematch()
    {
        MusicManager.Instance.Click();
        ConnectionController.Instance.OfferRematch((args, error) =>
        {
            if (error != null)
            {
                Debug.Log("OfferRematch failed!");
                return;
            }

            // Player status hides both buttons while the enemy's answer is awaited.
            SetRematchButtons(RematchStatus.Player);
        });
    }

    public void AcceptRematch()
    {
        MusicManager.Instance.Click();
        ConnectionController.Instance.AcceptRematch((args, error) =>
        {
            if (error != null)
            {
                Debug.Log("AcceptRematch failed!");
                return;
            }

            // After accepting, both buttons hide as in RematchChallengeAccepted.
            SetRematchButtons(RematchStatus.Both);
        });
    }

    public void BackToMainScene()
    {
        MusicManager.Instance.Click();
        MusicManager.Instance.StopBattleMusic();
        // The watching flag is cleared before the scene changes.
        fightComponent.SetWatching(false);
        SceneLoader.LoadScene(QZScene.MainScene);
    }

    public void Capitulate()
    {
        MusicManager.Instance.Click();

        // Spectators leave without the surrender dialog, once the server confirms the stop.
        if (fightComponent.IsWatching)
        {
            // On an error the spectator stays in the fight scene.
            ConnectionController.Instance.StopWatching((args, error) =>
            {
                if (error != null)
                    return;

                BackToMainScene();
            });
            return;
        }

        // backPanel stays shown while the dialog is open, and until the player cancels or the
        // server accepts the surrender.
        backPanel.SetActive(true);
        DialogBox.Create(LocalizationManager.Instance.GetLocalizedValue("notification"),
            LocalizationManager.Instance.GetLocalizedValue("surrender"),
            LocalizationManager.Instance.GetLocalizedValue("yes"), ConfirmCapitulate,
            LocalizationManager.Instance.GetLocalizedValue("no"), CancelCapitulate, false, null);
    }

    /// <summary>
    /// The server answers a surrender with the rematch scene.
    /// </summary>
    private void ConfirmCapitulate()
    {
        // On failure backPanel stays shown, because only a successful reply hides it.
        ConnectionController.Instance.Capitulate((args, error) =>
        {
            if (error != null)
            {
                Debug.Log("Capitulate failed!");
                return;
            }

            backPanel.SetActive(false);
        });
    }

    private void CancelCapitulate()
    {
        backPanel.SetActive(false);
    }

    /// <summary>
    /// Shows the whole seconds left until FightComponent's TimerEnd on the server clock, whatever
    /// round set it. When the time is up the category choice, unless one was made, or the answers
    /// are locked.
    /// </summary>
    private IEnumerator Timer()
    {
        // Makes the time-up actions run once per expiry. It resets as soon as a later TimerEnd
        // lies in the future.
        var timedOut = false;
        while (true)
        {
            // Example: TimerEnd 10,000 and a server-clock estimate of 7,500 give 2.5 s, shown as
            // "3". At 0.001 s left it shows "1", and only at 0 or less does it show "0".
            double timer = (fightComponent.TimerEnd -
                            (TimeGetter.SystemTime + ConnectionController.Instance.Timediff)) / 1000f;
            if (timer > 0)
            {
                timerText.text = ((int) timer + 1).ToString();
                timedOut = false;
            }
            else if (!timedOut)
            {
                timerText.text = "0";
                timedOut = true;
                // In a countdown, time-up ends the category choice only if no category was picked
                // (LastCategory is -1). Rematch has nothing to lock, and in every other round
                // answering is locked.
                if (fightComponent.roundType == RoundType.Countdown && fightComponent.LastCategory == -1)
                    countdown.CountdownEnded();
                else if (fightComponent.roundType != RoundType.Rematch)
                    DisableAnswering();
            }

            // The timer is re-checked once per frame.
            yield return null;
        }
    }
}
