/// <summary>
/// Kind of product bought in the shop
/// </summary>
public enum PurchaseProductType
{
  Unknown,
  CreditsPack,
  Fullpack,
  Subscription,
  SubscriptionUpgrade,

  // Names the server's purchase messages use
  PACK = CreditsPack,
  FULL_PACK = Fullpack
}
