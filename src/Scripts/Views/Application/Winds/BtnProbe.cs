/*
 * Toggles a probe object and a companion toggle object together; the probe starts hidden on Awake.
 */
using UnityEngine;

public class BtnProbe : MonoBehaviour
{
    [SerializeField] private GameObject m_probeGameObject;
    [SerializeField] private GameObject m_mouseWindDataGameObject;
    [SerializeField] private GameObject m_toggleGameObject;

    private void Awake()
    {
        m_probeGameObject.SetActive(false);
    }

    public void OnClick()
    {
        // The toggle follows the probe's state, not its own, so both stay in step.
        bool newValue = !m_probeGameObject.activeSelf;
        m_probeGameObject.SetActive(newValue);
        m_toggleGameObject.SetActive(newValue);
    }
}
