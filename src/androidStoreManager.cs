/*
 * Runs the single full-game unlock purchase through the billing plugin's events and stores success
 * in ObscuredPrefs. Start, which is skipped when isAmazon is set, registers the product and loads
 * the store. OnBillingConnected then asks for product details. OnRetrieveProductsFinised either
 * fills localizedPrice for the unlock menus or, after Buy, restores or buys the product, and
 * OnProductPurchased finishes the purchase. Each handler unsubscribes itself first, so one
 * subscription answers one request.
 */
using UnityEngine;
using System.Text.RegularExpressions;
using I2.Loc;
using CodeStage.AntiCheat.ObscuredTypes;

public class androidStoreManager : MonoBehaviour
{
   
    public const string UNLOCK = "com.melnorix.cardcrawl.fullgame";

    /// <summary>
    /// True once a product-details request has succeeded; Buy then asks for details directly
    /// instead of loading the store again.
    /// </summary>
    private bool isInit = false;

    public string localizedPrice;

    /// <summary>
    /// True while only the price is wanted. Buy clears it, so the next details result starts a
    /// purchase instead.
    /// </summary>
    private bool requestPurchaseInfo;

    void Awake()
    {
        // Kept across scene loads; the unlock menus look it up by the name AndroidStoreManager.
        DontDestroyOnLoad(gameObject);            
    }

    void Start()
    {
		if (ObscuredPrefs.GetBool("isAmazon"))
        {
            Destroy(gameObject);
        }
        else
        {
            requestPurchaseInfo = true;
            AndroidInAppPurchaseManager.Instance.AddProduct(UNLOCK);
            AndroidInAppPurchaseManager.ActionBillingSetupFinished += OnBillingConnected;
            AndroidInAppPurchaseManager.Instance.LoadStore();            
        }
    }

    public void Buy()
    {
        // Cleared first, so a startup price request that is still pending has its result handled
        // as this purchase.
        requestPurchaseInfo = false;

        if (isInit)
        {
            AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += OnRetrieveProductsFinised;
            AndroidInAppPurchaseManager.Instance.RetrieveProducDetails();
        }
        else
        {
            AndroidInAppPurchaseManager.Instance.AddProduct(UNLOCK);
            AndroidInAppPurchaseManager.ActionBillingSetupFinished += OnBillingConnected;
            AndroidInAppPurchaseManager.Instance.LoadStore();
        }

    }

    void OnBillingConnected(BillingResult result)
    {
        AndroidInAppPurchaseManager.ActionBillingSetupFinished -= OnBillingConnected;
        if (result.isSuccess)
        {

            AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += OnRetrieveProductsFinised;
            AndroidInAppPurchaseManager.Instance.RetrieveProducDetails();            

        }
        else
        {
            // A failed startup price lookup stays silent; only a Buy by the user shows the error
            // dialog.
            if (!requestPurchaseInfo)
            {
                AndroidMessage.Create(ScriptLocalization.Get("androidUnlock.error.title"), ScriptLocalization.Get("androidUnlock.error.message"));
            }
        }
    }

    void OnRetrieveProductsFinised(BillingResult result)
    {
        AndroidInAppPurchaseManager.ActionRetrieveProducsFinished -= OnRetrieveProductsFinised;
        // A failed price lookup changes nothing, leaving isInit false so a later Buy reloads the
        // store.
        if (requestPurchaseInfo)
        {            
            if (result.isSuccess)
            {
                isInit = true;
                requestPurchaseInfo = false;

                string moneyStr = AndroidInAppPurchaseManager.Instance.Inventory.GetProductDetails(UNLOCK).Price.ToString();
                string currency = AndroidInAppPurchaseManager.Instance.Inventory.GetProductDetails(UNLOCK).PriceCurrencyCode.ToString();

                // Strips everything but digits, dots and commas: "$4.99" becomes "4.99" and "1,99
                // €" becomes "1,99". The currency code is appended separately.
                moneyStr = Regex.Replace(moneyStr, @"[^.,0-9]+", string.Empty);

                localizedPrice = ScriptLocalization.Get("androidUnlock.button") + " " + moneyStr + " " + currency;

                // If the product is already owned, the restore label replaces the price.
                if (AndroidInAppPurchaseManager.Instance.Inventory.IsProductPurchased(UNLOCK))
                {
                    localizedPrice = ScriptLocalization.Get("androidUnlock.restore");   
                }

            }                            
        }
        else
        {
            if (result.isSuccess)
            {
                isInit = true;

                // If the product is already owned, the game is marked unlocked with no new
                // purchase, and the object named androidUnlockMenu is closed.
                if (AndroidInAppPurchaseManager.Instance.Inventory.IsProductPurchased(UNLOCK))
                {
                    ObscuredPrefs.SetBool("androidIsUnlocked", true);
                    ObscuredPrefs.Save();
					GameObject.Find("androidUnlockMenu").GetComponent<androidUnlockMenuController>().Close();
					AndroidMessage.Create(ScriptLocalization.Get("androidUnlock.restore.title"), ScriptLocalization.Get("androidUnlock.restore.message"));
                }
                else
                {
                    AndroidInAppPurchaseManager.ActionProductPurchased += OnProductPurchased;
                    AndroidInAppPurchaseManager.Instance.Purchase(UNLOCK);
                }
            }
            else
            {
                AndroidMessage.Create(ScriptLocalization.Get("androidUnlock.error.title"), ScriptLocalization.Get("androidUnlock.error.message"));
            }
        }
    }

    void OnProductPurchased(BillingResult result)
    {
        AndroidInAppPurchaseManager.ActionProductPurchased -= OnProductPurchased;

        if (result.isSuccess)
        {
            // A successful result for any other SKU is ignored.
            if (result.purchase.SKU == UNLOCK)
            {
                ObscuredPrefs.SetBool("androidIsUnlocked", true);
                ObscuredPrefs.Save();
				GameObject.Find("androidUnlockMenu").GetComponent<androidUnlockMenuController>().Close();
				AndroidMessage.Create(ScriptLocalization.Get("androidUnlock.complete.title"), ScriptLocalization.Get("androidUnlock.complete.message"));

            }
        }
        else
        {
            AndroidMessage.Create(ScriptLocalization.Get("androidUnlock.error.title"), ScriptLocalization.Get("androidUnlock.error.message"));
        }
    }

}
