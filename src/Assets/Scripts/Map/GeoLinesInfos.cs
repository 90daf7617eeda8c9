/*
 * Places and labels one grid-line marker. Set rescales the font and label offset only when the
 * scale changes, then reparents, moves and retitles the object and can activate it. Disabling
 * clears the text.
 */
using UnityEngine;
using TMPro;

public class GeoLinesInfos : MonoBehaviour 
{
	#region public members

	[SerializeField]
	private TextMeshPro m_label;

	[SerializeField]
	private Vector3 m_nonScalableLabelPosition = Vector3.zero;

	[SerializeField]
	private Vector3 m_scalableLabelPosition = Vector3.zero;

	[SerializeField]
	private int m_baseFontSize = 20;
	#endregion

	#region private members
	private float m_previousScale = 0f;
	#endregion

	#region private methods
	private void OnDisable()
	{
		m_label.text = string.Empty;
	}

	/// <summary>
	/// Set current display of geoLine
	/// </summary>
	/// <param name="scale">Scale of object</param>
	/// <param name="position">LocalPosition of the gameObject</param>
	/// <param name="text">text to show</param>
	/// <param name="shouldEnable">True to enable gameObject</param>
	public void Set(float scale, Vector3 position, string text = null, bool shouldEnable = true, Transform parent = null)
	{
        // m_previousScale starts at 0, so the first non-zero scale always applies. For example,
        // base 20 at scale 1.5 gives font size 30, and the label sits at the fixed offset plus 1.5
        // times the scalable offset.
        if (m_previousScale != scale)
        {
            m_label.fontSize = Mathf.RoundToInt(m_baseFontSize * scale);
            m_label.transform.localPosition = m_nonScalableLabelPosition + m_scalableLabelPosition * scale;
            m_previousScale = scale;
        }

	    // Reparenting keeps local values, and the world position is then set directly.
	    if (parent != null) transform.SetParent(parent, false);
        transform.position = position;

        if (text != null) m_label.text = text;
        if (shouldEnable) gameObject.SetActive(true);
	}
	#endregion
}
