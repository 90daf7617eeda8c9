// A purchase done on the server side, as its push message tells it
public struct TransactionDetails
{
    public readonly string TransactionId;
    public readonly string PackId;
    public readonly string PackName;

    public TransactionDetails(string transactionId, string packId, string packName)
    {
        TransactionId = transactionId;
        PackId = packId;
        PackName = packName;
    }

    public override string ToString()
    {
        return string.Format("{{ transactionId : {0}, packId : {1}, packName : {2} }}", TransactionId, PackId, PackName);
    }
}
