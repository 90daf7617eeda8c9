/*
 * Tints a compass's cursor images and its contour image to show how the boat's true wind angle
 * (TWA) compares with the best or worst VMG angle for the current sail. The inputs are kept in a
 * shared Setup, filled either from the local player by Refresh() or explicitly by the Refresh
 * overload, for example for a position some hours ahead. _Refresh then branches on the sail's wind
 * type. For upwind and downwind sails it first scans whole-degree TWAs, computing VMG from VPP
 * speeds at the local wind, and stores the best one. Reaching sails use fixed bounds instead.
 * Setting IsEnabled to false makes the next _Refresh restore the regular colors.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

// -------------------------------------------

public class BestVMGBase<T> : Singleton<T> where T : Singleton<T>
{
	// -----------------------------------------------
	// MEMBERS

	[SerializeField]	protected Image[]			m_compassCursors				= null;
	[SerializeField]	protected Image				m_compassContour				= null;

	/// <summary>
	/// Only affects TWAs past the far bound (m_twaBoundReachingTypeDownwind or
	/// m_twaBoundUpwindTypeDownwind, or past the computed best downwind angle). When false, those
	/// angles keep the regular colors instead of fading toward m_colorWorstVMG.
	/// </summary>
	[SerializeField]	protected bool				m_shouldAllowDownwindBadVMG		= false;

	protected			VMGData						m_downwindBestVMG;
	protected			VMGData						m_upwindBestVMG;

	[SerializeField]	protected float				m_twaBoundUpwindTypeDownwind	= 160f;			// pour des sails upwind, au-dessus de ce twa, on considère que c’est déjà mauvais, et en dessous de ce twa, c’est le meilleur
	[SerializeField]	protected float				m_twaBoundDownwindTypeUpwind	= 80f;			// pour des sails downwind, en dessous de ce twa, on considère que c’est déjà mauvais, et au-dessus de ce twa, c’est le meilleur
	[SerializeField]	protected float				m_twaBoundReachingTypeDownwind	= 160f;			// meilleur VMG Reaching
	[SerializeField]	protected float				m_twaBoundReachingTypeUpwind	= 55f;			// meilleur VMG Reaching

	/// <summary>
	/// Each scan steps one degree and includes both ends, so the defaults test 29 angles upwind
	/// (32..60) and 61 downwind (110..170).
	/// </summary>
	[SerializeField]	protected float				m_minTwaBoundVMGCheckUpwind		=  32f;			// quand on check vers quel twa aller pour opti le VMG, on commence à check à partir de ce twa
	[SerializeField]	protected float				m_maxTwaBoundVMGCheckUpwind		=  60f;			// ..., et on arrête de check ici

	[SerializeField]	protected float				m_minTwaBoundVMGCheckDownwind	= 110f;			// sails downwind, start VMG check
	[SerializeField]	protected float				m_maxTwaBoundVMGCheckDownwind	= 170f;			// .., stop VMG check

	[SerializeField]	protected Color				m_colorCursorRegular			= "0096FFFF".FromHexa();
	[SerializeField]	protected Color				m_colorContourRegular			= Color.white;
	[SerializeField]	protected Color				m_colorWorstVMG					= "C53030FF".FromHexa();
	[SerializeField]	protected Color				m_colorBestVMG					= "00C800FF".FromHexa();


	// -----------------------------------------------
	// STRUCTS

	[Serializable]
	protected class		Setup
	{
		/// <summary>
		/// NaN marks a value as not yet set; IsValid rejects the setup until all four floats hold
		/// numbers.
		/// </summary>
		public float			Twa				= float.NaN;
		public Constants.SailsId	SailId		= Constants.SailsId.Jib;
		public float			Lat				= float.NaN;
		public float			Lon				= float.NaN;
		public float			DeltaHours		= float.NaN;

		public bool				IsValid		{ get { return !(float.IsNaN(Twa) || float.IsNaN(Lat) || float.IsNaN(Lon) || float.IsNaN(DeltaHours)); } }

		/// <summary>
		/// Returns false and leaves the previous values untouched when there is no game, players
		/// manager or local player. DeltaHours 0 means the wind is read at the wind manager's start
		/// time.
		/// </summary>
		public bool				FromPlayer	()
		{
			if (Game.Instance == null || Game.Instance.PlayersManager == null) return false;

			PlayerMe			player		= Game.Instance.PlayersManager.Me;
			if (player == null) return false;

			Twa								= player.Twa;
			SailId							= player.SailIdNoAuto;
			Lat								= player.Latitude;
			Lon								= player.Longitude;
			DeltaHours						= 0f;

			return true;
		}
	}

	[SerializeField] protected Setup		m_setup	= new Setup();


	// -----------------------------------------------
	// MAIN

	protected bool				m_isEnabled		= true;

	// ***

	public bool					IsEnabled
	{
		get																				{ return m_isEnabled; }
		set
		{
			// Setting the same value does nothing, so no refresh runs.
			if (value == m_isEnabled) return;

			// ***

			m_isEnabled			= value;

			// When the value is false, _Refresh resets the colors to regular, but only if
			// FromPlayer succeeded first.
			Refresh();
		}
	}

	// ***

	protected override void		OnAwake			()
	{
		_Clear();
	}

	protected virtual void		OnEnable		()
	{
		Refresh();
	}

	public void					Reset			()
	{
		_Clear();

		// ***

		if (m_compassContour != null) m_compassContour.color = m_colorContourRegular;

		int					n				= m_compassCursors != null ? m_compassCursors.Length : 0;
		Image				image;
		for (int i = 0; i < n; i++)
		{
			if ((image = m_compassCursors[i]) == null) continue;

			image.color		= m_colorCursorRegular;
		}
	}

	public virtual void			Refresh			()
	{
		// Without a local player no refresh happens, and the current colors stay as they are.
		if (!m_setup.FromPlayer()) return;

		// ***

		_Refresh();
	}

	/// <summary>
	/// Overwrites every setup field, so a later parameterless Refresh (for example from OnEnable)
	/// goes back to the player's values.
	/// </summary>
	public void					Refresh			(float twa, Constants.SailsId sailId, float lat, float lon, float deltaHours)
	{
		m_setup.Twa			= twa;
		m_setup.SailId		= sailId;
		m_setup.Lat			= lat;
		m_setup.Lon			= lon;
		m_setup.DeltaHours	= deltaHours;

		_Refresh();
	}

	private void				_Refresh		()
	{
		if (!m_isEnabled)
		{
			Reset();
			return;
		}

		// ***

		if (!m_setup.IsValid) return;
		// Game.Instance is not null-checked here, unlike in FromPlayer.
		if (Game.Instance.WindsManager == null) return;

		// ***

		Constants.SailsId		iSailId			= m_setup.SailId;
		int						iSailIndex		= (int) m_setup.SailId;

		float					twaDelta		= 360f;
		float					twa;

		Color					cursorColor		= m_colorCursorRegular;
		Color					contourColor	= m_colorContourRegular;

		// ***

		Constants.SailWindType	sailType		= Constants.GetSailWindType(iSailId);

		// Reaching: TWA below m_twaBoundReachingTypeUpwind fades toward worst. TWA above
		// m_twaBoundReachingTypeDownwind counts as bad only when allowed. Anything in between
		// keeps the regular colors.
		if (sailType == Constants.SailWindType.Reaching)
		{
			float				bestReaching	= m_twaBoundReachingTypeDownwind;
			float				worstReaching	= m_twaBoundReachingTypeUpwind;

			// The absolute value makes port and starboard angles (negative and positive TWA) give
			// the same color.
			twa									= Mathf.Abs(m_setup.Twa);

			// ***

			if (twa < worstReaching)
			{
				if ((twaDelta = worstReaching - twa) >= 10f)
				{
					cursorColor					= m_colorWorstVMG;
					contourColor				= m_colorWorstVMG;
				}
				else
				{
					// The fade spans 10 degrees. With the default bound of 55 and a TWA of 50,
					// twaDelta is 5 and t is 0.5, so the color is halfway between regular and
					// worst.
					float		t				= twaDelta / 10f;
					cursorColor					= Color.Lerp(m_colorCursorRegular, m_colorWorstVMG, t);
					contourColor				= Color.Lerp(m_colorContourRegular, m_colorWorstVMG, t);
				}
			}
			else if (twa > bestReaching)
			{
				if ((twaDelta = twa - bestReaching) >= 10f)
				{
					if (m_shouldAllowDownwindBadVMG)
					{
						cursorColor				= m_colorWorstVMG;
						contourColor			= m_colorWorstVMG;
					}
					else
					{
						cursorColor				= m_colorCursorRegular;
						contourColor			= m_colorContourRegular;
					}
				}
				else if (m_shouldAllowDownwindBadVMG)
				{
					float		t				= twaDelta / 10f;
					cursorColor					= Color.Lerp(m_colorCursorRegular, m_colorWorstVMG, t);
					contourColor				= Color.Lerp(m_colorContourRegular, m_colorWorstVMG, t);
				}
				else
				{
					cursorColor					= m_colorCursorRegular;
					contourColor				= m_colorContourRegular;
				}
			}
		}
		else if (sailType == Constants.SailWindType.Upwind)
		{
			// Wind is sampled at the setup position and time. If no data is available yet, the
			// method returns without changing any colors.
			WindData?		ws					= Game.Instance.WindsManager.GetWindData(m_setup.Lat, m_setup.Lon, Game.Instance.WindsManager.StartDeltaHours + m_setup.DeltaHours);
			if (ws == null) return;

			// ***

			float			speed;
			float			vmg;

			// Starting from VMG 0 means only angles with a positive upwind VMG can be chosen.
			// Because the test at 242 is strict, the lowest angle wins a tie.
			m_upwindBestVMG					= new VMGData();
			m_upwindBestVMG.VMG				= 0f;

			twa								= m_minTwaBoundVMGCheckUpwind;

			for (; twa <= m_maxTwaBoundVMGCheckUpwind; twa++)
			{
				// VMG is the projection of boat speed on the wind axis: cos(TWA) × speed. The
				// speed comes from the VPP table for this sail index and wind speed.
				vmg							= Mathf.Cos(twa * Mathf.Deg2Rad) * (speed = Game.Instance.VPPDataManager.GetVPPSpeedKnots(iSailIndex, ws.Value.SpeedKmh, twa));

				if (vmg > m_upwindBestVMG.VMG)
				{
					// The heading is wrapped with % 360 to keep it below 360.
					m_upwindBestVMG.Heading	= SailUtils.GetHeading(twa, ws.Value.AngleDegree) % 360f;
					m_upwindBestVMG.Speed	= speed;
					m_upwindBestVMG.VMG		= vmg;
					m_upwindBestVMG.TWA		= twa;
				}
			}

			// ***

			float		worstUpwind			= m_twaBoundUpwindTypeDownwind;
			float		bestUpwind			= m_upwindBestVMG.TWA;

			twa								= Mathf.Abs(m_setup.Twa);

			// Angles beyond m_twaBoundUpwindTypeDownwind (default 160) are judged the same way as
			// the far side of a reaching sail.
			if (twa > worstUpwind)
			{
				if ((twaDelta = twa - worstUpwind) >= 10f)
				{
					if (m_shouldAllowDownwindBadVMG)
					{
						cursorColor			= m_colorWorstVMG;
						contourColor		= m_colorWorstVMG;
					}
					else
					{
						cursorColor			= m_colorCursorRegular;
						contourColor		= m_colorContourRegular;
					}
				}
				else if (m_shouldAllowDownwindBadVMG)
				{
					float	t				= twaDelta / 10f;
					cursorColor				= Color.Lerp(m_colorCursorRegular, m_colorWorstVMG, t);
					contourColor			= Color.Lerp(m_colorContourRegular, m_colorWorstVMG, t);
				}
				else
				{
					cursorColor				= m_colorCursorRegular;
					contourColor			= m_colorContourRegular;
				}
			}
			else if (twa < bestUpwind)
			{
				if ((twaDelta = bestUpwind - twa) >= 10f)
				{
					cursorColor				= m_colorWorstVMG;
					contourColor			= m_colorWorstVMG;
				}
				else
				{
					// Pinching: with a best TWA of 42 and a TWA of 37, twaDelta is 5 and t is 0.5,
					// so the color is halfway from best to worst. At 32 or less the color is fully
					// worst.
					float	t				= twaDelta / 10f;
					cursorColor				= Color.Lerp(m_colorBestVMG, m_colorWorstVMG, t);
					contourColor			= Color.Lerp(m_colorBestVMG, m_colorWorstVMG, t);
				}
			}
			else if (Mathf.RoundToInt(twaDelta = twa - bestUpwind) == 0)
			{
				// Reached when the TWA is at or above the best angle and rounds to it, i.e. within
				// half a degree.
				cursorColor					= m_colorBestVMG;
				contourColor				= m_colorBestVMG;
			}
			else
			{
				// The color fades from best back to regular over 5 degrees. Color.Lerp clamps t to
				// 0..1. With a best of 42, a TWA of 44 gives t = 1 - 2/5 = 0.6. A TWA of 47 or
				// more gives t ≤ 0, which means fully regular.
				float	t					= 1f - twaDelta / 5f;
				cursorColor					= Color.Lerp(m_colorCursorRegular, m_colorBestVMG, t);
				contourColor				= Color.Lerp(m_colorContourRegular, m_colorBestVMG, t);
			}
		}
		else if (sailType == Constants.SailWindType.Downwind)
		{
			WindData?		ws					= Game.Instance.WindsManager.GetWindData(m_setup.Lat, m_setup.Lon, Game.Instance.WindsManager.StartDeltaHours + m_setup.DeltaHours);
			if (ws == null) return;

			// ***

			float			speed;
			float			vmg;

			// Past 90 degrees the cosine is negative, so the best downwind VMG is the most
			// negative one. Starting at 0 and keeping smaller values picks the fastest progress
			// away from the wind.
			m_downwindBestVMG				= new VMGData();
			m_downwindBestVMG.VMG			= 0f;

			twa								= m_minTwaBoundVMGCheckDownwind;

			for (; twa <= m_maxTwaBoundVMGCheckDownwind; twa++)
			{
				vmg							= Mathf.Cos(twa * Mathf.Deg2Rad) * (speed = Game.Instance.VPPDataManager.GetVPPSpeedKnots(iSailIndex, ws.Value.SpeedKmh, twa));

				if (vmg < m_downwindBestVMG.VMG)
				{
					m_downwindBestVMG.Heading				= SailUtils.GetHeading(twa, ws.Value.AngleDegree) % 360f;
					m_downwindBestVMG.Speed					= speed;
					m_downwindBestVMG.VMG					= vmg;
					m_downwindBestVMG.TWA					= twa;
				}
			}

			// ***

			float			bestDownwind	= m_downwindBestVMG.TWA;
			float			worstDownwind	= m_twaBoundDownwindTypeUpwind;

			twa								= Mathf.Abs(m_setup.Twa);

			// Angles below m_twaBoundDownwindTypeUpwind (default 80) fade to worst over 10
			// degrees, as on the reaching branch.
			if (twa < worstDownwind)
			{
				if ((twaDelta = worstDownwind - twa) >= 10f)
				{
					cursorColor				= m_colorWorstVMG;
					contourColor			= m_colorWorstVMG;
				}
				else
				{
					float	t				= twaDelta / 10f;
					cursorColor				= Color.Lerp(m_colorCursorRegular, m_colorWorstVMG, t);
					contourColor			= Color.Lerp(m_colorContourRegular, m_colorWorstVMG, t);
				}
			}
			else if (twa > bestDownwind)
			{
				if ((twaDelta = twa - bestDownwind) >= 10f)
				{
					if (m_shouldAllowDownwindBadVMG)
					{
						cursorColor			= m_colorWorstVMG;
						contourColor		= m_colorWorstVMG;
					}
					else
					{
						cursorColor			= m_colorCursorRegular;
						contourColor		= m_colorContourRegular;
					}
				}
				else
				{
					// Within 10 degrees past the best angle, the color fades from best toward
					// worst, or toward regular when bad downwind VMG is not flagged.
					float	t				= twaDelta / 10f;
					if (m_shouldAllowDownwindBadVMG)
					{
						cursorColor			= Color.Lerp(m_colorBestVMG, m_colorWorstVMG, t);
						contourColor		= Color.Lerp(m_colorBestVMG, m_colorWorstVMG, t);
					}
					else
					{
						cursorColor			= Color.Lerp(m_colorBestVMG, m_colorCursorRegular, t);
						contourColor		= Color.Lerp(m_colorBestVMG, m_colorContourRegular, t);
					}
				}
			}
			else if (Mathf.RoundToInt(twaDelta = bestDownwind - twa) == 0)
			{
				cursorColor					= m_colorBestVMG;
				contourColor				= m_colorBestVMG;
			}
			else
			{
				// Mirrors the upwind case on the near side. With a best of 150 and a TWA of 147, t
				// = 1 - 3/5 = 0.4.
				float	t					= 1f - twaDelta / 5f;
				cursorColor					= Color.Lerp(m_colorCursorRegular, m_colorBestVMG, t);
				contourColor				= Color.Lerp(m_colorContourRegular, m_colorBestVMG, t);
			}
		}

		// ***

		if (m_compassContour != null) m_compassContour.color	= contourColor;

		// Every cursor gets the same color; null entries in the array are skipped.
		int				n					= m_compassCursors != null ? m_compassCursors.Length : 0;
		Image			image;

		for (int i = 0; i < n; i++)
		{
			if ((image = m_compassCursors[i]) == null) continue;

			image.color							= cursorColor;
		}
	}

	// -----------------------------------------------
	// TOOLBOX

	private void				_Clear			()
	{
		// Discards both scan results. Called on Awake and from Reset.
		m_upwindBestVMG				= new VMGData();
		m_downwindBestVMG			= new VMGData();
	}
}
