/*
 * Menu button that opens an overlay popup through BtnOpenOverlayPopup. On Awake, when a Game with
 * PlayerDetails exists, it sets the optional counter badge: the root shows only for a positive
 * count, and the text is capped at 99, so 150 reads "99".
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class BtnCard : BtnOpenOverlayPopup
{
    [SerializeField]
    private GameObject counterRoot = null;
    [SerializeField]
    private Text counterText = null;

    private Button cardButton = null;

    protected void Awake()
    {
        base.Awake();

        if (Game.Instance != null && Game.Instance.PlayerDetails != null)
        {
            int count = 0;
            if (this.counterRoot != null)
            {
                this.counterRoot.SetActive(count > 0 ? true : false);
            }
            if (this.counterText != null)
            {
                this.counterText.text = Mathf.Min(99, count).ToString();
            }
        }
    }
}
