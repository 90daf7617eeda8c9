using UnityEngine;

// The boat of the tutorial race: where it is on the tutorial map and where it heads
// (the compass sets its heading, the steps move it from checkpoint to checkpoint)
public class TutorialBoat : Singleton<TutorialBoat>
{
    private float m_heading = 0f;

    public Vector3 Position
    {
        get { return transform.position; }
        set { transform.position = value; }
    }

    // Degrees, clockwise from north (up on the map)
    public float Heading
    {
        get { return m_heading; }
        set
        {
            m_heading = Mathf.Repeat(value, 360f);
            transform.localEulerAngles = new Vector3(0f, 0f, -m_heading);
        }
    }
}
