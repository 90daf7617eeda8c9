/*
 * Wires up a help button: each time it is enabled, it reads the help URL from server settings and
 * registers a click that opens that URL with a localized title and description.
 */
using UnityEngine;

[RequireComponent(typeof(ButtonScaleOnMouse))]
public class BtnHelp : MonoBehaviour
{
    [SerializeField] string targetUrl;

    private void OnEnable()
    {
        // Overwrites any value set in the Inspector each time the component is enabled.
        targetUrl = Game.ServerSettings.helpURL;
        GetComponent<ButtonScaleOnMouse>().AddClickListener(() =>
        {
            string descKey = "vro.app.information.helpDesc";
            Constants.OpenURL(targetUrl, true, Game.Instance.Localizator.GetLoc("vro.app.information.helpTitle", "Help"),
                Game.Instance.Localizator.GetLoc(descKey, "Redirection"), "_blank");
        });
    }

    private void OnDisable()
    {
        // Clearing the listeners here keeps repeated enable cycles from stacking duplicate click
        // handlers.
        GetComponent<ButtonScaleOnMouse>().RemoveAllClickListeners();
    }
}
