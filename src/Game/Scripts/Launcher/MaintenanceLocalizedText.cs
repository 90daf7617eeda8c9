/*
 * Fills two maintenance labels. It first uses built-in strings chosen by Languages.System (ES, FR,
 * or English otherwise). If the game's localizator exists, it then replaces them with lookups of
 * two keys that take those strings as defaults.
 */
using UnityEngine;
using UnityEngine.UI;

public class MaintenanceLocalizedText : MonoBehaviour {

    [SerializeField]
    private Text MaintenanceText1;

    [SerializeField]
    private Text MaintenanceText2;



    void Start () {
        var game = Game.Instance;
        // Without a Game instance the localizator stays null, so only the built-in texts are
        // shown.
        var localizator = (game == null ? null : game.Localizator);

        string English1 = "Maintenance1 ANGLAIS";
        string English2 = "Maintenance2 ANGLAIS";

        string French1 = "Maintenance1 FRANCAIS";
        string French2 = "Maintenance2 FRANCAIS";

        string Spanish1 = "Maintenance1 ESPAGNOL";
        string Spanish2 = "Maintenance2 ESPAGNOL";

        // Any system code other than ES or FR falls back to the English text.
        string L1 = Languages.System == "ES" ? Spanish1 : Languages.System == "FR" ? French1 : English1;
        string L2 = Languages.System == "ES" ? Spanish2 : Languages.System == "FR" ? French2 : English2;


        MaintenanceText1.text = L1;
        MaintenanceText2.text = L2;

        if (localizator != null) {
            MaintenanceText1.text = localizator.GetLoc("vro.app.information.Maintenance1", L1);
            MaintenanceText2.text = localizator.GetLoc("vro.app.information.Maintenance2", L2);
        }

    }
}
