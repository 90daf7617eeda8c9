/*
 * Shows one subscription offer as a price label and a duration label built from a month count. The
 * three setters differ only in how the price text is made: a numeric price with a currency sign, a
 * ready-made localized string, or a per-month price through a localized format. All three share
 * _GetLocalizedDuration for the duration.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class SubscriptionShopDisplayer : MonoBehaviour
{
    [SerializeField]
    private ButtonScaleOnMouse m_button = null;

    [SerializeField]
    private Text m_labelDuration = null;

    [SerializeField]
    private Text m_labelPrice = null;

    private string m_id;

    public string Id
    {
        get { return this.m_id; }
    }

    public ButtonScaleOnMouse Button { get { return this.m_button; } }

    public void SetData(string id,
        int durationInMonths,
        float price,
        string currencySign,
        bool isCurrencySignPrefixed = false,
        bool shouldUseComa = false)
    {
        this.m_id = id;

        string priceStr = VRStringUtils.FloatToString(price, 2, 1, shouldUseComa);
        // With sign "$" and price text P this gives "$P" when prefixed and "P$" otherwise.
        priceStr = (isCurrencySignPrefixed ? currencySign + priceStr : priceStr + currencySign);

        this.m_labelPrice.text = priceStr;

        this.m_labelDuration.text = _GetLocalizedDuration(durationInMonths);
    }

    public void SetData(string id,
        int durationInMonths,
        string localizedPrice)
    {
        this.m_id = id;

        this.m_labelPrice.text = localizedPrice;

        this.m_labelDuration.text = _GetLocalizedDuration(durationInMonths);
    }

    public void SetDataPerMonth(string id,
        int durationInMonths,
        float pricePerMonth,
        string currencySign,
        bool isCurrencySignPrefixed = false,
        bool shouldUseComa = false)
    {
        this.m_id = id;

        string priceStr = VRStringUtils.FloatToString(pricePerMonth, 2, 1, shouldUseComa);
        Localizator localizator = Game.Instance != null ? Game.Instance.Localizator : null;
        string format = localizator != null ? localizator.GetLoc("vro.app.store.PricePerMonthFormat", "{0}{1}/month") : "{0}{1}/month";
        // The arguments are swapped, not the format, so the fallback "{0}{1}/month" yields
        // sign-then-price when prefixed and price-then-sign otherwise.
        priceStr = (isCurrencySignPrefixed ? string.Format(format, currencySign, priceStr) : string.Format(format, priceStr, currencySign));

        this.m_labelPrice.text = priceStr;

        this.m_labelDuration.text = _GetLocalizedDuration(durationInMonths);
    }

    /// <summary>
    /// Sets placeholders only; m_id is left unchanged, so Id still reports the last offer.
    /// </summary>
    public void Reset()
    {
        this.m_labelPrice.text = "-";
        this.m_labelDuration.text = "-";
    }

    /// <summary>
    /// Splits the month count into whole years and leftover months, then picks one of six keys by
    /// whether each part is zero, one or more. The same English literal is GetLoc's second argument
    /// and the text used when there is no Localizator. With the fallbacks, 14 gives "1 year &amp; 2
    /// months", 26 gives "2 years &amp; 2 months" and 12 gives "1 year".
    /// </summary>
    private string _GetLocalizedDuration(int durationInMonths)
    {
        Localizator localizator = (Game.Instance != null ? Game.Instance.Localizator : null);

        int numYears = durationInMonths / 12;
        int numMonths = durationInMonths - (numYears * 12);

        StringBuilder result = new StringBuilder();

        if (numYears > 0)
        {
            if (numMonths > 0)
            {
                if (numYears == 1)
                {
                    if (numMonths == 1)
                    {
                        result.Append(localizator != null ? localizator.GetLoc("vro.app.store.SubscriptionDurationOneYearOneMonth", "1 year & 1 month") : "1 year & 1 month");
                        return result.ToString();
                    }

                    result.AppendFormat(localizator != null ? localizator.GetLoc("vro.app.store.SubscriptionDurationOneYearManyMonths", "1 year & {0} months") : "1 year & {0} months", numMonths);
                    return result.ToString();
                }

                result.AppendFormat(localizator != null ? localizator.GetLoc("vro.app.store.SubscriptionDurationManyYearsManyMonths", "{0} years & {1} months") : "{0} years & {1} months", numYears, numMonths);
                return result.ToString();
            }

            if (numYears == 1)
            {
                result.Append(localizator != null ? localizator.GetLoc("vro.app.store.SubscriptionDurationOneYear", "1 year") : "1 year");
                return result.ToString();
            }

            result.AppendFormat(localizator != null ? localizator.GetLoc("vro.app.store.SubscriptionDurationManyYears", "{0} years") : "{0} years", numYears);
            return result.ToString();
        }

        if (numMonths > 0)
        {
            if (numMonths == 1)
            {
                result.Append(localizator != null ? localizator.GetLoc("vro.app.store.SubscriptionDurationOneMonth", "1 month") : "1 month");
                return result.ToString();
            }

            result.AppendFormat(localizator != null ? localizator.GetLoc("vro.app.store.SubscriptionDurationManyMonths", "{0} months") : "{0} months", numMonths);
            return result.ToString();
        }

        // Zero and negative counts end here: -13 splits into -1 years and -1 months, neither
        // positive, so the result is "-".
        return "-";
    }
}
