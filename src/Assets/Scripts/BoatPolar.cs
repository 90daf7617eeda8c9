/*
 * Holds a boat's performance profile loaded from a GameSparks data object. FromGSData fills the
 * top-level ratios, then the foil, hull and winch sub-objects and the sail speed tables, with each
 * nested class reading its own block through its own FromGSData. Every property has a private
 * setter, so values change only through these loaders. Missing numeric keys fall back to defaults,
 * 1 at the top level and 0 inside the nested classes, while a missing _id makes the whole load
 * report failure.
 */
using System.Collections.Generic;
using System.Text;
using GameSparks.Core;
using UnityEngine;

// -------------------------------------------

[System.Serializable]
public class BoatPolar
{
	// -----------------------------------------------
	// MEMBERS

	public int				_id						{ get; private set; }
	public string			label					{ get; private set; }

	public float			globalSpeedRatio		{ get; private set; }
	public float			iceSpeedRatio			{ get; private set; }

	public float			autoSailChangeTolerance	{ get; private set; }		// tolerance pour les changements automatiques de voile (en nœuds)

	public Foil				foil					{ get; private set; }
	public Hull				hull					{ get; private set; }
	public Winch			winch					{ get; private set; }

	public List<int>		tws						{ get; private set; }
	public List<int>		twa						{ get; private set; }
	public List<Sail>		sail					{ get; private set; }

	public long				timeStamp				{ get; private set; }

	public bool				FromGSData				(GSData data)
	{
		int?				id		= data.GetInt("_id");
		// A missing _id becomes -1, and any negative id skips the load and returns false, leaving
		// the earlier values in place.
		_id			= id.HasValue ? id.Value : -1;

		if (_id >= 0)
		{
			// The time stamp is taken from server settings rather than from the data, so it
			// records the server's last polar update time.
			timeStamp					= Game.ServerSettings.lastPolarUpdate;

			label						= data.GetString("label");

			globalSpeedRatio			= data.GetFloat("globalSpeedRatio") ?? 1f;
			iceSpeedRatio				= data.GetFloat("iceSpeedRatio") ?? 1f;

			autoSailChangeTolerance		= data.GetFloat("autoSailChangeTolerance") ?? 1f;

			// ***

			foil						= new Foil();
			// Sub-objects are replaced by new instances on each load rather than updated in place.
			foil.FromGSData(data.GetGSData("foil"));

			hull						= new Hull();
			hull.FromGSData(data.GetGSData("hull"));

			winch						= new Winch();
			winch.FromGSData(data.GetGSData("winch"));

			foil						= new Foil();
			foil.FromGSData(data.GetGSData("foil"));

			// ***

			tws							= data.GetIntList("tws");
			twa							= data.GetIntList("twa");

			// ***

			sail						= new List<Sail>();

			// Each entry of the sail list becomes one Sail in the same order, so sail indices
			// follow the order of the received list.
			List<GSData>	gsSail		= data.GetGSDataList("sail");
			foreach (GSData s in gsSail)
			{
				Sail s0 = new Sail();
				s0.FromGSData(s);
				sail.Add(s0);
			}

			return true;
		}

		return false;
	}

	// -----------------------------------------------
	// STRUCTS

	[System.Serializable]
	public class			Foil
	{
		public float		speedRatio				{ get; private set; }

		public int			twaMin					{ get; private set; }
		public int			twaMax					{ get; private set; }
		public int			twaMerge				{ get; private set; }

		public int			twsMin					{ get; private set; }
		public int			twsMax					{ get; private set; }
		public int			twsMerge				{ get; private set; }

		public void			FromGSData				(GSData data)
		{
			// Inside the nested classes an absent key yields 0, so a missing speedRatio here gives
			// a ratio of 0, unlike the top-level ratios, which default to 1.
			speedRatio		= data.GetFloat("speedRatio") ?? 0;

			twaMin			= data.GetInt("twaMin") ?? 0;
			twaMax			= data.GetInt("twaMax") ?? 0;
			twaMerge		= data.GetInt("twaMerge") ?? 0;

			twsMin			= data.GetInt("twsMin") ?? 0;
			twsMax			= data.GetInt("twsMax") ?? 0;
			twsMerge		= data.GetInt("twsMerge") ?? 0;
		}
	}

	[System.Serializable]
	public class			Hull
	{
		public float		speedRatio				{ get; private set; }

		public void			FromGSData				(GSData data)
		{
			speedRatio		= data.GetFloat("speedRatio") ?? 0;
		}
	}

	[System.Serializable]
	public class			Tack
	{
		public int			stdTimerSec				{ get; private set; }		// seconds
		public float		stdRatio				{ get; private set; }		// xx %

		public int			proTimerSec				{ get; private set; }
		public float		proRatio				{ get; private set; }

		public void			FromGSData				(GSData data)
		{
			stdTimerSec	= data.GetInt("stdTimerSec") ?? 0;
			stdRatio	= data.GetFloat("stdRatio") ?? 0;

			proTimerSec	= data.GetInt("proTimerSec") ?? 0;
			proRatio	= data.GetFloat("proRatio") ?? 0;
		}
	}

	[System.Serializable]
	public class			Gybe
	{
		public int			stdTimerSec				{ get; private set; }
		public float		stdRatio				{ get; private set; }

		public int			proTimerSec				{ get; private set; }
		public float		proRatio				{ get; private set; }

		public void			FromGSData				(GSData data)
		{
			stdTimerSec	= data.GetInt("stdTimerSec") ?? 0;
			stdRatio	= data.GetFloat("stdRatio") ?? 0;

			proTimerSec	= data.GetInt("proTimerSec") ?? 0;
			proRatio	= data.GetFloat("proRatio") ?? 0;
		}
	}

	[System.Serializable]
	public class			SailChange
	{
		public int			stdTimerSec				{ get; private set; }
		public float		stdRatio				{ get; private set; }

		public int			proTimerSec				{ get; private set; }
		public float		proRatio				{ get; private set; }

		public void			FromGSData				(GSData data)
		{
			stdTimerSec	= data.GetInt("stdTimerSec") ?? 0;
			stdRatio	= data.GetFloat("stdRatio") ?? 0;

			proTimerSec	= data.GetInt("proTimerSec") ?? 0;
			proRatio	= data.GetFloat("proRatio") ?? 0;
		}
	}

	[System.Serializable]
	public class			Winch
	{
		/// <summary>
		/// Tack, gybe and sail change share one layout: a standard and a pro timer in seconds, each
		/// with a ratio.
		/// </summary>
		public Tack			tack					{ get; private set; }
		public Gybe			gybe					{ get; private set; }
		public SailChange	sailChange				{ get; private set; }

		public void			FromGSData				(GSData data)
		{
			tack			= new Tack();
			tack.FromGSData(data.GetGSData("tack"));

			gybe			= new Gybe();
			gybe.FromGSData(data.GetGSData("gybe"));

			sailChange		= new SailChange();
			sailChange.FromGSData(data.GetGSData("sailChange"));
		}
	}

	[System.Serializable]
	public class			Sail
	{
		public int			id						{ get; private set; }
		public string		name					{ get; private set; }

		public	List<List<float>>	speed			{ get; private set; }

		public void			FromGSData				(GSData data)
		{
			id			= data.GetInt("id") ?? 0;
			name		= data.GetString("name");

			// speed is read from the raw BaseData dictionary as nested object lists. Each inner
			// value is unboxed as double and then narrowed to float, so every element must be a
			// boxed double; an element of any other boxed type throws InvalidCastException.
			object			tmpS		= (data.BaseData["speed"]);
			List<object>	tmpSL		= tmpS as List<object>;

			// ***

			speed						= new List<List<float>>();

			// Row and column order are kept as received: speed[r][c] is the c-th value of the r-th
			// inner list.
			foreach (object o in tmpSL)
			{
				List<object>	tmpRow		= o as List<object>;

				List<float>		tmpVal		= new List<float>();

				foreach (object v in tmpRow)
				{
					tmpVal.Add((float)((double)v));
				}

				speed.Add(tmpVal);
			}
		}
	}
}
