// Stands in for Stan's Assets' Android in-app billing (AndroidInAppPurchaseManager and its templates),
// written for this project. The store connects and lists the products the game added; a purchase is
// never paid. Only a test's own call to TestSetPurchased can make the account own a product.
// Results come back synchronously, through the static events, inside the call that asked.
using System;
using System.Collections.Generic;

public class AndroidInAppPurchaseManager : SA.Common.Pattern.Singleton<AndroidInAppPurchaseManager>
{
    public static event Action<BillingResult> ActionBillingSetupFinished = delegate { };
    public static event Action<BillingResult> ActionRetrieveProducsFinished = delegate { };
    public static event Action<BillingResult> ActionProductPurchased = delegate { };

    readonly List<string> skus = new List<string>();
    bool connected;

    public AndroidInventory Inventory { get; } = new AndroidInventory();

    public void AddProduct(string SKU)
    {
        if (!skus.Contains(SKU)) skus.Add(SKU);
    }

    public void LoadStore()
    {
        connected = true;
        ActionBillingSetupFinished(new BillingResult(true, null));
    }

    /// <summary>Fills the inventory with the details of the added products ($2.99 each).</summary>
    public void RetrieveProducDetails()
    {
        if (connected)
            foreach (string sku in skus)
                Inventory.products[sku] = new GoogleProductTemplate { SKU = sku, Price = "$2.99", PriceCurrencyCode = "USD" };
        ActionRetrieveProducsFinished(new BillingResult(connected, null));
    }

    /// <summary>Answers not paid, unless a test made the account own the product.</summary>
    public void Purchase(string SKU)
    {
        bool owned = Inventory.IsProductPurchased(SKU);
        ActionProductPurchased(new BillingResult(owned, owned ? new GooglePurchaseTemplate { SKU = SKU } : null));
    }

    /// <summary>FOR TESTS ONLY: the account owns the product, as if paid on another device. Nothing in the
    /// stand-ins, the player or the game calls this.</summary>
    public static void TestSetPurchased(string sku)
    {
        Instance.Inventory.purchased.Add(sku);
    }
}

public class AndroidInventory
{
    internal readonly Dictionary<string, GoogleProductTemplate> products = new Dictionary<string, GoogleProductTemplate>();
    internal readonly HashSet<string> purchased = new HashSet<string>();

    /// <summary>The product's details once RetrieveProducDetails has run; null before.</summary>
    public GoogleProductTemplate GetProductDetails(string SKU)
    {
        return products.TryGetValue(SKU, out GoogleProductTemplate product) ? product : null;
    }

    public bool IsProductPurchased(string SKU) { return purchased.Contains(SKU); }
}

public class BillingResult
{
    internal BillingResult(bool isSuccess, GooglePurchaseTemplate purchase)
    {
        this.isSuccess = isSuccess;
        this.purchase = purchase;
    }

    public bool isSuccess { get; }
    public GooglePurchaseTemplate purchase { get; }
}

public class GoogleProductTemplate
{
    public string SKU { get; internal set; }
    public string Price { get; internal set; }
    public string PriceCurrencyCode { get; internal set; }
}

public class GooglePurchaseTemplate
{
    public string SKU;
}
