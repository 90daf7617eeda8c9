/*
 * Shows the progress of a pilot boat purchase through an int state: 1 shows the loading image with
 * OK disabled, 2 switches to the success image and 3 to the error image. The switch is a short
 * coroutine that sets label and sound, bumps the loading image for half a second, swaps images and
 * then asks the current in-game state to redraw the race display.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class OverlayPopupPilotBoatPurchased : OverlayPopupBase
{
    [SerializeField]
    Text mainLabel;
    [SerializeField]
    RectTransform loadingImage;
    [SerializeField]
    RectTransform okImage;
    [SerializeField]
    RectTransform errorImage;
    [SerializeField]
    ButtonScaleOnMouse okButton;

    int state = 0;

    protected override IEnumerator _Setup(object data = null)
    {
        yield return base._Setup(data);

        // data must be a boxed int, such as the 1 passed when the incentive popup opens it; any
        // other type makes the unboxing cast throw.
        UpdateState((int)data);
    }

    public void UpdateState(int _state)
    {
        state = _state;

        //State loading
        if (state == 1)
        {
            loadingImage.gameObject.SetActive(true);
            okImage.gameObject.SetActive(false);
            errorImage.gameObject.SetActive(false);
            mainLabel.text = Game.Instance.Localizator.GetLoc("vro.app.options.PilotBoatPrep");
            okButton.IsEnabled = false;
        }
        else if (state == 2)
        {
            // Stops any earlier switch so two swaps do not run at once on this popup.
            StopAllCoroutines();
            StartCoroutine(SwitchSprite(loadingImage, okImage));
            okButton.IsEnabled = true;
        }
        else if (state == 3)
        {
            StopAllCoroutines();
            StartCoroutine(SwitchSprite(loadingImage, errorImage));
            okButton.IsEnabled = true;
        }
    }

    IEnumerator SwitchSprite(RectTransform a, RectTransform b)
    {
        // Waits one frame before changing the label and playing the sound.
        yield return null;

        //### SOUND
        if (b == okImage)
        {
            mainLabel.text = Game.Instance.Localizator.GetLoc("vro.app.options.PilotBoatReady", string.Empty);
            okButton.IsEnabled = true;
            if (SoundsManager.Instance != null)
            {
                SoundsManager.Instance.TryPlaySound(SoundAction.friendlyConfirmButton);
            }
        }
        else if (b == errorImage)
        {
            mainLabel.text = Game.Instance.Localizator.GetLoc("vro.app.general.ERROR", string.Empty);
            okButton.IsEnabled = true;
            if (SoundsManager.Instance != null)
            {
                SoundsManager.Instance.TryPlaySound(SoundAction.menuErrorBackReturn);
            }
        }
        
        a.gameObject.SetActive(true);
        // Starts the bump animation on the loading image's BumpObject component, so that image
        // must carry one.
        a.GetComponent<BumpObject>().StartCoroutine("_Play");
        yield return new WaitForSeconds(0.5f);
        a.gameObject.SetActive(false);
        b.gameObject.SetActive(true);

        yield return null;

        // Refreshes only when the current FSM state is a StateInGame.
        StateInGame _state = Game.Instance.FSM.CurrState as StateInGame;
        if (_state != null)
        {
            _state.UpdateRaceDisplay(true);
        }
    }
}
