// Stand-in for Plugin.InAppBilling: a store that answers unpaid. Only a test's own call may give it
// purchases, products or a purchase result through the settable properties of CrossInAppBilling.Current.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.InAppBilling.Abstractions;

namespace Plugin.InAppBilling.Abstractions
{
    public enum ItemType
    {
        InAppPurchase,
        Subscription
    }

    public enum PurchaseState
    {
        Purchased
    }

    public enum PurchaseError
    {
        AppStoreUnavailable,
        BillingUnavailable,
        ServiceUnavailable,
        UserCancelled,
        PaymentInvalid,
        PaymentNotAllowed,
        DeveloperError,
        ItemUnavailable,
        GeneralError
    }

    public class InAppBillingPurchase
    {
        public string Id { get; set; }
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
        public PurchaseState State { get; set; }
        public DateTime TransactionDateUtc { get; set; }
        public bool AutoRenewing { get; set; }
    }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        public string CurrencyCode { get; set; }
        public string LocalizedPrice { get; set; }
        public long MicrosPrice { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error) : base(error.ToString())
        {
            PurchaseError = error;
        }

        public PurchaseError PurchaseError { get; }
    }
}

namespace Plugin.InAppBilling
{
    public static class CrossInAppBilling
    {
        public static InAppBillingImplementation Current { get; } = new InAppBillingImplementation();
    }

    public class InAppBillingImplementation
    {
        public IEnumerable<InAppBillingPurchase> Purchases { get; set; } = new InAppBillingPurchase[0];
        public IEnumerable<InAppBillingProduct> Products { get; set; }
        public InAppBillingPurchase PurchaseResult { get; set; }

        public Task<bool> ConnectAsync() => Task.FromResult(true);

        public Task DisconnectAsync() => Task.CompletedTask;

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType) => Task.FromResult(Purchases);

        /// <summary>
        /// Ignores the item type and ids and gives Products as set, null until set, where the
        /// plugin returns only the requested products.
        /// </summary>
        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds) => Task.FromResult(Products);

        /// <summary>
        /// Ignores the product and payload; with no PurchaseResult it throws PaymentInvalid at the
        /// call itself rather than through the returned task.
        /// </summary>
        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload) =>
            PurchaseResult == null ? throw new InAppBillingPurchaseException(PurchaseError.PaymentInvalid) : Task.FromResult(PurchaseResult);
    }
}
