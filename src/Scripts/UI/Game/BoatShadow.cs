/*
 * Makes a shadow follow a BoatDisplay each LateUpdate, after Init has run. It pins the shadow to a
 * fixed height and shifts it by an offset scaled with the boat. It copies only the boat's yaw and
 * sizes the first child sprite to the boat's scale. The sprite is shown only while the boat's
 * model container is active.
 */
using UnityEngine;

public class BoatShadow : MonoBehaviour {

    // PRIVATE MEMBERS :
    [SerializeField] private Vector3 m_offset = new Vector3(-2.0f, -0.1f, -3.0f);

    [SerializeField] private Vector2 m_baseScale = new Vector2(8.0f, 16.0f);

    private BoatDisplay m_boatDisplay;

    private bool m_isInit = false;

    private GameObject m_spriteGo;

    private Vector3 m_position = Vector3.zero;
    private Vector3 m_rotation = Vector3.zero;


    // PRIVATE METHODS :
    private void LateUpdate() {
        if (!m_isInit) {
            return;
        }

        if (m_boatDisplay == null) {
            return;
        }

        m_position = m_boatDisplay.transform.position;
        m_position.y = m_offset.y;
        // The offset scales with the boat: x offset -2 at x scale 1.5 shifts by -3.
        m_position.x += m_offset.x * m_boatDisplay.transform.localScale.x;
        m_position.z += m_offset.z * m_boatDisplay.transform.localScale.z;

        m_rotation.y = m_boatDisplay.transform.eulerAngles.y;
        // The sprite's x and y follow the boat's x and z scale; with scale 1, the base 8 by 16 is
        // used as is.
        m_spriteGo.transform.localScale = new Vector3(m_baseScale.x * m_boatDisplay.transform.localScale.x, m_baseScale.y * m_boatDisplay.transform.localScale.z, 1);

        transform.position = m_position;
        transform.eulerAngles = m_rotation;

        m_spriteGo.SetActive(m_boatDisplay.ModelContainer.activeSelf);
    }


    public void Init(BoatDisplay boatDisplay, string prefixName) {
        name = string.Format("{0}_shadow", prefixName);
        m_boatDisplay = boatDisplay;
        // Init expects the sprite at child index 0 and calls LateUpdate once so the shadow is
        // placed immediately.
        m_spriteGo = transform.GetChild(0).gameObject;
        m_isInit = true;
        LateUpdate();
    }
}
