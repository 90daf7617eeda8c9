/*
 * Describes a purchasable pack read from a dictionary, with derived views of its time limit and
 * subscription status. FromJsonDict fills the fields in place and sets IsValid only after
 * productId and price have been read. ToString prints a summary that leaves out fields still
 * holding their "absent" markers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Services.GameSparks;

// Pack structure
[Serializable]
public class Pack
{
    public string code = null;
    public int tiers = 0;
    public float price = 0.0f;
    public long timeLimit = 0;
    /// <summary>
    /// -1 marks that no credit count was given; ToString prints credits only when the count is
    /// above zero.
    /// </summary>
    public int nbCredits = -1;
    public bool IsValid = false;
    public bool IsFullPack = false;
    /// <summary>
    /// NaN marks a missing discount, so checks must use float.IsNaN rather than equality.
    /// </summary>
    public float discount = float.NaN;
    private const string DefaultCurrency = "EUR";
    public string currency = DefaultCurrency;
    public string duration = null;
    public int durationInMonths = 0;

    public string ProductID = null;

    /// <summary>
    /// timeLimit is in milliseconds, as ToString labels it, so integer division gives whole
    /// seconds: 1500999 becomes 1500.
    /// </summary>
    public long LimitTS
    {
        get { return timeLimit / 1000; }
    }

    public bool IsSubscription
    {
        get
        {
            // IndexOf == 0 means the lowercased code starts with "subscription".
            // "Subscription_12M" with 12 months is true, "premium_subscription" is false, and any
            // pack with zero months is false.
            return durationInMonths > 0 && !string.IsNullOrEmpty(code) && code.ToLower().IndexOf("subscription") == 0;
        }
    }

    public bool FromJsonDict(Dictionary<string, object> dictRoot)
    {
        if (dictRoot == null)
            return false;
        object tmp = null;

        // Code
        if (!dictRoot.TryGetValue("code", out tmp) || tmp == null || (code = tmp.ToString()).Length == 0)
            code = null;

        // ProductID
        if (!dictRoot.TryGetValue("productId", out tmp) || tmp == null || (ProductID = tmp.ToString()).Length == 0)
        {
            // productId is required, and without it the method logs an error and returns false
            // with IsValid unchanged, though code has already been written.
            ProductID = null;
            Debug.LogError("[Pack][FromJsonDict] Could not find product id");
            return false;
        }

        // Price
        if (!dictRoot.TryGetValue("price", out tmp) || tmp == null || !float.TryParse(tmp.ToString(), out price))
            return false;

        // tier
        if (!dictRoot.TryGetValue("tiers", out tmp) || tmp == null || !int.TryParse(tmp.ToString(), out tiers))
            tiers = 0;

        // nbCredits
        if (!dictRoot.TryGetValue("nbCredits", out tmp) || tmp == null || !int.TryParse(tmp.ToString(), out nbCredits))
            nbCredits = -1;

        // discount
        if (!dictRoot.TryGetValue("discount", out tmp) || tmp == null || !float.TryParse(tmp.ToString(), out discount))
            discount = float.NaN;

        // timeLimit
        if (!dictRoot.TryGetValue("timeLimit", out tmp) || tmp == null || !long.TryParse(tmp.ToString(), out timeLimit))
            timeLimit = 0;

        // duration
        if (!dictRoot.TryGetValue("duration", out tmp) || tmp == null || (duration = tmp.ToString()).Length == 0)
            duration = null;

        // durationInMonths
        if (!dictRoot.TryGetValue("durationInMonths", out tmp) || tmp == null || !int.TryParse(tmp.ToString(), out durationInMonths))
            durationInMonths = 0;
            
        // Reached only when productId and price both parsed; the optional fields above have fallen
        // back to tiers 0, nbCredits -1, discount NaN, timeLimit 0, duration null and months 0.
        IsValid = true;
        tmp = null;
        return true;
    }

    public override string ToString()
    {
        StringBuilder builder = new StringBuilder("{")
            .AppendFormat("productId : {0}, code : {1}, price : {2}, tiers : {3}", ProductID, code, price, tiers);
        if (timeLimit > 0) builder.AppendFormat(", time limit (ms) : {0}", timeLimit);
        if (!float.IsNaN(discount)) builder.AppendFormat(", discount : {0}", discount);
        if (duration != null) builder.AppendFormat(", duration (string) :  {0}", duration);
        if (durationInMonths > 0) builder.AppendFormat(", duration (in months) : {0}", durationInMonths);
        if (nbCredits > 0) builder.AppendFormat(", num credits : {0}", nbCredits);
        builder.AppendFormat(", is subscription ? : {0}", IsSubscription);
        return builder.Append("}").ToString();
    }
}
