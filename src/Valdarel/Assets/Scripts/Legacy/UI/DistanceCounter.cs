/*
 * Shows a distance that grows live, extrapolated from the last known distance plus speed times the
 * time since Setup. It converts nautical miles to kilometres when metric is requested, and
 * rewrites the text only in steps of a tenth.
 */
using UnityEngine;
using UnityEngine.UI;

public class DistanceCounter : MonoBehaviour
{
    [SerializeField]
    private Text distanceText;

    private float lastKnownDistance;
    private float speed;
    private float timeStart;
    private bool isMetric;

    private string distanceUnit;
    private float previousDistance = 0.0f;

    public void Setup(float distanceDoneKnots, float speedKnots, bool IsUsingMetric)
    {
        timeStart = Time.time;
        Localizator localizator = Game.Instance.Localizator;
        distanceUnit = IsUsingMetric ? localizator.GetLoc("vro.app.general.DistKm", string.Empty) : localizator.GetLoc("vro.app.general.DistMille", string.Empty);

        lastKnownDistance = distanceDoneKnots;
        // A distance of zero or less hides the counter; speed stays 0, so FixedUpdate does
        // nothing.
        if (lastKnownDistance <= 0)
        {
            gameObject.SetActive(false);
            return;
        }

        // Knots are nautical miles per hour, and dividing by 3600 gives miles per second; for
        // example 18 knots becomes 0.005.
        speed = speedKnots / (1 * 60 * 60); // 1 hour  
        
        if (IsUsingMetric)
        {
            // 1.852 km per nautical mile, applied to both the distance and the speed so their
            // units match.
            lastKnownDistance = lastKnownDistance * 1.852f;
            speed = speed * 1.852f;
        }
    }

    void Awake()
    {
        distanceText.text = string.Empty;
    }

    void FixedUpdate()
    {
        if (speed > 0)
        {
            float duration = Time.time - timeStart;
            float report = GetDistanceEstimation(duration);
            // The text is rewritten only once the estimate is at least 0.1 above the last shown
            // value, which is stored floored to a tenth. For example 12.37 stores 12.3, so the
            // next update comes at 12.4.
            if (report >= previousDistance + 0.1f)
            {
                distanceText.text = VRStringUtils.FloatToString(report,1,1,false,true,false) + " " + distanceUnit;
                previousDistance = Mathf.FloorToInt(report * 10) / 10f;
            }
        }
    }

    float GetDistanceEstimation(float duration)
    {
        return lastKnownDistance + (duration * speed);
    }
}
