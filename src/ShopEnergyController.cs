/*
 * Runs the shop panel that sells the next energy tier for gems, using the current tier from
 * GameController's EnergyComponent. Start maps tiers to sprites and fills the panel, BuyEnergy
 * compares the player's gems with the next tier's price and opens a dialog, and confirming it
 * calls BuyEnergyCall to send the purchase to the server. On a successful reply, the server's
 * gems, achievements and energy info are stored before SetEnergyInfo redraws the panel, so it then
 * shows the tier after the new one.
 */
using Constants;
using CustomExtensions;
using Persistance;
using Persistance.Entities;
using TypesExtensions;
using JSTP.Extensions;
using JSTP.Types;
using Localization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using System.Collections.Generic;
using Stores;

/// <summary>
/// Exchange-Controller for energy upgrades.
/// The next energy type can be bought with gems.
/// </summary>
public class ShopEnergyController : MonoBehaviour
{
    
    [SerializeField] private Image energyImage;
    [SerializeField] private GameObject buyEnergyButton;
    [SerializeField] private Text _nextEnergyDescription;
    [SerializeField] private Sprite[] energySprites;

    private Dictionary<EnergyType, Sprite> _energySprites;
    /// <summary>
    /// Requires at least four serialized sprites, in GREEN, BLUE, PURPLE, INFINITE order; fewer
    /// throws an index error here.
    /// </summary>
    private void Start()
    {
        _energySprites = new Dictionary<EnergyType, Sprite>()
        {
            {EnergyType.GREEN, energySprites[0]},
            {EnergyType.BLUE, energySprites[1]},
            {EnergyType.PURPLE, energySprites[2]},
            {EnergyType.INFINITE, energySprites[3]}
        };
        SetEnergyInfo();
    }

    public void BuyEnergy()
    {
        MusicManager.Instance.Click();
        // Both the price check and the dialog text use the current tier at click time.
        EnergyType type = GameController.Instance.EnergyComponent.Type;
        LocalizationManager localizationManager = LocalizationManager.Instance;
        int availableGems = GameController.Instance.MyPlayerContext.Gems;
        Analytics.CustomEvent("ShopEnergyBuy", new Dictionary<string, object>
        {
            { "Type", type },
            { "GemsAmount", GameController.Instance.MyPlayerContext.Gems }
        });
        // The price is for the tier after the current one, so a player with exactly that many gems
        // can buy it.
        if (availableGems >= AdditionalNumbersInfo.EnergyPrices[type.Next()])
            DialogBox.Create(
                localizationManager.GetLocalizedValue("notification"),
                string.Format(localizationManager.GetLocalizedValue("buyEnergy"), (int)type + 2),
                localizationManager.GetLocalizedValue("yes"), BuyEnergyCall
            );
        else
            DialogBox.Create(
                localizationManager.GetLocalizedValue("notification"),
                localizationManager.GetLocalizedValue("notEnoughGems"),
                localizationManager.GetLocalizedValue("buyMore"), GoBuyGems
            );
    }

    private void BuyEnergyCall()
    {
        EnergyType type = GameController.Instance.EnergyComponent.Type;
        Analytics.CustomEvent("ShopEnergyBuyConfirmed", new Dictionary<string, object>
        {
            { "Type", type },
            { "GemsAmount", GameController.Instance.MyPlayerContext.Gems }
        });
        ConnectionController.Instance.BuyEnergy((args, error) =>
        {
            // On error nothing is updated, so gems and the panel keep their previous values.
            if (error != null)
            {
                Debug.Log("BuyEnergy failed!");
                return;
            }
            
            Debug.Log("BuyEnergy: " + args);

            // Expects the first callback argument to be an object with gems, achievements and
            // energyInfo fields; a missing field or another type makes a cast fail.
            var result = (JSObject)args[0];
            GameController gameController = GameController.Instance;
            gameController.SetGems((int)(JSNumber) result["gems"]);
            gameController.MyPlayerContext.ParseAchievements((JSObject)result["achievements"]);
            // Must run before SetEnergyInfo so the redraw reads the newly bought tier.
            gameController.EnergyComponent.ParseEnergyInfo((JSObject)result["energyInfo"]);
            SetEnergyInfo();
            // Needs an object tagged "Shop Scene Controller" in the scene so its gem counter
            // matches the new total.
            var sceneController = GameObject.FindGameObjectWithTag("Shop Scene Controller")
                .GetComponent<ShopSceneController>();
            sceneController.UpdateGems();
        });
    }

    private void GoBuyGems()
    {
        var inputHandler = GameObject.FindGameObjectWithTag("Shop Input Handler")
            .GetComponent<ShopInputHandler>();
        inputHandler.BackButton(true);
        inputHandler.GemsMenu(false);
    }

    /// <summary>
    /// Sets the energy information needed to be shown in button
    /// according to the next energy type.
    /// </summary>
    private void SetEnergyInfo()
    {
        EnergyType energyType =
            GameController.Instance.EnergyComponent.Type;
        var localizationManager = LocalizationManager.Instance;
        // The last tier has nothing to buy, so the panel shows its sprite and hides the button and
        // description.
        if (energyType == EnergyType.INFINITE)
        {
            energyImage.sprite = energySprites[3];
            buyEnergyButton.SetActive(false);
            _nextEnergyDescription.enabled = false;
        }
        else
        {
            EnergyType nextEnergyType = energyType.Next();
            energyImage.sprite = _energySprites[nextEnergyType];
            buyEnergyButton.GetComponentInChildren<Text>().text =
                AdditionalNumbersInfo.EnergyPrices[nextEnergyType]
                    .ToString();
            _nextEnergyDescription.text =
                localizationManager.GetLocalizedValue(
                    $"{nextEnergyType.StringValue()}EnergyShopDescription");
        }
    }
}
