/*
 * Fades the attached Image in and out by zoom speed: each frame the grid's zoom velocity, scaled
 * against its resolution, becomes the image's alpha while its colour stays as set.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class BlurImage : MonoBehaviour {
    [SerializeField]
    private MapDisplayGrid m_grid;

    private Image m_image;
    private Color m_color;
    [SerializeField]
    private float m_velZoomMultiplier = 10;

    // Use this for initialization
    void Start() {
        m_image = GetComponent<Image>();
        m_color = m_image.color;
        m_color.a = 0;
    }

    // Update is called once per frame
    void Update() {
        // Update blur value
        var velocity = m_grid.VelZoom / m_grid.Resolution * m_velZoomMultiplier;
        // The sign only gives zoom direction, so it is dropped; VelZoom -0.05 at Resolution 1
        // gives -0.5, then alpha 0.5, and anything above 1 clamps to 1.
        if (velocity < 0) {
            velocity = -velocity;
        }
        m_color.a = velocity > 1 ? 1 : velocity;
        m_image.color = m_color;
    }
}
