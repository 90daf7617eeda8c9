using UnityEngine;
using UnityEngine.EventSystems;

public class FleetBoat : MonoBehaviour, IPointerClickHandler
{
	public static bool IsInitialized = true;

	[SerializeField]
	private Transform UIHook;
	[SerializeField]
	private GameObject[] spiObjects;
	[SerializeField]
	private GameObject[] jibObjects;
	[SerializeField]
	private GameObject[] mainObjects;

	private Transform boatTransform; 
	private TextureContainer textureContainer;
	private PlayerBase currentPlayer;

	[SerializeField]
	private string layerNameOnInit = "Boats";

	private void Awake()
	{
		boatTransform = GetComponent<Transform>();
		textureContainer = GetComponentInChildren<TextureContainer>();
	}

	public void Init(PlayerBase player, Vector3 localPosition, Transform root, float distanceRatio, PlayerViewerData targetUser)
	{
		if (float.IsNaN(localPosition.x) || float.IsNaN(localPosition.z) || float.IsNaN(localPosition.y))
		{
			Destroy(gameObject);
			return;
		}
		currentPlayer = player;
		BoatSkin boatSkin;
		boatSkin = new BoatSkin();
		boatSkin.FromDefault(player.BoatInfos.skin_id);
		string textureURL = boatSkin.TextureSD;

		bool isMe = Game.Instance.PlayerDetails.Id == player.Id;
		float angle = player.BoatState.heading;

		bool isJibSail = SailUtils.isJib(isMe ? player.SailId : player.BoatState.sail);
		float twa = player.BoatState.twa.HasValue ? player.BoatState.twa.Value : 0;
		SetSails(jibObjects, isJibSail, twa);
		SetSails(spiObjects, !isJibSail, twa);
		SetSails(mainObjects, true, twa);

		gameObject.SetActive(true);
		if (!string.IsNullOrEmpty(textureURL))
		{
			bool stealthMode = player.BoatState.stealthMode.HasValue;
			textureContainer.ApplyTexture(textureURL, stealthMode,null);
		}

		boatTransform.SetParent(root);

		boatTransform.localPosition = localPosition;
		boatTransform.rotation = Quaternion.LookRotation(Vector3.forward);

		float targetAngle	= targetUser.heading;
		float adaptedAngle	= Mathf.LerpAngle(targetAngle, angle, 0.5f + distanceRatio*0.5f);

		boatTransform.rotation *= Quaternion.AngleAxis(adaptedAngle, Vector3.up);

		Transform theTransform;
		Transform[] transformWithChildren = gameObject.GetComponentsInChildren<Transform>(true);
		foreach (Transform currentTransform in transformWithChildren)
		{
			theTransform = currentTransform;

			theTransform.gameObject.layer = LayerMask.NameToLayer(layerNameOnInit);
		}
}
private void SetSails(GameObject[] sails, bool mode = true, float twa = 0f)
{
	if (sails != null && sails.Length > 0)
	{
		for (int i = 0; i < sails.Length; i++)
		{
			sails[i].SetActive(mode);
			if (mode)
			{
				var scale = sails[i].transform.localScale;
				if (twa < 0)
				{
					sails[i].transform.localScale = new Vector3(scale.x, scale.y, -Mathf.Abs(scale.z));
				}
				else
				{
					sails[i].transform.localScale = new Vector3(scale.x, scale.y, Mathf.Abs(scale.z));
				}

			}
		}
	}

}

public void OnPointerClick(PointerEventData eventData)
{
	if (currentPlayer.Status == "real")
	{
		var _currentCard = new Services.GameSparks.ResponseGetUserCard();
		_currentCard = _currentCard.FromBoatState(currentPlayer.BoatState);
		_currentCard.RCError = GameSparksResponseError.MakeNoError();
		ViewerUserController.OnBoatClicked(UIHook ?? boatTransform, _currentCard);
	}
	else
	{
		if (!string.IsNullOrEmpty(currentPlayer.Id))
		{
			if (Game.Instance.FSM.CurrState is StateInViewer)
			{
				EnterRaceData raceData = (Game.Instance.FSM.CurrState as StateInViewer).EnterRaceData;
				Game.Instance.GameSparksManager.GetUserCard((response) =>
				{
					if (response != null)
					{
						response.raceId = raceData.RaceId;
						response.legNum = raceData.LegNum;
						ViewerUserController.OnBoatClicked(UIHook ?? boatTransform, response);
					}
				}, currentPlayer.Id, raceData.RaceId, raceData.LegNum);
			}
		}
		else
		{
			Debug.LogWarning("Player Unknown");
		}
	}

}
}
