// The Unity project's content for the rank in the race's HUD (the fleet refresh, the race's messages, a record race's start/stop buttons and end-of-attempt popup)
// for a player card's buttons (links, viewer, invitation) and my boat's options on my card, and for the popup buying an option, as the host registers it.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>
        /// The rank's fleet refresh button, the race's messages; a record race's buttons (start an attempt, stop it or go back to port, each in its
        /// container, hidden until the race shows them) and the end-of-attempt popup (time, personal best, rank; back to port or close).
        /// </summary>
        static void RankInRace(GameObject ui, MapDisplayGrid grid)
        {
            // the in-race rank's own fleet refresh button (shown to the fullpack's owners), not the scene's first such button
            RankingDisplay ranking = ui.transform.Find("Ranking").GetComponent<RankingDisplay>();
            ButtonScaleOnMouse refresh = Child(ranking.gameObject, "m_refreshButton", null, typeof(ButtonScaleOnMouse)).GetComponent<ButtonScaleOnMouse>();
            Set(ranking, "m_refreshButton", refresh);
            refresh.AddClickListener(ranking.OnClickOnRefreshButton);
            // the race's messages (the rank's progress among them): each a copy of the hidden message, in the list's container
            ActionMessages messages = Singleton<ActionMessages>(Child(ui, "ActionMessages", null));
            Field<ActionMessage>(messages, "m_messagePrefab").gameObject.name = "Message";
            Field<ActionMessage>(messages, "m_messagePrefab").gameObject.SetActive(false);

            GameObject go = Child(ui, "RecordButtons", null);
            go.SetActive(false);
            RecordButtons buttons = Singleton<RecordButtons>(go);
            Own(buttons, "m_grid", grid);
            Set(buttons, "m_canShowStopButtonInGame", true);
            foreach (string button in new[] { "Start", "Stop", "StopMenu" })
            {
                GameObject container = Field<GameObject>(buttons, button == "StopMenu" ? "m_buttonStopMenuContainer" : "m_" + button.ToLower() + "Container");
                Under(container, Field<Component>(buttons, "m_button" + button));
                container.SetActive(false);
            }
            Under(Field<GameObject>(buttons, "m_buttonStopMenuContainer"), Field<Component>(buttons, "m_buttonStopMenuLabel"));
            Field<GameObject>(buttons, "m_preStartContainer").SetActive(false);
            Field<GameObject>(buttons, "m_preStartRaceNotStartedContainer").SetActive(false);
            go.SetActive(true);

            PopupEndRaceRecord popup = Singleton<PopupEndRaceRecord>(Child(ui, "PopupEndRaceRecord", null));
            GameObject content = Field<GameObject>(popup, "m_container");
            Under(content, Field<Component>(popup, "m_labelRaceTitle"), Field<Component>(popup, "m_labelPlayerName"), Field<Component>(popup, "m_labelCurrentAttemptTitle"),
                Field<Component>(popup, "m_labelCurrentAttemptValue"), Field<Component>(popup, "m_labelCurrentRankingValue"), Field<Component>(popup, "m_buttonBackToPort"), Field<Component>(popup, "m_buttonClose"));
            // the personal best shows in the regular content, or in the new record's
            var best = new Text[2];
            int i = 0;
            foreach (string part in new[] { "m_contentRegular", "m_contentNewRecord" })
            {
                GameObject shown = Field<GameObject>(popup, part);
                shown.transform.SetParent(content.transform, false);
                best[i++] = Child(shown, "PersonalBest", null, typeof(Text)).GetComponent<Text>();
            }
            Set(popup, "m_labelsPersonalRecordValue", best);
        }

        /// <summary>
        /// A player card's buttons: his links (each asks before opening), watch him in the viewer (its button in the container
        /// that shows while he sails), invite him to my leg (in the out-of-leg warning, with its check), join the pilot boat.
        /// </summary>
        static void PlayerCardButtons(PlayerInfosPopupManager card)
        {
            foreach (string link in new[] { "urlBtn", "facebookBtn", "twitterBtn" }) { Field<GameObject>(card, link).AddComponent<ButtonScaleOnMouse>(); }
            ChangeStateToViewer viewer = Field<ChangeStateToViewer>(card, "buttonViewer");
            Under(Field<GameObject>(viewer, "buttonContainer"), Field<Component>(viewer, "buttonViewer"));
            Under(Field<GameObject>(card, "WarningOutOfLeg"), Field<Component>(card, "m_btnInvite"), Field<GameObject>(card, "m_inviteCheck").transform);
            // the pilot boat's panel: its price and the join button (its listener set in the editor)
            Under(Field<GameObject>(card, "pilotBoatPanel"), Field<Text>(card, "pilotBoatPrice"));
            Persistent(Child(Field<GameObject>(card, "pilotBoatPanel"), "BtnJoin", null, typeof(ButtonScaleOnMouse)).GetComponent<ButtonScaleOnMouse>(), card, "OnPilotBoatPurchase", null);
        }

        /// <summary>
        /// My boat's options on my card, in the container that the card shows with them: a button each, a missing one tapped too (to buy it);
        /// the bubble explaining an option knows each one. The buying popup is the popup manager's, opened by its tag.
        /// </summary>
        static void PlayerCardOptions(PlayerInfosPopupManager card)
        {
            ProfileBoatOptionsDisplayer options = Field<ProfileBoatOptionsDisplayer>(card, "m_profileOptionsDisplayer");
            Under(Field<GameObject>(card, "m_optionsDisplayContainer"), options);
            foreach (string option in new[] { "LightWeatherSails", "HeavyWeatherSails", "ReachingSails", "Hull", "Radio", "Winch", "Foils", "Skins" })
            {
                Set(Field<ToggleScaleWithIcon>(options, "m_btnOption" + option), "m_isClickableIfDisable", true);
            }
            Own(options, "m_optionBuyerPopup", null);
            var data = new System.Collections.Generic.List<ProfileOptionBubble.OptionData>();
            foreach (BoatOptionType option in new[] { BoatOptionType.light, BoatOptionType.heavy, BoatOptionType.reach, BoatOptionType.hull, BoatOptionType.radio, BoatOptionType.winch, BoatOptionType.foil, BoatOptionType.skin })
            {
                data.Add(new ProfileOptionBubble.OptionData { BoatOptionType = option });
            }
            Set(Field<ProfileOptionBubble>(options, "m_profilOptionBubble"), "m_optionsData", data);
        }

        /// <summary>The popup buying a boat option (from my card's options, the race's sails): its texts, image, price and buy button in its container, a close button.</summary>
        static void PopupBuyOption(GameObject popups)
        {
            OptionBuyer popup = Popup<OptionBuyer>(popups, "PopupBuyOption");
            OnClick(Child(Inside(popup, "optionTitle", "optionDesc", "optionImage", "optionSubDesc", "optionPrice", "confirmButton"), "BtnClose", null, typeof(Button)), popup.Close);
        }
    }
}
