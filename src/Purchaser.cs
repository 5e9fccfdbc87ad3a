/*
 * Sells five consumable gem packs through Unity IAP and reports each purchase attempt's outcome to
 * one callback supplied by the caller. Initialize registers the products, and the store later
 * calls OnInitialized, which stores the controller; until then prices are null and purchases fail.
 * BuyItem allows one purchase at a time by holding the callback until a result arrives.
 * ProcessPurchase sends the receipt to the game server once the player is logged in, sets the gem
 * count and confirms the purchase on success, while OnPurchaseFailed reports cancellation or
 * failure.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using JSTP.Types;
using JSTP.Constants;

public class Purchaser : IStoreListener
{
    /// <summary>
    /// Static, so every Purchaser instance shares one store connection; IsInitialized checks these
    /// two fields.
    /// </summary>
    private static IStoreController _storeController;
    private static IExtensionProvider _storeExtensionProvider;

    /// <summary>
    /// Filled in Initialize; BuyItem and GetItemPrice index it directly, so Initialize must have
    /// been called first.
    /// </summary>
    private static Dictionary<GemPack, string> _productIDs;

    private string _processingGemPack;

    public delegate void PurchaseCallback(PurchaseResult result);

    /// <summary>
    /// Non-null while a purchase is in progress; the result paths invoke it and then clear it so
    /// the next BuyItem is accepted.
    /// </summary>
    private PurchaseCallback _purchaseCallback;


    public void Initialize()
    {
        // A repeat call after OnInitialized does nothing; a call made before the store answers
        // rebuilds the table and starts initialization again.
        if (IsInitialized()) { return; }
        _productIDs = new Dictionary<GemPack, string>()
        {
            { GemPack.PileOfGems, "com.peldaria.begenius.pileofgems" },
            { GemPack.BagOfGems, "com.peldaria.begenius.bagofgems" },
            { GemPack.SackOfGems, "com.peldaria.begenius.sackofgems" },
            { GemPack.BoxOfGems, "com.peldaria.begenius.boxofgems" },
            { GemPack.ChestOfGems, "com.peldaria.begenius.chestofgems" },
            
        };

        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        foreach (var pair in _productIDs)
        {
            // Every pack is registered as consumable, so each can be bought repeatedly.
            builder.AddProduct(pair.Value, ProductType.Consumable);
        }
        // Initialization is asynchronous; the store answers through OnInitialized or
        // OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }

    public bool IsInitialized()
    {
        return _storeController != null && _storeExtensionProvider != null;
    }

    public string GetItemPrice(GemPack pack)
    {
        if (IsInitialized())
        {
            // Returns the store's price text for the pack's product; null means the store is not
            // ready yet.
            return _storeController.products.WithID(_productIDs[pack]).metadata.localizedPriceString;
        }
        return null;
    }
    
    public void BuyItem(GemPack pack, PurchaseCallback callback)
    {
        // A second purchase while one is pending is rejected through its own callback, leaving the
        // pending purchase and its callback untouched.
        if (_purchaseCallback == null)
        {
            _purchaseCallback = callback;
            BuyProductID(_productIDs[pack]);
        }
        else
        {
            callback.Invoke(PurchaseResult.CanceledCausePreviousHasNotEndedYet);
        }
    }

    private void BuyProductID(string productId)
    {
        if (IsInitialized())
        {
            Product product = _storeController.products.WithID(productId);
            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product: '{0}'", product.definition.id));
                _storeController.InitiatePurchase(product);
            }
            else
            {
                // An unknown or unavailable product fails at once and clears the callback so
                // another purchase can start.
                _purchaseCallback(PurchaseResult.Failed);
                _purchaseCallback = null;
            }
        }
        else
        {
            _purchaseCallback(PurchaseResult.Failed);
            _purchaseCallback = null;
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("OnInitialized: PASS");
        _storeController = controller;
        _storeExtensionProvider = extensions;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        // Server validation is wrapped in an action so it can run right away or wait until the
        // player has logged in.
        System.Action callBack = () =>
        {
            // The reply holds an error object at index 0, or, when that is null or undefined, the
            // new gem total at index 1.
            ConnectionController.Instance.BuyGems(new JSString(args.purchasedProduct.receipt), (arr, err) =>
            {
                Debug.Log(err);
                Debug.Log(arr);
                if (err == null)
                {
                    var data = arr[0];
                    if (!data.IsNull() && !data.IsUndefined())
                    {
                        var dict = (JSObject)data;
                        var code = (JSNumber)dict["code"];
                        // An error with code 3 leaves the purchase pending with the store; any
                        // other error code confirms it. The caller gets Failed in both cases.
                        if ((int)code != 3)
                        {
                            _storeController.ConfirmPendingPurchase(args.purchasedProduct);
                        }
                        _purchaseCallback?.Invoke(PurchaseResult.Failed);
                    }
                    else
                    {
                        // Passes the server's total, not an amount to add, to SetGems.
                        var gems = (int)(JSNumber)arr[1];
                        GameController.Instance.SetGems(gems);
                        _storeController.ConfirmPendingPurchase(args.purchasedProduct);
                        _purchaseCallback?.Invoke(PurchaseResult.Success);
                    }
                }
                else
                {
                    _purchaseCallback?.Invoke(PurchaseResult.Failed);
                }
                _purchaseCallback = null;
            });
        };

        if (GameController.Instance.LoginComponent.Status == LoginStatus.LoggedIn)
        {
            callBack();
        }
        else
        {
            // If the player is not logged in yet, validation waits for the LoggedIn event.
            GameController.Instance.LoginComponent.LoggedIn += callBack;
        }

        // Pending makes Unity IAP hold the transaction until ConfirmPendingPurchase is called
        // after the server replies.
        return PurchaseProcessingResult.Pending;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
        // Only a cancel by the user gets its own result; every other reason is reported as Failed.
        if (failureReason == PurchaseFailureReason.UserCancelled)
        {
            _purchaseCallback?.Invoke(PurchaseResult.CanceledByUser);
        }
        else
        {
            _purchaseCallback?.Invoke(PurchaseResult.Failed);
        }
        _purchaseCallback = null;
    }
}
