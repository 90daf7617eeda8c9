/// <summary>
/// A purchase the server confirms (pushed message): transaction and pack bought
/// </summary>
public struct TransactionDetails
{
  public string TransactionId;
  public string PackId;
  public string PackName;

  public TransactionDetails(string transactionId, string packId, string packName)
  {
    TransactionId = transactionId;
    PackId = packId;
    PackName = packName;
  }
}
