using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(MoveUIElementTo))]
public class TutorialSlide : MonoBehaviour
{
	[SerializeField] private FadeUI m_titleAnim; 					// Reference to the title animation.
	[SerializeField] private TutoSlideLoadable[] m_loadables; 		// List of element to wait until loaded before playing the animation.

	#region System
	private MoveUIElementTo m_anim;									// Movement animation.
	private int m_numToLoad; 										// Number of elements to load.
	#endregion

	private MoveUIElementTo _Anim
	{
		get
		{
			if (m_anim == null) {
				m_anim = GetComponent<MoveUIElementTo> ();
			}
			return m_anim;
		}
	}

	/// <summary>
	/// Play this instance.
	/// </summary>
	public void Play()
	{
		gameObject.SetActive (true);
		_Anim.SetTween ();

		m_numToLoad = m_loadables.Length;
		if (m_numToLoad == 0) {
			_OnOneLoaded ();
		} else {
			// Load loadables.
			for (int i = 0; i < m_numToLoad; i++) {
				m_loadables [i].Load (_OnOneLoaded);
			}
		}
	}

	public void Stop()
	{
		int numLoadable = m_loadables.Length;
		for (int i = 0; i < numLoadable; i++) {
			m_loadables [i].Stop ();
		}
	}

	private void _OnOneLoaded()
	{
		m_numToLoad--;
		if (m_numToLoad > 0) {
			return;
		}
		// Wait for the layouts to compute positions.
		Invoke ("_PlayAnim", 0.1f);
	}

	private void _PlayAnim()
	{
		_Anim.AddOnFinishedEventListener (_OnStarted);
		_Anim.Play ();
	}

	private void _OnStarted()
	{
		if (m_titleAnim != null) {
			m_titleAnim.Play (false);
		}
		int numLoadable = m_loadables.Length;
		for (int i = 0; i < numLoadable; i++) {
			m_loadables [i].Play ();
		}
	}
}
