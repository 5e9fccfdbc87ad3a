/*
 * Shows the gem pack prices reported by the purchaser and handles buying a pack. While the
 * purchaser is not initialized, the panel is dimmed and locked, and a coroutine polls once a
 * second until it can fill in the prices. On screens wider than 2:1, the five buy buttons are laid
 * out in one row. A purchase logs an analytics event, then blocks input and shows a loading
 * indicator until the purchaser's callback arrives. The price labels and buttons are indexed in
 * step with GemPack values cast from the index, so array order must match the enum order.
 */
using UnityEngine;
using QZMath.Number;
using Stores;
using UnityEngine.UI;
using Localization;
using UnityEngine.Analytics;
using System.Collections.Generic;

public class ShopGemsController : MonoBehaviour
{
    [SerializeField] private ShopSceneController _shopController;
    [SerializeField] private RectTransform[] purchaseButtons;
    [SerializeField] private Text[] prices;
    [SerializeField] private LoadingIndicator _loadingIndicator;

    /// <summary>
    /// Taken from GameController in Start and shared by the polling coroutine and BuyGems.
    /// </summary>
    private Purchaser _purchaser;
    private CanvasGroup _canvasGroup;
    /// <summary>
    /// Handle of the polling coroutine, set back to null when the coroutine finishes.
    /// </summary>
    private Coroutine _lastRoutine;

    private void Start()
    {
        _canvasGroup = GetComponent<CanvasGroup>();

        prices[0].text = AdditionalNumbersInfo.AdditionalPrices.PileOfGems.ToString();
        prices[1].text = AdditionalNumbersInfo.AdditionalPrices.BagOfGems.ToString();
        prices[2].text = AdditionalNumbersInfo.AdditionalPrices.SackOfGems.ToString();
        prices[3].text = AdditionalNumbersInfo.AdditionalPrices.BoxOfGems.ToString();
        prices[4].text = AdditionalNumbersInfo.AdditionalPrices.ChestOfGems.ToString();

        for (int i = 0; i < prices.Length; i++)
        {
            prices[i].text = string.Empty;
        }

        _purchaser = GameController.Instance.PurchaseComponent;

        // When not ready, the panel is made half transparent and non-interactive, and
        // CheckPurchaserInit restores both once the purchaser is ready.
        if (!_purchaser.IsInitialized())
        {
            _canvasGroup.interactable = false;
            _canvasGroup.alpha = 0.5f;

            if (_lastRoutine != null)
            {
                StopCoroutine(_lastRoutine);
            }

            _lastRoutine = StartCoroutine(CheckPurchaserInit());
        }
        else
        {
            for (int i = 0; i < prices.Length; i++)
            {
                // Index i is cast to GemPack, so prices[i] must belong to enum value i.
                prices[i].text = _purchaser.GetItemPrice((GemPack)i);
            }
        }

        PlacePurchaseButtons();
    }

    private void PlacePurchaseButtons()
    {
        // For example, 2340x1080 gives about 2.17, so the buttons are placed 315 units apart
        // around 0. At 16:9 (about 1.78), the positions set in the scene are kept.
        float ratio = (float)(Screen.width) / (float)(Screen.height);
        if (ratio > 2f)
        {
            purchaseButtons[0].anchoredPosition = new Vector2(-630, 0);
            purchaseButtons[1].anchoredPosition = new Vector2(-315, 0);
            purchaseButtons[2].anchoredPosition = new Vector2(0, 0);
            purchaseButtons[3].anchoredPosition = new Vector2(315, 0);
            purchaseButtons[4].anchoredPosition = new Vector2(630, 0);
        }
    }

    private System.Collections.IEnumerator CheckPurchaserInit()
    {
        // One WaitForSeconds is reused on every pass, and the loop keeps polling for as long as
        // the purchaser reports that it is not initialized.
        WaitForSeconds wait = new WaitForSeconds(1);

        while (!_purchaser.IsInitialized())
        {
            yield return wait;
        }

        _canvasGroup.interactable = true;
        _canvasGroup.alpha = 1;

        for (int i = 0; i < prices.Length; i++)
        {
            prices[i].text = _purchaser.GetItemPrice((GemPack)i);
        }

        _lastRoutine = null;
    }

    public void BuyGems(int gemsIndex)
    {
        // Records the pack index and the player's gem count as it was before this purchase.
        var eventData = new Dictionary<string, object>()
        {
            {"Type", gemsIndex },
            {"GemsAmount", GameController.Instance.MyPlayerContext.Gems }
        };
        Analytics.CustomEvent("ShopGemsBuy", eventData);

        MusicManager.Instance.Click();
        // The hard block, the keep-connection flag and the loading indicator are all undone at the
        // top of the callback, before the result is checked, whatever the result is.
        InteractionBlocker.Instance.BlockHard();
        GameController.Instance.KeepConnectionOnPause = true;

        _loadingIndicator.Show();

        _purchaser.BuyItem(
            (GemPack)gemsIndex,
            (result) =>
            {
                _loadingIndicator.Hide();
                InteractionBlocker.Instance.UnblockHard();
                GameController.Instance.KeepConnectionOnPause = false;

                // A result not matched by these three checks only gets the UI reset above.
                if (result == PurchaseResult.CanceledCausePreviousHasNotEndedYet)
                {
                    LocalizationManager locmanager = LocalizationManager.Instance;
                    DialogBox.Create(locmanager.GetLocalizedValue("notification"), locmanager.GetLocalizedValue("previousPurchaseNotProcessed"), null);
                }
                else if (result == PurchaseResult.Failed)
                {
                    LocalizationManager locmanager = LocalizationManager.Instance;
                    DialogBox.Create(locmanager.GetLocalizedValue("notification"), locmanager.GetLocalizedValue("purchaseFailed"), null);
                }
                else if (result == PurchaseResult.Success)
                {
                    // Only on success is the displayed gem count refreshed, through the shop scene
                    // controller.
                    _shopController.UpdateGems();
                }
            }
        );
    }
}
