/*
 * Shows an image at full opacity each time the object is enabled, then fades it out on unscaled
 * time. When the fade ends it hides the image and deactivates its own GameObject, so re-enabling
 * the object replays the fade.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class LoadingFadeIn : MonoBehaviour
{
    [Range(0.1f, 5f)]
    public float startDelay = 1f;

    [Range(0.1f, 5f)]
    public float fadeDelay;
    public Image fadingImage;
    private float startTime;

    private void OnEnable()
    {
        StartFadeIn();
    }

    public void StartFadeIn()
    {
        fadingImage.enabled = true;
        StartCoroutine(FadeIn());
    }

    private IEnumerator FadeIn()
    {
        Color origColor = fadingImage.color;
        fadingImage.color = new Color(origColor.r, origColor.g, origColor.b, 1f);

        // Real-time waits and Time.unscaledTime keep the fade running even while Time.timeScale is
        // zero.
        yield return new WaitForSecondsRealtime(startDelay);
        startTime = Time.unscaledTime;

        if (fadingImage != null)
        {
            while (Time.unscaledTime < startTime + fadeDelay)
            {
                // Alpha falls linearly from 1 to 0: with fadeDelay 2, half a second in gives 1 -
                // 0.25 = 0.75. With fadeDelay 0 the loop never runs and the image is hidden at
                // once.
                float newAlpha = (1 - ((Time.unscaledTime - startTime) / fadeDelay));
                fadingImage.color = new Color(origColor.r, origColor.g, origColor.b, newAlpha);
                yield return new WaitForEndOfFrame();
            }
        }

        fadingImage.enabled = false;
        gameObject.SetActive(false);
    }
}
