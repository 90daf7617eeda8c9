// The Unity project's content for the account and settings popups, as the host registers it.
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static void PopupsAccount(GameObject popups)
        {
            Account(Popup<OverlayPopupAccount>(popups, "PopupAccount"));

            // the menu's account buttons (the lobby's top bar holds them; they live with the popups until it does)
            GameObject menu = Child(popups, "AccountMenu", null);
            Set(Child(menu, "BtnProfile", null, typeof(UnityEngine.UI.Button), typeof(BtnProfile)).GetComponent<BtnProfile>(), "popupTag", "PopupAccount");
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
    }
}
