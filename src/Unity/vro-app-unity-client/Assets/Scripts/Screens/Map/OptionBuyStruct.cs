using System;

// What the option buying popup (OptionBuyer, tag "PopupBuyOption") shows and does
public struct OptionBuyStruct
{
    public bool isOwned;
    public BoatOptionType ot;               // the option
    public Action confirmCallback;          // buy it
    public Action<bool> creditCallback;     // not enough credits: go to the credits shop
    public int price;                       // in credits
    public bool hasFunds;
    public bool isSailRecommendedOffer;     // offer of the recommended sail rather than an option

    public OptionBuyStruct(bool isOwned, BoatOptionType ot, Action confirmCallback, Action<bool> creditCallback, int price, bool hasFunds, bool isSailRecommendedOffer = false)
    {
        this.isOwned = isOwned;
        this.ot = ot;
        this.confirmCallback = confirmCallback;
        this.creditCallback = creditCallback;
        this.price = price;
        this.hasFunds = hasFunds;
        this.isSailRecommendedOffer = isSailRecommendedOffer;
    }
}
