/*
 * Renews a store subscription through the "Shop_RenewSubscription" event. It carries both Android
 * and iOS receipt fields along with a source, the original purchase time and a short code.
 */
using System;
using GameSparks.Core;
using GameSparks.Api.Requests;

namespace Services.GameSparks
{
	public class RequestRenewSubscription : RequestBase<ResponseRenewSubscription>
    {
	    public RequestRenewSubscription(Action<ResponseRenewSubscription> callback, 
										Action<ResponseRenewSubscription> RCErrorHandler = null,
										Action<ResponseRenewSubscription> GSErrorHandler = null,
										params GameSparksAttribute[] attributes)
		    : base("Shop_RenewSubscription", callback, 0, RCErrorHandler, GSErrorHandler, attributes)
		{
		}

        public static RequestRenewSubscription Call(Action<ResponseRenewSubscription> callback, 
													string source, long originalPurchaseTSMS,
													string androidSignedData, string androidSignature,
													string iosReceipt,
												    string shortCode, 
													Action<ResponseRenewSubscription> RCErrorHandler = null, Action<ResponseRenewSubscription> GSErrorHandler = null)
        {
            // All six attributes are sent whatever the source, so the fields for the other store
            // travel as whatever the caller passes. originalPurchaseTSMS goes out as the long
            // purchase_ts, androidSignedData as signedData, androidSignature as signature and
            // iosReceipt as receipt.
            return new RequestRenewSubscription(callback, RCErrorHandler, GSErrorHandler,
												new GameSparksAttribute("source", source), new GameSparksAttribute("purchase_ts", originalPurchaseTSMS),
												new GameSparksAttribute("signedData", androidSignedData), new GameSparksAttribute("signature", androidSignature),
												new GameSparksAttribute("receipt", iosReceipt),
												new GameSparksAttribute("shortCode", shortCode));
        }
    }
}
