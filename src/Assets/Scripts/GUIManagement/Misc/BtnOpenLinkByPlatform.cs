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
		string url = TargetURLDefault;
#if UNITY_ANDROID
		url = TargetURLAndroid;
#elif UNITY_IOS
		url = TargetURLiOS;
#elif UNITY_WEBGL
		url = TargetURLWebGL;
#endif
		Constants.OpenURL( url, false, string.Empty, string.Empty, "_blank" );
	}
}
