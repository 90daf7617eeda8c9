/*
 * Tags a panel with the settings type that SettingsListController activates it for.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsPanel : MonoBehaviour {
	public Constants.InGameSettingsType Type;
}
