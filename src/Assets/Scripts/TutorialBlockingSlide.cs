/*
 * While this slide is enabled, blocked buttons are made non-interactable and other blocked objects
 * are hidden; disabling it or calling Validate restores them.
 */
using UnityEngine;
using UnityEngine.UI;
using Services.GameSparks;

public class TutorialBlockingSlide : MonoBehaviour {
	
	[SerializeField]	GameObject[]	blockedObjects;

	void OnEnable(){
		this.Toggle (false);
	}

	void OnDisable(){
		this.Toggle (true);
	}

	void Toggle(bool mode){
		GameObject bObject;
		for(int i = 0; i < blockedObjects.Length; ++i){
			bObject = blockedObjects [i];
			if (bObject.GetComponent<Button> ()) {
				bObject.GetComponent<Button> ().interactable = mode;
			} else {
				bObject.SetActive (mode);
			}
		}
	}

	public void Validate(){
		this.Toggle (true);
	}
}
