/*
 * Handles in-app gem purchases through a StoreKit PaymentManager singleton using static state.
 * init must run first: it registers the six product IDs, subscribes the static handlers and loads
 * the store. buyItem passes a product ID to the store, and the result arrives in
 * OnTransactionComplete. That handler credits gems through UnlockProducts for purchased or
 * restored transactions and shows a retry popup for failures. Gem amounts come from s_productInfo
 * when it holds the product, with a fixed fallback otherwise.
 */
using UnityEngine;

using System.Collections.Generic;

using SA.IOSNative.StoreKit;
using SA.Common.Models;
using SA.Common.Pattern;

public class iOS_PaymentManager
{
    /// <summary>
    /// Guards init so repeated calls do not register products or subscribe handlers a second time;
    /// subscribing twice would run each handler twice per event.
    /// </summary>
    private static bool IsInitialized = false;

    public const string PID_1 = "wd.hdk.dia200";
    public const string PID_2 = "wd.hdk.dia500";
    public const string PID_3 = "wd.hdk.dia1000";
    public const string PID_4 = "wd.hdk.dia3000";
    public const string PID_5 = "wd.hdk.dia5000";
    public const string PID_6 = "wd.hdk.dia10000";

    /// <summary>
    /// Keyed by product ID; UnlockProducts adds an entry's fValue and fValue2 to size the credit.
    /// </summary>
    public static Dictionary<string, _ItemInfo> s_productInfo = new Dictionary<string, _ItemInfo>();

    public string lastTransactionProdudctId = string.Empty;

    public iOS_PaymentManager()
    {

    }

    /// <summary>
    /// Must be called before buyItem so that the handlers exist when a transaction completes.
    /// </summary>
    public static void init()
    {
        if (!IsInitialized)
        {
            Singleton<PaymentManager>.Instance.AddProductId(PID_1);
            Singleton<PaymentManager>.Instance.AddProductId(PID_2);
            Singleton<PaymentManager>.Instance.AddProductId(PID_3);
            Singleton<PaymentManager>.Instance.AddProductId(PID_4);
            Singleton<PaymentManager>.Instance.AddProductId(PID_5);
            Singleton<PaymentManager>.Instance.AddProductId(PID_6);

            PaymentManager.OnVerificationComplete += HandleOnVerificationComplete;
            PaymentManager.OnStoreKitInitComplete += OnStoreKitInitComplete;
            PaymentManager.OnTransactionComplete += OnTransactionComplete;
            PaymentManager.OnRestoreComplete += OnRestoreComplete;

            IsInitialized = true;

            // The outcome of loading is reported through OnStoreKitInitComplete, which is
            // subscribed above.
            Singleton<PaymentManager>.Instance.LoadStore(false);
        }
    }

    public static void buyItem(string productId)
    {
        // No state changes here; gems are credited only when OnTransactionComplete reports the
        // result.
        Singleton<PaymentManager>.Instance.BuyProduct(productId);
    }
    // Unlock Items and Restore Items
    private static void UnlockProducts(string productIdentifier)
    {
        // Every case follows the same pattern; only the key and the fallback amount differ.
        switch (productIdentifier)
        {
            case PID_1:
                if (s_productInfo.ContainsKey(PID_1))
                {
                    // The sum is truncated, so 200 + 20.5 gives 220 gems.
                    int nGems = (int)(s_productInfo[PID_1].fValue + s_productInfo[PID_1].fValue2);

                    // curGems is increased rather than set, so repeated transactions add up.
                    Globals.instance().curGems += nGems;

                    string szMsg = LocalTextLoader.instance().get_string("ui_gem") + " " + nGems.ToString(); ;
                    // Only this path shows the success popup; the fallback below credits silently.
                    PopupOkCancel.instance().show_msg_popup("\"" + szMsg + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), null, false, "popupGemBuy", null);
                }
                else
                {
                    // Without an entry for the product, a fixed amount is credited instead.
                    Globals.instance().curGems += 200;
                }
                break;

            case PID_2:
                if (s_productInfo.ContainsKey(PID_2))
                {
                    int nGems = (int)(s_productInfo[PID_2].fValue + s_productInfo[PID_2].fValue2);

                    Globals.instance().curGems += nGems;

                    string szMsg = LocalTextLoader.instance().get_string("ui_gem") + " " + nGems.ToString();
                    PopupOkCancel.instance().show_msg_popup("\"" + szMsg + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), null, false, "popupGemBuy", null);
                }
                else
                {
                    Globals.instance().curGems += 500;
                }
                break;

            case PID_3:
                if (s_productInfo.ContainsKey(PID_3))
                {
                    int nGems = (int)(s_productInfo[PID_3].fValue + s_productInfo[PID_3].fValue2);

                    Globals.instance().curGems += nGems;

                    string szMsg = LocalTextLoader.instance().get_string("ui_gem") + " " + nGems.ToString();
                    PopupOkCancel.instance().show_msg_popup("\"" + szMsg + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), null, false, "popupGemBuy", null);
                }
                else
                {
                    Globals.instance().curGems += 1000;
                }
                break;

            case PID_4:
                if (s_productInfo.ContainsKey(PID_4))
                {
                    int nGems = (int)(s_productInfo[PID_4].fValue + s_productInfo[PID_4].fValue2);

                    Globals.instance().curGems += nGems;

                    string szMsg = LocalTextLoader.instance().get_string("ui_gem") + " " + nGems.ToString();
                    PopupOkCancel.instance().show_msg_popup("\"" + szMsg + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), null, false, "popupGemBuy", null);
                }
                else
                {
                    Globals.instance().curGems += 3000;
                }
                break;

            case PID_5:
                if (s_productInfo.ContainsKey(PID_5))
                {
                    int nGems = (int)(s_productInfo[PID_5].fValue + s_productInfo[PID_5].fValue2);

                    Globals.instance().curGems += nGems;

                    string szMsg = LocalTextLoader.instance().get_string("ui_gem") + " " + nGems.ToString();
                    PopupOkCancel.instance().show_msg_popup("\"" + szMsg + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), null, false, "popupGemBuy", null);
                }
                else
                {
                    Globals.instance().curGems += 5000;
                }
                break;

            case PID_6:
                if (s_productInfo.ContainsKey(PID_6))
                {
                    int nGems = (int)(s_productInfo[PID_6].fValue + s_productInfo[PID_6].fValue2);

                    Globals.instance().curGems += nGems;

                    string szMsg = LocalTextLoader.instance().get_string("ui_gem") + " " + nGems.ToString();
                    PopupOkCancel.instance().show_msg_popup("\"" + szMsg + "\"\n" + LocalTextLoader.instance().get_string("purchasing_successed"), null, false, "popupGemBuy", null);
                }
                else
                {
                    Globals.instance().curGems += 10000;
                }
                break;

            // An unknown ID credits nothing but is still finished below.
            default:
                break;
        }

        // The transaction is finished for every ID, matched or not, so StoreKit can close it.
        Singleton<PaymentManager>.Instance.FinishTransaction(productIdentifier);
    }

    private static void OnTransactionComplete (PurchaseResult result)
    {
        ISN_Logger.Log("OnTransactionComplete: " + result.ProductIdentifier, LogType.Log);
        ISN_Logger.Log("OnTransactionComplete: state: " + result.State, LogType.Log);

        switch (result.State)
        {
            case PurchaseState.Purchased:
            // A restore credits gems in the same way as a new purchase.
            case PurchaseState.Restored:
                UnlockProducts(result.ProductIdentifier);
                break;

            // A deferred purchase is waiting for approval and gets no credit or popup here.
            case PurchaseState.Deferred:
                break;

            case PurchaseState.Failed:
                // Failed transactions are only logged here; the popup the user sees comes after
                // the switch.
                ISN_Logger.Log("Transaction failed with error, code: " + result.Error.Code, LogType.Log);
                ISN_Logger.Log("Transaction failed with error, description: " + result.Error.Message, LogType.Log);
                break;
        }

        if (result.State == PurchaseState.Failed)
        {
            PopupOkCancel.instance().show_msg_popup(LocalTextLoader.instance().get_string("purchasing_failed_try_again"), null, false, "popupGemBuy", null);
        }
    }

    private static void OnRestoreComplete (RestoreResult res)
    {
    }

    private static void HandleOnVerificationComplete (VerificationResponse response)
    {
        // Logs the raw response only; nothing is credited here.
        ISN_Logger.Log("ORIGINAL JSON: " + response.OriginalJSON, LogType.Log);
    }

    private static void OnStoreKitInitComplete (Result result)
    {
        // On failure nothing is logged or retried.
        if (result.IsSucceeded)
        {
            int nAvailable = 0;
            // Counts the products the store reports as available, used only for the log line.
            foreach (Product product in Singleton<PaymentManager>.Instance.Products)
            {
                if (product.IsAvailable)
                {
                    nAvailable++;
                }
            }

            ISN_Logger.Log("StoreKit Init Succeeded Available products count: " + nAvailable, LogType.Log);
        }
    }
}
