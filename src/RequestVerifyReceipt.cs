/*
 * Sends a store receipt for checking through the GameSparks buy-goods requests, choosing Google
 * Play or iOS by which receipt strings are non-empty. The constructor does all the work: it sends
 * the request itself and hands the response to _OnRequestCallback. Invalid input goes to _OnError,
 * which logs and calls the stored callback with null before the constructor returns.
 */
using System;
using GameSparks.Core;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;

namespace Services.GameSparks {
    public class RequestVerifyReceipt : RequestBase<ResponseVerifyReceipt> {
        public RequestVerifyReceipt(Action<ResponseVerifyReceipt> callback, string android_signature, string android_signedData, string ios_receipt, string shortCode, ReceiptAdditionalDataAndroid additionalDataAndroid, ReceiptAdditionalDataIOS additionalDataIOS, int raceId = 0, int legNum = 0, Action<ResponseVerifyReceipt> RCErrorHandler = null, Action<ResponseVerifyReceipt> GSErrorHandler = null) {

            // Stored first so that _OnError can report failures from later in this constructor.
            m_callback = callback;

			// Android data counts as present only when both the signed data and the signature are
			// non-empty; one of them alone is treated as no Android data.
			bool hasIOSData = ((null != ios_receipt) && (ios_receipt.Length > 0));
			bool hasADNData =	((null != android_signedData) && (android_signedData.Length > 0) &&
							 	(null != android_signature) && (android_signature.Length > 0));

			if (hasIOSData && hasADNData) {
				_OnError("both iOS and Android data are passed, which is wrong");
				return;
			}

			GSRequestData scriptData = new GSRequestData();
			// Race and leg travel in the script data only for a positive raceId and a non-negative
			// legNum: raceId 3 with legNum 0 adds both, while raceId 0 adds neither.
			if ((raceId > 0) && (legNum >= 0)) {
				scriptData.AddNumber ("raceId", raceId);
				scriptData.AddNumber ("legNum", legNum);
			}

			scriptData.AddString ("code", shortCode);

			if (hasADNData) {
				if (null != additionalDataAndroid) {
					scriptData.AddObject ("androidData", additionalDataAndroid.ToGSData ());
				}
				new GooglePlayBuyGoodsRequest ()
							.SetSignature (android_signature)
							.SetSignedData (android_signedData)
							.SetScriptData (scriptData)
							.Send (_OnRequestCallback);
				return;
			}
			if (hasIOSData) {
				if (null != additionalDataIOS) {
					scriptData.AddObject ("iOSData", additionalDataIOS.ToGSData ());
				}
				bool isSandbox = false;
				new IOSBuyGoodsRequest ()
							.SetReceipt (ios_receipt)
							.SetSandbox (isSandbox)
							.SetScriptData (scriptData)
							.Send (_OnRequestCallback);
				return;
			}

			_OnError("no proper iOS nor Android data passed");
        }

        public static RequestVerifyReceipt Call(Action<ResponseVerifyReceipt> callback, string android_signature, string android_signedData, string ios_receipt, string shortCode, ReceiptAdditionalDataAndroid additionalDataAndroid, ReceiptAdditionalDataIOS additionalDataIOS, int raceId = 0, int legNum = 0, Action<ResponseVerifyReceipt> RCErrorHandler = null, Action<ResponseVerifyReceipt> GSErrorHandler = null) {
            return new RequestVerifyReceipt(callback, android_signature, android_signedData, ios_receipt, shortCode, additionalDataAndroid, additionalDataIOS, raceId, legNum, RCErrorHandler, GSErrorHandler);
        }

		void _OnError(string msg) {
			if ((null != msg) && (msg.Length > 0)) {
				UnityEngine.Debug.LogErrorFormat("[RequestVerifyReceipt] <color=#ff0000ff>{0}</color>", msg);
			}

			if (null != m_callback) {
				m_callback (null);
			}
		}
    }
}
