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
            AccountChanges(popups);
            Poll(Popup<OverlayPopupPoll>(popups, "PopupSondage"));
            OverlayPopupBrandingCode branding = Popup<OverlayPopupBrandingCode>(popups, "PopupBrandingCode");
            Field<ButtonScaleOnMouse>(branding, "m_btnCheckCodePartner").AddClickListener(branding.OnValidatePartnerCode);
            OnClick(Child(Field<GameObject>(branding, "m_container"), "BtnClose", null, typeof(UnityEngine.UI.Button)), branding.Close);
            Inside(branding, "m_btnCheckCodePartner", "m_inputfieldPartner");
            Singleton<SoundsManager>(Child(popups, "SoundsManager", null));

            // the menu's other account buttons (the profile's is on the lobby's top bar)
            GameObject menu = Child(popups, "AccountMenu", null);
            Set(Child(menu, "BtnSettings", null, typeof(UnityEngine.UI.Button), typeof(BtnOpenOverlayPopup)).GetComponent<BtnOpenOverlayPopup>(), "popupTag", "PopupSettings");
            Set(Child(menu, "BtnBrandingCode", null, typeof(UnityEngine.UI.Button), typeof(BtnBrandingCode)).GetComponent<BtnBrandingCode>(), "popupTag", "PopupBrandingCode");
        }

        /// <summary>The lobby's top bar: the profile button, showing the player's name, flag and avatar, which the lobby's (re)load refreshes.</summary>
        static void LobbyTopBar(GameObject lobby)
        {
            GameObject profile = Child(Child(lobby, "TopBar", null), "BtnProfile", null, typeof(UnityEngine.UI.Button), typeof(BtnProfile));
            Set(profile.GetComponent<BtnProfile>(), "popupTag", "PopupAccount");
            Child(profile, "ProfileView", null, typeof(ProfileView));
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
            // the birth date: a dropdown of days, one of months, one of years
            DropdownsDate birthdate = Field<DropdownsDate>(account, "m_dropdownsBirthdate");
            Set(Field<DateDropdown>(birthdate, "m_dropdownMonth"), "m_type", DateDropdown.FillType.Months);
            Set(Field<DateDropdown>(birthdate, "m_dropdownYear"), "m_type", DateDropdown.FillType.Year);
            GameObject container = Field<GameObject>(account, "m_container");
            // the Tab key goes from field to field of the form, which scrolls
            Own(account, "m_formNavigation", container.AddComponent<FormNavigation>());
            Field<UnityEngine.UI.ScrollRect>(Field<ScrollBehavior>(account, "m_scollbehavior"), "m_scrollRect").content = (RectTransform)container.transform;
            OnClick(Child(container, "BtnClose", null, typeof(UnityEngine.UI.Button)), account.Close);
            // the user name's button stands in its row, which the popup shows or hides
            Field<GameObject>(account, "m_ButtonChangeUserName").transform.SetParent(Child(container, "UserNameRow", null).transform, false);
            Inside(account, "m_btnDisconnect", "m_labelEmail", "m_labelFirstName", "m_labelLastName", "m_dropdownGender", "m_dropdownsBirthdate",
                "m_dropdownsLocal", "m_dropdownYachtClub", "m_toggleRacesInfos", "m_togglePartners", "m_labelUserName", "m_ChangeUsernameSuccessSignal",
                "m_avatarImage", "m_avatarLabel", "m_buttonRestorePurchases", "m_containerRestorePurchases", "m_scollbehavior");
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
            Inside(settings, "langSettingsRoot", "langSettingsScrollRoot", "langSettingsScrollContent");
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

        /// <summary>The account's changes: e-mail (then its confirmation), password, user name, account removal; each form's validate button, enabled by its validator.</summary>
        static void AccountChanges(GameObject popups)
        {
            OverlayPopupChangeEmail email = Popup<OverlayPopupChangeEmail>(popups, "PopupChangeEmail");
            Validated(email, "m_validator", email.OnBtnValidate, "m_inputEmail", "m_inputPassword");
            OverlayPopupChangeEmailConfirm confirm = Popup<OverlayPopupChangeEmailConfirm>(popups, "PopupChangeEmailConfirm");
            Object.DestroyImmediate(Field<OverlayPopupChangeEmailConfirm>(email, "m_popupChangeEmailConfirm").gameObject);
            Set(email, "m_popupChangeEmailConfirm", confirm);
            Inside(email, "m_inputEmail", "m_inputPassword", "m_errorLog", "m_validator");
            Inside(confirm, "m_mainBodyText", "m_errorLog", "m_cancelChangeEmail", "m_resendChangeEmail");

            OverlayPopupChangePassword password = Popup<OverlayPopupChangePassword>(popups, "PopupChangePassword");
            Object.DestroyImmediate(Field<AllFieldsFilledValidator>(password, "m_validator").gameObject);
            Set(password, "m_validator", Child(password.gameObject, "m_validator", null, typeof(ChangePasswordValidator)).GetComponent<ChangePasswordValidator>());
            ChangePasswordValidator passwordValidator = Validated(password, "m_validator", password.OnBtnValidate, "m_inputCurrentPassword", "m_inputNewPassword", "m_inputPasswordConfirmation") as ChangePasswordValidator;
            Set(passwordValidator, "m_newPassword", Field<UnityEngine.UI.InputField>(password, "m_inputNewPassword"));
            Set(passwordValidator, "m_passwordConfirmation", Field<UnityEngine.UI.InputField>(password, "m_inputPasswordConfirmation"));
            // the confirmation's field is marked while it differs from the new password
            GUIFieldConfirmation confirmation = Field<UnityEngine.UI.InputField>(password, "m_inputPasswordConfirmation").gameObject.AddComponent<GUIFieldConfirmation>();
            Own(confirmation, "referenceField", Field<UnityEngine.UI.InputField>(password, "m_inputNewPassword"));
            Inside(password, "m_inputCurrentPassword", "m_inputNewPassword", "m_inputPasswordConfirmation", "m_log", "m_validator");

            OverlayPopupChangeUserName userName = Popup<OverlayPopupChangeUserName>(popups, "PopupChangeUserName");
            Validated(userName, "m_validator", userName.OnBtnValidate, "m_inputNewUserName");
            Inside(userName, "m_inputNewUserName", "m_log", "m_validator");

            OverlayPopupDeleteAccount delete = Popup<OverlayPopupDeleteAccount>(popups, "PopupDeleteAccount");
            Validated(delete, "m_validator", delete.OnBtnValidate, "m_inputPassword");
            OverlayPopupAccount account = popups.transform.Find("PopupAccount").GetComponent<OverlayPopupAccount>();
            Object.DestroyImmediate(Field<OverlayPopupAccount>(delete, "m_popupAccount").gameObject);
            Set(delete, "m_popupAccount", account);
            Inside(delete, "m_inputPassword", "m_errorLog", "m_validator");

            // the account popup's buttons that open them
            GameObject changeUserName = Field<GameObject>(account, "m_ButtonChangeUserName");
            changeUserName.AddComponent<UnityEngine.UI.Button>();
            Set(changeUserName.AddComponent<BtnOpenOverlayPopup>(), "popupTag", "PopupChangeUserName");
            GameObject container = Field<GameObject>(account, "m_container");
            foreach (string tag in new[] { "PopupChangeEmail", "PopupChangePassword", "PopupDeleteAccount" })
            {
                Set(Child(container, "Btn" + tag.Substring(5), null, typeof(UnityEngine.UI.Button), typeof(BtnOpenOverlayPopup)).GetComponent<BtnOpenOverlayPopup>(), "popupTag", tag);
            }
        }

        /// <summary>A form's validator: the fields it checks, and its validate button (enabled once they are filled) sending the form.</summary>
        static AllFieldsFilledValidator Validated(OverlayPopupBase popup, string validatorField, UnityEngine.Events.UnityAction send, params string[] fields)
        {
            AllFieldsFilledValidator validator = Field<AllFieldsFilledValidator>(popup, validatorField);
            var inputs = new UnityEngine.UI.InputField[fields.Length];
            for (int i = 0; i < fields.Length; i++) { inputs[i] = Field<UnityEngine.UI.InputField>(popup, fields[i]); }
            Set(validator, "m_fields", inputs);
            Set(validator, "m_fieldsToClearOnEnable", inputs);
            Field<UnityEngine.Events.UnityEvent>(Field<ButtonScaleOnMouse>(validator, "m_btnValidation"), "m_onClickListener").AddListener(send);
            OnClick(Child(Field<GameObject>(popup, "m_container"), "BtnClose", null, typeof(UnityEngine.UI.Button)), popup.Close);
            return validator;
        }

        /// <summary>The survey: its three parts hold their answers' toggles, each reporting its tap to the survey; the next button.</summary>
        static void Poll(OverlayPopupPoll poll)
        {
            string[][] parts = { new[] { "firstPart", "fp_toggle1", "fp_toggle2", "fp_toggle3", "fp_toggle4" },
                                 new[] { "secondPart", "sp_toggle1", "sp_toggle2", "sp_toggle3" },
                                 new[] { "thirdPart", "tp_toggle1", "tp_toggle2", "tp_toggle3" } };
            foreach (string[] part in parts)
            {
                GameObject root = Field<GameObject>(poll, part[0]);
                for (int i = 1; i < part.Length; i++)
                {
                    ToggleScaleWithIcon toggle = Field<ToggleScaleWithIcon>(poll, part[i]);
                    toggle.transform.SetParent(root.transform, false);
                    Field<ToggleScaleWithLabelClickEventWithObj>(toggle, "m_toggleEventListenerObj").AddListener(poll.ToggleClick);
                }
            }
            Field<UnityEngine.Events.UnityEvent>(Field<ButtonScaleOnMouse>(poll, "nextButton"), "m_onClickListener").AddListener(poll.ClickNextButton);
            Inside(poll, "firstPart", "secondPart", "thirdPart", "nextButton");
        }
    }
}
