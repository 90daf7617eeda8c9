// The Unity project's content for the start (reduced mode), account (in-race settings, partner branding) and viewer (fleet) jobs, as the host registers it.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The lobby's collection of the buttons that the reduced mode disables (its buttons add themselves to it as they wake).</summary>
        static void LobbyReducedModeButtons(GameObject lobby)
        {
            Singleton<ReducedModeButtonsCollection>(Child(lobby, "ReducedModeButtons", null));
        }

        /// <summary>The lobby's background that a partner brands: its image in the container that shows once the image is loaded.</summary>
        static void LobbyBranding(GameObject lobby)
        {
            LobbyBrandingBackground branding = Singleton<LobbyBrandingBackground>(Child(lobby, "BrandingBackground", null));
            Under(Field<GameObject>(branding, "m_container"), Field<Image>(branding, "m_backgroundImage"));
        }

        /// <summary>The race's settings menu, opened by its button: a button for each of its panels (the preferences, the assistance with its contact link), the title of the one shown.</summary>
        static void RaceSettingsMenu(GameObject hud)
        {
            GameObject menu = Child(hud, "Settings", null);
            menu.SetActive(false);
            SettingsListController list = menu.AddComponent<SettingsListController>();
            OnClick(Child(hud, "BtnSettings", null, typeof(Button)), () => menu.SetActive(true));
            OnClick(Child(menu, "BtnClose", null, typeof(Button)), () => menu.SetActive(false));
            BackButton back = Field<BackButton>(list, "m_backButton");
            OnClick(back.gameObject, back.OnButtonPressed);
            SettingsPanel preferences = Child(menu, "Preferences", null, typeof(SettingsPanel)).GetComponent<SettingsPanel>();
            preferences.Type = Constants.InGameSettingsType.Preferences;
            AssistancePanel assistance = Child(menu, "Assistance", null, typeof(AssistancePanel)).GetComponent<AssistancePanel>();
            assistance.Type = Constants.InGameSettingsType.Assistance;
            Under(Field<BtnOpenLink>(assistance, "m_btnContact").gameObject, Field<Text>(assistance, "m_btnContactLabel"));
            Set(list, "m_panels", new[] { preferences, assistance });
            var buttons = new System.Collections.Generic.List<SettingsListButton>();
            foreach (SettingsPanel panel in new[] { preferences, assistance })
            {
                SettingsListButton button = Child(menu, "Btn" + panel.name, null, typeof(Button), typeof(SettingsListButton)).GetComponent<SettingsListButton>();
                button.Type = panel.Type;
                OnClick(button.gameObject, () => list.OnButtonClick(button));
                buttons.Add(button);
            }
            Set(list, "m_buttons", buttons.ToArray());
        }

        /// <summary>The viewer's fleet: the friends' boat model that it copies for each boat near the watched one, the button that shows or hides it, and a tapped boat's name (hidden until a tap) with the button opening its card.</summary>
        static void ViewerFleet(Fleet fleet, ViewerUserController hud)
        {
            GameObject model = Child(fleet.gameObject, "imoca_Friend", null, typeof(FleetBoat));
            Child(model, "Hull", null, typeof(TextureContainer));
            Set(fleet, "boatModels", new[] { model });
            OnClick(Child(hud.transform.parent.gameObject, "BtnFleet", null, typeof(Button)), hud.ToggleFleet);
            ViewerOtherBoatInfos infos = Field<ViewerOtherBoatInfos>(hud, "otherBoatInfos");
            Under(Field<RectTransform>(hud, "otherBoatContainer").gameObject, infos);
            Asset(infos, "playerInfosPopupPrefab", PlayerCardPrefab());
            object boat = Field<object>(infos, "opponentInfos");
            GameObject container = Field<GameObject>(boat, "container");
            Under(container, Field<Component>(boat, "name"), Field<Component>(boat, "flag"), Field<Component>(infos, "showPopupButton"));
            container.SetActive(false);
        }
    }
}
