// The Unity project's content for the account and settings popups, as the host registers it.
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static void PopupsAccount(GameObject popups)
        {
            Account(Popup<OverlayPopupAccount>(popups, "PopupAccount"));
            Settings(Popup<OverlayPopupSettings>(popups, "PopupSettings"));
            Singleton<SoundsManager>(Child(popups, "SoundsManager", null));

            // the menu's account buttons (the lobby's top bar holds them; they live with the popups until it does)
            GameObject menu = Child(popups, "AccountMenu", null);
            Set(Child(menu, "BtnProfile", null, typeof(UnityEngine.UI.Button), typeof(BtnProfile)).GetComponent<BtnProfile>(), "popupTag", "PopupAccount");
            Set(Child(menu, "BtnSettings", null, typeof(UnityEngine.UI.Button), typeof(BtnOpenOverlayPopup)).GetComponent<BtnOpenOverlayPopup>(), "popupTag", "PopupSettings");
        }

        /// <summary>The account popup: the locality dropdowns and the yacht club's dropdown know each other.</summary>
        static void Account(OverlayPopupAccount account)
        {
            DropdownsLocal local = Field<DropdownsLocal>(account, "m_dropdownsLocal");
            DropdownYachtClub yachtClub = Field<DropdownYachtClub>(account, "m_dropdownYachtClub");
            Object.DestroyImmediate(Field<DropdownYachtClub>(local, "m_dropdownYachtClub").gameObject);
            Object.DestroyImmediate(Field<DropdownsLocal>(yachtClub, "m_dropdownsLocal").gameObject);
            Set(local, "m_dropdownYachtClub", yachtClub);
            Set(yachtClub, "m_dropdownsLocal", local);
            OnClick(Child(Field<GameObject>(account, "m_container"), "BtnClose", null, typeof(UnityEngine.UI.Button)), account.Close);
        }

        /// <summary>The settings popup: a toggle per choice (quality, units, music, sound), the language toggle's template, a close button.</summary>
        static void Settings(OverlayPopupSettings settings)
        {
            GameObject container = Field<GameObject>(settings, "m_container");
            Set(settings, "qualitySettingsChoices", Choices(container, "Quality", "VeryLow", "Low", "Medium", "High"));
            Set(settings, "unitsSettingsChoices", Choices(container, "Units", "Nautical", "Metric"));
            Set(settings, "musicSettingsChoices", Choices(container, "Music", "Off", "On"));
            Set(settings, "soundSettingsChoices", Choices(container, "Sound", "Off", "On"));

            GameObject template = Field<GameObject>(settings, "langSettingsTemplate");
            template.AddComponent<ToggleScaleWithLabel>();
            Child(template, "Flag", null, typeof(FlagDisplayer));
            GameObject templates = Child(settings.gameObject, "Templates", null);
            template.transform.SetParent(templates.transform, false);
            templates.SetActive(false);
            OnClick(Child(container, "BtnClose", null, typeof(UnityEngine.UI.Button)), settings.Close);
        }

        /// <summary>One toggle per value (its index, as the settings read them), under a group.</summary>
        static OverlayPopupSettings.SettingChoice[] Choices(GameObject container, string group, params string[] names)
        {
            GameObject root = Child(container, group, null);
            var choices = new OverlayPopupSettings.SettingChoice[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                choices[i].settingValue = i.ToString();
                choices[i].settingToggle = Child(root, names[i], null, typeof(ToggleScaleWithLabel)).GetComponent<ToggleScaleWithLabel>();
            }
            return choices;
        }
    }
}
