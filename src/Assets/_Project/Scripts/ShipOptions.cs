/*
 * Shows or hides the boat's equipment parts according to the options the boat owns and the option
 * being bought, and sets each shown part's shader "_SelectionPower" to 0 or 1. Start applies a
 * default set of parts. SetOptions stops running coroutines, then reapplies every part from a
 * DataBoatState. AnimateOption makes its change before its one yield, so each part is updated
 * during the StartCoroutine call itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShipOptions : MonoBehaviour
{
    public GameObject foil, winch, winchPro, radio, reach, lightt, heavy, foc_moyen, spi_fix, hull_reflet;
    // Use this for initialization
    void Start()
    {
        StartCoroutine(AnimateOption(foil, false));
        StartCoroutine(AnimateOption(winch, true));
        StartCoroutine(AnimateOption(winchPro, false));
        StartCoroutine(AnimateOption(radio, false));
        StartCoroutine(AnimateOption(reach, false));
        StartCoroutine(AnimateOption(heavy, false));
        StartCoroutine(AnimateOption(foc_moyen, false));
        StartCoroutine(AnimateOption(spi_fix, false));
    }

    public void SetOptions(DataBoatState boatState, BoatOptionType option = BoatOptionType.NONE)
    {
        StopAllCoroutines();
        StartCoroutine(AnimateOption(foil, boatState.HasOption(BoatOptionType.foil), option == BoatOptionType.foil));
        StartCoroutine(AnimateOption(winchPro, boatState.HasOption(BoatOptionType.winch), option == BoatOptionType.winch));
        // The basic winch is shown at power 1 only while the pro winch is neither owned nor being
        // bought. Otherwise it is hidden.
        StartCoroutine(AnimateOption(winch, !(boatState.HasOption(BoatOptionType.winch) || option == BoatOptionType.winch), false));
        StartCoroutine(AnimateOption(radio, boatState.HasOption(BoatOptionType.radio), option == BoatOptionType.radio));
        StartCoroutine(AnimateOption(reach, boatState.HasOption(BoatOptionType.reach), option == BoatOptionType.reach));
        StartCoroutine(AnimateOption(lightt, boatState.HasOption(BoatOptionType.light), option == BoatOptionType.light));
        StartCoroutine(AnimateOption(heavy, boatState.HasOption(BoatOptionType.heavy), option == BoatOptionType.heavy));
        // hull_reflet is passed as owned, so it always shows at power 1. Buying the hull does not
        // change how it looks.
        StartCoroutine(AnimateOption(hull_reflet, true, option == BoatOptionType.hull));
        StartCoroutine(AnimateOption(spi_fix, true));
        StartCoroutine(AnimateOption(foc_moyen, true));
    }

    private IEnumerator AnimateOption(GameObject option, bool owned, bool isBuying = false)
    {
        if (option == null) yield break;

        // Renderer.material gives this renderer its own material, so the float changes only this
        // part.
        Material mat = option.GetComponent<Renderer>().material;
        // There are three cases: bought-but-not-owned shows at power 0, owned shows at power 1
        // (even while buying), and anything else is hidden. For example, radio not owned with
        // option == radio shows at power 0.
        if (isBuying && !owned)
        {
            option.SetActive(true);
            mat.SetFloat("_SelectionPower", 0);
        }
        else if (owned)
        {
            option.SetActive(true);
            mat.SetFloat("_SelectionPower", 1);
        }
        else option.SetActive(false);
        yield return null;
    }
}
