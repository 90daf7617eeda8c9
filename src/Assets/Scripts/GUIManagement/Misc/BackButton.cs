/*
 * Leaves the current race on a button press: it clears any reconnection state, tells the game the
 * race was quit, then asks the state machine to fall back.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class BackButton : MonoBehaviour {

  public void OnButtonPressed() {
    if ( Game.Instance != null ) {  
      if ( ReconnectionManager.Instance != null ) { 
        ReconnectionManager.Instance.Clear(); 
      }
      Game.Instance.OnRaceQuit(); 
      Game.Instance.FSM.FallbackState(); 
    } 
  }

}
