/*
 * Animates an Image's alpha and uniform scale from a single value in 0..1, which is mapped into
 * the serialized transparency and scale ranges. In LINEAR mode the value eases toward a random
 * goal and picks a new goal once it is within 0.05 of it. In the other mode it follows a cosine of
 * time.
 */
using UnityEngine;
using UnityEngine.UI;

public class Glittering : MonoBehaviour {
    [SerializeField]
    private Image image;

    [SerializeField]
    private Vector2 transparency = new Vector2(0.25f, 0.75f);

    [SerializeField]
    private Vector2 scale = new Vector2(0.9f, 1.1f);

    [SerializeField]
    private float speed = 1f;

    [SerializeField]
    private GLITTERTYPE glitterType = GLITTERTYPE.LINEAR;

    private float currentValue, currentGoal;
    private Color col;

    void Start () {
        currentValue = 0.5f;
        currentGoal = currentValue;
        // The image's original RGB is kept here, so later updates change only alpha.
        col = image.color;
        SetScale(currentValue);
        SetTransparency(currentValue);
    }

    private void SetTransparency(float val) {
        // Maps 0..1 onto x..y. With the defaults, 0.5 gives 0.5*(0.75-0.25)+0.25 = 0.5 alpha.
        val = val * (transparency.y - transparency.x) + transparency.x;
        col.a = val;
        image.color = col;
    }

    private void SetScale(float val) {
        val = val * (scale.y - scale.x) + scale.x;
        image.rectTransform.localScale = new Vector3(val, val, 1f);
    }

    void Update () {
        if(glitterType == GLITTERTYPE.LINEAR) {
            if(Mathf.Abs(currentValue - currentGoal) >0.05f) {
                // Each frame the lerp covers a deltaTime*speed fraction of the remaining gap, so
                // the motion slows as it nears the goal.
                currentValue = Mathf.Lerp(currentValue, currentGoal, Time.deltaTime * speed);
            } else {
                // A new random goal is drawn in 0..1, and the following frames ease toward it.
                currentGoal = UnityEngine.Random.value;
            }
        } else {
            // Code smooth Sinusoidal
            currentValue = (Mathf.Cos(Time.time * speed) + 1f) * 0.5f;
        }

        SetScale(currentValue);
        SetTransparency(currentValue);
    }
}
