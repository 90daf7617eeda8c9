// How a purchase ended. Declared by gravity: from ServerValidationFailed on, the purchase failed
public enum PurchaseProcessResult
{
    Success,
    Cancel,                     // the player cancelled
    ServerValidationFailed,     // paid in the store, receipt refused or not checked by the server
    Failure,
    StoreFailure                // the store did not take the payment
}
