/*
 * Runs the statistics page of the book: it switches between the summary, help and single-character
 * views, and fills the wins or losses summary from the player's context. On either tab the
 * characters are ranked by their histogram count into the list items, and a five-slice pie is
 * drawn from the category histogram by stacking Image fill amounts. Each slice fill can be
 * animated by its own coroutine, which is stopped before a new one starts. Clicking a list item
 * swaps the summary for that character's info and a talking model built from its default items.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class StatisticsLogicHandler : MonoBehaviour
{
    /// <summary>
    /// Picks the strong histograms for the wins tab and the weak ones for the losses tab.
    /// </summary>
    private enum Stats
    {
        Winning,
        Losing
    }

    [SerializeField] private BookController bookController;
    [SerializeField] private StaticticsInputHandler statisticsInputHandler;

    [SerializeField] private GameObject statisticsContent;
    [SerializeField] private GameObject statisticsHelpContent;

    [SerializeField] private GameObject statisticsTotalWins;
    [SerializeField] private GameObject statisticsTotalLosses;

    [SerializeField] private GameObject winsButton;
    [SerializeField] private GameObject lossesButton;

    [SerializeField] private GameObject statisticsCharInfoContent;
    [SerializeField] private GameObject characterInfoPlace;
    [SerializeField] private GameObject characterInfoScroll;
    [SerializeField] private GameObject characterInfoParent;
    [SerializeField] private GameObject geniusPrefab;

    /// <summary>
    /// Slice images; later slices get larger fill amounts and are drawn beneath earlier ones.
    /// </summary>
    [SerializeField] private GameObject[] pies;
    [SerializeField] private GameObject piesParent;
    [SerializeField] private float _pieAnimationSpeed;

    [SerializeField] private GameObject blackDot;

    [SerializeField] private StatisticsItem[] _items;
    [SerializeField] private Text wins;
    [SerializeField] private Text losses;
    [SerializeField] private Text bestSeries;

    private GameController _gameController;
    private Coroutine[] _pieAnimationCoroutines;

    private void Awake()
    {
        bookController.StatisticsTabEvent += ShowStatisticsContentHandler;
        statisticsInputHandler.ShowStaticticsContentEvent += ShowStatisticsContentHandler;
        statisticsInputHandler.ShowStatisticsHelpContentEvent += ShowStatisticsHelpContentHandler;
        statisticsInputHandler.StatisticsWinsEvent += StatisticsWinsHandler;
        statisticsInputHandler.StatisticsLossesEvent += StatisticsLossesHandler;
        _gameController = GameController.Instance;
        // Five slots, one coroutine per slice, indexed like pies.
        _pieAnimationCoroutines = new Coroutine[5];

        foreach (var item in _items)
        {
            item.Clicked += ShowCharacterInfoHandler;
        }
    }

    private void Destroy()
    {
        // Removes the item click subscriptions made in Awake.
        foreach (var item in _items)
        {
            item.Clicked -= ShowCharacterInfoHandler;
        }
    }

    private void ShowStatisticsContentHandler()
    {
        MusicManager.Instance.Click();
        statisticsHelpContent.SetActive(false);
        statisticsCharInfoContent.SetActive(false);
        statisticsContent.SetActive(true);
        // Passing true means the summary opens with the pie set at once, without animation.
        StatisticsWinsHandler(true);
        // Leaving the character view frees the loaded character assets, then asks Unity to unload
        // any assets no longer used.
        AssetsLoader.Instance.UnloadCharacters();
        Resources.UnloadUnusedAssets();
    }

    private void ShowStatisticsHelpContentHandler()
    {
        MusicManager.Instance.Click();
        statisticsContent.SetActive(false);
        statisticsHelpContent.SetActive(true);
    }

    private void StatisticsWinsHandler(bool isFirstTime)
    {
        MusicManager.Instance.Click();
        statisticsTotalLosses.SetActive(false);
        statisticsTotalWins.SetActive(true);
        // The active tab button is white and the other one is grey at 0.64.
        winsButton.GetComponent<Image>().color = new Color(1, 1, 1);
        lossesButton.GetComponent<Image>().color = new Color(0.64f, 0.64f, 0.64f);
        SetWinsStatistics(isFirstTime);
    }

    private void StatisticsLossesHandler()
    {
        MusicManager.Instance.Click();
        statisticsTotalWins.SetActive(false);
        statisticsTotalLosses.SetActive(true);
        winsButton.GetComponent<Image>().color = new Color(0.64f, 0.64f, 0.64f);
        lossesButton.GetComponent<Image>().color = new Color(1, 1, 1);
        SetLossesStatistics();
    }

    private void ShowCharacterInfoHandler(Character character)
    {
        MusicManager.Instance.Click();
        statisticsContent.SetActive(false);
        statisticsCharInfoContent.SetActive(true);
        characterInfoScroll.GetComponent<Info>().SetCharacterInfo((int) character);

        // characterInfoPlace holds one model at a time, so the previous one is destroyed before
        // the new one is created.
        if (characterInfoPlace.transform.childCount > 0)
        {
            Destroy(characterInfoPlace.transform.GetChild(0).gameObject);
        }

        var currentGameObject = Instantiate(geniusPrefab, characterInfoPlace.transform);
        var items = ItemsInfo.GetDefaultItems(character);

        currentGameObject.GetComponent<Genius>().SetGenius(items, character);
        currentGameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(-150, -50);
        currentGameObject.GetComponent<Genius>().Talk();
    }

    public void SetWinsStatistics(bool isFirstTime)
    {
        // Wins animate the pie except on the first display.
        SetSomeStatistics(Stats.Winning, !isFirstTime);
    }

    public void SetLossesStatistics()
    {
        // The losses tab always animates the pie.
        SetSomeStatistics(Stats.Losing, true);
    }

    private void SetSomeStatistics(Stats stats, bool withPieAnimation)
    {
        if (stats == Stats.Winning)
        {
            wins.text = _gameController.MyPlayerContext.Wins.ToString();
            bestSeries.text = _gameController.MyPlayerContext.WinStreak.ToString();
        }
        else
        {
            losses.text = _gameController.MyPlayerContext.Losses.ToString();
        }

        var histogram = (stats == Stats.Winning) ? _gameController.MyPlayerContext.StrongCharacterHistogram : _gameController.MyPlayerContext.WeakCharacterHistogram;

        // Clone copies the array, so the sort below leaves the player's stored histogram in its
        // order.
        var counts = (int[]) histogram.Clone();
        // characters tracks which character index ends up at each position while the counts are
        // sorted.
        var characters = new int[counts.Length];

        for (int i = 0; i < characters.Length; i++)
        {
            characters[i] = i;
        }

        // Descending bubble sort that moves character indices along with their counts; equal
        // counts never swap, so ties keep the lower index first. Example: counts 3,5,5 end as
        // characters 1,2,0 with counts 5,5,3.
        for (int i = 0; i < counts.Length; i++)
        {
            for (int j = 0; j < counts.Length - 1 - i; j++)
            {
                if (counts[j] < counts[j + 1])
                {
                    var temp = characters[j];
                    characters[j] = characters[j + 1];
                    characters[j + 1] = temp;
                    var tempVal = counts[j];
                    counts[j] = counts[j + 1];
                    counts[j + 1] = tempVal;
                }
            }
        }

        // The items are filled from the top rank down, so there must be no more items than
        // histogram entries.
        for (int i = 0; i < _items.Length; i++)
        {
            _items[i].Set((Character) characters[i], counts[i]);
        }

        // The first five category entries give the slice shares, so the category histogram needs
        // at least five entries.
        var pieValues = (stats == Stats.Winning) ? _gameController.MyPlayerContext.StrongCategoryHistogram : _gameController.MyPlayerContext.WeakCategoryHistogram;
        var pieTotal = 0;

        for (int i = 0; i < pieValues.Length; i++)
        {
            pieTotal += pieValues[i];
        }

        var realPieValues = new float[5];

        if (pieTotal > 0)
        {
            for (int i = 0; i < realPieValues.Length; i++)
            {
                // Example: values 2,1,1,0,0 sum to 4 and give shares .5,.25,.25,0,0.
                realPieValues[i] = ((float) pieValues[i]) / pieTotal;
            }
        }
        else
        {
            for (int i = 0; i < realPieValues.Length; i++)
            {
                // With nothing recorded, every slice gets an even fifth so the pie is still drawn
                // in full.
                realPieValues[i] = 1 / 5f;
            }
        }

        for (int i = 0; i < pies.Length; i++)
        {
            if (i == 0)
            {
                if (_pieAnimationCoroutines[i] != null)
                {
                    StopCoroutine(_pieAnimationCoroutines[i]);
                }

                if (withPieAnimation)
                {
                    _pieAnimationCoroutines[i] =
                        StartCoroutine(PieAnimation(pies[i].GetComponent<Image>(), realPieValues[i]));
                }
                else
                {
                    pies[i].GetComponent<Image>().fillAmount = realPieValues[i];
                }
            }
            else
            {
                // Slice i fills up to the running total of all shares up to and including its own;
                // for the shares above the fills are .5,.75,1,1,1.
                var offset = 0f;

                for (int j = i - 1; j >= 0; j--)
                {
                    offset += realPieValues[j];
                }

                // Moving earlier slices to the end draws the smaller fills on top, so each slice
                // shows only its own share. After the last pass the order is pies[n-1] first and
                // pies[0] last.
                for (int j = i - 1; j >= 0; j--)
                {
                    pies[j].transform.SetAsLastSibling();
                }

                if (_pieAnimationCoroutines[i] != null)
                {
                    StopCoroutine(_pieAnimationCoroutines[i]);
                }

                if (withPieAnimation)
                {
                    _pieAnimationCoroutines[i] =
                        StartCoroutine(PieAnimation(pies[i].GetComponent<Image>(), realPieValues[i] + offset));
                }
                else
                {
                    pies[i].GetComponent<Image>().fillAmount = realPieValues[i] + offset;
                }
            }
        }

        // The dot goes last so it is drawn over every slice.
        blackDot.transform.SetAsLastSibling();
    }

    /// <summary>
    /// Lerps from the current fill toward targetFill, with t rising by speed times deltaTime each
    /// frame; at a speed of 2 this takes about half a second. The exact target is set at the end,
    /// because the loop stops before t reaches 1.
    /// </summary>
    private IEnumerator PieAnimation(Image piePartToFill, float targetFill)
    {
        var currentFill = piePartToFill.fillAmount;
        var t = 0f;

        while (t < 1)
        {
            piePartToFill.fillAmount = Mathf.Lerp(currentFill, targetFill, t);
            t += _pieAnimationSpeed * Time.deltaTime;
            yield return null;
        }

        piePartToFill.fillAmount = targetFill;
    }
}
