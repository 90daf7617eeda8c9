// Google Play purchase data: the "json" of a receipt's payload (JsonUtility field names)
[System.Serializable]
public struct ReceiptHelperAndroidPayloadPurchaseData
{
    public bool autoRenewing;
    public string orderId;
    public string packageName;
    public string productId;
    public long purchaseTime;       // ms
    public int purchaseState;
    public string developerPayload;
    public string purchaseToken;
}
