// Stand-in for Stan's Assets Ultimate Mobile billing (UM_InAppPurchaseManager and its results, with the Android
// Native IABError and the iOS Native TransactionErrorCode): the store connects and answers unpaid. A purchase
// fails as cancelled by the user on the next frame, unless a test has called StandInNextPurchasePaid for it.
using System;
using System.Collections.Generic;
using StandIn;
using UnityEngine;

public enum IABError
{
    USER_CANCELED = 1
}

namespace SA.IOSNative.StoreKit
{
    public enum TransactionErrorCode
    {
        PAYMENT_CANCELLED = 2
    }

    public class PurchaseResult
    {
        public TransactionErrorCode TransactionErrorCode { get; set; }
        public string Receipt { get; set; }
        public string TransactionIdentifier { get; set; }
    }
}

public class GooglePurchaseTemplate
{
    public string OriginalJson { get; set; }
    public string Signature { get; set; }
}

public class UM_InAppProduct
{
    public string id { get; set; }
    public string LocalizedPrice { get; set; }
    public string CurrencyCode { get; set; }
    public float ActualPriceValue { get; set; }
}

public class UM_BillingConnectionResult
{
    public bool isSuccess { get; set; }
}

/// <summary>What a purchase answers. IOS_PurchaseInfo and Google_PurchaseInfo stay null: this platform is neither.</summary>
public class UM_PurchaseResult
{
    public bool isSuccess { get; set; }
    public UM_InAppProduct product { get; set; }
    public int ResponceCode { get; set; }
    public SA.IOSNative.StoreKit.PurchaseResult IOS_PurchaseInfo { get; set; }
    public GooglePurchaseTemplate Google_PurchaseInfo { get; set; }
}

public class UM_InAppClient
{
    readonly HashSet<string> purchased = new HashSet<string>();

    public event Action<UM_BillingConnectionResult> OnServiceConnected;
    public event Action<UM_PurchaseResult> OnPurchaseFinished;

    public bool IsConnected { get; private set; }

    public void Connect()
    {
        Debug.Log("[Ultimate Mobile billing stand-in] Connect");
        PluginRunner.NextFrame(() =>
        {
            IsConnected = true;
            OnServiceConnected?.Invoke(new UM_BillingConnectionResult { isSuccess = true });
        });
    }

    public void Purchase(string productId)
    {
        bool paid = UM_InAppPurchaseManager.TakePaid(productId);
        Debug.Log("[Ultimate Mobile billing stand-in] Purchase " + productId + (paid ? ": paid" : ": not paid (cancelled)"));
        var result = new UM_PurchaseResult { isSuccess = paid, product = UM_InAppPurchaseManager.GetProductById(productId) };
        if (paid) purchased.Add(productId);
        else result.ResponceCode = (int)IABError.USER_CANCELED;
        PluginRunner.NextFrame(() => OnPurchaseFinished?.Invoke(result));
    }

    public bool IsProductPurchased(string productId)
    {
        return purchased.Contains(productId);
    }
}

public static class UM_InAppPurchaseManager
{
    static readonly Dictionary<string, UM_InAppProduct> products = new Dictionary<string, UM_InAppProduct>();
    static readonly HashSet<string> nextPaid = new HashSet<string>();

    public static UM_InAppClient Client { get; } = new UM_InAppClient();

    public static UM_InAppProduct GetProductById(string productId)
    {
        if (!products.TryGetValue(productId, out UM_InAppProduct product))
        {
            product = new UM_InAppProduct { id = productId, LocalizedPrice = "$0.99", CurrencyCode = "USD", ActualPriceValue = 0.99f };
            products[productId] = product;
        }
        return product;
    }

    /// <summary>For tests only (nothing in the game or the stand-ins calls it): the next purchase of this product
    /// succeeds, once.</summary>
    public static void StandInNextPurchasePaid(string productId)
    {
        nextPaid.Add(productId);
    }

    internal static bool TakePaid(string productId)
    {
        return nextPaid.Remove(productId);
    }
}
