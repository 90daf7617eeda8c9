using Host;
using UnityEngine.Purchasing;
using Xunit;

namespace GameTests
{
    /// <summary>SHOP and ACCOUNT: the credits shop and purchases, the account and settings popups, from the host's boot.</summary>
    public class ShopAccountTests
    {
        const string Shop = "Popups/CreditsShop";
        const string Tiles = Shop + "/m_container/m_overlayPopupManager/";

        static Play InTheShop()
        {
            var play = new Play();
            play.Login();
            play.Do("click Popups/ShopMenu/BtnCredits", "wait 3");
            return play;
        }

        [Fact]
        public void CreditsShopShowsTheBalanceThePacksAndTheSubscriptions()
        {
            var play = InTheShop();
            Assert.Equal("250", Play.Shown(Shop + "/m_container/m_creditsAmountPermanent/m_label"));
            Assert.Equal("500", Play.Shown(Tiles + "m_creditsPanel/Pack1/m_labelNumCredits"));
            Assert.Equal("+50%", Play.Shown(Tiles + "m_creditsPanel/Pack3/m_labelPromo"));
            Assert.Null(Play.Shown(Tiles + "m_creditsPanel/Pack4")); // the fullpack is not sold in the lobby's shop

            play.Do("click " + Shop + "/m_container/m_subscriptionToggle", "wait 2");
            Assert.Null(Play.Shown(Tiles + "m_creditsPanel"));
            Assert.Equal("1 year", Play.Shown(Tiles + "m_subscriptionsPanel/Subscription2/m_labelDuration"));
            Assert.Null(Play.Shown(Tiles + "m_subscriptionsPanel/Subscription3")); // a credits pack in the list is no subscription
        }

        [Fact]
        public void BuyingCreditsIsDeclinedUnpaidAndCreditedOnceThePaidReceiptIsVerified()
        {
            var play = InTheShop();
            Play.Later();
            play.Do("click " + Tiles + "m_creditsPanel/Pack2/m_button", "wait 3");
            Assert.Equal("The purchase failed", Play.Shown("Popups/PopupInfoGeneric/m_container/m_labelMain"));
            Assert.Equal(250, Game.Instance.PermanentCredits);

            play.Do("click Popups/PopupInfoGeneric/m_container/m_buttonOk", "wait 3");
            StandInStore.MarkNextPurchasePaid("vro.credits.1200");
            Play.Later();
            play.Do("click " + Tiles + "m_creditsPanel/Pack2/m_button", "wait 3");
            Assert.Equal(1450, Game.Instance.PermanentCredits);
            Assert.Contains("1200 credits added", Play.Shown("Popups/m_creditsPurchaseConfirm/m_container/m_mainLabel"));
        }

        [Fact]
        public void ASubscriptionPaidInTheStoreIsCheckedByTheServerAndConfirmed()
        {
            var play = InTheShop();
            play.Do("click " + Shop + "/m_container/m_subscriptionToggle", "wait 2");
            Play.Later();
            StandInStore.MarkNextPurchasePaid("vro.subscription.12m");
            play.Do("click " + Tiles + "m_subscriptionsPanel/Subscription2/m_button", "wait 3");
            Assert.NotNull(Play.Shown("Popups/m_subscriptionPurchaseConfirm/m_container/m_purchaseTextGameObject"));
            Assert.Equal("vro.subscription.12m", Game.Instance.PlayerDetails.userSettings.ProductId);
        }

        const string Account = "Popups/PopupAccount/m_container";

        /// <summary>Signed in, with the account popup opened from the menu.</summary>
        static Play InTheAccount()
        {
            var play = new Play();
            play.Login();
            play.Do("click Lobby/TopBar/BtnProfile", "wait 5");
            return play;
        }

        /// <summary>An account change's form, opened from the account popup (a moment later, as a player would).</summary>
        static Play InTheForm(string button)
        {
            var play = InTheAccount();
            Play.Later();
            play.Do("click " + Account + "/" + button, "wait 2");
            return play;
        }

        static string Chosen(string path)
        {
            var dropdown = Commands.Resolve(path).GetComponent<UnityEngine.UI.Dropdown>();
            return dropdown.options[dropdown.value].text;
        }

        [Fact]
        public void AccountPopupShowsTheProfileAndSavesItsChangesOnClose()
        {
            var play = InTheAccount();
            Assert.Equal("Skipper", Play.Shown("Lobby/TopBar/BtnProfile/ProfileView/nameText"));
            Assert.Equal("Anne", Play.Shown(Account + "/m_labelFirstName"));
            Assert.Equal("skipper@example.com", Play.Shown(Account + "/m_labelEmail"));
            Assert.Equal("France", Chosen(Account + "/m_dropdownsLocal/m_dropdownCountries"));
            Assert.Equal("Nouvelle-Aquitaine", Chosen(Account + "/m_dropdownsLocal/m_dropdownRegions"));
            Assert.Equal("La Rochelle", Chosen(Account + "/m_dropdownsLocal/m_dropdownCities"));

            // Tab goes on to the next field; the partners' news, declined, are now accepted
            play.Do("type " + Account + "/m_labelFirstName Annie", "key Tab", "wait 0.1");
            Assert.Equal("m_labelLastName", UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject.name);
            Assert.NotNull(Play.Shown(Account + "/m_togglePartners/m_toggleOff/m_checker"));
            // the last name retyped as it was stays as it was
            play.Do("type " + Account + "/m_labelLastName Marin", "click " + Account + "/m_togglePartners/m_toggleOn", "click " + Account + "/BtnClose", "wait 3");
            Play.Later();
            play.Do("click Lobby/TopBar/BtnProfile", "wait 5");
            Assert.Equal("Annie", Play.Shown(Account + "/m_labelFirstName"));
            Assert.Equal("Marin", Play.Shown(Account + "/m_labelLastName"));
            Assert.NotNull(Play.Shown(Account + "/m_togglePartners/m_toggleOn/m_checker"));
            Assert.True(Game.Instance.PlayerManager.UserInfos.personal.partners);
        }

        [Fact]
        public void AGuestTappingTheProfileIsAskedToRegister()
        {
            var play = new Play();
            play.Do("click Popups/PopupWelcome/m_container/BtnGuest", "wait 10", "click Lobby/TopBar/BtnProfile", "wait 3");
            Assert.NotNull(Play.Shown("Popups/PopupInfoGuest/m_container/BtnSignIn"));
            Assert.Null(Play.Shown(Account));
        }

        [Fact]
        public void LogOutAfterConfirmingGoesBackToTheSignIn()
        {
            var play = InTheAccount();
            play.Do("click " + Account + "/m_btnDisconnect/m_btnMain", "wait 1");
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

            UnityEngine.Transform languages = Commands.Resolve("Popups/PopupSettings/m_container/langSettingsRoot").transform;
            Assert.Equal("FR", Commands.Shown(languages.GetChild(1).Find("m_label").gameObject));
            UnityEngine.Input.Click(languages.GetChild(1).gameObject);
            play.Do("wait 3", "click Popups/PopupSettings/m_container/BtnClose", "wait 3");
            UnityEngine.Application.logMessageReceived -= listen;
            Assert.Equal("FR", Game.Instance.Localizator.CurrentLanguage.ToUpper());
            Assert.Contains(log, m => m.Contains("FR") && m.Contains("sent to server"));
        }

        [Fact]
        public void ChangePasswordOnceTheConfirmationMatches()
        {
            const string Form = "Popups/PopupChangePassword/m_container";
            var play = InTheForm("BtnChangePassword");
            play.Do("type " + Form + "/m_inputCurrentPassword sailfast", "type " + Form + "/m_inputNewPassword seabreeze",
                "type " + Form + "/m_inputPasswordConfirmation seabreez", "wait 1");
            Assert.False(Commands.Resolve(Form + "/m_validator/m_btnValidation").GetComponent<ButtonScaleOnMouse>().IsEnabled);

            play.Do("type " + Form + "/m_inputPasswordConfirmation seabreeze", "wait 1", "click " + Form + "/m_validator/m_btnValidation", "wait 1");
            Assert.Contains("changed successfully", Play.Shown(Form + "/m_log"));
        }

        [Fact]
        public void ChangeEmailAsksToConfirmThenResendsOrCancels()
        {
            const string Form = "Popups/PopupChangeEmail/m_container";
            var play = InTheForm("BtnChangeEmail");
            play.Do("type " + Form + "/m_inputEmail Anne.Marin@example.com", "type " + Form + "/m_inputPassword wrongpass", "wait 1",
                "click " + Form + "/m_validator/m_btnValidation", "wait 2");
            Assert.Equal("Wrong e-mail or password", Play.Shown(Form + "/m_errorLog"));

            play.Do("type " + Form + "/m_inputPassword sailfast", "wait 1", "click " + Form + "/m_validator/m_btnValidation", "wait 2");
            var confirm = Commands.Resolve("Popups/PopupChangeEmailConfirm").GetComponent<OverlayPopupChangeEmailConfirm>();
            Assert.True(confirm.IsShown);
            Assert.Equal("anne.marin@example.com", GameSparks.StandIn.Server.Mails[GameSparks.StandIn.Server.Mails.Count - 1].Key);

            play.Do("click Popups/PopupChangeEmailConfirm/m_container/m_resendChangeEmail", "wait 2");
            Assert.Contains("sent", Play.Shown("Popups/PopupChangeEmailConfirm/m_container/m_errorLog"));
            play.Do("click Popups/PopupChangeEmailConfirm/m_container/m_cancelChangeEmail", "wait 2");
            Assert.False(confirm.IsShown);
        }

        [Fact]
        public void ChangeUserNameOfThreeToTwentyCharactersAfterConfirming()
        {
            const string Form = "Popups/PopupChangeUserName/m_container";
            var play = InTheForm("UserNameRow/m_ButtonChangeUserName");
            play.Do("type " + Form + "/m_inputNewUserName AVeryLongSkipperNameIndeed", "wait 1", "click " + Form + "/m_validator/m_btnValidation", "wait 1");
            Assert.Contains("at least 3 characters and 20 at the most", Play.Shown(Form + "/m_log"));

            Play.Later();
            play.Do("type " + Form + "/m_inputNewUserName SeaSkipper", "wait 1", "click " + Form + "/m_validator/m_btnValidation", "wait 1",
                "click Popups/PopupInfoGeneric/m_container/m_buttonOk", "wait 2");
            Assert.Equal("SeaSkipper", Game.Instance.PlayerDetails.Name);
            Assert.Contains("changed successfully", Play.Shown(Form + "/m_log"));
            play.Do("wait 10"); // the game signs in again and reloads the lobby, whose profile button shows the new name
            Assert.Equal("SeaSkipper", Play.Shown("Lobby/TopBar/BtnProfile/ProfileView/nameText"));
        }

        [Fact]
        public void AUserNameChangeThatFailsKeepsTheOldName()
        {
            const string Form = "Popups/PopupChangeUserName/m_container";
            var play = InTheForm("UserNameRow/m_ButtonChangeUserName");
            // the network lost as the change is sent: the lobby still shows the old name
            play.Do("type " + Form + "/m_inputNewUserName SeaSkipper", "wait 1", "click " + Form + "/m_validator/m_btnValidation", "wait 1",
                "network down", "click Popups/PopupInfoGeneric/m_container/m_buttonOk", "wait 15", "network up");
            Assert.Equal("Skipper", Play.Shown("Lobby/TopBar/BtnProfile/ProfileView/nameText"));
            Assert.Equal("Skipper", Game.Instance.PlayerDetails.Name);
        }

        [Fact]
        public void DeleteTheAccountEndsAtTheSignInWhichRefusesTheAddress()
        {
            const string Form = "Popups/PopupDeleteAccount/m_container";
            var play = InTheForm("BtnDeleteAccount");
            play.Do("type " + Form + "/m_inputPassword sailfast", "wait 1", "click " + Form + "/m_validator/m_btnValidation", "wait 1",
                "click Popups/PopupInfoGeneric/m_container/m_buttonOk", "wait 10", "click Popups/PopupInfoGeneric/m_container/m_buttonOk", "wait 3");
            Assert.IsType<StateLoginIn>(Game.Instance.FSM.CurrState);
            Assert.Null(Game.Instance.PlayerDetails);
            Assert.Equal("skipper@example.com", Play.Shown(Play.SignIn + "/email"));

            play.Login();
            Assert.Equal("Wrong e-mail or password", Play.Shown(Play.SignIn + "/errorText"));
            Assert.IsType<StateLoginIn>(Game.Instance.FSM.CurrState);
        }

        [Fact]
        public void SurveyAnswersAreSentAndTheSurveyIsAnswered()
        {
            const string Poll = "Popups/PopupSondage/m_container";
            var play = new Play();
            play.Login();
            LobbyPopupManager.Instance.OpenPopupByTag("PopupSondage"); // as a race opens it
            play.Do("wait 2", "click " + Poll + "/nextButton", "wait 1");
            Assert.NotNull(Play.Shown(Poll + "/firstPart")); // no answer yet: the next button waits

            play.Do("click " + Poll + "/firstPart/fp_toggle2", "click " + Poll + "/nextButton", "wait 1");
            Assert.Null(Play.Shown(Poll + "/firstPart"));
            play.Do("click " + Poll + "/secondPart/sp_toggle2", "click " + Poll + "/nextButton", "wait 2");
            Assert.True(Game.Instance.PlayerDetails.isSurveyAnswered);
            var sent = UnityEngine.MonoBehaviour.DevToDev.Analytics.Events.FindLast(e => e.Key == "Survey").Value;
            Assert.Equal(1, System.Convert.ToInt32(sent["practice_sail"]));
            Assert.Equal(1, System.Convert.ToInt32(sent["equipment_rent"]));
            Assert.Equal(0, System.Convert.ToInt32(sent["equipment_own"]));
        }

        [Fact]
        public void FullpackOfferFromALegsEarlyBirdDiscountWithItsCountdownThenWhatItsOptionsGive()
        {
            const string Offer = "Popups/PopupBuyFullpack/m_container";
            const string EarlyBird = "click HUD/RacePrep/discountContainer/earlyBirdButton";
            // a leg entered before its start: its boat state's early-bird timer shows the discount beside the race-prep button
            var play = new Play();
            play.Login();
            play.Do("click Lobby/RaceList/RaceLauncherButton(Clone)#5/m_button", "wait 3", "click Lobby/EnterRaceScreen/m_overallContainer/m_playButton", "wait 2",
                "click Lobby/EnterRaceScreen/m_overallContainer/m_contentGiftContainer/m_prepareBoatButton", "wait 10", EarlyBird, "wait 3");
            Assert.Equal("-30%", Play.Shown(Offer + "/percentPrice"));
            long countdown = SecondsLeft(Play.Shown(Offer + "/earlyBirdCounterText"));
            Play.Later();
            play.Do("wait 1");
            Assert.InRange(SecondsLeft(Play.Shown(Offer + "/earlyBirdCounterText")), 1, countdown - 1);
            Assert.Equal("The full pack gives every option for this race", Play.Shown(Offer + "/bottomHint"));

            play.Do("click " + Offer + "/buyButton", "wait 3"); // the store declines: the offer closes
            Assert.Null(Play.Shown(Offer));

            Play.Later();
            StandInStore.MarkNextPurchasePaid("vro.fullpack");
            play.Do(EarlyBird, "wait 3", "click " + Offer + "/buyButton", "wait 4");
            Assert.Equal("Foils: more speed at the reaches", Play.Shown("Popups/PopupFullpackPurchaseConfirm/m_container/m_bubbleTransform/m_bubbleText"));
        }

        /// <summary>The seconds of a countdown as the offer writes it, "1117d 01h 49m 18s", its zero units after the days left out.</summary>
        static long SecondsLeft(string countdown)
        {
            var units = System.Text.RegularExpressions.Regex.Match(countdown ?? "", "^([0-9]+)d(?: ([0-9]{2})h)?(?: ([0-9]{2})m)?(?: ([0-9]{2})s)?$");
            Assert.True(units.Success, "countdown: " + countdown);
            long seconds = 0;
            long[] unitSeconds = { 86400, 3600, 60, 1 };
            for (int i = 0; i < 4; i++)
                if (units.Groups[i + 1].Success) seconds += long.Parse(units.Groups[i + 1].Value) * unitSeconds[i];
            return seconds;
        }

        [Fact]
        public void PilotBoatOfferPaidWithCreditsTakesTheBoatAhead()
        {
            const string Offer = "Popups/PopupPilotBoatIncentive/m_container";
            var play = RaceTests.EnterRace();
            LobbyPopupManager.Instance.OpenPopupByTag("PopupPilotBoatIncentive", new UnityEngine.Vector2(120, 200)); // miles gained, cost
            play.Do("wait 2");
            Assert.Equal("Would you like to join the fregate and gain 120 miles ?", Play.Shown(Offer + "/mainLabel"));
            Assert.Equal("Cost : 200 credits", Play.Shown(Offer + "/costLabel"));

            play.Do("click " + Offer + "/okButton", "wait 2");
            Assert.Equal("Join the pilot boat for 200 credits?", Play.Shown("Popups/PopupInfoGeneric/m_container/m_labelSecondary"));
            play.Do("click Popups/PopupInfoGeneric/m_container/m_buttonOk", "wait 3");
            Assert.NotNull(Play.Shown("Popups/PopupPilotBoatPurchased/m_container/mainLabel"));
            Assert.Equal(1390.2, (double)Game.Instance.PlayersManager.Me.BoatState.distanceToEnd.Value, 1);
        }

        [Fact]
        public void PartnerCodeEnteredInARaceIsCheckedThenAddedWithItsBranding()
        {
            const string Form = "Popups/PopupBrandingCode/m_container";
            var play = RaceTests.EnterRace();
            play.Do("click Popups/AccountMenu/BtnBrandingCode", "wait 2",
                "type " + Form + "/m_inputfieldPartner WRONG", "click " + Form + "/m_btnCheckCodePartner", "wait 2");
            Assert.NotEqual("orc", ((StateInGame)Game.Instance.FSM.CurrState).EnterRaceData.RaceInfos.branding.id); // refused by the server

            play.Do("type " + Form + "/m_inputfieldPartner Channel27", "click " + Form + "/m_btnCheckCodePartner", "wait 3");
            Assert.Equal("Offshore Racing Club", Play.Shown("Popups/PopupPartnerCode/m_container/brandingNameLabel"));
            Assert.StartsWith("Entry to the special rankings", Play.Shown("Popups/PopupPartnerCode/m_container/rankingLabel"));
            Assert.Equal("orc", ((StateInGame)Game.Instance.FSM.CurrState).EnterRaceData.RaceInfos.branding.id);
            Assert.Null(Play.Shown(Form));
        }

        [Fact]
        public void EnteringARaceWithAPartnerCodeChangesOneStateAtATime()
        {
            const string Enter = "Lobby/EnterRaceScreen/m_overallContainer";
            var play = new Play();
            play.Login();
            var changes = new System.Collections.Generic.List<string>();
            Game.Instance.FSM.SignalOnStateChanged += (from, to) => changes.Add(from.Name + " -> " + to.Name);
            play.Do("click Lobby/RaceList/RaceLauncherButton(Clone)/m_button", "wait 3", "type " + Enter + "/m_inputfieldPartnerCode Channel27",
                "click " + Enter + "/m_playButton", "wait 2", "click Popups/PopupPartnerCode/m_container/BtnClose", "wait 2", "click " + Enter + "/m_contentGiftContainer/m_prepareBoatButton", "wait 10");
            // the race entry's screen, hidden as its state ends, asks for the lobby: that waits and gives way to the change under way
            Assert.Equal(new[] { "StateInLobby -> StateEnterRace", "StateEnterRace -> StateInGameLoading", "StateInGameLoading -> StateInGame" }, changes);
        }

        [Fact]
        public void RatingAskedOnLeavingARaceFromTheFifthLoginThenRateOpensTheStoreAndIsNotAskedAgainForAYear()
        {
            const string Rating = "RatingCanvas(Clone)/ratingPopup/";
            var play = new Play();
            UnityEngine.PlayerPrefs.SetInt("deviceLogin", 4); // the device's fifth login
            play.Login();
            play.Do("click Lobby/RaceList/RaceLauncherButton(Clone)#2/m_button", "wait 20", "key Escape", "wait 5");
            Assert.NotNull(Play.Shown(Rating + "remindMeLaterButton"));

            play.Do("click " + Rating + "BtnRate");
            Assert.Contains("play.google.com", UnityEngine.Application.LastOpenedURL);
            Assert.True(ZPlayerPrefs.GetInt("remindLaterRatingTime") > TimeUtils.UnixTimeStampNowServer + 300 * 24 * 3600);
        }

        [Fact]
        public void RatingLaterAsksAgainDaysLaterAndNeverNotForAYear()
        {
            const string Rating = "RatingCanvas(Clone)/ratingPopup/";
            var play = new Play();
            UnityEngine.PlayerPrefs.SetInt("deviceLogin", 4);
            play.Login();
            play.Do("click Lobby/RaceList/RaceLauncherButton(Clone)#2/m_button", "wait 20", "key Escape", "wait 5", "click " + Rating + "remindMeLaterButton");
            Assert.Null(Play.Shown(Rating));
            Assert.InRange(ZPlayerPrefs.GetInt("remindLaterRatingTime"), TimeUtils.UnixTimeStampNowServer - 60, TimeUtils.UnixTimeStampNowServer);

            foreach (string key in new[] { "ratingLastShownTime", "remindLaterRatingTime" }) { ZPlayerPrefs.SetInt(key, ZPlayerPrefs.GetInt(key) - 4 * 24 * 3600); } // four days later
            play.Do("click Lobby/RaceList/RaceLauncherButton(Clone)#2/m_button", "wait 20", "key Escape", "wait 5", "click " + Rating + "BtnNever");
            Assert.Null(Play.Shown(Rating));
            Assert.True(ZPlayerPrefs.GetInt("remindLaterRatingTime") > TimeUtils.UnixTimeStampNowServer + 300 * 24 * 3600);
        }

        [Fact]
        public void RatingIsNotAskedBeforeTheFifthLogin()
        {
            var play = new Play();
            play.Login();
            play.Do("click Lobby/RaceList/RaceLauncherButton(Clone)#2/m_button", "wait 20", "key Escape", "wait 5");
            Assert.NotNull(Play.Shown("Lobby/RaceList"));
            Assert.Null(Play.Shown("RatingCanvas(Clone)/ratingPopup"));
        }
    }
}
