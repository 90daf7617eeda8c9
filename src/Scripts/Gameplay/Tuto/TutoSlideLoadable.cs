using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Tuto part loadable.
/// </summary>
public abstract class TutoSlideLoadable : MonoBehaviour
{
	#region Properties
	/// <summary>
	/// Gets a value indicating whether this <see cref="TutoSlideLoadable"/> is started.
	/// </summary>
	/// <value><c>true</c> if is started; otherwise, <c>false</c>.</value>
	public bool IsStarted
	{
		get
		{ 
			return m_isStarted;
		}
	}
	/// <summary>
	/// Gets a value indicating whether this <see cref="TutoSlideLoadable"/> is loaded.
	/// </summary>
	/// <value><c>true</c> if is loaded; otherwise, <c>false</c>.</value>
	public bool IsLoaded
	{
		get; // Can only be protected set
		protected set;
	}
	#endregion

	#region Protected members
	protected bool m_isStarted;											// Whether this element was started.
	#endregion

	#region Public methods
	/// <summary>
	/// Method that loads this instance. Should be overriden if the TutoSlideLoadable has to do some steps when being loaded.
	/// </summary>
	public virtual void Load(Action callback)
	{
		StartCoroutine(_Load (callback));
	}
	/// <summary>
	/// Called when the gameobject that owns this component gets disactivated. Stops this instance.
	/// </summary>
	protected virtual void OnDisable()
	{
		Stop ();
	}
	/// <summary>
	/// Plays the TutoElement.
	/// </summary>
	public virtual void Play()
	{
		m_isStarted = true;
	}
	/// <summary>
	/// Stop this instance.
	/// When overriden, call at the end: <code>base.Stop()</code>
	/// </summary>
	public virtual void Stop()
	{
		StopAllCoroutines();
		m_isStarted = false;
	}
	#endregion

	#region Private methods
	/// <summary>
	/// Method that Loads this instance. Should be overriden if the TutoSlideLoadable has to do some steps when being loaded.
	/// </summary>
	protected virtual IEnumerator _Load (Action callback)
	{
		yield return null;
		IsLoaded = true;
		if (callback != null) {
			callback ();
		}
	}
	#endregion
}
