/*
 * Keeps a best-VMG readout in step with the leg selected in a program list. The three listeners
 * registered on enable all funnel into Refresh, which reads the selected leg's wind angle, sail
 * and position and passes them to the base class's Refresh overload along with the hours elapsed
 * since that leg's time stamp.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// -------------------------------------------

public class BestVMGProgram : BestVMGBase<BestVMGProgram>
{
	// -----------------------------------------------
	// INSPECTOR

	[SerializeField] private ProgramControlManager		m_controlManager		= null;


	// -----------------------------------------------
	// MAIN

	protected override void		OnEnable	()
	{
		// The same method references are passed to the Remove calls in OnDisable, so each one can
		// be matched there.
		m_controlManager.AddSelectAndUpdateEventListener(_OnSelectOrUpdate);
		m_controlManager.AddUpdateListener(_OnUpdate);
		m_controlManager.AddSelectIndexEventListener(_OnSelectIndex);

		Refresh();
	}

	private void				OnDisable	()
	{
		m_controlManager.RemoveSelectAndUpdateEventListener(_OnSelectOrUpdate);
		m_controlManager.RemoveUpdateListener(_OnUpdate);
		m_controlManager.RemoveSelectIndexEventListener(_OnSelectIndex);
	}

	public override void		Refresh	()
	{
		// While the game, wind manager or control manager is missing, nothing is reset and the
		// readout keeps its previous values.
		if (Game.Instance == null || Game.Instance.WindsManager == null || m_controlManager == null) return;

		// ***

		int					selectedLeg			= m_controlManager.SelectionIndex;
		List<ProgData>		legs				= m_controlManager.ProgList;

		// ***

		if (selectedLeg < 0 || selectedLeg >= legs.Count) { Reset(); return; }

		// ***

		ProgData			progData			= legs[selectedLeg];

		// A leg with any NaN field returns without Reset, unlike an out-of-range index, so the
		// last shown values stay on screen.
		if (float.IsNaN(progData.Twa) || float.IsNaN(progData.Heading) || float.IsNaN(progData.Lat) || float.IsNaN(progData.Lon)) return;

		// ***

		float				deltaHours			= (Game.Instance.WindsManager.CurrentTimeStampS - progData.TimeStamp) / 3600f;

		// deltaHours is the gap in seconds divided by 3600: a leg stamped 5400 s before the wind
		// manager's current time gives 1.5.
		Refresh(progData.Twa, progData.PresumedSail, progData.Lat, progData.Lon, deltaHours);
	}

	// -----------------------------------------------
	// LISTENERS

	private void				_OnSelectOrUpdate	(int index, BoatAction boatAction)
	{
		Refresh();
	}

	private void				_OnUpdate			(BoatAction boatAction)
	{
		Refresh();
	}

	private void				_OnSelectIndex		(int index)
	{
		Refresh();
	}
}
