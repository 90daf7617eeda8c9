// Stand-in for UnityEngine.Purchasing.Security.AppleInAppPurchaseReceipt (Unity IAP cannot run
// here): the fields of one App Store in-app purchase, as the game reads them.
using System;

namespace UnityEngine.Purchasing.Security
{
    public class AppleInAppPurchaseReceipt
    {
        public string productID { get; internal set; }
        public string transactionID { get; internal set; }
        public string originalTransactionIdentifier { get; internal set; }
        public int isFreeTrial { get; internal set; }
        public int isIntroductoryPricePeriod { get; internal set; }
        public DateTime purchaseDate { get; internal set; }
        public DateTime originalPurchaseDate { get; internal set; }
        public DateTime subscriptionExpirationDate { get; internal set; }
        public DateTime cancellationDate { get; internal set; }
    }
}
