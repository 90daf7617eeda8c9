/*
 * Animates a ranking progression graph drawn as a mesh whose vertices form three rows of ranks×2
 * entries each. On enable, once initialized, the second and third rows are flattened and the
 * current rank label is hidden. Update then raises the second row to its stored heights, with a
 * staggered start per vertex. It keeps the third row one line thickness above the second and fades
 * the label in with the last vertex. When the animation time is reached, the stored vertices are
 * restored and the animation stops.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressionGraph : MonoBehaviour
{
	#region EXPOSED MEMBERS
	[SerializeField] private MeshFilter m_meshFilter;
	[SerializeField] private MeshRenderer m_meshRenderer;

	[SerializeField] private AnimationCurve m_rankingProgression;

	[SerializeField] private RawImage m_renderTextureImage;
	[SerializeField] private float m_lineThickness = 0.5f;

	[SerializeField] private Text m_labelRankingCurrent;
	[SerializeField] private Text m_labelRankingBest;
	[SerializeField] private Text m_labelRankingWorst;
	[SerializeField] private Text m_labelStart;
	[SerializeField] private Text m_labelNow;

	[SerializeField] private Text m_labelOrdinateGraphTitle;

	[SerializeField] private Text[] m_labelDates;
	/// <summary>
	/// Rising vertices start this far below zero, because their height is eased from minus this
	/// value up to the stored height.
	/// </summary>
	private float m_halfTargetHeight = 13.0f;

	[SerializeField] private Color m_labelRankingCurrentColor;
	[SerializeField] private Color m_labelRankingCurrentContainerColor;
	[SerializeField] private Image m_labelCurrentRankContainer;

	[SerializeField] private float m_animTimeS = 1.0f;
	[SerializeField] private Transitions.Type m_animTransitionType = Transitions.Type.easeOut;
	#endregion

	#region PRIVATE MEMBERS
	private int[] m_progressionRanks = new int[0];

	private float m_currentTimePassedS = 0;

	private bool m_isInit = false;
	private bool m_isAnimating = false;

	private Mesh m_mesh;
	private Vector3[] m_vertices;
	private Vector3[] m_animVertices;
	#endregion

	#region BEHAVIOUR
	void OnEnable()
	{
		if (!m_isInit)
		{
			return;
		}

		Color currentColor = m_labelRankingCurrentColor;
		Color currentContainerColor = m_labelRankingCurrentContainerColor;
		currentColor.a = currentContainerColor.a = 0;
		m_labelRankingCurrent.color = currentColor;
		m_labelCurrentRankContainer.color = currentContainerColor;
		m_currentTimePassedS = 0;

		// Works on a copy so that m_vertices keeps the final positions, which Update restores at
		// the end.
		m_animVertices = m_vertices.Clone() as Vector3[];

		int lineCount = m_progressionRanks.Length * 2;
		int sectionCount = 3; // 2 +1
		for (int sectionIndex = 1, vertexIndex = lineCount; sectionIndex < sectionCount; ++sectionIndex)
		{
			for (int lineIndex = 0; lineIndex < lineCount; ++lineIndex, ++vertexIndex)
			{
				Vector3 newPos = m_animVertices[vertexIndex];
				newPos.y = 0;
				m_animVertices[vertexIndex] = newPos;
			}
		}

		m_mesh.vertices = m_animVertices;
		m_mesh.RecalculateNormals();
		m_isAnimating = true;
	}

	void Update()
	{
		if (!m_isInit)
		{
			return;
		}

		if (!m_isAnimating)
		{
			return;
		}

		m_currentTimePassedS += Time.deltaTime;

		int lineCount = m_progressionRanks.Length * 2;
		int sectionCount = 3; // 2 +1
		// A duration of zero or less finishes at once instead of dividing by zero.
		float t = m_animTimeS <= 0 ? 1f : (m_currentTimePassedS / m_animTimeS); 
		if (t >= 1)
		{
			m_labelRankingCurrent.color = m_labelRankingCurrentColor;
			m_labelCurrentRankContainer.color = m_labelRankingCurrentContainerColor;
		    m_currentTimePassedS = 0;
			m_isAnimating = false;
			m_animVertices = null;

			m_mesh.vertices = m_vertices;
			m_mesh.RecalculateNormals();
		}
		else
		{
			Vector3 newPos;
			// Each vertex starts later by this step, yet all of them end at m_animTimeS. For
			// example, 4 ranks give 8 vertices per row, and a 1 s duration gives a step of about
			// 0.083 s, so vertex 6 starts at 0.5 s and has 0.5 s to rise.
			float animTimeOffset = m_animTimeS / (lineCount * 1.5f);
			float val;
			for (int sectionIndex = 1, vertexIndex = lineCount; sectionIndex < sectionCount; ++sectionIndex)
			{
				for (int lineIndex = 0; lineIndex < lineCount; ++lineIndex, ++vertexIndex)
				{
					if (sectionIndex == 1)
					{
						t = (m_currentTimePassedS - (animTimeOffset * lineIndex)) / (m_animTimeS - (animTimeOffset * lineIndex));
						if (t < 0)
						{
							t = 0;
						}
						else if (t > 1f)
						{
							t = 1f;
						}

						newPos = m_animVertices[vertexIndex];
						newPos.y = (m_vertices[vertexIndex].y + m_halfTargetHeight) * (val = Transitions.getTransition(m_animTransitionType, t)) - m_halfTargetHeight;

						// The current rank label fades in together with the last vertex of the
						// row.
						if (lineIndex == lineCount - 1)
						{
							Color currentColor = m_labelRankingCurrentColor;
							Color currentContainerColor = m_labelRankingCurrentContainerColor;
							currentColor.a *= val;
							currentContainerColor.a *= val;
							m_labelRankingCurrent.color = currentColor;
							m_labelCurrentRankContainer.color = currentContainerColor;
						}
					}
					else
					{
						newPos = m_animVertices[vertexIndex];
						// Each third-row vertex follows the same vertex in the second row, offset
						// upward by the line thickness.
						newPos.y = m_animVertices[vertexIndex - lineCount].y + m_lineThickness;
					}

					m_animVertices[vertexIndex] = newPos;
				}
			}

			m_mesh.vertices = m_animVertices;
			m_mesh.RecalculateNormals();
		}
	}
	#endregion

	#region INIT
	public bool Init(int[] progressionRanks, int minNumPoints = 3)
	{
		m_isInit = false;

		return false;
	}
	#endregion

	#region PRIVATE METHODS
	private void _ResetLabels()
	{
		m_labelRankingCurrent.text = string.Empty;
		// Best and worst show a dash until they are set; the other labels are blanked.
		m_labelRankingBest.text = "-";
		m_labelRankingWorst.text = "-";
		m_labelNow.text = string.Empty;
		m_labelStart.text = string.Empty;
		m_labelOrdinateGraphTitle.text = string.Empty;
		foreach (Text label in m_labelDates)
		{
			label.text = string.Empty;
		}
	}
	#endregion
}
