/*
 * Runs the shop scene: on start it shows the player's gem count, opens the sub-menu chosen by
 * GameController.ShopTypeToOpen and loads the background sprite. While a search is running, it
 * adds one to a shared counter each second. ResetScene restores the same opening menu state, and
 * UpdateGems animates the label from its shown value to the player's current gems.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ShopSceneController : MonoBehaviour
{
    [SerializeField] private Text gemsNumber;
    [SerializeField] private ShopInputHandler shopInputHandler;
    [SerializeField] private Image _background;
    /// <summary>
    /// Fraction of the animation covered per second; at 0.5 the count takes about two seconds.
    /// </summary>
    [Range(0.0f, 1.0f)] [SerializeField] private float gemsSpeed;

    private GameController _gameController;

    private void Start()
    {
        _gameController = GameController.Instance;

        gemsNumber.text = _gameController.MyPlayerContext.Gems.ToString();

        switch (GameController.Instance.ShopTypeToOpen)
        {
            case ShopType.Common:
                break;
            case ShopType.Energy:
                shopInputHandler.EnergyMenu(true);
                break;
            case ShopType.Gems:
                shopInputHandler.GemsMenu(true);
                break;
        }

        // The sprite name comes from the first category, so Categories needs at least one entry.
        _background.sprite = Resources
            .Load<Sprite>("Backgrounds/" + _gameController.MyPlayerContext.Categories[0]);

        if (_gameController.IsSearching)
        {
            StartCoroutine(SilentCount());
        }
    }

    public void ResetScene()
    {
        switch (_gameController.ShopTypeToOpen)
        {
            case ShopType.Common:
                shopInputHandler.BackButton(false);
                break;
            case ShopType.Energy:
                shopInputHandler.BackButton(false);
                shopInputHandler.EnergyMenu(true);
                break;
            case ShopType.Gems:
                shopInputHandler.BackButton(false);
                shopInputHandler.GemsMenu(true);
                break;
        }
    }

    public void UpdateGems()
    {
        // The animation starts from the label's current text, so the label must always hold a
        // plain integer.
        var startGems = int.Parse(gemsNumber.text);
        var endGems = _gameController.MyPlayerContext.Gems;
        StartCoroutine(UpdatingGems(startGems, endGems));

        MusicManager.Instance.Gems(false);
    }

    private IEnumerator UpdatingGems(int startGems, int endGems)
    {
        float t = 0.0f;

        while (t < 1.0)
        {
            // With start 10, end 50 and t 0.5 the label shows 30; the assignment after the loop
            // sets the exact end value, because t can pass 1 before the loop ends.
            gemsNumber.text = ((int) Mathf.Lerp(startGems, endGems, t)).ToString();
            t += gemsSpeed * Time.deltaTime;

            yield return null;
        }

        gemsNumber.text = endGems.ToString();
    }

    private IEnumerator SilentCount()
    {
        var wait = new WaitForSeconds(1.0f);

        while (true)
        {
            // Runs once a second for as long as this object's coroutine is alive.
            _gameController.SilentCounter++;
            yield return wait;
        }
    }
}
