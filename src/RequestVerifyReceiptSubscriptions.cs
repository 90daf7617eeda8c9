/*
 * Builds a Shop_ValidateIOSSubscription request that sends every receipt field as an attribute
 * regardless of platform. It does not check which fields are filled.
 */
using System;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

namespace Services.GameSparks {
    public class RequestVerifyReceiptSubscriptions : RequestBase<ResponseVerifyReceiptSubscriptions> {
        public RequestVerifyReceiptSubscriptions(Action<ResponseVerifyReceiptSubscriptions> callback, Action<ResponseVerifyReceiptSubscriptions> RCErrorHandler = null, Action<ResponseVerifyReceiptSubscriptions> GSErrorHandler = null, params GameSparksAttribute[] attributes)
    	 	:base("Shop_ValidateIOSSubscription", callback, 0.0f, RCErrorHandler, GSErrorHandler, attributes) {
        }

        /// <summary>
        /// Unlike the buy-goods path, this returns a request even when both platform receipts or
        /// neither are given, and passes them on as they are.
        /// </summary>
        public static RequestVerifyReceiptSubscriptions Call(Action<ResponseVerifyReceiptSubscriptions> callback, string android_signature, string android_signedData, string ios_receipt, string shortCode, string source, ReceiptAdditionalDataAndroid additionalDataAndroid, ReceiptAdditionalDataIOS additionalDataIOS, Action<ResponseVerifyReceiptSubscriptions> RCErrorHandler = null, Action<ResponseVerifyReceiptSubscriptions> GSErrorHandler = null) {

			bool isSandbox = false;

            // Absent additional data becomes a null attribute rather than being left out.
            // Additional data that is present goes as its ToJson text, and sandbox is always sent
            // as false.
            return new RequestVerifyReceiptSubscriptions(callback, RCErrorHandler, GSErrorHandler,
				new GameSparksAttribute("source", source),
                new GameSparksAttribute("shortCode", shortCode),
				new GameSparksAttribute("androidData", additionalDataAndroid != null ? additionalDataAndroid.ToJson():null),
				new GameSparksAttribute("iosData", additionalDataIOS != null ? additionalDataIOS.ToJson():null),
				new GameSparksAttribute("signature", android_signature),
				new GameSparksAttribute("signedData", android_signedData),
				new GameSparksAttribute("receipt", ios_receipt),
				new GameSparksAttribute("sandbox", isSandbox)
            );
        }
    }
}
