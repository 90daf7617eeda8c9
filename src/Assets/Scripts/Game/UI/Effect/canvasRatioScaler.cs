/*
 * Narrows a RectTransform horizontally when the screen is wider than a 1280x720 model aspect
 * ratio, and removes the inset otherwise. Start caches the screen size and orientation and lays
 * out once. Update lays out again when the width, height or cached orientation differs from the
 * screen.
 */
using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof(RectTransform))]
public class canvasRatioScaler : MonoBehaviour
{
    private int  width;
	private int  height;
	private float currentRatio;
	private float modelRatio;
    private ScreenOrientation currentScreenOrientation;

	private RectTransform rect;

	private Vector2 offsetMinGoal;
	private Vector2 offsetMaxGoal;

	// Use this for initialization
	void Start ()
	{
		rect = GetComponent<RectTransform>();
        
		width  = Screen.width;
        height = Screen.height;
		currentRatio = ((float)width) / ((float)height);

		modelRatio = 1280.0f / 720.0f;

        currentScreenOrientation = Screen.orientation;

		UpdateLayout();
	}

	// Update is called once per frame
	void Update ()
	{
		if (width != Screen.width || height != Screen.height || currentScreenOrientation != Screen.orientation) {

			width  = Screen.width;
			height = Screen.height;
			currentRatio = ((float)width) / ((float)height);
			UpdateLayout ();
		}
	}


	private void UpdateLayout() {

        // The 0.01 margin keeps screens at or just above 16:9 from getting a tiny inset.
        if (currentRatio > (modelRatio + 0.01f))
        {

            // Example: a 2400x1080 screen has ratio 2.222, so 720*2.222 = 1600, minus 1280 = 320,
            // halved = 160, negated = -160.
            float deltaRatio = -(720f * currentRatio - 1280f) * 0.5f;
            currentScreenOrientation = Screen.orientation;

            // Continuing the example, offsetMin.x becomes 40 and offsetMax.x becomes -40, which
            // pulls each side in by 40 units.
            offsetMinGoal = new Vector2(-deltaRatio / 4f, 0.0f);
            offsetMaxGoal = new Vector2(deltaRatio / 4f, 0.0f);

        }
        else {

            offsetMinGoal = new Vector2(0.0f, 0.0f);
            offsetMaxGoal = new Vector2(0.0f, 0.0f);

        }

		rect.offsetMin = offsetMinGoal;
		rect.offsetMax = offsetMaxGoal;
	}
}
