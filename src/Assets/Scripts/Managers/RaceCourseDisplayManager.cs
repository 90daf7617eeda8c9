/*
 * Builds and maintains the map buoys for race course checkpoints. A checkpoint gets one buoy, or
 * two when it is displayed as a gate. Each update places the buoys on the display grid and scales
 * them to the grid resolution. It also marks them validated by comparing their group with the
 * player's next visible checkpoint, and toggles their rounding arrows. GateHelper pairs a
 * checkpoint helper with a drawn Vectrosity line and the coordinates behind it.
 */
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

internal struct GateHelper
{
	public int Number;
	public VectorLine Line;
	public List<Vector2> Coords;
	public CheckpointsHelper CheckpointHelper;
	public bool IsLast;

	public int GroupId { get { return CheckpointHelper.Infos.group; } }
	public bool IsValidated { get { return CheckpointHelper.IsGate && CheckpointHelper.IsValidated; } }
	/// <summary>
	/// Null when there are fewer than two coordinates; otherwise the segment runs from the first
	/// point to the last, so coords [A, B, C] give A to C.
	/// </summary>
	public CoordSegment? CoordSegment
	{
		get
		{
			int coordCount;
			if (Coords == null || (coordCount = Coords.Count) < 2)
				return null;
			return new CoordSegment(Coords[0], Coords[coordCount - 1]);
		}
	}

	/// <summary>
	/// Clearing the list affects every holder of that same list, while nulling the fields only
	/// resets this struct copy.
	/// </summary>
	public void Dispose()
	{
		VectorLine.Destroy(ref Line);
		Line = null;

		if (Coords != null)
			Coords.Clear();
		Line = null;
		Coords = null;
	}
}

internal struct CheckpointsHelper
{
	#region Variables
	private GameObject m_checkpointGo1;
	private GameObject m_checkpointGo2;
	private CheckpointArrows m_arrows1;
	private CheckpointArrows m_arrows2;
	private Checkpoint m_checkpointComp1;
	private Checkpoint m_checkpointComp2;
	#endregion
	#region Init
	/// <summary>
	/// The second buoy is created only for gate display and gets the suffix 1. The first buoy gets
	/// the suffix 0.
	/// </summary>
	public CheckpointsHelper(
		CheckpointInfos checkpointInfos, List<CheckpointInfos> allCheckpointInfos,
		MapDisplayGrid grid,
		Transform containerTransform,
		PlayerMe me,
		int id)
	{
		Infos = checkpointInfos;
		AllInfos = allCheckpointInfos;

		m_checkpointGo1 = Object.Instantiate(Resources.Load("Prefabs/Checkpoint/CheckpointBuoy")) as GameObject;
		m_checkpointGo1.name = string.Format("CheckPoint_{0}_0", id);
		m_checkpointGo1.transform.parent = containerTransform;
		m_checkpointComp1 = m_checkpointGo1.GetComponent<Checkpoint>();
		m_checkpointComp1.Number = id.ToString();
		m_arrows1 = m_checkpointGo1.GetComponent<CheckpointArrows>();

		if (checkpointInfos.display == CheckpointInfos.Display.gate)
		{
			m_checkpointGo2 = Object.Instantiate(Resources.Load("Prefabs/Checkpoint/CheckpointBuoy")) as GameObject;
			m_checkpointGo2.name = string.Format("CheckPoint_{0}_1", id);
			m_checkpointGo2.transform.parent = containerTransform;
			m_checkpointComp2 = m_checkpointGo2.GetComponent<Checkpoint>();
			m_checkpointComp2.Number = id.ToString();
			m_arrows2 = m_checkpointGo2.GetComponent<CheckpointArrows>();
		}
		else
		{
			// A struct constructor must assign every field before it can call the instance method
			// Update below.
			m_checkpointGo2 = null;
			m_checkpointComp2 = null;
			m_arrows2 = null;
		}

		// Places and validates the buoys at once, so they show up correctly before the first
		// external update.
		Update(grid, me);
	}
	#endregion
	#region Accessors
	public CheckpointInfos Infos { get; private set; }
	public List<CheckpointInfos> AllInfos { get; private set; }
	public bool IsGate { get { return Infos.display == CheckpointInfos.Display.gate; } }

	/// <summary>
	/// A missing component counts as validated, so a single-buoy checkpoint depends only on the
	/// first buoy.
	/// </summary>
	public bool IsValidated { get { return (m_checkpointComp1 == null || m_checkpointComp1.IsValidated) && (m_checkpointComp2 == null || m_checkpointComp2.IsValidated); } }

	public CoordSegment CoordSegment { get { return Infos.Segment; } }
	public int GroupId { get { return Infos.group; } }
	#endregion
	#region Public Methods
	public void Update(MapDisplayGrid grid, PlayerMe me)
	{
		Vector3 scale = Vector3.one * grid.ResolutionRatioMultiplier;
		_Update(grid, me, Infos.start, scale, Infos.side, ref m_checkpointComp1, ref m_checkpointGo1, ref m_arrows1);

		// The gate's second buoy sits at the end point and uses the opposite rounding side.
		if (Infos.display == CheckpointInfos.Display.gate)
			_Update(grid, me, Infos.end, scale, Infos.InvertedSide, ref m_checkpointComp2, ref m_checkpointGo2, ref m_arrows2);
	}

	public void Dispose()
	{
		if (m_checkpointGo1 != null)
		{
			Object.Destroy(m_checkpointGo1);
			m_checkpointGo1 = null;
		}
		if (m_checkpointGo2 != null)
		{
			Object.Destroy(m_checkpointGo2);
			m_checkpointGo2 = null;
		}
		m_arrows1 = null;
		m_arrows2 = null;
		AllInfos = null;
	}
	#endregion
	#region Private Methods
	private void _Update(MapDisplayGrid grid, PlayerMe me, Pos pos, Vector3 scale, CheckpointInfos.Side side, ref Checkpoint targetComp, ref GameObject targetGo, ref CheckpointArrows targetArrows)
	{
		// Skips buoys that were never created, such as the second buoy of a non-gate checkpoint.
		if (targetGo == null) return;

		float posX = pos.lat;
		float posY = pos.lon;
		targetGo.transform.position = grid.GetWorldPos3DFromCoord(posX, posY, 0.0f, true) + grid.WorldOffset;
		targetGo.transform.localScale = scale;

		// Check validation for skipping leg case
		CheckpointInfos? nextCheckpoint = me.GetNextVisibleCheckpoint(AllInfos);
		// A checkpoint is validated when its group is below the next visible group: group 2 with
		// next group 3 is validated. With no next checkpoint, any group of zero or more is
		// validated, and a negative group never is.
		targetComp.IsValidated = Infos.group >= 0 && (!nextCheckpoint.HasValue || Infos.group < nextCheckpoint.Value.group);

		// Update arrows
		if (targetComp.IsValidated || side == CheckpointInfos.Side.none || !nextCheckpoint.HasValue || Infos.group != nextCheckpoint.Value.group)
			targetArrows.SetEnabled(false);
		else
		{
			targetArrows.SetEnabled(true);
			targetArrows.IsClockwise = side == CheckpointInfos.Side.stbd;
		}
	}
	#endregion
}
