/*
 * Plays a group of Bump, MoveUIElementTo and FadeUI animations together as one loadable tutorial
 * slide element. Load fills any empty array from the children before the base load, Play starts
 * every animation, and Stop halts them. OnDisable stops them its own way and then calls the base
 * OnDisable, which calls Stop again.
 */
using UnityEngine;
using System;

/// <summary>
/// A basic implemenation used to bump and move tuto elements.
/// </summary>
public class TutoBumpsAndMove : TutoSlideLoadable
{
	#region Serialized
	[SerializeField] private Bump[] m_bumps; 				// Bumping animation on the element.
	[SerializeField] private MoveUIElementTo[] m_moves; 	// Simple movement.
	[SerializeField] private FadeUI[] m_fades; 				// Fade on a sprite.
	#endregion

	#region MonoBehaviour
	protected override void OnDisable()
	{
		int numBumps = m_bumps.Length;
		for (int i = 0; i < numBumps; i++) {
			// The same counter is reused for all three arrays; each loop reloads it from the
			// matching array's Length.
			m_bumps[i].IsEnabled = false;
		}
		numBumps = m_moves.Length;
		for (int i = 0; i < numBumps; i++) {
			m_moves[i].Stop (true);
		}
		numBumps = m_fades.Length;
		for (int i = 0; i < numBumps; i++) {
			m_fades[i].Stop ();
		}
		// The base OnDisable calls Stop(), which dispatches to this class's override, so after the
		// loops above every move and fade also gets Stop(false) and m_isStarted is cleared.
		base.OnDisable();
	}
	#endregion

	#region TutoElement
	/// <summary>
	/// Load this instance.
	/// </summary>
	public override void Load(Action callback)
	{
		// Arrays filled in the inspector win, and children are searched only when an array is null
		// or empty; Play, Stop and OnDisable read Length directly.
		if (m_bumps == null || m_bumps.Length == 0) {
			m_bumps = GetComponentsInChildren<Bump> ();
		}
		if (m_moves == null || m_moves.Length == 0) {
			m_moves = GetComponentsInChildren<MoveUIElementTo> ();
		}
		if (m_fades == null || m_fades.Length == 0) {
			m_fades = GetComponentsInChildren<FadeUI> ();
		}
		// The base Load starts _Load, which waits one frame, sets IsLoaded and then calls the
		// callback.
		base.Load (callback);
	}
	/// <summary>
	/// Stop this instance.
	/// </summary>
	public override void Stop()
	{
		int numBumps = m_bumps.Length;
		for (int i = 0; i < numBumps; i++) {
			m_bumps[i].IsPaused = false;
		}
		numBumps = m_moves.Length;
		for (int i = 0; i < numBumps; i++) {
			m_moves[i].Stop (false);
		}
		numBumps = m_fades.Length;
		for (int i = 0; i < numBumps; i++) {
			m_fades[i].Stop (false);
		}
		// Called last so the base can stop all coroutines and clear m_isStarted after the
		// animations are halted.
		base.Stop ();
	}
	/// <summary>
	/// Play this instance.
	/// </summary>
	public override void Play()
	{
		int numBumps = m_bumps.Length;
		for (int i = 0; i < numBumps; i++) {
			m_bumps[i].IsEnabled = true;
		}
		numBumps = m_moves.Length;
		for (int i = 0; i < numBumps; i++) {
			m_moves[i].Play();
		}
		numBumps = m_fades.Length;
		for (int i = 0; i < numBumps; i++) {
			m_fades[i].Play (false);
		}
		// Sets m_isStarted after every animation has been started.
		base.Play();
	}
	#endregion
}
