using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Opens a link when the Button is pressed
/// </summary>
[RequireComponent(typeof(Button))]
public class BtnOpenLink : MonoBehaviour {

    public string targetUrl;

    // Use this for initialization
    void Start() {
        Button myButton = GetComponent<Button>();
        myButton.onClick.AddListener(() => {
			Constants.OpenURL( targetUrl, false, string.Empty, string.Empty, "_blank" );
        });
    }

}
