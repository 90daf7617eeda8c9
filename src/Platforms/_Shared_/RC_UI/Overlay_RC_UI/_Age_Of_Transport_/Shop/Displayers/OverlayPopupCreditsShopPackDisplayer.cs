/*
 * Shows one shop offer in the credits popup: credit count, price, an optional bonus or discount
 * badge and an optional countdown. Each setter (both SetData overloads and SetSubData) stores the
 * id, writes the labels, sets the promo badge and expiry, then runs Update and UpdateFullpack at
 * once. Update then ticks the countdown every frame until server time reaches the expiry, when it
 * resets the labels and deactivates the GameObject. UpdateFullpack adapts the description rows to
 * the race in progress.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Component used to display view associated to a credits pack.
/// </summary>
public class OverlayPopupCreditsShopPackDisplayer : MonoBehaviour
{
    [SerializeField]
    private Text m_labelNumCredits = null;

    [SerializeField]
    private Text m_labelPriceTag = null;

    [SerializeField]
    private GameObject m_promoRootGameObject = null;

    [SerializeField]
    private Text m_labelPromo = null;

    [SerializeField]
    private Text m_labelTimelimit = null;

    [SerializeField]
    private Text m_descLabel = null;

    [SerializeField]
    private ButtonScaleOnMouse m_button = null;

    [SerializeField]
    private GameObject m_descLabel1 = null;

    [SerializeField]
    private GameObject m_descLabel2 = null;

    [SerializeField]
    private GameObject m_descLabel3 = null;

    [SerializeField]
    private Text m_descLabel3Text = null;

    /// <summary>
    /// Expiry as an absolute timestamp on the same scale as TimeUtils.UnixTimeStampNowServer; zero
    /// or below means no limit and makes Update return at once.
    /// </summary>
    private long m_limitTS = 0;
    private string m_id;

    public string Id
    {
        get { return this.m_id; }
    }

    public bool IsFullpack { get; private set; }

    public ButtonScaleOnMouse Button { get { return this.m_button; } }

    /// <summary>
    /// Runs each frame and also directly from the setters. Once server time reaches m_limitTS the
    /// displayer is reset and its GameObject deactivated, which stops further frame ticks.
    /// </summary>
    private void Update()
    {
        if (this.m_limitTS <= 0)
        {
            return;
        }

        long tsNow = TimeUtils.UnixTimeStampNowServer;
        if (this.m_limitTS <= tsNow)
        {
            Debug.LogFormat("this.m_limitTS is {0}, tsNow is {1}, removing displayer", this.m_limitTS, tsNow);
            this.Reset();
            this.gameObject.SetActive(false);
        }

        this._UpdateTimeLimitDisplay(tsNow);
    }

    /// <summary>
    /// Puts placeholders back and clears the promo and the expiry. The credit and time-limit labels
    /// are optional and null-checked; the price and promo references are not. Id and IsFullpack are
    /// kept.
    /// </summary>
    public void Reset()
    {
        if (this.m_labelNumCredits != null)
        {
            this.m_labelNumCredits.text = "-";
        }

        this.m_labelPriceTag.text = "-";
        this.m_labelPromo.text = null;
        if (this.m_labelTimelimit != null)
        {
            this.m_labelTimelimit.text = null;
        }

        this.m_promoRootGameObject.SetActive(false);
        this.m_limitTS = 0;
    }

    public void SetData(string id, 
        bool isFullpack, 
        uint amount, 
        float price, 
        string currencySign, 
        bool isCurrencySignPrefixed = false, 
        bool shouldUseComa = false, 
        float addRatio = 0f, 
        long timeLimitS = 0)
    {
        this.m_id = id;
        this.IsFullpack = isFullpack;

        if (this.m_labelNumCredits != null)
        {
            this.m_labelNumCredits.text = VRStringUtils.FloatToString(amount, 0, 1, false, true, false);
        }

        string priceStr = VRStringUtils.FloatToString(price, 2, 1, shouldUseComa);
        // With sign "$" and price text P this gives "$P" when prefixed and "P$" otherwise.
        priceStr = (isCurrencySignPrefixed ? currencySign + priceStr : priceStr + currencySign);

        this.m_labelPriceTag.text = priceStr;

        this._SetPromo(addRatio);

        this.m_limitTS = timeLimitS;

        // Calling Update here hides the displayer immediately if timeLimitS is already past, and
        // fills the countdown without waiting for the next frame.
        this.Update();
        this.UpdateFullpack();
    }
    
    /// <summary>
    /// Subscription variant: no credit count, no promo badge and no time limit, and IsFullpack is
    /// forced to false.
    /// </summary>
    public void SetSubData(string id,
        float pricePerMonth,
        string currencySign,
        bool isCurrencySignPrefixed = false,
        bool shouldUseComa = false)
    {
        this.m_id = id;
        this.IsFullpack = false;

        if (this.m_labelNumCredits != null)
        {
            this.m_labelNumCredits.text = null;
        }

        string priceStr = VRStringUtils.FloatToString(pricePerMonth, 2, 1, shouldUseComa);
        Localizator localizator = Game.Instance != null ? Game.Instance.Localizator : null;
        string format = localizator != null ? localizator.GetLoc("vro.app.store.PricePerMonthFormat", "{0}{1}/month") : "{0}{1}/month";
        // The arguments are swapped rather than the format. With the fallback "{0}{1}/month", sign
        // S and price P give "SP/month" when prefixed and "PS/month" otherwise.
        priceStr = (isCurrencySignPrefixed ? string.Format(format, currencySign, priceStr) : string.Format(format, priceStr, currencySign));

        this.m_labelPriceTag.text = priceStr;

        this._SetPromo(0f);

        this.m_limitTS = 0;

        this.Update();
        this.UpdateFullpack();
    }

    /// <summary>
    /// Overload for a price string already localized elsewhere; it is shown as given, with no
    /// currency handling.
    /// </summary>
    public void SetData(string id, 
        bool isFullpack, 
        uint amount, 
        string localizedPrice, 
        float addRatio = 0f, 
        long timeLimitS = 0)
    {
        this.m_id = id;
        this.IsFullpack = isFullpack;

        if (this.m_labelNumCredits != null)
        {
            this.m_labelNumCredits.text = VRStringUtils.FloatToString(amount, 0, 1, false, true, false);
        }

        this.m_labelPriceTag.text = localizedPrice;
        this._SetPromo(addRatio);

        this.m_limitTS = timeLimitS;

        this.Update();
        this.UpdateFullpack();
    }

    /// <summary>
    /// Acts only when a description row is assigned and the FSM's current state is StateInGame.
    /// Rows 1 and 2 are shown, and row 3 only when the race offers unlimited cards. Record races
    /// hide the time-limit label's parent. Row 3's text comes from the record, multi-leg boat or
    /// plain race key, checked in that order.
    /// </summary>
    private void UpdateFullpack() {
        if (this.m_descLabel1 == null && this.m_descLabel2 == null && this.m_descLabel3 == null) {
            return;
        }

        if (Game.Instance == null || Game.Instance.FSM == null) {
            return;
        }

        StateInGame state = Game.Instance.FSM.CurrState as StateInGame;
        if (state != null) {
            this.m_descLabel1.SetActive(true);
            this.m_descLabel2.SetActive(true);
            this.m_descLabel3.SetActive(Game.Instance.FSM.CurrState.RaceInfos.unlimitedCards);
            if (state.RaceInfos.raceType == RaceType.@record) {
                this.m_labelTimelimit.transform.parent.gameObject.SetActive(false);
            } else {
                this.m_labelTimelimit.transform.parent.gameObject.SetActive(true);
            }

            if (state.RaceInfos.raceType == RaceType.@record) {
                this.m_descLabel3Text.text = Game.Instance.Localizator.GetLoc("vro.app.store.UnlimitedCardRecord", string.Empty);
            } else if (state.EnterRaceData.CurrentBoatState != null && state.EnterRaceData.CurrentBoatState.boatState != null && state.EnterRaceData.CurrentBoatState.boatState.isMultiLeg) {
                this.m_descLabel3Text.text = Game.Instance.Localizator.GetLoc("vro.app.store.UnlimitedCardLegs", string.Empty);
            } else {
                this.m_descLabel3Text.text = Game.Instance.Localizator.GetLoc("vro.app.store.UnlimitedCardRace", string.Empty);
            }
        }
    }

    private void _SetPromo(float addRatio)
    {
        // A positive ratio shows a bonus, a negative one a discount, and zero hides the badge: 0.5
        // gives "+50%", -0.25 gives "-25%". The int cast truncates, so 0.125 gives "+12%".
        if (addRatio > 0f)
        {
            this.m_promoRootGameObject.SetActive(true);
            this.m_labelPromo.text = new StringBuilder("+")
                                            .Append((int)(addRatio * 100f))
                                            .Append("%").ToString();
            return;
        }

        if (addRatio < 0f)
        {
            this.m_promoRootGameObject.SetActive(true);
            this.m_labelPromo.text = new StringBuilder("-")
                                            .Append((int)(addRatio * -100f))
                                            .Append("%").ToString();
            return;
        }

        this.m_promoRootGameObject.SetActive(false);
        this.m_labelPromo.text = null;
    }

    private void _UpdateTimeLimitDisplay(long tsNow)
    {
        if (this.m_labelTimelimit == null)
        {
            return;
        }

        Game game = Game.Instance;
        Localizator localizator = game != null ? game.Localizator : null;
        if (localizator == null)
        {
            return;
        }

        // Remaining time is expiry minus now, so expiry 1000 and now 400 pass 600. Nothing is
        // written when no Localizator is available.
        this.m_labelTimelimit.text = VRStringUtils.FormatDurationNoSeconds(this.m_limitTS - tsNow, localizator, false);
    }
}
