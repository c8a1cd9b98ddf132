using UnityEngine;
using System;
using System.Collections.Generic;

using UnityEngine.Purchasing;
using CodeStage.AntiCheat.ObscuredTypes;

// Deriving the Purchaser class from IStoreListener enables it to receive messages from Unity Purchasing.
public class IapManager : StaticObject, IStoreListener
{
    /// <summary>
    /// Set when the live singleton is destroyed. From then on instance() returns null instead of
    /// creating a new object, so callers must handle null.
    /// </summary>
    private static bool s_appIsQuitting = false;
    private static IapManager s_instance = null;
    /// <summary>
    /// Keyed by store product id. ProcessPurchase reads fValue and fValue2 from the entry for the
    /// bought id. When no entry exists, it credits a fixed amount instead.
    /// </summary>
    public static Dictionary<string, _ItemInfo> s_productInfo = new Dictionary<string, _ItemInfo>();

    public static IapManager instance()
    {
        if (s_appIsQuitting)
            return null;

        if (s_instance == null)
        {
            // AddComponent runs Awake at once. Start, and so store initialization, follows on a
            // later frame.
            s_instance = new GameObject("IapManager").AddComponent(typeof(IapManager)) as IapManager;
        }
        return s_instance;
    }

    void Awake()
    {
        _Awake();
    }

    void Start()
    {
        // If we haven't set up the Unity Purchasing reference
        if (m_StoreController == null)
        {
            // Begin to configure our connection to Purchasing
            InitializePurchasing();
        }
    }

    void OnDestroy()
    {
        // Only the registered instance sets the flag, so destroying a second copy does not disable
        // instance().
        if (s_instance == this)
            s_appIsQuitting = true;
    } 
    
    /// <summary>
    /// These ids are registered with the store and matched ordinally in ProcessPurchase. A
    /// purchased id that matches none of them grants no gems.
    /// </summary>
    public static string PID_DIA_200 = "wd.hdk.dia200";
    public static string PID_DIA_500 = "wd.hdk.dia500";
    public static string PID_DIA_1000 = "wd.hdk.dia1000";
    public static string PID_DIA_3000 = "wd.hdk.dia3000";
    public static string PID_DIA_5000 = "wd.hdk.dia5000";
    public static string PID_DIA_10000 = "wd.hdk.dia10000";

    /// <summary>
    /// These are static so that a recreated IapManager sees an existing connection and Start skips
    /// a second initialization.
    /// </summary>
    private static IStoreController m_StoreController;          // The Unity Purchasing system.
    private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

    private static string kProductNameAppleSubscription = "com.unity3d.subscription.new";      // Apple's identifier for the subscription product.
    private static string kProductNameGooglePlaySubscription = "com.unity3d.subscription.original"; // Google's identifier for the subscription product.

    /// <summary>
    /// Registers all six gem packs as consumables and starts the asynchronous set-up. Every id
    /// added to the builder needs a matching branch in ProcessPurchase. Otherwise its purchase is
    /// completed with only a failure popup.
    /// </summary>
    public void InitializePurchasing()
    {
        // If we have already connected to Purchasing ...
        if (IsInitialized())
        {
            // ... we are done here.
            return;
        }

        // Create a builder, first passing in a suite of Unity provided stores.
        var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        // Add a product to sell / restore by way of its identifier.

        builder.AddProduct(PID_DIA_200, ProductType.Consumable);
        builder.AddProduct(PID_DIA_500, ProductType.Consumable);
        builder.AddProduct(PID_DIA_1000, ProductType.Consumable);
        builder.AddProduct(PID_DIA_3000, ProductType.Consumable);
        builder.AddProduct(PID_DIA_5000, ProductType.Consumable);
        builder.AddProduct(PID_DIA_10000, ProductType.Consumable);

        // Kick off the remainder of the set-up with an asynchrounous call, passing the configuration 
        // and this class' instance. Expect a response either in OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, builder);
    }


    private bool IsInitialized()
    {
        // Only say we are initialized if both the Purchasing references are set.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

    /// <summary>
    /// Call this only after OnInitialized has run. Before that, m_StoreController is null and this
    /// call throws NullReferenceException. An id not in the catalogue returns null.
    /// </summary>
    public Product GetProductInfo(string _id)
    {
        return m_StoreController.products.WithID(_id);
    }

    public void BuyConsumable(string productId)
    {
        // Buy the consumable product using its general identifier. Expect a response either 
        // through ProcessPurchase or OnPurchaseFailed asynchronously.
        BuyProductID(productId);
    }

    void BuyProductID(string productId)
    {
        // If Purchasing has been initialized ...
        if (IsInitialized())
        {
            // ... look up the Product reference with the general product identifier and the Purchasing 
            // system's products collection.
            Product product = m_StoreController.products.WithID(productId);

            // If the look up found a product for this device's store and that product is ready to be sold ... 
            if (product != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                // ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed 
                // asynchronously.
                m_StoreController.InitiatePurchase(product);
            }
            // Otherwise ...
            else
            {
                // ... report the product look-up failure situation  
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }
        // Otherwise ...
        else
        {
            // ... report the fact Purchasing has not succeeded initializing yet. Consider waiting longer or 
            // retrying initiailization.
            Debug.Log("BuyProductID FAIL. Not initialized.");
        }
    }


    // Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google. 
    // Apple currently requires explicit purchase restoration for IAP, conditionally displaying a password prompt.
    public void RestorePurchases()
    {
        // If Purchasing has not yet been set up ...
        if (!IsInitialized())
        {
            // ... report the situation and stop restoring. Consider either waiting longer, or retrying initialization.
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        // If we are running on an Apple device ... 
        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            // ... begin restoring purchases
            Debug.Log("RestorePurchases started ...");

            // Fetch the Apple store-specific subsystem.
            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
            // Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
            // the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
            apple.RestoreTransactions((result) =>
            {
                // The first phase of restoration. If no more responses are received on ProcessPurchase then 
                // no purchases are available to be restored.
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
            });
        }
        // Otherwise ...
        else
        {
            // ... report the fact restoration is unsupported for the platform to the developer console.
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
        }
    }

    //
    // --- IStoreListener
    //

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Purchasing has succeeded initializing. Collect our Purchasing references.
        Debug.Log("OnInitialized: PASS");

        // Overall Purchasing system, configured with products for this application.
        m_StoreController = controller;
        // Store specific subsystem, for accessing device-specific store features.
        m_StoreExtensionProvider = extensions;
    }


    /// <summary>
    /// Nothing retries here. Both references stay null, so BuyProductID and RestorePurchases only
    /// log until InitializePurchasing is called again.
    /// </summary>
    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    /// <summary>
    /// Unity Purchasing calls this for new and restored purchases. Returning Complete tells the
    /// store the transaction is finished and will not be delivered again, so gems are added before
    /// returning. Unrecognized ids are completed as well, with no gems added.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        // A consumable product has been purchased by this user.
        if (String.Equals(args.purchasedProduct.definition.id, PID_DIA_200, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            if (s_productInfo.ContainsKey(PID_DIA_200)) {
                // The sum is taken in float and the cast truncates toward zero. For example,
                // fValue 500 and fValue2 50 give 550, and a total of 200.9 gives 200.
                ObscuredInt gem = (int)((float)s_productInfo[PID_DIA_200].fValue + (float)s_productInfo[PID_DIA_200].fValue2);
                Globals.instance().curGems += gem;
                string _msg = LocalTextLoader.instance().get_string("ui_gem") + " " + gem;
                PopupOkCancel.instance().show_msg_popup(
                    "\"" + _msg + "\"\n" +
	                LocalTextLoader.instance().get_string("purchasing_successed"), 
                    this.gameObject, false, "popupGemBuy");
            }
            else
            {
                // Without product info for this id, the pack size named by the id is credited and
                // no popup is shown. The same holds in each branch below.
                Globals.instance().curGems += 200;
            }
        }
        else if (String.Equals(args.purchasedProduct.definition.id, PID_DIA_500, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            if (s_productInfo.ContainsKey(PID_DIA_500)) {
                ObscuredInt gem = (int)((float)s_productInfo[PID_DIA_500].fValue + (float)s_productInfo[PID_DIA_500].fValue2);
                Globals.instance().curGems += gem;
                string _msg = LocalTextLoader.instance().get_string("ui_gem") + " " + gem;
                PopupOkCancel.instance().show_msg_popup(
                    "\"" + _msg + "\"\n" +
                    LocalTextLoader.instance().get_string("purchasing_successed"), 
                    this.gameObject, false, "popupGemBuy");
            }
            else
            {
                Globals.instance().curGems += 500;
            }
        }
        else if (String.Equals(args.purchasedProduct.definition.id, PID_DIA_1000, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            if (s_productInfo.ContainsKey(PID_DIA_1000)) {
                ObscuredInt gem = (int)((float)s_productInfo[PID_DIA_1000].fValue + (float)s_productInfo[PID_DIA_1000].fValue2);
                Globals.instance().curGems += gem;
                string _msg = LocalTextLoader.instance().get_string("ui_gem") + " " + gem;
                PopupOkCancel.instance().show_msg_popup(
                    "\"" + _msg + "\"\n" +
                    LocalTextLoader.instance().get_string("purchasing_successed"), 
                    this.gameObject, false, "popupGemBuy");
            }
            else
            {
                Globals.instance().curGems += 1000;
            }
        }
        else if (String.Equals(args.purchasedProduct.definition.id, PID_DIA_3000, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            if (s_productInfo.ContainsKey(PID_DIA_3000)) {
                ObscuredInt gem = (int)((float)s_productInfo[PID_DIA_3000].fValue + (float)s_productInfo[PID_DIA_3000].fValue2);
                Globals.instance().curGems += gem;
                string _msg = LocalTextLoader.instance().get_string("ui_gem") + " " + gem;
                PopupOkCancel.instance().show_msg_popup(
                    "\"" + _msg + "\"\n" +
                    LocalTextLoader.instance().get_string("purchasing_successed"), 
                    this.gameObject, false, "popupGemBuy");
            }
            else
            {
                Globals.instance().curGems += 3000;
            }
        }
        else if (String.Equals(args.purchasedProduct.definition.id, PID_DIA_5000, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            if (s_productInfo.ContainsKey(PID_DIA_5000)) {
                ObscuredInt gem = (int)((float)s_productInfo[PID_DIA_5000].fValue + (float)s_productInfo[PID_DIA_5000].fValue2);
                Globals.instance().curGems += gem;
                string _msg = LocalTextLoader.instance().get_string("ui_gem") + " " + gem;
                PopupOkCancel.instance().show_msg_popup(
                    "\"" + _msg + "\"\n" +
                    LocalTextLoader.instance().get_string("purchasing_successed"), 
                    this.gameObject, false, "popupGemBuy");
            }
            else
            {
                Globals.instance().curGems += 5000;
            }
        }
        else if (String.Equals(args.purchasedProduct.definition.id, PID_DIA_10000, StringComparison.Ordinal))
        {
            Debug.Log(string.Format("ProcessPurchase: PASS. Product: '{0}'", args.purchasedProduct.definition.id));
            if (s_productInfo.ContainsKey(PID_DIA_10000)) {
                ObscuredInt gem = (int)((float)s_productInfo[PID_DIA_10000].fValue + (float)s_productInfo[PID_DIA_10000].fValue2);
                Globals.instance().curGems += gem;
                string _msg = LocalTextLoader.instance().get_string("ui_gem") + " " + gem;
                PopupOkCancel.instance().show_msg_popup(
                    "\"" + _msg + "\"\n" +
                    LocalTextLoader.instance().get_string("purchasing_successed"), 
                    this.gameObject, false, "popupGemBuy");
            }
            else
            {
                Globals.instance().curGems += 10000;
            }
        }
        else
        {
            Debug.Log(string.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
            PopupOkCancel.instance().show_msg_popup(
                LocalTextLoader.instance().get_string("purchasing_failed_id"), 
                this.gameObject, false, "popupGemBuy");
        }

        // Return a flag indicating whether this product has completely been received, or if the application needs 
        // to be reminded of this purchase at next app launch. Use PurchaseProcessingResult.Pending when still 
        // saving purchased products to the cloud, and when that save is delayed. 
        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// The log shows the store-specific id, which can differ from the definition id matched in
    /// ProcessPurchase.
    /// </summary>
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // A product purchase attempt did not succeed. Check failureReason for more detail. Consider sharing 
        // this reason with the user to guide their troubleshooting actions.
        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
        PopupOkCancel.instance().show_msg_popup(
            LocalTextLoader.instance().get_string("purchasing_failed_try_again"), 
            this.gameObject, false, "popupGemBuy");
    }
}
