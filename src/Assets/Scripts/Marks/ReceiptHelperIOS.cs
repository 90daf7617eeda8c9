/*
 * Holds a store name, transaction id and payload as one serializable value, and ToString prints
 * them as a labelled multi-line text block.
 */
using System;
using GameSparks.Core;

[Serializable]
public struct ReceiptHelperIOS
{
    #region Vars

    public string Store;
    public string TransactionID;
    public string Payload;

    #endregion

    #region Methods

    public override string ToString()
    {
        string toRet = "[RECEIPT]\n|_ Store : " + this.Store + "\n|_ Transaction ID : " + this.TransactionID;
        toRet += "\n|_ Payload : " + this.Payload;
        return toRet;
    }


    #endregion
}
