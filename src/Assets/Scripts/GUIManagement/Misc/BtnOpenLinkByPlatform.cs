using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Opens a link when the Button is pressed
/// </summary>
[RequireComponent(typeof(Button))]
public class BtnOpenLinkByPlatform : MonoBehaviour {

	public string TargetURLAndroid;
    
    public string TargetURLiOS;

	public string TargetURLWebGL;

	public string TargetURLDefault;

	// Use this for initialization
	void Start() {
		Button myButton = GetComponent<Button>();
		myButton.onClick.AddListener(_OpenURL);
    }

	void _OpenURL () {
		Constants.OpenURL( TargetURLAndroid, false, string.Empty, string.Empty, "_blank" );
	}
}
