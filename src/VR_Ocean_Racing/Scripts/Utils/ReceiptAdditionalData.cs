/*
 * Converts store receipt details into flat serializable records for Android and iOS purchases.
 * Each record can be turned into a hand-built JSON-like string or a GameSparks GSData request
 * object with matching keys. Android data comes from a parsed purchase payload through
 * FromPayload. iOS data is built one receipt at a time with
 * ReceiptAdditionalDataIOSSingle.FromReceipt and grouped by ReceiptAdditionalDataIOS.FromReceipts.
 * The grouped iOS object serializes by delegating to each single receipt, and ToString on all
 * three types returns the ToJson text.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Text;

using GameSparks.Core;

using UnityEngine.Purchasing.Security;
#endregion
/// RECEIPT ANDROID ///

[Serializable]
public class ReceiptAdditionalDataAndroid
{
    public string ProductID;
    public string TransactionID;
    public string OrderID;
    public string PurchaseToken;
    public long PurchaseTSMS;
    public int PurchaseState;
    public bool IsAutoRenewing;

    #region Methods

    /// <summary>
    /// Returns null when no transaction id is given; otherwise it copies the payload's fields and
    /// keeps the given id apart from the order id.
    /// </summary>
    public static ReceiptAdditionalDataAndroid FromPayload(string transactionID, ReceiptHelperAndroidPayloadPurchaseData payloadPurchaseObject)
    {
        if (string.IsNullOrEmpty(transactionID))
        {
            return null;
        }
        return new ReceiptAdditionalDataAndroid()
        {
            ProductID = payloadPurchaseObject.productId,
            TransactionID = transactionID,
            OrderID = payloadPurchaseObject.orderId,
            PurchaseToken = payloadPurchaseObject.purchaseToken,
            PurchaseTSMS = payloadPurchaseObject.purchaseTime,
            PurchaseState = payloadPurchaseObject.purchaseState,
            IsAutoRenewing = payloadPurchaseObject.autoRenewing
        };
    }

    /// <summary>
    /// With no separate id, the order id fills both TransactionID and OrderID.
    /// </summary>
    public static ReceiptAdditionalDataAndroid FromPayload(ReceiptHelperAndroidPayloadPurchaseData payloadPurchaseObject)
    {
        return new ReceiptAdditionalDataAndroid()
        {
            ProductID = payloadPurchaseObject.productId,
            TransactionID = payloadPurchaseObject.orderId,
            OrderID = payloadPurchaseObject.orderId,
            PurchaseToken = payloadPurchaseObject.purchaseToken,
            PurchaseTSMS = payloadPurchaseObject.purchaseTime,
            PurchaseState = payloadPurchaseObject.purchaseState,
            IsAutoRenewing = payloadPurchaseObject.autoRenewing
        };
    }

    #region Json

    /// <summary>
    /// Each value is written as it is, with no quotes or escaping added, and the boolean is
    /// lowercased to true or false; the keys match those of ToGSData.
    /// </summary>
    public string ToJson()
    {
        StringBuilder jsonToBuild = new StringBuilder("{");

        jsonToBuild.AppendFormat("\"productID\":{0}", this.ProductID);
        jsonToBuild.AppendFormat(",\"transactionID\":{0}", this.TransactionID);
        jsonToBuild.AppendFormat(",\"orderID\":{0}", this.OrderID);
        jsonToBuild.AppendFormat(",\"purchaseToken\":{0}", this.PurchaseToken);
        jsonToBuild.AppendFormat(",\"purchaseTS\":{0}", this.PurchaseTSMS);
        jsonToBuild.AppendFormat(",\"purchaseState\":{0}", this.PurchaseState);
        jsonToBuild.AppendFormat(",\"isAutoRenewing\":{0}", this.IsAutoRenewing.ToString().ToLower());

        return jsonToBuild.Append("}").ToString();
    }

    /// <summary>
    /// Ids go in with AddString, and the timestamp, state and flag go in with typed adds, under the
    /// same keys as ToJson; purchaseTS carries PurchaseTSMS.
    /// </summary>
    public GSData ToGSData()
    {
        GSRequestData requestData = new GSRequestData();

        requestData.AddString("productID", this.ProductID);
        requestData.AddString("transactionID", this.TransactionID);
        requestData.AddString("orderID", this.OrderID);
        requestData.AddString("purchaseToken", this.PurchaseToken);
        requestData.AddNumber("purchaseTS", this.PurchaseTSMS);
        requestData.AddNumber("purchaseState", this.PurchaseState);
        requestData.AddBoolean("isAutoRenewing", this.IsAutoRenewing);

        return requestData;
    }

    public override string ToString()
    {
        return this.ToJson();
    }

    #endregion

    #endregion
}


/// RECEIPT IOS ///

[Serializable]
public class ReceiptAdditionalDataIOS
{
    /// <summary>
    /// One entry per receipt; both serializers treat a null array as an empty list.
    /// </summary>
    public ReceiptAdditionalDataIOSSingle[] Receipts;

    #region Methods

    /// <summary>
    /// Null or empty input gives null rather than an object with no receipts; otherwise the list is
    /// copied into a new array.
    /// </summary>
    public static ReceiptAdditionalDataIOS FromReceipts(List<ReceiptAdditionalDataIOSSingle> receiptsList)
    {
        if (receiptsList == null || receiptsList.Count == 0)
        {
            return null;
        }
        return new ReceiptAdditionalDataIOS()
        {
            Receipts = receiptsList.ToArray()
        };
    }

    #region Json

    public string ToJson()
    {
        StringBuilder jsonToBuild = new StringBuilder("{");

        jsonToBuild.Append("\"receipts\":[");
        // A null array counts as length zero, which gives {"receipts":[]}.
        int nLength = this.Receipts != null ? this.Receipts.Length : 0;
        bool bIsFirst = true;
        for (int i = 0; i < nLength; i++)
        {
            ReceiptAdditionalDataIOSSingle current = this.Receipts[i];
            // Null entries are skipped and do not take the first position, so commas only separate
            // written entries: [r1, null, r2] gives r1's JSON, a comma, then r2's JSON.
            if (current == null)
            {
                continue;
            }
            if (bIsFirst)
            {
                jsonToBuild.Append(current.ToJson());
                bIsFirst = false;
            }
            else
            {
                jsonToBuild.AppendFormat(",{0}", current.ToJson());
            }
        }

        return jsonToBuild.Append("]}").ToString();
    }

    public GSData ToGSData()
    {
        // Collects the GSData of each non-null receipt and stores the list under receipts; a null
        // array gives an empty list.
        List<GSData> receiptsToConvert = new List<GSData>();
        {
            int length = this.Receipts != null ? this.Receipts.Length : 0;
            for (int i = 0; i < length; ++i)
            {
                ReceiptAdditionalDataIOSSingle resp = this.Receipts[i];
                if (resp == null)
                {
                    continue;
                }
                receiptsToConvert.Add(resp.ToGSData());
            }
        }

        GSRequestData requestData = new GSRequestData();
        requestData.AddObjectList("receipts", receiptsToConvert);

        return requestData;
    }

    public override string ToString()
    {
        return this.ToJson();
    }

    #endregion

    #endregion
}

/// <summary>
/// One receipt entry with its product and transaction ids, trial flags and times.
/// </summary>
[Serializable]
public class ReceiptAdditionalDataIOSSingle
{
    public string ProductID;
    public string OrigTransactionID;
    public string TransactionID;
    /// <summary>
    /// The trial and introductory-price flags stay the ints the receipt supplies and are written as
    /// numbers.
    /// </summary>
    public int IsFreeTrial;
    public int IsIntroductoryPricePeriod;
    public long PurchaseTSMS;
    public long OrigPurchaseTSMS;
    public long SubscriptionExpirationTSMS;
    public long CancellationTSMS;

    #region Methods

    /// <summary>
    /// Reads members of receiptIn directly, so it must be non-null; each DateTime is turned into
    /// Unix milliseconds by TimeUtils.DateTimeToTimeUnixMS.
    /// </summary>
    public static ReceiptAdditionalDataIOSSingle FromReceipt(AppleInAppPurchaseReceipt receiptIn)
    {
        return new ReceiptAdditionalDataIOSSingle()
        {
            ProductID = receiptIn.productID,
            OrigTransactionID = receiptIn.originalTransactionIdentifier,
            TransactionID = receiptIn.transactionID,
            IsFreeTrial = receiptIn.isFreeTrial,
            IsIntroductoryPricePeriod = receiptIn.isIntroductoryPricePeriod,
            PurchaseTSMS = TimeUtils.DateTimeToTimeUnixMS(receiptIn.purchaseDate),
            OrigPurchaseTSMS = TimeUtils.DateTimeToTimeUnixMS(receiptIn.originalPurchaseDate),
            SubscriptionExpirationTSMS = TimeUtils.DateTimeToTimeUnixMS(receiptIn.subscriptionExpirationDate),
            CancellationTSMS = TimeUtils.DateTimeToTimeUnixMS(receiptIn.cancellationDate)
        };
    }

    #region Json

    /// <summary>
    /// Uses the same unquoted formatting as the Android ToJson; the TSMS fields are written under
    /// keys ending in TS.
    /// </summary>
    public string ToJson()
    {
        StringBuilder jsonToBuild = new StringBuilder("{");

        jsonToBuild.AppendFormat("\"productID\":{0}", this.ProductID);
        jsonToBuild.AppendFormat(",\"origTransactionID\":{0}", this.OrigTransactionID);
        jsonToBuild.AppendFormat(",\"transactionID\":{0}", this.TransactionID);
        jsonToBuild.AppendFormat(",\"isFreeTrial\":{0}", this.IsFreeTrial);
        jsonToBuild.AppendFormat(",\"isIntroductoryPricePeriod\":{0}", this.IsIntroductoryPricePeriod);
        jsonToBuild.AppendFormat(",\"purchaseTS\":{0}", this.PurchaseTSMS);
        jsonToBuild.AppendFormat(",\"origPurchaseTS\":{0}", this.OrigPurchaseTSMS);
        jsonToBuild.AppendFormat(",\"subscriptionExpirationTS\":{0}", this.SubscriptionExpirationTSMS);
        jsonToBuild.AppendFormat(",\"cancellationTS\":{0}", this.CancellationTSMS);

        return jsonToBuild.Append("}").ToString();
    }

    /// <summary>
    /// Mirrors ToJson's keys, with ids as strings and flags and times as numbers.
    /// </summary>
    public GSData ToGSData()
    {
        GSRequestData requestData = new GSRequestData();

        requestData.AddString("productID", this.ProductID);
        requestData.AddString("origTransactionID", this.OrigTransactionID);
        requestData.AddString("transactionID", this.TransactionID);
        requestData.AddNumber("isFreeTrial", this.IsFreeTrial);
        requestData.AddNumber("isIntroductoryPricePeriod", this.IsIntroductoryPricePeriod);
        requestData.AddNumber("purchaseTS", this.PurchaseTSMS);
        requestData.AddNumber("origPurchaseTS", this.OrigPurchaseTSMS);
        requestData.AddNumber("subscriptionExpirationTS", this.SubscriptionExpirationTSMS);
        requestData.AddNumber("cancellationTS", this.CancellationTSMS);

        return requestData;
    }

    public override string ToString()
    {
        return this.ToJson();
    }

    #endregion
    #endregion
}
