/*
 * Shows a loading screen whose slider tracks the progress of one named asset bundle. It listens to
 * the static progress event and hides the screen again when the scene controller signals that a
 * scene has loaded.
 */
using AssetBundles;
using UnityEngine;
using UnityEngine.UI;

public class AsyncSceneLoading : MonoBehaviour
{
    [SerializeField] private GameObject loadingScreen;
    [SerializeField] private Slider loadingSlider;
    [SerializeField] private string bundleName = "scenes";

    private void Awake()
    {

    }

    private void Start()
    {
        loadingScreen.SetActive(false);
        AssetBundleManager.OnProgressUpdate += OnProgressUpdate;
        Game.Instance.SceneController.SignalOnSceneLoaded += OnSceneLoaded;
    }

    private void OnProgressUpdate(string bundleName, float percentage)
    {
        if (this.bundleName == bundleName)
        {
            // Progress of zero or less is ignored, so the screen only appears once the bundle
            // reports real progress.
            if (percentage > 0.0f)
            {
                if (!loadingScreen.activeInHierarchy)
                    loadingScreen.SetActive(true);

                if (loadingSlider != null)
                    loadingSlider.value = percentage;
            }
        }
    }

    private void OnSceneLoaded(string scene)
    {
        loadingScreen.SetActive(false);
    }

    private void OnDestroy()
    {
        // Removes both handlers added in Start, so neither event keeps calling this destroyed
        // component.
        AssetBundleManager.OnProgressUpdate -= OnProgressUpdate;
        Game.Instance.SceneController.SignalOnSceneLoaded -= OnSceneLoaded;
    }
}
