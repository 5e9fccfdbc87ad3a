/*
 * Runs one map-question round of a fight. It shows the question, both players' progress bars and a
 * countdown, sends map clicks to the server and draws the answers on the map. Start reads the
 * round from GameController's FightComponent, builds the UI, subscribes to answer and health
 * events and replays any answers already stored. Clicks go out through ConnectionController as
 * temporary answers, and ConfirmPosition sends the last accepted one as final. When the correct
 * answer arrives, the main UI fades out, the map highlights the distances, and the players' panel
 * appears as the UI fades back in.
 */
using System.Collections;
using System.Collections.Generic;
using Crosstales.BWF;
using Localization;
using TMPro;
using UnityEngine;
using JSTP;
using Types = JSTP.Types;
using JSTP.Constants;
using UnityEngine.UI;

public class MapPlayersController : MonoBehaviour
{
    [SerializeField]
    private CameraLikeGoogle _mapController;

    [SerializeField] 
    private CanvasGroup _uiGroup;

    [SerializeField] 
    private CanvasGroup _playersInfoUiGroup;
    
    [SerializeField]
    private GameObject background;

    [SerializeField]
    private GameObject playerProgressBar;

    [SerializeField]
    private GameObject bigCounter;

    [SerializeField]
    private GameObject smallCounter;

    [SerializeField]
    private GameObject backPanel;

    [SerializeField]
    private GameObject confirmButton; 
    
    [SerializeField] 
    private TextMeshProUGUI questionText;
    
    [SerializeField]
    private TextMeshProUGUI leftLevelText;

    [SerializeField]
    private TextMeshProUGUI rightLevelText;

    /// <summary>
    /// Created in SetProgressBars. The left bar follows UpdatePlayerHealthEvent and the right bar
    /// follows UpdateEnemyHealthEvent.
    /// </summary>
    private GameObject leftProgressBar;
    private GameObject rightProgressBar;
    /// <summary>
    /// Holds the running Countdown so that an enemy or correct answer can stop it. Countdown sets
    /// it back to null when it ends.
    /// </summary>
    private Coroutine countdownRoutine = null;
    /// <summary>
    /// Last position the server accepted as a temporary answer, either echoed through
    /// TempPlayerAnswer or clicked locally. ConfirmPosition sends it as the final answer.
    /// </summary>
    private Vector2 _lastPlayerAnswer;
    public FightComponent fightComponent;
    /// <summary>
    /// Index from 0 to 4 for each of a player's three categories, filled by SetCategories and
    /// compared with LastCategory in ScaleDamage.
    /// </summary>
    int[] leftCategories = new int[3];
    int[] rightCategories = new int[3];

    void Start()
    {
        fightComponent = GameController.Instance.FightComponent;
        fightComponent.TempPlayerAnswerArrivedEvent += TempPlayerAnswerArrivedHandler;
        fightComponent.PlayerAnswerArrivedEvent += PlayerAnswerArrivedHandler;
        fightComponent.EnemyAnswerArrivedEvent += EnemyAnswerArrivedHandler;
        fightComponent.CorrectAnswerArrivedEvent += CorrectAnswerArrivedHandler;
        fightComponent.UpdateEnemyHealthEvent += UpdateEnemyHealthHandler;
        fightComponent.UpdatePlayerHealthEvent += UpdatePlayerHealthHandler;
        _mapController.Clicked += PlayerSelectAnswerHandler;
        _mapController.HandleInput = true;

        // SetCategories must run before SetProgressBars, because ScaleDamage reads the category
        // arrays.
        SetCategories();
        SetProgressBars();
        SetQuestion();
        SetCountdown();

        // The players' panel stays invisible and lets clicks through until
        // CorrectAnswerArrivedHandler reveals it.
        _playersInfoUiGroup.alpha = 0;
        _playersInfoUiGroup.blocksRaycasts = false;

        // Answers that arrived before these subscriptions raised no handler here, so any that are
        // already stored are replayed now.
        if (fightComponent.TempPlayerAnswer != null)
            TempPlayerAnswerArrivedHandler();
        if (fightComponent.PlayerAnswer != null)
            PlayerAnswerArrivedHandler();
        if (fightComponent.EnemyAnswer != null)
            EnemyAnswerArrivedHandler();
        if (fightComponent.CorrectAnswer != null)
            CorrectAnswerArrivedHandler();
    }

    /// <summary>
    /// Detaches the handlers so FightComponent no longer calls into this destroyed object.
    /// </summary>
    private void OnDestroy()
    {
        fightComponent.TempPlayerAnswerArrivedEvent -= TempPlayerAnswerArrivedHandler;
        fightComponent.EnemyAnswerArrivedEvent -= EnemyAnswerArrivedHandler;
        fightComponent.CorrectAnswerArrivedEvent -= CorrectAnswerArrivedHandler;
        fightComponent.PlayerAnswerArrivedEvent -= PlayerAnswerArrivedHandler;
        fightComponent.UpdateEnemyHealthEvent -= UpdateEnemyHealthHandler;
        fightComponent.UpdatePlayerHealthEvent -= UpdatePlayerHealthHandler;
    }

    private void SetProgressBars()
    {
        // Both bars are parented under _playersInfoUiGroup, so they share its alpha and raycast
        // blocking. The left bar gets NewLeftHealth and the true flag; the right bar gets
        // NewRightHealth and false.
        leftProgressBar = Instantiate(playerProgressBar, _playersInfoUiGroup.transform);
        leftProgressBar.GetComponent<PlayerProgress>().SetPlayerProgress(fightComponent.LeftPlayer.PlayerName,
            fightComponent.NewLeftHealth, fightComponent.LeftPlayer.MaxHealth,
            fightComponent.LeftPlayer.SumSkills, fightComponent.LeftPlayer.ExploredSkillsSum,
            fightComponent.LeftPlayer.Attacks, true);
        leftLevelText.text = fightComponent.LeftPlayer.Level.ToString();
        leftProgressBar.GetComponent<PlayerProgress>().ChangePlayerInfo();

        rightProgressBar = Instantiate(playerProgressBar, _playersInfoUiGroup.transform);
        rightProgressBar.GetComponent<PlayerProgress>().SetPlayerProgress(fightComponent.RightPlayer.PlayerName,
            fightComponent.NewRightHealth, fightComponent.RightPlayer.MaxHealth,
            fightComponent.RightPlayer.SumSkills, fightComponent.RightPlayer.ExploredSkillsSum,
            fightComponent.RightPlayer.Attacks, false);
        rightLevelText.text = fightComponent.RightPlayer.Level.ToString();

        // In a Vinci round, parts of the right bar are hidden, its ChangePlayerInfo is not called
        // and no marker is enlarged.
        if (fightComponent.VinciRound)
        {
            DeactivateVinciProgressBarParts();
            return;
        }

        rightProgressBar.GetComponent<PlayerProgress>().ChangePlayerInfo(); 
        ScaleDamage();
    }

    /// <summary>
    /// Maps category names to indices 0 to 4. Any other string leaves the slot unchanged, which is
    /// 0 on first use, the same as history. Each player needs at least three categories.
    /// </summary>
    private void SetCategories()
    {
        for (int i = 0; i < 3; ++i)
        {
            switch (fightComponent.LeftPlayer.Categories[i])
            {
                case "history":
                    leftCategories[i] = 0;
                    break;
                case "geography":
                    leftCategories[i] = 1;
                    break;
                case "art":
                    leftCategories[i] = 2;
                    break;
                case "sport":
                    leftCategories[i] = 3;
                    break;
                case "science":
                    leftCategories[i] = 4;
                    break;
            }
            
            switch (fightComponent.RightPlayer.Categories[i])
            {
                case "history":
                    rightCategories[i] = 0;
                    break;
                case "geography":
                    rightCategories[i] = 1;
                    break;
                case "art":
                    rightCategories[i] = 2;
                    break;
                case "sport":
                    rightCategories[i] = 3;
                    break;
                case "science":
                    rightCategories[i] = 4;
                    break;
            }
        }
    }

    /// <summary>
    /// Scales one marker on each bar by 1.3. When CurrentTurn's parity equals MyTurn, LastCategory
    /// is looked up in the right player's categories: a match in slot 0 or 1 picks the left bar's
    /// child 2, slot 2 picks child 4, and no match picks child 3; the right bar's child 3 is also
    /// scaled. Otherwise the same rule runs mirrored. Example: CurrentTurn 3, MyTurn 1,
    /// LastCategory 4 and right categories {1,4,2} scale the left bar's child 2.
    /// </summary>
    private void ScaleDamage()
    {
        if (fightComponent.CurrentTurn % 2 == fightComponent.MyTurn)
        {
            if (rightCategories[0] == fightComponent.LastCategory || rightCategories[1] == fightComponent.LastCategory)
            {
                var marker = leftProgressBar.transform.GetChild(3).GetChild(2).gameObject.GetComponent<RectTransform>();
                marker.localScale *= 1.3f;
            }
            else 
            if (rightCategories[2] == fightComponent.LastCategory)
            {
                var marker = leftProgressBar.transform.GetChild(3).GetChild(4).gameObject.GetComponent<RectTransform>();
                marker.localScale *= 1.3f;
            }
            else
            {
                var marker = leftProgressBar.transform.GetChild(3).GetChild(3).gameObject.GetComponent<RectTransform>();
                marker.localScale *= 1.3f;
            }
            var otherBarMarker = rightProgressBar.transform.GetChild(3).GetChild(3).gameObject.GetComponent<RectTransform>();
            otherBarMarker.localScale *= 1.3f;
        }
        else
        {
            if (leftCategories[0] == fightComponent.LastCategory || leftCategories[1] == fightComponent.LastCategory)
            {
                var marker = rightProgressBar.transform.GetChild(3).GetChild(2).gameObject.GetComponent<RectTransform>();
                marker.localScale *= 1.3f;
            }
            else if (leftCategories[2] == fightComponent.LastCategory)
            {
                var marker = rightProgressBar.transform.GetChild(3).GetChild(4).gameObject.GetComponent<RectTransform>();
                marker.localScale *= 1.3f;
            }
            else
            {
                var marker = rightProgressBar.transform.GetChild(3).GetChild(3).gameObject.GetComponent<RectTransform>();
                marker.localScale *= 1.3f;
            }
            var otherBarMarker = leftProgressBar.transform.GetChild(3).GetChild(3).gameObject.GetComponent<RectTransform>();
            otherBarMarker.localScale *= 1.3f;
        }
        
    }

    /// <summary>
    /// Hides children 2, 3 and 4 of the right bar's child 1, and the whole of its children 2 and 3.
    /// </summary>
    private void DeactivateVinciProgressBarParts()
    {
        rightProgressBar.transform.GetChild(1).GetChild(2).gameObject.SetActive(false);
        rightProgressBar.transform.GetChild(1).GetChild(3).gameObject.SetActive(false);
        rightProgressBar.transform.GetChild(1).GetChild(4).gameObject.SetActive(false);
        rightProgressBar.transform.GetChild(2).gameObject.SetActive(false);
        rightProgressBar.transform.GetChild(3).gameObject.SetActive(false);
    }

    public void MyBook()
    {
        MusicManager.Instance.Click();
        leftProgressBar.GetComponent<PlayerProgress>().ChangePlayerInfo();
    }
    
    /// <summary>
    /// In a Vinci round only the click sound plays, because the right bar's details are hidden.
    /// </summary>
    public void EnemyBook()
    {
        MusicManager.Instance.Click();
        if (fightComponent.VinciRound)
            return;
        
        rightProgressBar.GetComponent<PlayerProgress>().ChangePlayerInfo();
    }

    public void Quit()
    {
        MusicManager.Instance.Click();
        
        // A spectator leaves without surrendering. After StopWatching succeeds, the watching flag
        // is cleared and the main scene loads. On error nothing happens, and the spectator stays.
        if (fightComponent.IsWatching)
        {
            ConnectionController.Instance.StopWatching((args, error) =>
            {
                if (error != null)
                    return;

                fightComponent.SetWatching(false);
                SceneLoader.LoadScene(QZScene.MainScene);
            });
            return;
        }
        
        // backPanel sits behind the dialog. CancelQuit hides it straight away, while ConfirmQuit
        // hides it only after Capitulate succeeds.
        backPanel.SetActive(true);
        DialogBox.Create(LocalizationManager.Instance.GetLocalizedValue("notification"),
            LocalizationManager.Instance.GetLocalizedValue("surrender"),
            LocalizationManager.Instance.GetLocalizedValue("yes"), ConfirmQuit,
            LocalizationManager.Instance.GetLocalizedValue("no"), CancelQuit);
    }

    private void ConfirmQuit()
    {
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

    private void CancelQuit()
    {
        backPanel.SetActive(false);
    }
    
    private void TempPlayerAnswerArrivedHandler()
    {
        var tempAnswer = fightComponent.TempPlayerAnswer;
        // The answer field is a two-number array read as x then y.
        var coordinates = (Types.JSArray) tempAnswer["answer"];
        var answer = new Vector2((float) (Types.JSNumber) coordinates[0], (float) (Types.JSNumber) coordinates[1]);
        _lastPlayerAnswer = answer;
        
        _mapController.SetPlayerAnswer(answer);
    }

    /// <summary>
    /// Spectators cannot answer. The click is sent with the current Step. Only when the server
    /// accepts it is the position stored and drawn, and the confirm button shown. A rejection hides
    /// the button and stops map input for the rest of the round.
    /// </summary>
    private void PlayerSelectAnswerHandler(Vector2 millerPosition)
    {
        if (fightComponent.IsWatching)
            return;
        
        Types.JSArray jsMillerPosition = new Types.JSArray();
        jsMillerPosition.Push(new Types.JSNumber(millerPosition.x));
        jsMillerPosition.Push(new Types.JSNumber(millerPosition.y));
        ConnectionController.Instance.TempAnswerSelect(jsMillerPosition, new Types.JSNumber(fightComponent.Step), (args, error) =>
        {
            if (error == null)
            {
                _lastPlayerAnswer = millerPosition;
                _mapController.SetPlayerAnswer(millerPosition);
                if (!confirmButton.activeSelf)
                    confirmButton.SetActive(true);
            }
            else
            {
                DisableAnswering();
                _mapController.HandleInput = false;
            }
        });
    }

    public void ConfirmPosition()
    {
        MusicManager.Instance.Click();
        
        // The button is hidden before the request goes out, so it cannot be pressed twice while
        // the request is pending. A failure is only logged.
        DisableAnswering();

        var jsMillerPosition = new Types.JSArray();
        jsMillerPosition.Push(new Types.JSNumber(_lastPlayerAnswer.x));
        jsMillerPosition.Push(new Types.JSNumber(_lastPlayerAnswer.y));
        ConnectionController.Instance.AnswerSelect(jsMillerPosition, new Types.JSNumber(fightComponent.Step),
            (args, error) =>
            {
                if (error != null)
                    Debug.Log("AnswerSelect failed!");
            }
        );
    }

    private void SetCountdown()
    {
        GameObject usedCounter = bigCounter;

        // A spectator sees a fixed orange-red STOP on the big counter, and the countdown moves to
        // the small one.
        if (fightComponent.IsWatching)
        {
            bigCounter.GetComponent<TextMeshProUGUI>().text = "STOP";
            bigCounter.GetComponent<TextMeshProUGUI>().color = new Color(1f, 0.22f, 0f, 1f);
            bigCounter.SetActive(true);
            usedCounter = smallCounter;
        }

        // Remaining time is TimerEnd minus the local SystemTime corrected by Timediff, divided by
        // 1000. Countdown lowers it by Time.deltaTime, so it is treated as seconds. At zero or
        // below, the counter is hidden.
        double timer = (fightComponent.TimerEnd -
                            (TimeGetter.SystemTime + ConnectionController.Instance.Timediff)) / 1000f;
        if (timer > 0)
        {
            usedCounter.SetActive(true);
            countdownRoutine = StartCoroutine(Countdown(timer, usedCounter.GetComponent<TextMeshProUGUI>()));
        }
        else
            usedCounter.SetActive(false);
    }

    private void SetQuestion()
    {
        questionText.text = fightComponent.Question;
    }
    
    private void DisableAnswering()
    {
        confirmButton.SetActive(false);
    }

    /// <summary>
    /// Ends answering and stops the countdown, then places the correct pointer and fades the main
    /// UI out over 0.5 seconds. When HighlightAnswers finishes, its callback shows the players'
    /// panel and fades the main UI back in.
    /// </summary>
    private void CorrectAnswerArrivedHandler()
    {
        DisableAnswering();
        var correctAnswer = fightComponent.CorrectAnswer;

        var coordinates = (Types.JSArray) correctAnswer["answer"];
        var answer = new Vector2((float) (Types.JSNumber) coordinates[0], (float) (Types.JSNumber) coordinates[1]);
        var playerDist = (float) (Types.JSNumber) correctAnswer["playerDist"];
        var enemyDist = (float) (Types.JSNumber) correctAnswer["enemyDist"];
        
        if (countdownRoutine != null)
            StopCoroutine(countdownRoutine);

        _mapController.SetCorrectAnswer(answer);
        StartCoroutine(ChangeUiAlpha(0, 0.5f));
        _mapController.HighlightAnswers(playerDist, enemyDist, () =>
        {
            _playersInfoUiGroup.alpha = 1;
            StartCoroutine(ChangeUiAlpha(1f, 0.5f));
            _playersInfoUiGroup.blocksRaycasts = true;
        }); 
    }

    /// <summary>
    /// t grows by deltaTime divided by time, so the fade lasts about time seconds. The last
    /// assignment sets the exact target, because the final Lerp inside the loop runs with t just
    /// below 1.
    /// </summary>
    private IEnumerator ChangeUiAlpha(float targetValue, float time)
    {
        var startValue = _uiGroup.alpha;
        var t = 0f;
        while (t < 1f)
        {
            _uiGroup.alpha = Mathf.Lerp(startValue, targetValue, t);
            t += Time.deltaTime / time;
            yield return null;
        }

        _uiGroup.alpha = targetValue;
    }

    /// <summary>
    /// An enemy answer also ends local answering and stops the countdown.
    /// </summary>
    private void EnemyAnswerArrivedHandler()
    {
        DisableAnswering();
        var enemyAnswer = fightComponent.EnemyAnswer;
        
        var coordinates = (Types.JSArray) enemyAnswer["answer"];
        var answer = new Vector2((float) (Types.JSNumber) coordinates[0], (float) (Types.JSNumber) coordinates[1]);

        if (countdownRoutine != null)
            StopCoroutine(countdownRoutine);
        
        _mapController.SetEnemyAnswer(answer);
    }

    private void PlayerAnswerArrivedHandler()
    {
        DisableAnswering();
        var playerAnswer = fightComponent.PlayerAnswer;
        var coordinates = (Types.JSArray) playerAnswer["answer"];
        var answer = new Vector2((float) (Types.JSNumber) coordinates[0], (float) (Types.JSNumber) coordinates[1]);
        
        _mapController.SetPlayerAnswer(answer);
    }

    private void UpdateEnemyHealthHandler(int newHealth)
    {
        rightProgressBar.GetComponent<PlayerProgress>().ChangeHealth(newHealth, fightComponent.RightPlayer.MaxHealth);
    }
    
    private void UpdatePlayerHealthHandler(int newHealth)
    {
        leftProgressBar.GetComponent<PlayerProgress>().ChangeHealth(newHealth, fightComponent.LeftPlayer.MaxHealth);
    }

    /// <summary>
    /// Drops the fraction and adds one, so 2.3 shows "3" and 0.4 shows "1". The display reaches "0"
    /// only when Countdown ends.
    /// </summary>
    string DoubleTimeToString(double time)
    {
        return ((int) time + 1).ToString();
    }

    IEnumerator Countdown(double timer, TextMeshProUGUI timerText)
    {
        do
        {
            timerText.text = DoubleTimeToString(timer);
            // Under 4 seconds the text fades from white to red, with coef = 1 - (timer - 2) / 2.
            // At 4 seconds coef is 0 and the text is white; at 3 it is 0.5. At 2 seconds or less
            // coef is 1 or more, which Mathf.Lerp clamps to full red.
            if (timer < 4)
            {
                float coef = 1f - (float) (timer - 2) / 2;
                timerText.color = new Color(1f, Mathf.Lerp(1f, 0f, coef), Mathf.Lerp(1f, 0f, coef));
            }

            timer -= Time.deltaTime;
            yield return null;
        } while (timer > 0);

        // After the loop, the counter shows an exact red 0.
        timerText.text = "0";
        timerText.color = new Color(1f, 0f, 0f);
        countdownRoutine = null;
    }

}
