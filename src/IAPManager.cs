/*
 * Wraps Unity IAP as a singleton store listener: Awake registers the products and starts store
 * initialization, and the store answers through the IStoreListener methods. Callers queue
 * callbacks: initialization callbacks go in two lists, and purchase callbacks go in per-product
 * lists keyed by IAPType. Each store answer runs the matching list and then empties both lists of
 * its pair. Product IDs are the enum member names, so store answers are parsed back into IAPType.
 * Purchases and product lookups rely on OnInitialized having run, since it is what stores the
 * controller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

public class IAPManager : SingletonGameObject<IAPManager>, IStoreListener
{
    /// <summary>
    /// Product IDs are built from the member names with ToString, so renaming a member changes its
    /// store ID.
    /// </summary>
    public enum IAPType {
        Undefined = 0,

        Silver01 = 1,
        Silver02 = 2,
        Silver03 = 3,
        Silver04 = 4,
        Silver05 = 5,
        Silver06 = 6,

        Gold01 = 7,
        Gold02 = 8,
        Gold03 = 9,
        Gold04 = 10,
        Gold05 = 11,
        Gold06 = 12,
        PremiumAccount = 13,
        StarterKit = 14
    }

    private const string GooglePlayAppKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";

    public bool IsInitialized { get; private set; }

    private IStoreController m_controller;
    private IExtensionProvider m_extensionsProvider;

    /// <summary>
    /// Filled by Initialize. Both lists are cleared together after either store answer, so each
    /// queued callback runs at most once.
    /// </summary>
    private List<Action> m_onInitializeSuccessCallbacks = new List<Action>();
    private List<Action> m_onInitializeFailCallbacks = new List<Action>();

    /// <summary>
    /// BuyIAP adds a product's key to both dictionaries together, which lets each purchase handler
    /// clear both lists after checking only one.
    /// </summary>
    private Dictionary<IAPType, List<Action<PurchaseEventArgs>>> m_onSuccessPurchaseCallbacks = new Dictionary<IAPType, List<Action<PurchaseEventArgs>>>();
    private Dictionary<IAPType, List<Action<PurchaseFailureReason>>> m_onFailPurchaseCallbacks = new Dictionary<IAPType, List<Action<PurchaseFailureReason>>>();

    private void Awake()
    {
        // Starts initialization with no callbacks. Later callers can pass their own callbacks by
        // calling Initialize again, which queues them and starts another initialization.
        Initialize(null, null);
    }

    public void Initialize(Action onSuccessCallback, Action onFailCallback)
    {
        m_onInitializeSuccessCallbacks.Add(onSuccessCallback);
        m_onInitializeFailCallbacks.Add(onFailCallback);

        var module = StandardPurchasingModule.Instance();
        var builder = ConfigurationBuilder.Instance(module);
        builder.Configure<IGooglePlayConfiguration>().SetPublicKey(GooglePlayAppKey);

        // Every IAPType except Undefined is registered, and all are consumable except
        // PremiumAccount, which is non-consumable.
        RegisterProduct(builder, ProductType.Consumable, IAPType.Silver01.ToString());
        RegisterProduct(builder, ProductType.Consumable, IAPType.Silver02.ToString());
        RegisterProduct(builder, ProductType.Consumable, IAPType.Silver03.ToString());
        RegisterProduct(builder, ProductType.Consumable, IAPType.Silver04.ToString());
        RegisterProduct(builder, ProductType.Consumable, IAPType.Silver05.ToString());
        RegisterProduct(builder, ProductType.Consumable, IAPType.Silver06.ToString());

        RegisterProduct(builder, ProductType.Consumable, IAPType.Gold01.ToString());
        RegisterProduct(builder, ProductType.Consumable, IAPType.Gold02.ToString());
        RegisterProduct(builder, ProductType.Consumable, IAPType.Gold03.ToString());
        RegisterProduct(builder, ProductType.Consumable, IAPType.Gold04.ToString());
        RegisterProduct(builder, ProductType.Consumable, IAPType.Gold05.ToString());
        RegisterProduct(builder, ProductType.Consumable, IAPType.Gold06.ToString());

        RegisterProduct(builder, ProductType.NonConsumable, IAPType.PremiumAccount.ToString());

        RegisterProduct(builder, ProductType.Consumable, IAPType.StarterKit.ToString());

        // The result arrives asynchronously through OnInitialized or OnInitializeFailed on this
        // object.
        UnityPurchasing.Initialize(this, builder);
    }

    public void BuyIAP(IAPType type, Action<PurchaseEventArgs> onSuccessCallback, Action<PurchaseFailureReason> onFailCallback)
    {
        var product = m_controller.products.WithID(type.ToString());

        if (product == null || !IsInitialized)
        {
            throw new Exception("IAP with id = " + type.ToString() + ", has not been registered as IAP");
        }

        // If BuyIAP is called again for the same product before the store answers, the callbacks
        // accumulate, and the first answer runs all of them.
        if (!m_onSuccessPurchaseCallbacks.ContainsKey(type))
        {
            m_onSuccessPurchaseCallbacks.Add(type, new List<Action<PurchaseEventArgs>>());
        }

        m_onSuccessPurchaseCallbacks[type].Add(onSuccessCallback);

        if (!m_onFailPurchaseCallbacks.ContainsKey(type))
        {
            m_onFailPurchaseCallbacks.Add(type, new List<Action<PurchaseFailureReason>>());
        }

        m_onFailPurchaseCallbacks[type].Add(onFailCallback);

        // The outcome arrives later through ProcessPurchase or OnPurchaseFailed.
        m_controller.InitiatePurchase(product);
    }

    public Product GetProductInfo(IAPType productType)
    {
        return m_controller.products.WithID(productType.ToString());
    }

    /// <summary>
    /// Restores through the Apple store extension, whose callback reports whether restoration
    /// succeeded. A restored product reaches ProcessPurchase with no queued callbacks, and only
    /// PremiumAccount is handled there in that case.
    /// </summary>
    public void RestorePurchases(Action onSuccessCallback = null, Action onFailCallback = null)
    {
        if (!IsInitialized)
        {
            Debug.LogError("Trying to restore purchases, but IAPManager has not been properly initialized");
            onFailCallback.SafeInvoke();
            return;
        }

        m_extensionsProvider.GetExtension<IAppleExtensions>().RestoreTransactions(delegate (bool result)
        {
            if (result)
            {
                onSuccessCallback.SafeInvoke();
            }
            else
            {
                onFailCallback.SafeInvoke();
            }
        });
    }

    /// <summary>
    /// Stores the controller and extensions that BuyIAP, GetProductInfo and RestorePurchases use,
    /// then runs the queued success callbacks. The fail list is cleared as well, since those
    /// callers receive no further answer.
    /// </summary>
    void IStoreListener.OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        m_controller = controller;
        m_extensionsProvider = extensions;
        IsInitialized = true;

        foreach (Action callback in m_onInitializeSuccessCallbacks)
        {
            callback.SafeInvoke();
        }

        m_onInitializeSuccessCallbacks.Clear();
        m_onInitializeFailCallbacks.Clear();
    }

    void IStoreListener.OnInitializeFailed(InitializationFailureReason error)
    {
        // Only three reasons get a log message. Any other reason is not logged but still sets the
        // flag and runs the fail callbacks.
        switch (error)
        {
            case InitializationFailureReason.AppNotKnown:
                Debug.LogError("IAPManager initialization failed. Reason: Application is not known to Unity Services. Configure App ID properly");
                break;
            case InitializationFailureReason.PurchasingUnavailable:
                Debug.LogError("IAPManager initialization failed. Reason: In-app purchases are unavailable");
                break;
            case InitializationFailureReason.NoProductsAvailable:
                Debug.LogError("IAPManager initialization failed. Reason: No products available for purchase.");
                break;
        }

        IsInitialized = false;

        foreach (Action callback in m_onInitializeFailCallbacks)
        {
            callback.SafeInvoke();
        }

        m_onInitializeSuccessCallbacks.Clear();
        m_onInitializeFailCallbacks.Clear();
    }

    PurchaseProcessingResult IStoreListener.ProcessPurchase(PurchaseEventArgs purchaseEventArgs)
    {
        // The definition ID is the enum name passed to RegisterProduct, so Enum.Parse maps it
        // back; an ID that matches no member name throws.
        IAPType productType = (IAPType) Enum.Parse(typeof(IAPType), purchaseEventArgs.purchasedProduct.definition.id);

        // With no queued callbacks for this product, PremiumAccount is granted through
        // PremiumAccountController unless the account is already premium, and the purchase is
        // completed. Any other product throws here.
        if (!m_onSuccessPurchaseCallbacks.ContainsKey(productType))
        {
            if (productType == IAPType.PremiumAccount)
            {
                if (!SingletonGameObject<PremiumAccountController>.Instance.IsPremiumAccount)
                {
                    SingletonGameObject<PremiumAccountController>.Instance.PurchasePremiumAccount(string.Empty,
                        OnSuccessAccountRestored,
                        OnFailAccountRestored
                    );
                }
                return PurchaseProcessingResult.Complete;
            }
            throw new Exception("Product purchase completed, but onSuccessCallback has not been found, Product ID = " + productType);
        }

        foreach (Action<PurchaseEventArgs> callback in m_onSuccessPurchaseCallbacks[productType])
        {
            callback.SafeInvoke(purchaseEventArgs);
        }

        // Both lists are emptied after one successful purchase, so a single purchase answers every
        // queued caller for this product.
        m_onSuccessPurchaseCallbacks[productType].Clear();
        m_onFailPurchaseCallbacks[productType].Clear();

        return PurchaseProcessingResult.Complete;
    }

    void IStoreListener.OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        IAPType productType = (IAPType) Enum.Parse(typeof(IAPType), product.definition.id);

        // When the fail key is present, the success key is present too, because BuyIAP adds them
        // together; the clear of the success list relies on this.
        if (!m_onFailPurchaseCallbacks.ContainsKey(productType))
        {
            throw new Exception("Product purchase failed, but onFailCallback has not been found, Product ID = " + productType);
        }

        foreach (Action<PurchaseFailureReason> callback in m_onFailPurchaseCallbacks[productType])
        {
            callback.SafeInvoke(failureReason);
        }

        m_onSuccessPurchaseCallbacks[productType].Clear();
        m_onFailPurchaseCallbacks[productType].Clear();
    }

    /// <summary>
    /// Example: Silver01 is registered as Silver01 for the Apple App Store and as silver01 for
    /// Google Play, while the product's own ID stays Silver01.
    /// </summary>
    private void RegisterProduct(ConfigurationBuilder builder, ProductType type, string productId)
    {
        builder.AddProduct(productId, type, new IDs
        {
            {productId, AppStore.AppleAppStore},
            {productId.ToLower(), AppStore.GooglePlay}
        });
    }

    /// <summary>
    /// Success callback for the PremiumAccount grant made in ProcessPurchase. It refills energy and
    /// refreshes the profile stats screen when one exists.
    /// </summary>
    private void OnSuccessAccountRestored()
    {
        SingletonGameObject<EnergyController>.Instance.FullyRestoreEnergy(false);

        if (UIProfileStatsController.runtime != null)
        {
            UIProfileStatsController.runtime.UpdateStats();
        }
    }

    private void OnFailAccountRestored(string purchasePremiumError)
    {
        Debug.LogError("Premium account restoration failed");
    }
}
