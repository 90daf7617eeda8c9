using Host;
using UnityEngine.Purchasing;
using Xunit;

namespace GameTests
{
    /// <summary>SHOP and ACCOUNT: the credits shop and purchases, the account and settings popups, from the host's boot.</summary>
    public class ShopAccountTests
    {
        const string Shop = "Popups/CreditsShop";
        const string Tiles = Shop + "/m_overlayPopupManager/";

        /// <summary>A new process: the game's answers kept for an hour start empty (Boot does not clear them yet).</summary>
        static void ForgetCachedAnswers()
        {
            ((System.Collections.IDictionary)typeof(Services.GameSparks.RequestBase<Services.GameSparks.ResponseGetPacks>)
                .GetField("CachedResponses", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
        }

        /// <summary>A player's pace: the popups stack by the wall clock's second, which the host's simulated waits do not move.</summary>
        static void Later() { System.Threading.Thread.Sleep(1100); }

        static Play InTheShop()
        {
            ForgetCachedAnswers();
            var play = new Play();
            play.Login();
            play.Do("click Popups/ShopMenu/BtnCredits", "wait 3");
            return play;
        }

        [Fact]
        public void CreditsShopShowsTheBalanceThePacksAndTheSubscriptions()
        {
            var play = InTheShop();
            Assert.Equal("250", Play.Shown(Shop + "/m_creditsAmountPermanent/m_label"));
            Assert.Equal("500", Play.Shown(Tiles + "m_creditsPanel/Pack1/m_labelNumCredits"));
            Assert.Equal("+50%", Play.Shown(Tiles + "m_creditsPanel/Pack3/m_labelPromo"));
            Assert.Null(Play.Shown(Tiles + "m_creditsPanel/Pack4")); // the fullpack is not sold in the lobby's shop

            play.Do("click " + Shop + "/m_subscriptionToggle", "wait 2");
            Assert.Null(Play.Shown(Tiles + "m_creditsPanel"));
            Assert.Equal("1 year", Play.Shown(Tiles + "m_subscriptionsPanel/Subscription2/m_labelDuration"));
            Assert.Null(Play.Shown(Tiles + "m_subscriptionsPanel/Subscription3")); // a credits pack in the list is no subscription
        }

        [Fact]
        public void BuyingCreditsIsDeclinedUnpaidAndCreditedOnceThePaidReceiptIsVerified()
        {
            var play = InTheShop();
            Later();
            play.Do("click " + Tiles + "m_creditsPanel/Pack2/m_button", "wait 3");
            Assert.Equal("The purchase failed", Play.Shown("Popups/PopupInfoGeneric/m_labelMain"));
            Assert.Equal(250, Game.Instance.PermanentCredits);

            play.Do("click Popups/PopupInfoGeneric/m_buttonOk", "wait 3");
            StandInStore.MarkNextPurchasePaid("vro.credits.1200");
            Later();
            play.Do("click " + Tiles + "m_creditsPanel/Pack2/m_button", "wait 3");
            Assert.Equal(1450, Game.Instance.PermanentCredits);
            Assert.Contains("1200 credits added", Play.Shown(Tiles + "m_creditsPurchaseConfirm/m_mainLabel"));
        }

        const string Account = "Popups/PopupAccount";

        static string Chosen(string path)
        {
            var dropdown = Commands.Resolve(path).GetComponent<UnityEngine.UI.Dropdown>();
            return dropdown.options[dropdown.value].text;
        }

        [Fact]
        public void AccountPopupShowsTheProfileAndSavesItsChangesOnClose()
        {
            var play = new Play();
            play.Login();
            play.Do("click Popups/AccountMenu/BtnProfile", "wait 5");
            Assert.Equal("Anne", Play.Shown(Account + "/m_labelFirstName"));
            Assert.Equal("skipper@example.com", Play.Shown(Account + "/m_labelEmail"));
            Assert.Equal("France", Chosen(Account + "/m_dropdownsLocal/m_dropdownCountries"));
            Assert.Equal("Nouvelle-Aquitaine", Chosen(Account + "/m_dropdownsLocal/m_dropdownRegions"));
            Assert.Equal("La Rochelle", Chosen(Account + "/m_dropdownsLocal/m_dropdownCities"));

            play.Do("type " + Account + "/m_labelFirstName Annie", "click " + Account + "/m_container/BtnClose", "wait 3");
            Later();
            play.Do("click Popups/AccountMenu/BtnProfile", "wait 5");
            Assert.Equal("Annie", Play.Shown(Account + "/m_labelFirstName"));
            Assert.Equal("Marin", Play.Shown(Account + "/m_labelLastName"));
        }

        [Fact]
        public void LogOutAfterConfirmingGoesBackToTheSignIn()
        {
            var play = new Play();
            play.Login();
            play.Do("click Popups/AccountMenu/BtnProfile", "wait 5", "click " + Account + "/m_btnDisconnect/m_btnMain", "wait 1");
            Assert.NotNull(Game.Instance.PlayerDetails); // the first tap only asks to confirm

            play.Do("click " + Account + "/m_btnDisconnect/m_btnConfirm", "wait 8");
            Assert.Null(Game.Instance.PlayerDetails);
            Assert.IsType<StateLoginIn>(Game.Instance.FSM.CurrState);
            Assert.Equal("", UnityEngine.PlayerPrefs.GetString(GSPlayerPrefKeys.GameSparksPasswordKey, ""));
            Assert.NotNull(Play.Shown(Play.SignIn + "/email"));
        }

        [Fact]
        public void SettingsChangeUnitsMusicAndLanguageAndSendTheLanguageOnClose()
        {
            var play = new Play();
            play.Login();
            var log = new System.Collections.Generic.List<string>();
            UnityEngine.Application.LogCallback listen = (message, stack, type) => log.Add(message);
            UnityEngine.Application.logMessageReceived += listen;
            play.Do("click Popups/AccountMenu/BtnSettings", "wait 3");
            Assert.False(Game.Instance.Preferences.IsUsingMetric);

            play.Do("click Popups/PopupSettings/m_container/Units/Metric", "click Popups/PopupSettings/m_container/Music/Off", "wait 1");
            Assert.True(Game.Instance.Preferences.IsUsingMetric);
            Assert.False(SoundsManager.Instance.MusicEnabled);

            UnityEngine.Transform languages = Commands.Resolve("Popups/PopupSettings/langSettingsRoot").transform;
            Assert.Equal("FR", Commands.Shown(languages.GetChild(1).Find("m_label").gameObject));
            UnityEngine.Input.Click(languages.GetChild(1).gameObject);
            play.Do("wait 3", "click Popups/PopupSettings/m_container/BtnClose", "wait 3");
            UnityEngine.Application.logMessageReceived -= listen;
            Assert.Equal("FR", Game.Instance.Localizator.CurrentLanguage.ToUpper());
            Assert.Contains(log, m => m.Contains("FR") && m.Contains("sent to server"));
        }
    }
}
