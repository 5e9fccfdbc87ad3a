/*
 * Builds the scrolling achievement list and keeps it in step with the player's stars, fresh stars
 * and progress. On first enable it sizes the scroll content and creates one cell per entry in
 * AchievementsInfo.Achievements. Every enable resets the scroll position to zero and refreshes all
 * cells after the end of the frame. After a reward is collected, the input handler's event
 * triggers another refresh.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AchievementsController : MonoBehaviour
{
    [SerializeField] AchievementsInputHandler _achievementsInputHandler;
    [SerializeField] GameObject _scroll;
    [SerializeField] GameObject _achievementCell;
    [SerializeField] int _firstCellOffset;
    [SerializeField] Text _summaryText;
    GameObject[] _achievementCells;
    MyPlayerContext _playerContext;

    public void OnEnable()
    {
        _playerContext = GameController.Instance.MyPlayerContext;
        _scroll.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;

        int achievmentsNumber = AchievementsInfo.Achievements.Length;
        // Cells are created only on the first enable; later enables reuse them and only refresh
        // their contents.
        if (_achievementCells == null)
        {
            float cellHeight = _achievementCell.GetComponent<RectTransform>().sizeDelta.y;
            // The content height is one cell height per achievement plus 20; for example, a cell
            // of 150 and 10 achievements give 1520.
            _scroll.GetComponent<RectTransform>().sizeDelta = new Vector2(_scroll.GetComponent<RectTransform>().sizeDelta.x, cellHeight * achievmentsNumber + 20);

            _achievementCells = new GameObject[achievmentsNumber];
            for (int i = 0; i < achievmentsNumber; i++)
            {
                _achievementCells[i] = Instantiate(_achievementCell, _scroll.transform);
                // Cells are stacked downward from _firstCellOffset; with an offset of -80 and a
                // height of 150, cell 2 sits at -380.
                _achievementCells[i].GetComponent<RectTransform>().anchoredPosition = new Vector2(0, _firstCellOffset - i * cellHeight);

                _achievementCells[i].GetComponent<AchievementCell>().SetCell(i, _achievementsInputHandler);
            }
        }        

        StartCoroutine(WaitForChangeCells());
    }

    public void Start()
    {
        // The handler is subscribed in Start and removed in OnDestroy, so it stays attached while
        // the window is disabled. The first refresh comes from the OnEnable coroutine, not from
        // this event.
        _achievementsInputHandler.GemsCollectedEvent += GemsCollectedHandler;
    }

    void OnDestroy()
    {
        _achievementsInputHandler.GemsCollectedEvent -= GemsCollectedHandler;
    }

    IEnumerator WaitForChangeCells()
    {
        yield return new WaitForEndOfFrame();
        ChangeCells();
    }

    public void ChangeCells()
    {
        int[] stars = _playerContext.Stars;
        int[] freshStars = _playerContext.FreshStars;
        int[] progress = _playerContext.Progress;
        int totalStars = 0;
        for (int i = 0; i < _achievementCells.Length; i++)
        {
            int star = stars[i];
            // Star counts run from 0 to 3. A finished achievement (3) keeps showing its stage at
            // index 2, while any other achievement shows the stage at its star count, which is the
            // next one to reach.
            AchievementStar currentStarStage = star == 3 ? AchievementsInfo.Achievements[i].Stars[2] : AchievementsInfo.Achievements[i].Stars[star];
            _achievementCells[i].GetComponent<AchievementCell>().ResetCell(star, freshStars[i], progress[i], currentStarStage.Milestone, currentStarStage.Reward);
            // Stars are summed over all cells; the maximum is three per achievement, so ten
            // achievements give a text such as "7 / 30".
            totalStars += stars[i];
        }
        int maxStars = AchievementsInfo.Achievements.Length * 3;
        _summaryText.text = string.Format("{0} / {1}", totalStars, maxStars);
    }

    public void GemsCollectedHandler()
    {
        ChangeCells();
    }
}
