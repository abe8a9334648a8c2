/*
 * Sells and tracks subscriptions through Unity Purchasing. It registers every paid item whose type
 * is not Other as a subscription product, starts the store, copies localized prices onto the items
 * and routes purchase results into records kept in the runtime config. Results go out as SignalBus
 * signals. The store controller and extension provider are static. Initialize (called by Zenject
 * as IInitializable) must succeed before BuySubscription can start a purchase. HasSubscription
 * answers from a cached flag and expiry until checkSubscription is cleared; several store events
 * clear it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using Zenject;
using Briralix;
using Briralix.Localization;
using Briralix.Polygon2d;

public class IAPManager : IStoreListener, IInitializable
{
    [Inject] private readonly GameConfig _gameConfig;
    [Inject] private readonly RuntimeGameConfig _runtimeGameConfig;
    [Inject] private readonly GlobalCoroutineManager _coroutineManager;
    [Inject] private readonly NativePopupManager _nativePopupManager;
    [Inject] private readonly SignalBus _signalBus;

    private static IAPManager _instance = null;
    /// <summary>
    /// Builds the object with new, so this instance does not go through Zenject injection.
    /// RestorePurchases only touches its checkSubscription flag.
    /// </summary>
    public static IAPManager Instance => _instance ?? (_instance = new IAPManager());

    private static IStoreController m_StoreController; // The Unity Purchasing system.
    private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.
    /// <summary>
    /// True from a BuySubscription call until its outcome is known. It makes a success fire
    /// OnBuySubscriptionSuccessfulSignal instead of OnBuySubscriptionSignal, and lets failures fire
    /// OnBuySubscriptionErrorSignal.
    /// </summary>
    private static bool _currentBuyingProcess;

    /// <summary>
    /// Set after the first successful store start. Later starts then skip the one-second delay.
    /// </summary>
    private bool _firstInitialized;
    /// <summary>
    /// Blocks a second UnityPurchasing.Initialize while one is pending. OnInitialized and
    /// OnInitializeFailed clear it.
    /// </summary>
    private bool _initialing;
    /// <summary>
    /// Handle of the pending delayed first start. Non-null means a start is already queued, so
    /// Initialize does not queue another.
    /// </summary>
    private Coroutine _firstInitializePurchasingDealy;
    /// <summary>
    /// Cached expiry in UTC. MinValue means not yet computed, so HasSubscription recomputes it.
    /// </summary>
    private DateTime _currentSubscriptionTime = DateTime.MinValue;
    private bool _hasSubscription;
    private bool _checkSubscription;

    /// <summary>
    /// Cache-valid flag for HasSubscription. Setting it false also drops the cached expiry, so the
    /// next HasSubscription call reads receipts or local records again.
    /// </summary>
    private bool checkSubscription
    {
        get => _checkSubscription;
        set
        {
            _checkSubscription = value;
            if (value == false)
            {
                _currentSubscriptionTime = DateTime.MinValue;
            }
        }
    }

    /// <summary>
    /// Clearing the cache first means any later subscription check is redone against the current
    /// store state.
    /// </summary>
    public void Initialize()
    {
        checkSubscription = false;

        if (!IsInitialized())
        {
            if (InternetManager.CheckInternetConnection())
            {
                // Only the very first start is deferred by a second; after one success a start
                // runs at once.
                if (_firstInitialized)
                {
                    InitializePurchasing();
                }
                else if (_firstInitializePurchasingDealy == null)
                {
                    _firstInitializePurchasingDealy =
                        _coroutineManager.StartCoroutine(FirstInitializePurchasingDelay());
                }
            }
            else
            {
                // Reports failure right away and retries through OnInternetConnected once a
                // connection signal arrives.
                _signalBus.Fire(new IAPInitializeSignal(false));
                _signalBus.Subscribe<OnInternetConnectedSignal>(OnInternetConnected);
            }
        }
        else
        {
            _signalBus.Fire(new IAPInitializeSignal(true));
        }
    }

    private void OnInternetConnected()
    {
        if (!IsInitialized())
        {
            InitializePurchasing();
        }
    }

    /// <summary>
    /// Clears the handle after starting so a later Initialize can queue again if this start fails.
    /// </summary>
    private IEnumerator FirstInitializePurchasingDelay()
    {
        yield return new WaitForSeconds(1f);
        InitializePurchasing();
        _firstInitializePurchasingDealy = null;
    }

    private void InitializePurchasing()
    {
        // Guard against overlapping starts; the flag is reset in both store callbacks.
        if (IsInitialized() || _initialing)
        {
            return;
        }

        checkSubscription = false;
        _initialing = true;

        // The catalog is built from the runtime paid items. Each item's store ID is registered for
        // the Google Play store, and the public key set here is the one Google Play uses.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        builder.Configure<IGooglePlayConfiguration>().SetPublicKey(_gameConfig.GooglePublicKey);
        foreach (var item in _runtimeGameConfig.PaidItems.Items)
        {
            // Items of type Other are not registered with the store.
            if (item.Value.Type == GameEnums.PaidItemsTimeType.Other)
            {
                continue;
            }

            builder.AddProduct(item.Value.StoreId.ID, ProductType.Subscription, new IDs
            {
                {item.Value.StoreId.ID, "GooglePlay"}
            });
        }

        UnityPurchasing.Initialize(this, builder);
    }

    /// <summary>
    /// Both static references are set only in OnInitialized, so they are either both present or
    /// both null.
    /// </summary>
    private static bool IsInitialized()
    {
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    /// <summary>
    /// The store has the products' receipts and metadata from here on, so prices are refreshed and
    /// saved before anything listens to the signal.
    /// </summary>
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        _initialing = false;
        _firstInitialized = true;

        Debug.Log("OnInitialized: PASS");

        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;
        foreach (var item in _runtimeGameConfig.PaidItems.Items)
        {
            var productMetaData = GetProductInfo(item.Value.StoreId.ID);
            if (productMetaData != null)
            {
                item.Value.Price = productMetaData.localizedPriceString;
            }
        }
        _runtimeGameConfig.SavePaidItems();

        // If HasSubscription ran while the store was starting and found nothing, the flag is
        // cleared here. It is then rerun below against store receipts, and OnBuySubscriptionSignal
        // fires if the result turns out active.
        var justRestore = false;
        if (checkSubscription && _hasSubscription == false)
        {
            checkSubscription = false;
            justRestore = true;
        }

        // Fired before the recheck, so listeners see the store ready before any subscription
        // signal.
        _signalBus.Fire(new IAPInitializeSignal(true));
        if (justRestore)
        {
            if (HasSubscription())
            {
                _signalBus.TryFire<OnBuySubscriptionSignal>();
            }
        }
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        _initialing = false;
        Debug.LogError("OnInitializeFailed InitializationFailureReason:" + error);
        _signalBus.Fire(new IAPInitializeSignal(false));
    }

    /// <summary>
    /// Maps a payment key to its paid item, then to store metadata. Returns null while the store is
    /// not started or when no item matches.
    /// </summary>
    public ProductMetadata GetProductInfo(GameEnums.PaymentKeys key)
    {
        ProductMetadata result = null;
        var paymentKey = _gameConfig.Payments[key];

        if (m_StoreController != null)
        {
            var itemKey = _runtimeGameConfig.PaidItems.GetItem(paymentKey);
            if (itemKey != null)
            {
                result = GetProductInfo(itemKey.StoreId.ID);
            }
        }

        return result;
    }

    /// <summary>
    /// Looks the product up by store-specific ID. Null or empty IDs, and a store that is not
    /// started, give null.
    /// </summary>
    private static ProductMetadata GetProductInfo(string itemKey)
    {
        ProductMetadata result = null;
        if (!string.IsNullOrEmpty(itemKey) && m_StoreController != null)
        {
            var prod = m_StoreController.products.WithStoreSpecificID(itemKey);
            if (prod != null)
            {
                result = prod.metadata;
            }
        }

        return result;
    }

    /// <summary>
    /// Only keys present in the game config mark a purchase as user-driven and reach the store; any
    /// other key does nothing.
    /// </summary>
    public void BuySubscription(GameEnums.PaymentKeys key, string windowId)
    {
        Debug.Log("BuySubscription: " + key);
        checkSubscription = false;

        if (_gameConfig.Payments.ContainsKey(key))
        {
            _currentBuyingProcess = true;
            var paymentKey = _gameConfig.Payments[key];
            var item = _runtimeGameConfig.PaidItems.GetItem(paymentKey);
            if (item != null)
            {
                // Buys by the item's Android ID, while the catalog was registered by StoreId.ID.
                BuyProductID(item.StoreId.Android, windowId);
            }
        }
    }

    /// <summary>
    /// When the store is ready it shows a blocking preloader of up to 120 seconds. The preloader is
    /// hidden again by ProcessPurchase, OnPurchaseFailed or the unavailable-product branch.
    /// </summary>
    private void BuyProductID(string productId, string windowId)
    {
        if (IsInitialized())
        {
            _nativePopupManager.ShowPreloader(120f);

            AnalyticsManager.LogSubscrTapped(productId, windowId);
            var product = m_StoreController.products.WithStoreSpecificID(productId);
            if (product is {availableToPurchase: true})
            {
                Debug.Log($"Purchasing product asychronously: '{product.definition.id}'");
                m_StoreController.InitiatePurchase(product);
            }
            else
            {
                Debug.LogWarning("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase - " + productId);
                _nativePopupManager.HidePreloader();
            }
        }
        else
        {
            // Not started: with a connection it only starts initialization behind a short
            // preloader and does not resume the purchase; without one it shows a no-internet
            // popup.
            if (InternetManager.CheckInternetConnection() == true)
            {
                _nativePopupManager.ShowPreloader(3f);
                Initialize();
            }
            else
            {
                _nativePopupManager.ShowPopup(LocalizationKey.RESULTS, LocalizationKey.CONNECTION_NO_INTERNET_RESULT,
                    LocalizationKey.OK);
            }
            Debug.LogWarning("BuyProductID FAIL. Not initialized.");
        }
    }

    public static void RestorePurchases()
    {
        // If Purchasing has not yet been set up ...
        if (!IsInitialized())
        {
            // ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
            Debug.LogWarning("RestorePurchases FAIL. Not initialized.");
            return;
        }

        // Restoring here only drops the cached answer, so the next HasSubscription call reads the
        // store receipts again.
        Instance.checkSubscription = false;
    }

    /// <summary>
    /// Counts a receipt as valid unless the cross-platform validator throws IAPSecurityException.
    /// Exceptions of any other type are not caught here.
    /// </summary>
    private static bool ValidateReceipt(string receipt)
    {
        var validPurchase = true;
        var validator = new CrossPlatformValidator(
            GooglePlayTangle.Data(), AppleTangle.Data(), Application.identifier);

        try
        {
            // On Google Play, result has a single product ID.
            // On Apple stores, receipts contain multiple products.
            var result = validator.Validate(receipt);
        }
        catch (IAPSecurityException)
        {
            Debug.LogWarning($"Invalid receipt, not unlocking content");
            validPurchase = false;
        }

        return validPurchase;
    }

    /// <summary>
    /// Tells the store the purchase is Complete at once. Granting happens on a coroutine, so the
    /// grant runs after this callback returns.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        checkSubscription = false;

        DebugManager.Log("ProcessPurchase: " + args);
        _nativePopupManager.HidePreloader();

        // The coroutine runs only when a coroutine manager is present.
        if (_coroutineManager == null == false)
        {
            _coroutineManager.StartCoroutine(ProcessPurchaseCoroutine(args));
        }

        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// Grants a validated purchase by matching the product definition ID against each paid item's
    /// StoreId.ID. When nothing is granted and the buy was user-driven, it fires the error signal
    /// instead.
    /// </summary>
    private IEnumerator ProcessPurchaseCoroutine(PurchaseEventArgs args)
    {
        yield return new WaitForEndOfFrame();

        Debug.Log("ProcessPurchaseCoroutine: " + args);

        var successful = false;
        if (args != null && args.purchasedProduct != null && args.purchasedProduct.hasReceipt)
        {
            var valid = ValidateReceipt(args.purchasedProduct.receipt);

            // Unlock the appropriate content here.
            if (valid == true && _runtimeGameConfig != null && _runtimeGameConfig.PaidItems != null && _runtimeGameConfig.PaidItems.Items != null)
            {
                // FirstOrDefault on the dictionary returns a default pair whose Value is null when
                // no item matches, which the check below relies on.
                var item = _runtimeGameConfig.PaidItems.Items.FirstOrDefault(i => i.Value.StoreId.ID == args.purchasedProduct.definition.id);
                Debug.Log("ProcessPurchase: item.Value = " + item.Value);

                if (item.Value != null)
                {
                    AnalyticsManager.LogSubscrSuccess(item.Key);

                    ConfirmSubscription(item);
                    successful = true;
                }
                else
                {
                    Debug.LogWarning(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
                }
            }
        }

        // Waits one more frame before sending the failure signal.
        yield return null;

        if (successful == false)
        {
            if (_currentBuyingProcess == true)
            {
                _currentBuyingProcess = false;
                _signalBus.TryFire<OnBuySubscriptionErrorSignal>();
            }
        }
    }

    /// <summary>
    /// Records the subscription first, then logs the purchase with the store's localized price and
    /// currency if metadata is available.
    /// </summary>
    private void ConfirmSubscription(KeyValuePair<string, PaidItemModel> item)
    {
        ConfirmSubscription(item.Key, item.Value);

        var productMetadata = GetProductInfo(item.Value.StoreId.ID);
        if (productMetadata != null)
        {
            AnalyticsManager.LogPurchase(productMetadata.localizedPrice, productMetadata.isoCurrencyCode, item.Key);
        }
    }

    /// <summary>
    /// Stores the subscription as a duration in seconds from now plus a UTC timestamp. For example,
    /// a Month item with Count 1 bought on 15 January expires on 15 February, so Time is 2,678,400
    /// seconds.
    /// </summary>
    private void ConfirmSubscription(string id, PaidItemModel item)
    {
        Debug.Log("ConfirmSubscription: " + id);
        var currentTime = DateTime.UtcNow;

        var expirationDay = ModifyDate(currentTime, item);
        var diffTime = expirationDay - currentTime;
        // Only a positive duration is stored. A Count of zero, or a type that ModifyDate does not
        // recognize, records nothing and fires no signal.
        if (diffTime.TotalMilliseconds > 0 && _runtimeGameConfig != null)
        {
            if (!_runtimeGameConfig.Subscriptions.ContainsKey(id))
            {
                _runtimeGameConfig.Subscriptions.Add(id, new UserDataModel.SubscriptionModel
                {
                    Time = diffTime.TotalSeconds,
                });
            }
            else
            {
                _runtimeGameConfig.Subscriptions[id].Time = diffTime.TotalSeconds;
            }

            _runtimeGameConfig.Subscriptions[id].Timestamp = DateTime.UtcNow;
            _runtimeGameConfig.SaveUserData();

            // Priming the cache here means the next HasSubscription call skips the receipt lookup
            // and compares this expiry with the current time.
            _currentSubscriptionTime = expirationDay.ToUniversalTime();

            var variable = _gameConfig.Payments.FirstOrDefault(i => i.Value == id);

            // User-driven buys get the success signal; purchases arriving on their own, such as
            // restored ones, get OnBuySubscriptionSignal.
            if (_currentBuyingProcess == true)
            {
                _currentBuyingProcess = false;
                _signalBus.TryFire<OnBuySubscriptionSuccessfulSignal>();
            }
            else
            {
                _signalBus.TryFire<OnBuySubscriptionSignal>();
            }
        }
    }

    /// <summary>
    /// Every failure hides the preloader and fires the cancel signal. Only reasons other than
    /// Unknown and UserCancelled are logged as failures and fire the error signal for a user-driven
    /// buy.
    /// </summary>
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        _nativePopupManager.HidePreloader();

        _signalBus.TryFire<OnBuySubscriptionCancelSignal>();

        switch (failureReason)
        {
            case PurchaseFailureReason.Unknown:
            case PurchaseFailureReason.UserCancelled:
                if (product != null && product.definition != null)
                {
                    AnalyticsManager.LogSubscrCancel(product.definition.id);
                }
                break;
            default:
                if (product != null && product.definition != null)
                {
                    AnalyticsManager.LogSubscrFail(product.definition.id);
                }

                if (_currentBuyingProcess == true)
                {
                    _currentBuyingProcess = false;
                    _signalBus.TryFire<OnBuySubscriptionErrorSignal>();
                }

                break;
        }

        if (product != null && product.definition != null)
        {
            Debug.LogWarning($"OnPurchaseFailed: FAIL. Product: '{product.definition.storeSpecificId}'," +
                             $" PurchaseFailureReason: {failureReason}");
        }
    }

    /// <summary>
    /// Adds one item period to the given time. Other and Day add Count days; Month and Year
    /// truncate Count to an int. AddMonths keeps the day where it can and otherwise clamps to the
    /// month's last day, so 31 January plus one month gives the end of February. Unrecognized types
    /// return the time unchanged.
    /// </summary>
    private static DateTime ModifyDate(DateTime time, PaidItemModel item)
    {
        switch (item.Type)
        {
            case GameEnums.PaidItemsTimeType.Other:
            case GameEnums.PaidItemsTimeType.Day:
                time = time.AddDays(item.Count);
                break;
            case GameEnums.PaidItemsTimeType.Month:
                time = time.AddMonths((int) item.Count);
                break;
            case GameEnums.PaidItemsTimeType.Year:
                time = time.AddYears((int) item.Count);
                break;
            default:
                Debug.LogWarning(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", item));
                break;
        }

        return time;
    }

    /// <summary>
    /// The result depends only on whether the local subscription table is empty; the store checks
    /// before it do not change it.
    /// </summary>
    public bool NonSubscriptions()
    {
        if (InternetManager.CheckInternetConnection() && IsInitialized() && m_StoreController != null)
        {
            if (m_StoreController.products != null)
            {
            }
        }

        return _runtimeGameConfig.Subscriptions.Count == 0;
    }

    /// <summary>
    /// Computes the answer once and caches it until checkSubscription is cleared, so time passing
    /// alone does not change the cached result.
    /// </summary>
    public bool HasSubscription()
    {
        // When the cached expiry is still in the future, the local record is stretched to cover
        // it. This keeps the local fallback in step with what the store reported.
        if (_currentSubscriptionTime == DateTime.MinValue && checkSubscription == false)
        {
            _currentSubscriptionTime = GetExpirationDate();

            DebugManager.Log("_currentSubscriptionTime:" + _currentSubscriptionTime + " - " + DateTime.UtcNow);

            if (_currentSubscriptionTime >= DateTime.UtcNow)
            {
                FixLocalSubscriptions(_currentSubscriptionTime);
            }
        }

        if (checkSubscription == false)
        {
            _hasSubscription = _currentSubscriptionTime >= DateTime.UtcNow;
            checkSubscription = true;
            // When no subscription is active, each local record is cut to the time already
            // elapsed. For example, a record stamped 10 days ago with Time of 30 days becomes 10
            // days long, so Timestamp plus Time equals now and it reads as expired.
            if (_hasSubscription == false)
            {
                if (_runtimeGameConfig.Subscriptions.Any())
                {
                    foreach (var item in _runtimeGameConfig.Subscriptions)
                    {
                        if (item.Value.Time > (DateTime.UtcNow - item.Value.Timestamp).TotalSeconds)
                        {
                            item.Value.Time = (DateTime.UtcNow - item.Value.Timestamp).TotalSeconds;
                        }
                    }
                }
            }
        }

        return _hasSubscription;
    }

    /// <summary>
    /// With a started store, the expiry comes from the first product whose receipt validates, and
    /// MinValue when none does; local records are not consulted then. Without the store, the newest
    /// local record by Timestamp gives Timestamp plus Time seconds.
    /// </summary>
    private DateTime GetExpirationDate()
    {
        if (IsInitialized() && m_StoreController != null)
        {
            Debug.Log("m_StoreController: " + m_StoreController);
            if (m_StoreController.products != null)
            {
                if (m_StoreController.products.all.Any(p => p.hasReceipt))
                {
                    Debug.Log("m_StoreController.products: " + m_StoreController.products);
                    var subscription = m_StoreController.products.all.FirstOrDefault(i => i.hasReceipt && ValidateReceipt(i.receipt));
                    Debug.Log("subscription: " + subscription);
                    if (subscription != null)
                    {
                        return GetAndroidSubscriptionTime(subscription);
                    }
                }
            }

            return DateTime.MinValue;
        }

        if (_runtimeGameConfig.Subscriptions.Count > 0)
        {
            var localSubscription = _runtimeGameConfig.Subscriptions.OrderByDescending(s => s.Value.Timestamp).First();
            var time = localSubscription.Value.Timestamp;
            time = time.AddSeconds(localSubscription.Value.Time);
            return time;
        }

        return DateTime.MinValue;
    }

    /// <summary>
    /// Reads the Google receipt's purchaseTime, in milliseconds since the Unix epoch, and adds one
    /// period of the matching paid item. For example, purchaseTime 86,400,000 with a Day item of
    /// Count 30 gives the epoch plus 31 days.
    /// </summary>
    private DateTime GetAndroidSubscriptionTime(Product subscription)
    {
        if (subscription != null)
        {
            var receipt = new GooglePurchaseData(subscription.receipt);
            var purchaseTime = receipt.json.purchaseTime;

            var item = _runtimeGameConfig.PaidItems.GetSpecificItem(receipt.json.productId);

            var type = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            type = type.AddMilliseconds(purchaseTime);
            type = ModifyDate(type, item);

            return type;
        }

        // Only reached with a null product, which the caller never passes.
        return DateTime.MaxValue;
    }

    /// <summary>
    /// Extends the newest local record, or creates one under the key "restore" stamped now, so that
    /// its expiry reaches the given time. Then it saves the user data.
    /// </summary>
    private void FixLocalSubscriptions(DateTime currentTime)
    {
        if (_runtimeGameConfig.Subscriptions.Count > 0)
        {
            var localSubscription = _runtimeGameConfig.Subscriptions.OrderByDescending(s => s.Value.Timestamp).First();
            FixLocalSubscriptions(localSubscription.Value, currentTime);
        }
        else
        {
            var subscription = new UserDataModel.SubscriptionModel
            {
                Timestamp = DateTime.UtcNow,
            };
            _runtimeGameConfig.Subscriptions.Add("restore", subscription);
            FixLocalSubscriptions(subscription, currentTime);
        }

        _runtimeGameConfig.SaveUserData();
    }

    /// <summary>
    /// Only lengthens a record, never shortens it. With a Timestamp T, a Time of one day and a
    /// target of T plus 30 days, Time becomes 30 days.
    /// </summary>
    private static void FixLocalSubscriptions(UserDataModel.SubscriptionModel subscription, DateTime currentTime)
    {
        var purchaseTime = subscription.Timestamp;
        purchaseTime = purchaseTime.AddSeconds(subscription.Time);
        if (purchaseTime < currentTime)
        {
            subscription.Time = (currentTime - subscription.Timestamp).TotalSeconds;
        }
    }
}
