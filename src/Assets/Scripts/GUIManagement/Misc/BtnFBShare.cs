/*
 * Shares on a button press according to shareMode. In SCREENSHOT mode it loads and instantiates
 * the share canvas prefab on first use, keeps it, and calls its ShareManager's Screenshot with
 * toHideWhenPopup. LINK mode takes no action here.
 */
using UnityEngine;

public class BtnFBShare : MonoBehaviour {

	[SerializeField]
	private GameObject[] toHideWhenPopup;

	private GameObject shareCanvas;
	private ShareManager shareManager;

	public enum ShareMode {
	  SCREENSHOT,
	  LINK
	}
	public ShareMode shareMode = ShareMode.LINK;

	void OnEnable() {
	}

	public void OnFBShare(){
		switch(shareMode){
		case ShareMode.SCREENSHOT:
			if (shareCanvas == null){
				shareCanvas = Instantiate( Resources.Load("Prefabs/GUI/Misc/ShareCanvas") ) as GameObject;
				shareManager = shareCanvas.GetComponent<ShareManager>();
			}
			if (shareCanvas != null && shareManager != null){
				shareCanvas.SetActive(true);
				shareManager.Screenshot(toHideWhenPopup);
			}
			else{
				Debug.LogWarning("ShareManager cant be instantiated");
			}
			break;
		case ShareMode.LINK:
		default:
			break;
		}
	}

}
