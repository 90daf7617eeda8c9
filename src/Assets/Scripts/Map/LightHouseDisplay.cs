/*
 * Drives a lighthouse marker on the map. It raises Unity events when the player's boat state
 * reports arrival, or in a record race for any other state. It checks once on enable from the
 * current in-game state and then on every refresh broadcast. While the map moves, the model is
 * hidden past 55% of the grid width or height from the origin and shown again inside it.
 * SetYRotation turns the container to a heading and tilts the model along it.
 */
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Light house display.
/// </summary>
public class LightHouseDisplay : MonoBehaviour
{
	#region events
	/// <summary>
	/// Wraps the serialized UnityEvent, so listeners added from code and listeners wired in the
	/// Inspector fire from the same Invoke.
	/// </summary>
	public event UnityAction OnBoatArrived
	{
		add
		{
			onBoatArrived.AddListener(value);
		}
		remove
		{
			onBoatArrived.RemoveListener(value);
		}
	}

	public event UnityAction OnBoatStarted
	{
		add
		{
			onBoatStarted.AddListener(value);
		}
		remove
		{
			onBoatStarted.RemoveListener(value);
		}
	}
	#endregion

	#region unity events
	[SerializeField] private UnityEvent onBoatArrived = new UnityEvent();
	[SerializeField] private UnityEvent onBoatStarted = new UnityEvent();
	#endregion

	#region public members
	[SerializeField]
	private Transform m_modelTransform;
	#endregion

	#region private members
	private MapDisplayGrid m_grid;
	private Transform m_rootTransform;
	#endregion

	#region private member
	[SerializeField]
	private Transform m_modelContainerTransform;
	[SerializeField]
	private float m_maxLeanDegrees = 40f;

	private float m_currYRotation;
	#endregion
	#region private methods
	// Use this for initialization
	private void OnEnable()
	{
		if (m_grid == null)
		{
			m_grid = GameObject.FindGameObjectWithTag("MapDisplay").GetComponent<MapDisplayGrid>();
		}
		if (m_rootTransform == null)
		{
			m_rootTransform = transform;
		}
		// Race data exists only in the in-game state; applying the current boat state here lets
		// the events fire before the first refresh broadcast.
		if (Game.Instance != null && Game.Instance.FSM.CurrState is StateInGame)
		{
			DataBoatState boatState = (Game.Instance.FSM.CurrState as StateInGame).EnterRaceData.CurrentBoatState.boatState;

			OnBoatStateRefreshed(boatState);
		}
		// Paired with the removal in OnDisable, so a disabled marker receives no refreshes.
		RefreshManager.OnBoatStateRefreshed += OnBoatStateRefreshed;
	}

	// Update is called once per frame
	private void Update()
	{
		// When the map is still, the model keeps whatever visibility it last had.
		if (m_grid == null || m_grid.IsMapStill)
		{
			return;
		}

		//hide modelTransform instead of script
		Vector3 pos = m_rootTransform.position;
		if (Mathf.Abs(pos.x) > MapDisplayGrid.Width * 0.55f || Mathf.Abs(pos.z) > MapDisplayGrid.Height * 0.55f)
		{
			if (m_modelTransform.gameObject.activeSelf)
				m_modelTransform.gameObject.SetActive(false);
			return;
		}

		if (!m_modelTransform.gameObject.activeSelf)
			m_modelTransform.gameObject.SetActive(true);
	}

	/// <summary>
	/// Raises the boat state refreshed event.
	/// </summary>
	/// <param name="boatState">Boat state.</param>
	private void OnBoatStateRefreshed(DataBoatState boatState)
	{
		if (boatState.state == StateInRace.arrived)
		{
			if (onBoatArrived != null)
			{
				onBoatArrived.Invoke();
			}
		}
		else if (Game.Instance.FSM.CurrState.RaceInfos.raceType == RaceType.record)
		{
			if (onBoatStarted != null)
			{
				onBoatStarted.Invoke();
			}
		}
	}

	/// <summary>
	/// Sets the Y rotation of the boat
	/// </summary>
	/// <param name="rotY"></param>
	public void SetYRotation(float rotY)
	{
		// Exact equality skips recomputing for a repeated heading.
		if (m_currYRotation == rotY)
		{
			return;
		}

		m_currYRotation = rotY;
		// The lean is split between X and Z by the heading; with the default of 40, rotY 0 gives
		// (40, 0, 0) and rotY 90 gives about (0, 0, 40).
		float rotYRad = rotY * Mathf.PI / 180f;
		Vector3 tiltXYZ = new Vector3(Mathf.Cos(rotYRad) * m_maxLeanDegrees, 0f, Mathf.Sin(rotYRad) * m_maxLeanDegrees);
		m_modelTransform.localRotation = Quaternion.Euler(tiltXYZ);
		m_modelContainerTransform.localRotation = Quaternion.Euler(Vector3.up * rotY);
	}

	private void OnDisable()
	{
		RefreshManager.OnBoatStateRefreshed -= OnBoatStateRefreshed;
	}

	#endregion
}
