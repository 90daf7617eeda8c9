using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using Services.GameSparks;

public class Fleet : MonoBehaviour
{
	[SerializeField]
	private GameObject boatPrefab;
	[SerializeField]
	private GameObject[] boatModels;
	[SerializeField]
	private int sizeFleet = 10;
	[SerializeField]
	private Vector2 distanceBounds = new Vector2(10, 200);
	[SerializeField]
	private float m_milesToUnityUnits = 8f;
	[Range(0.0f, 1.0f), SerializeField]
	private float m_maxLowerBoundRatio = 0.75f;
	[SerializeField]
	private Transitions.Type m_repartition = Transitions.Type.easeIn;
	[SerializeField]
	private List<GameObject> allBoats = new List<GameObject>();

	private Transform fleetTransform;

	private bool fleetActive;

	public static Action<int> OnToggleFleet;

	private void OnEnable()
	{
		OnToggleFleet += ToggleFleet;
	}

	private void OnDisable()
	{
		OnToggleFleet -= ToggleFleet;
	}

	private PlayerViewerData localUser;

	public void Setup(PlayerViewerData currentPlayer)
	{
		fleetTransform = GetComponent<Transform>();

		localUser = currentPlayer;
		fleetActive = false;
		if (boatModels != null)
		{
			foreach (GameObject model in boatModels)
			{
				if (model.name == currentPlayer.friendBoatName)
				{
					fleetActive = BuildTheFleet(model);
				}
				else
				{
					model.gameObject.SetActive(false);

				}
			}
		}
	}

	private bool BuildTheFleet(GameObject boatModel = null)
	{
		Debug.LogWarning("Build the fleet");

		boatModel = boatModel ?? boatPrefab;
		if (boatModel != null)
		{
			boatModel.SetActive(false);

			if (Game.Instance.PlayersManager != null)
			{
				try
				{
					if (FleetBoat.IsInitialized)
					{
						Debug.Log("Fleet OK");
					}
				}
				catch (Exception e)
				{
					Debug.LogWarning("Fleet not initialized: "+e.Message);
				}

				var opponents = Game.Instance.PlayersManager.AllPlayers;

				if (opponents.Count == 0)
				{
					if (Game.Instance.FSM.CurrState is StateInViewer)
					{
						EnterRaceData enterRaceData = (Game.Instance.FSM.CurrState as StateInViewer).EnterRaceData;
						Game.Instance.GameSparksManager.GetFleet((response) =>
						{
							OnGetOpponents(response, boatModel);
						}, enterRaceData.RaceId, enterRaceData.LegNum);
						return false;
					}
				}
				else
				{
					AddPlayers(opponents, boatModel);
				}
				
				
			}
			return true;
		}
		return false;
	}

	private void AddPlayers(List<PlayerBase> opponents, GameObject boatModel)
	{
		Vector2 localUserCoord = new Vector2(localUser.coords.y, localUser.coords.x);

		opponents = opponents.FindAll(x => x.Id != localUser.id && x.Id != null);
		opponents = opponents.OrderBy(x => SailUtils.DistanceBetweenUsers(x, localUserCoord)).ToList();

		List<PlayerBase> fleet = opponents.Count > sizeFleet ? opponents.GetRange(0, sizeFleet) : opponents;

		if (fleet.Count == 0)
		{
			return;
		}

		float lowerBoundDist		= SailUtils.DistanceBetweenUsers(fleet.First(), localUserCoord);
		float upperBoundDist		= SailUtils.DistanceBetweenUsers(fleet.Last(), localUserCoord);
		float delta					= Mathf.Max(0.1f, upperBoundDist - lowerBoundDist);

		float lowerDist				= distanceBounds.x;
		float upperDist				= distanceBounds.y;

		float boundsDelta			= upperDist - lowerDist;
		float maxLowerBoundDist		= lowerDist + boundsDelta * m_maxLowerBoundRatio;

		if (lowerBoundDist > maxLowerBoundDist)
		{
			lowerDist				= maxLowerBoundDist;
		}
		else if (lowerBoundDist > lowerDist)
		{
			lowerDist				= lowerBoundDist;
		}

		boundsDelta					= upperDist - lowerDist;
		
		foreach (PlayerBase player in fleet)
		{
			if (player.Status == "pilotBoat" || player.PlayerType == PlayerType.Ghost)
				continue;
			
			//Just compute the angle
			float	angle			= SailUtils.GetAngleOrthoDegrees(localUserCoord, new Vector2(player.Coords.x, player.Coords.y));
			Vector3 boatDirection	= Quaternion.AngleAxis(angle, Vector3.up) * Vector3.forward;

			float	currentDist		= (SailUtils.DistanceBetweenUsers(player, localUserCoord) - lowerBoundDist) / delta;
			float	finalDist		= lowerDist + Transitions.getTransition(m_repartition, currentDist) * boundsDelta;

			Vector3 position		= (boatDirection.normalized * finalDist) * m_milesToUnityUnits;
			Vector3 localPosition	= new Vector3(position.x, 0, position.z);

			// Don't instance client twice
			bool		existingPlayer = false;
			foreach (GameObject obj in allBoats)
			{
				if (Vector3.Distance(obj.transform.localPosition, localPosition) < 10f)
				{
					existingPlayer = true;
					break;
				}
			}

			if (existingPlayer)
			{
				continue;
			}

			GameObject		newBoat = Instantiate(boatModel, fleetTransform.position, Quaternion.identity);

			if (newBoat == null)
			{
				continue;
			}

			FleetBoat		boat = newBoat.GetComponent<FleetBoat>();

			if (boat == null)
			{
				Destroy(newBoat);
				continue;
			}

			newBoat.name		= "boat_" + player.Id;

			boat.Init(player, localPosition, fleetTransform, currentDist, localUser);
			allBoats.Add(newBoat);
		}
	}

	private void OnGetOpponents(ResponseGetOpponents response, GameObject boatModel)
	{
		Debug.LogWarning("OnGetOpponents::" + response);
		int numOpponents = 0;
		PlayersManager playersManager = new PlayersManager();
		if (playersManager != null && response != null && response.IsValid)
		{
			numOpponents = response.BoatStates.Count;
			PlayerBase player;
			for (int i = 0; i < numOpponents; i++)
			{
				DataBoatState boatState = response.BoatStates[i];
				if(boatState == null)
				{
					continue;
				}
				player = playersManager.GetById(boatState._id.user_id);
				if (player == null || !player.IsMe)
				{
					playersManager.Add(boatState, PlayerType.Opponent);
				}
			}
			Debug.LogFormat("Adding {0} opponents".ColorTo("addb00ff"), playersManager.AllPlayers.Count.ToString().ColorTo("ffce00ff"));
			AddPlayers(playersManager.AllPlayers, boatModel);
			fleetActive = true;
		}
	}

	void ToggleFleet(int mode)
	{
		Debug.LogWarning("ToggleFleet "+ mode);
		fleetActive = mode >= 0 ? mode > 0 : !fleetActive;
		for (int i = 0; i < allBoats.Count; i++)
		{
			allBoats[i].SetActive(fleetActive);
		}
	}

}
