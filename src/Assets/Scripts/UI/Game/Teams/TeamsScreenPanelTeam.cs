/*
 * Team detail panel. Show fetches a team through GameSparksManager.GetTeam, waits for the reply
 * and fills the header labels and button visibility. It then prepares one TeamMemberDisplayer per
 * member and reports success through its callback; after the screen's animation time it loads the
 * emblem and the member rows in batches. Clicking a member opens a bubble beside it, whose
 * make-coach and kick-out buttons act on m_currentMemberSelected; scrolling or a click outside the
 * bubble closes it. Join, quit and drop requests go to GameSparksManager, and their valid replies
 * are passed on to TeamsScreen.Instance.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using GameSparks.Core;

using DevToDev.Analytics;

using TalriRia;
using Services.GameSparks;

[System.Serializable]
public class TeamsScreenPanelTeam : TeamScreenPanel
{
	public TeamExtendedData CurrentData;

	[Header("Header Buttons")]
	[SerializeField]
	private ButtonsGroupConfirmation m_buttonsGroupDrop = null;
	[SerializeField]
	private ButtonsGroupConfirmation m_buttonsGroupQuit = null;
	[SerializeField]
	private ButtonScaleOnMouse m_buttonModify = null;
	[SerializeField]
	private ButtonScaleOnMouse m_buttonJoin = null;

	[Header("Header Description")]
	[SerializeField]
	private Text m_labelTeamName = null;
	[SerializeField]
	private Text m_labelTeamDesc = null;

	[Header("Header Stats")]
	[SerializeField]
	private Text m_labelNumMembers = null;
	[SerializeField]
	private Text m_labelType = null;
	[SerializeField]
	private Text m_labelAccessKey = null;
	[SerializeField]
	private Text m_labelRank = null;

	[Header("Header Emblem")]
	[SerializeField]
	private TeamEmblemLoader m_emblemIcon = null;

	[Header("Contents")]
	[SerializeField]
	private GameObject m_contentTeam = null;
	[SerializeField]
	private GameObject m_contentAccess = null;

	[Header("Access")]
	[SerializeField]
	private UIValidator m_accessValidator = null;
	[SerializeField]
	private InputField m_inputAccessKey = null;
	[SerializeField]
	private Text m_labelAccessSubtitle = null;
	[SerializeField]
	private ButtonScaleOnMouse m_buttonAccessCancel = null;
	[SerializeField]
	private Shake m_joinErrorFeedback = null;

	[SerializeField]
	private ScrollBehavior m_scrollBehavior = null;

	[Header("Menu Bubble")]
	[SerializeField]
	private GameObject m_bubbleGo = null;
	[SerializeField]
	private FadeOutToDeactivate m_bubbleFadeOut = null;
	private RectTransform m_bubbleTransform = null;
	[SerializeField]
	private ButtonsGroupConfirmation m_buttonsGroupMakeCoach = null;
	[SerializeField]
	private ButtonsGroupConfirmation m_buttonsGroupKickOut = null;
	[SerializeField]
	private ButtonScaleOnMouse m_buttonView = null;
	[SerializeField]
	private Transform m_bubbleContainerTransform = null;

	/// <summary>
	/// Start index of the member batch that _FillMembersDisplayer is filling.
	/// </summary>
	private int m_memberDisplayLoadingIndex = 0;
	/// <summary>
	/// Member button whose bubble is open; clicking it again closes the bubble instead of reopening
	/// it.
	/// </summary>
	private ButtonScaleOnMouse m_lastMemberButtonClicked = null;
	/// <summary>
	/// Last scroll value seen by Update; any change closes the bubble.
	/// </summary>
	private float m_prevSliderValue = 0f;
	private string m_currentMemberSelected = null;

	/// <summary>
	/// True only when team data exists, the player has a user id that isn't banned, and the team is
	/// below maxNumTeamMembers. When VSRMinLevel is above 0, the player's current VSR level must
	/// also reach it. Example: VSRMinLevel 10 with a level-7 player gives false.
	/// </summary>
	private bool _IsCurrentPlayerEligible
	{
		get
		{
			if (CurrentData == null)
			{
				return false;
			}

			if (GS.GSPlatform == null || string.IsNullOrEmpty(GS.GSPlatform.UserId) || CurrentData.Definition.BannedIds.Contains(GS.GSPlatform.UserId))
			{
				return false;
			}

			if (CurrentData.Definition.Members.Count >= Game.ServerSettings.maxNumTeamMembers)
			{
				return false;
			}

			if (CurrentData.Definition.VSRMinLevel > 0)
			{
				DataPlayerDetails playerDetails = Game.Instance.PlayerDetails;

				if (playerDetails == null || playerDetails.vsr == null)
				{
					return false;
				}

				if (playerDetails.vsr.current.level < CurrentData.Definition.VSRMinLevel)
				{
					return false;
				}
			}

			return true;
		}
	}

	/// <summary>
	/// Missing Game or player details count as not teamless, which hides the join section in Show.
	/// </summary>
	private bool _IsCurrentPlayerTeamless
	{
		get
		{
			if (Game.Instance == null)
			{
				return false;
			}

			if (Game.Instance.PlayerDetails == null)
			{
				return false;
			}

			return Game.Instance.PlayerDetails.team == null;
		}
	}

	/// <summary>
	/// Number of member rows loaded per batch. Example: 23 members with 10 per batch load as 10, 10
	/// and 3.
	/// </summary>
	[Header("Members Display")]
	[SerializeField]
	[Range(1, 100)]
	private int m_numMemberDisplayLoadingBatches = 10;
	[SerializeField]
	private List<TeamMemberDisplayer> m_membersDisplayers = new List<TeamMemberDisplayer>();

	private void Awake()
	{
		// Every reference used here must be assigned in the inspector; none of them is
		// null-checked.
		m_bubbleTransform = m_bubbleGo.GetComponent<RectTransform>();

		m_buttonsGroupDrop.AddClickListener(_OnClickDrop);
		m_buttonsGroupQuit.AddClickListener(_OnClickQuit);
		m_buttonModify.AddClickListener(_OnClickOnModify);
		m_buttonJoin.AddClickListener(_OnClickOnJoin);
		m_accessValidator.AddValidationListener(_OnValidateAccess);
		m_buttonAccessCancel.AddClickListener(_HideAccess);
		m_buttonsGroupMakeCoach.AddClickListener(_OnClickOnMakeCoach);
		m_buttonsGroupKickOut.AddClickListener(_OnClickOnKickOut);
	}

	// Use this for initialization
	private void OnEnable()
	{
		m_bubbleGo.SetActive(true);
		m_bubbleGo.SetActive(false);

		m_prevSliderValue = m_scrollBehavior.GetValueSlider();
		_ClearBubbleData();
	}

	// Update is called once per frame
	private void Update()
	{
		float sliderValue = m_scrollBehavior.GetValueSlider();

		if (m_prevSliderValue != sliderValue)
		{
			m_prevSliderValue = sliderValue;

			// An open bubble that isn't already fading out is faded and its selection cleared;
			// otherwise only the selection is cleared.
			if (m_bubbleGo.activeSelf && !m_bubbleFadeOut.IsDeactivating)
			{
				_DeactivateBubble(true);
			}
			else
			{
				_ClearBubbleData();
			}
		}
		else if (Input.GetMouseButtonDown(0))
		{
			// A press outside the bubble fades it but keeps the selection, so _OnClickOnMember can
			// still compare against the last member clicked.
			if (!RectTransformUtility.RectangleContainsScreenPoint(m_bubbleTransform, Input.mousePosition))
			{
				if (m_bubbleGo.activeSelf && !m_bubbleFadeOut.IsDeactivating)
				{
					_DeactivateBubble();
				}
				else
				{
					_ClearBubbleData();
				}
			}
		}
	}

	public override void Reset()
	{
		m_bubbleGo.SetActive(false);
		_ClearBubbleData();

		m_prevSliderValue = 0f;
	}

	public override IEnumerator Show(string teamId, System.Action<bool> callback = null)
	{
		_SetDisplayersActive(false, true);
		m_contentTeam.SetActive(true);
		m_contentAccess.SetActive(false);

		// The previous team's data is dropped. The emblem is cleared only when its tag differs
		// from that team's badge; otherwise its loaded sprite is kept for reuse.
		if (CurrentData != null)
		{
			if (m_emblemIcon.CurrentTag != CurrentData.Definition.BadgeId)
			{
				m_emblemIcon.Clear();
			}

			CurrentData = null;
		}

		// An empty id falls back to the player's own team; with no team the callback gets false
		// and nothing is shown.
		if (string.IsNullOrEmpty(teamId))
		{
			if (Game.Instance != null && Game.Instance.PlayerDetails != null && Game.Instance.PlayerDetails.team != null)
			{
				teamId = Game.Instance.PlayerDetails.team.Id;
			}

			if (string.IsNullOrEmpty(teamId))
			{
				if (callback != null)
				{
					callback(false);
				}

				yield break;
			}
		}

		// Scroll is forced to 1 only when switching to another team, so showing the same team
		// again keeps its position.
		if (teamId != TeamId)
		{
			TeamId = teamId;
			m_scrollBehavior.ForceValue(1f);
		}

		// The reply lambda sets the flag and WaitUntil polls it each frame. A null or invalid
		// reply leaves CurrentData null, and Show then reports false.
		bool isDataLoaded = false;
		Game.Instance.GameSparksManager.GetTeam(
			(response) =>
			{
				CurrentData = response != null && response.IsValid ? response.Data : null;
				isDataLoaded = true;
			},
			teamId);

		yield return new WaitUntil(() => { return isDataLoaded; });

		if (CurrentData == null)
		{
			if (callback != null)
			{
				callback(false);
			}
			yield break;
		}

		// Drop is always hidden here; quit appears for members, and modify for owners and
		// co-owners.
		m_buttonsGroupDrop.gameObject.SetActive(false);
		m_buttonsGroupQuit.gameObject.SetActive(CurrentData.IsMember);

		m_buttonModify.transform.parent.gameObject.SetActive(CurrentData.IsOwner || CurrentData.IsCoOwner);

		GameObject buttonJoinContainer = m_buttonJoin.transform.parent.gameObject;
		if (!_IsCurrentPlayerTeamless)
		{
			// We don't want to display the whole section (even with forbidden/lock buttons or message),
			// so in fact, even if the player doesn't have the VSR required or if he has already reach the max allowed number of member,
			// we hide this whole section !
			buttonJoinContainer.SetActive(false);
		}
		else
		{
			buttonJoinContainer.SetActive(!CurrentData.IsMember);
		}

		// The join button is enabled only for eligible players; otherwise it stays visible with
		// IsEnabled false.
		if (buttonJoinContainer.activeSelf)
		{
			m_buttonJoin.IsEnabled = _IsCurrentPlayerEligible;
		}

		m_labelTeamName.text = CurrentData.Definition.Name;
		m_labelTeamDesc.text = CurrentData.Definition.Description;
		// Example: 7 members with a server maximum of 20 shows "7 / 20".
		m_labelNumMembers.text = string.Format("{0} / {1}", CurrentData.Definition.Members.Count, Game.ServerSettings.maxNumTeamMembers);

		// Ranks of 0 or below hide the rank row.
		if (CurrentData.Definition.Rank > 0)
		{
			m_labelRank.transform.parent.gameObject.SetActive(true);
			m_labelRank.text = VRStringUtils.FormatRank(CurrentData.Definition.Rank, Game.Instance.Localizator);
		}
		else
		{
			m_labelRank.transform.parent.gameObject.SetActive(false);
			m_labelRank.text = null;
		}

		m_labelType.text = TeamUtils.AccessTypeToString(CurrentData.Definition.AccessType);

		// The access key is shown only for restricted teams that have a password, and only to
		// owners and co-owners.
		if (CurrentData.Definition.AccessType == TeamAccessType.Restricted && !string.IsNullOrEmpty(CurrentData.Definition.Password) && (CurrentData.IsOwner || CurrentData.IsCoOwner))
		{
			m_labelAccessKey.text = CurrentData.Definition.Password;
			m_labelAccessKey.transform.parent.gameObject.SetActive(true);
		}
		else
		{
			m_labelAccessKey.text = null;
			m_labelAccessKey.transform.parent.gameObject.SetActive(false);
		}

		_InitMembersDisplayer();

		// Success is reported before waiting; the emblem and member rows load only after the
		// screen's animation time has passed.
		float delayS = TeamsScreen.Instance.AnimationTimeS;

		gameObject.SetActive(true);

		if (callback != null)
		{
			callback(true);
		}

		yield return new WaitForSeconds(delayS);

		yield return _PostLoad();
	}

	public override void Clear()
	{
		_SetDisplayersActive(false, true);
		CurrentData = null;
		m_bubbleGo.SetActive(false);
	}

	/// <summary>
	/// Toggles every pooled member displayer and, when asked, clears its contents.
	/// </summary>
	private void _SetDisplayersActive(bool value, bool shouldClear = false)
	{
		int numMemberDisplayers = m_membersDisplayers.Count;
		for (int i = 0; i < numMemberDisplayers; i++)
		{
			m_membersDisplayers[i].gameObject.SetActive(value);

			if (shouldClear)
			{
				m_membersDisplayers[i].Clear();
			}
		}
	}

	private IEnumerator _PostLoad()
	{
		m_emblemIcon.Load(CurrentData.Definition.BadgeId);

		yield return _FillMembersDisplayer();
	}

	/// <summary>
	/// Makes the displayer pool at least as long as the member list by cloning the first entry
	/// under the same parent, so the list needs one displayer whenever the team has members. Each
	/// displayer in use is named, cleared, made unclickable and rewired to _OnClickOnMember. Unused
	/// ones are hidden and cleared but kept for later teams.
	/// </summary>
	private void _InitMembersDisplayer()
	{
		int toLoadNum = CurrentData.Definition.Members.Count;
		int count = m_membersDisplayers.Count;
		TeamMemberDisplayer displayer;
		GameObject displayerGo;
		Vector2 pivot = new Vector2(1f, 0.5f);
		for (int i = 0; i < toLoadNum; i++)
		{
			if (i >= count)
			{
				displayer = Instantiate(m_membersDisplayers[0]);
				displayerGo = displayer.gameObject;
				displayerGo.transform.SetParent(m_membersDisplayers[0].transform.parent, false);
				m_membersDisplayers.Add(displayer);
				++count;
			}
			else
			{
				displayer = m_membersDisplayers[i];
				displayerGo = displayer.gameObject;
			}

			displayerGo.name = string.Format("Member_{0}", i.ToString());
			displayerGo.SetActive(true);
			displayer.Clear();
			displayer.IsClickable = false;
			displayer.Button.RemoveAllClickListeners();
			displayer.Button.AddClickListener(_OnClickOnMember);

			displayer.Pivot = pivot;
			// Pivot x alternates: 1 becomes 2, which wraps to 0, and 0 becomes 1, which stays. So
			// members 0, 1 and 2 get pivots 1, 0 and 1, which _OnClickOnMember reads to place the
			// bubble.
			if (++pivot.x > 1f)
			{
				pivot.x = 0f;
			}
		}

		for (int i = toLoadNum; i < count; i++)
		{
			displayer = m_membersDisplayers[i];
			displayer.gameObject.SetActive(false);
			displayer.Clear();
		}
	}

	/// <summary>
	/// Loads member rows one per frame in batches of m_numMemberDisplayLoadingBatches, waiting
	/// after each batch until every displayer in it has called back. Example: 23 members with
	/// batches of 10 wait on 10, 10 and then 3 loads; the index then steps past 23 and the loop
	/// ends.
	/// </summary>
	private IEnumerator _FillMembersDisplayer()
	{
		int numMembers = CurrentData.Definition.Members.Count;
		m_memberDisplayLoadingIndex = 0;

		bool isButtonViewActive = m_buttonView.transform.parent.gameObject.activeSelf;

		int numToLoad;
		TeamMember member;
		while (m_memberDisplayLoadingIndex < numMembers)
		{
			int batchIndexMin = m_memberDisplayLoadingIndex;
			int batchIndexMax = Mathf.Min(m_memberDisplayLoadingIndex + m_numMemberDisplayLoadingBatches, numMembers);
			numToLoad = batchIndexMax - batchIndexMin;
			for (int i = batchIndexMin; i < batchIndexMax; i++)
			{
				member = CurrentData.Definition.Members[i];
				TeamMemberDisplayer displayer = m_membersDisplayers[i];
				displayer.Load(member.Id, member.Name, member.Role, member.VSRLevel, member.Country, member.AvatarHash, member.AvatarPict, () => { numToLoad--; });

				// With the view button shown, every row is clickable. Otherwise owners may click
				// rows below coach, co-owners rows below cocoach, and other members none.
				if (isButtonViewActive == true)
				{
					displayer.IsClickable = true;
					_ShowBubbleButtons(member.Role);
				}
				else
				{
					if (CurrentData.IsOwner)
					{
						displayer.IsClickable = member.Role < TeamRole.coach;
					}
					else if (CurrentData.IsCoOwner)
					{
						displayer.IsClickable = member.Role < TeamRole.cocoach;
					}
					else
					{
						displayer.IsClickable = false;
					}
				}

				yield return null;
			}

			yield return new WaitUntil(() => { return numToLoad <= 0; });

			m_memberDisplayLoadingIndex += m_numMemberDisplayLoadingBatches;
		}
	}

	private void _OnClickDrop()
	{
		if (Game.Instance != null && Game.Instance.GameSparksManager != null)
		{
			Game.Instance.GameSparksManager.DisbandTeam(_OnDropTeamResponse);
		}
		else
		{
			Debug.LogWarning("Could not drop team as GameSparks manager could not be found");
		}
	}

	private void _OnClickQuit()
	{
		if (Game.Instance != null && Game.Instance.GameSparksManager != null)
		{
			Game.Instance.GameSparksManager.LeaveTeam(_OnTeamLeaveResponse);
		}
		else
		{
			Debug.LogWarning("Could not leave team as GameSparks manager could not be found");
		}
	}

	private void _OnClickOnModify()
	{
		TeamsScreen.Instance.EditMode = true;
	}

	private void _OnClickOnJoin()
	{
		if (CurrentData == null)
		{
			return;
		}

		if (CurrentData.Definition.AccessType == TeamAccessType.Restricted)
		{
			_ShowAccess();
		}
		else
		{
			_DoJoin();
		}
	}

	/// <summary>
	/// Clicking the member whose bubble is open closes it and clears the selection instead of
	/// reopening it.
	/// </summary>
	private void _OnClickOnMember(ButtonScaleOnMouse button)
	{
		if (m_lastMemberButtonClicked == button)
		{
			_DeactivateBubble(true);
			return;
		}

		m_lastMemberButtonClicked = button;

		m_currentMemberSelected = button.GetComponent<TeamMemberDisplayer>().UserId;

		if (m_buttonView.transform.parent.gameObject.activeSelf)
		{
			_UpdateBubbleButtons(m_currentMemberSelected);
		}

		RectTransform buttonTransform = button.GetComponent<RectTransform>();
		Vector2 buttonPivot = buttonTransform.pivot;

		Rect buttonRect = buttonTransform.rect;
		float buttonRectWidth = buttonRect.width;
		float pivotOffsetX = buttonRectWidth * buttonPivot.x;
		float offsetX = buttonTransform.rect.width * 0.3333333333f;
		float offsetY = buttonRect.height * buttonTransform.pivot.y;

		// The bubble anchor sits a third of the width in from the button's left edge, at a height
		// set by its pivot. Example: width 300, height 80, pivot (1, 0.5): x moves by -300 + 100
		// and y by +40, reaching the top edge. With pivot x 0 the shift is 0 + 100 from the left
		// edge.
		Vector3 topright = buttonTransform.localPosition;
		topright.x += (buttonPivot.x < 0.5f ? pivotOffsetX : -pivotOffsetX) + offsetX;
		topright.y += offsetY;

		// An open bubble fades out first and is moved and reopened in the fade's completion
		// callback. The point is converted from the button's parent space to the bubble
		// container's space.
		if (m_bubbleGo.activeSelf)
		{
			m_bubbleFadeOut.Deactivate(()
				=>
					{
						m_bubbleTransform.localPosition = m_bubbleContainerTransform.InverseTransformPoint(buttonTransform.parent.TransformPoint(topright)); 

						m_bubbleGo.SetActive(true);
					}
			);
		}
		else
		{
			m_bubbleTransform.localPosition = m_bubbleContainerTransform.InverseTransformPoint(buttonTransform.parent.TransformPoint(topright));

			m_bubbleGo.SetActive(true);
		}
	}

	private void _OnClickOnKickOut()
	{
		// Kick-out and make-coach both act on the member clicked last; without one they only log a
		// warning.
		if (string.IsNullOrEmpty(m_currentMemberSelected))
		{
			Debug.LogWarning("Could not ban team member as no proper one is selected".ColorTo("ffce00ff"));
			return;
		}

		if (Game.Instance != null && Game.Instance.GameSparksManager != null)
		{
			Game.Instance.GameSparksManager.BanTeamMember(_OnBanTeamMemberResponse, m_currentMemberSelected);
		}
		else
		{
			Debug.LogWarning("Could not ban team member as GameSparks manager could not be found".ColorTo("ffce00ff"));
		}
	}

	private void _OnClickOnMakeCoach()
	{
		if (string.IsNullOrEmpty(m_currentMemberSelected))
		{
			Debug.LogWarning("Could not make team member a coach as no proper one is selected".ColorTo("ffce00ff"));
			return;
		}

		if (Game.Instance != null && Game.Instance.GameSparksManager != null)
		{
			Game.Instance.GameSparksManager.MakeTeamMemberCoach(_OnMakeTeamMemberCoachResponse, m_currentMemberSelected);
		}
		else
		{
			Debug.LogWarning("Could not make team member a coach as GameSparks manager could not be found".ColorTo("ffce00ff"));
		}
	}

	private void _ShowAccess()
	{
		Localizator loc = Game.Instance != null ? Game.Instance.Localizator : null;
		// Uses the localized subtitle when a Localizator exists, else the built-in English text,
		// with the team name as {0}.
		m_labelAccessSubtitle.text = string.Format(loc != null ? loc.GetLoc("vro.app.teams.PanelTeamJoinAccessSubtitle", "Please provide the access key to join '{0}'") : "Please provide the access key to join '{0}'", CurrentData.Definition.Name);

		m_inputAccessKey.text = null;
		m_contentAccess.SetActive(true);
		m_contentTeam.SetActive(false);
	}

	private void _HideAccess()
	{
		m_contentAccess.SetActive(false);
		m_contentTeam.SetActive(true);

		// Loading the same badge again reuses the emblem's sprite when its URL is unchanged and it
		// still reports Loaded; otherwise it downloads again.
		m_emblemIcon.Load(CurrentData.Definition.BadgeId);
	}

	private void _OnValidateAccess()
	{
		_DoJoin(m_inputAccessKey.text);
	}

	private void _DoJoin(string accessKey = null)
	{
		if (Game.Instance != null && Game.Instance.GameSparksManager != null)
		{
			Game.Instance.GameSparksManager.JoinTeam(_OnTeamJoinedResponse, TeamId, accessKey);
		}
		else
		{
			// Without a manager, a null reply is passed on so the join error feedback still plays.
			Debug.LogWarning("Could not join team as GameSparks manager could not be found");
			_OnTeamJoinedResponse(null);
		}
	}

	private void _OnDropTeamResponse(ResponseDisbandTeam response)
	{
		if (response != null && response.IsValid)
		{
			TeamsScreen.Instance.OnTeamDropped();
		}
	}

	private void _OnTeamLeaveResponse(ResponseLeaveTeam response)
	{
		if (response != null && response.IsValid)
		{
			TeamsScreen.Instance.OnTeamLeft();
		}
	}

	private void _OnTeamJoinedResponse(ResponseJoinTeam response)
	{
		if (response != null && response.IsValid)
		{
			TeamsScreen.Instance.OnTeamJoined(response.TeamData);
		}
		else
		{
			// The shake plays only when the feedback component is active and enabled.
			if (m_joinErrorFeedback.isActiveAndEnabled)
			{
				m_joinErrorFeedback.Play(1f);
			}
		}
	}

	private void _OnBanTeamMemberResponse(ResponseBanTeamMember response)
	{
		if (response != null && response.IsValid)
		{
			TeamsScreen.Instance.ForceSelection(2);
		}
	}

	private void _OnMakeTeamMemberCoachResponse(ResponseMakeTeamCoach response)
	{
		if (response != null && response.IsValid)
		{
			TeamsScreen.Instance.ForceSelection(2);
		}
	}

	/// <summary>
	/// Finds the member by id and sets the bubble buttons for that member's role; an unknown id
	/// leaves them unchanged.
	/// </summary>
	private void _UpdateBubbleButtons(string userId)
	{
		if (CurrentData == null)
		{
			return;
		}

		int numMembers = CurrentData.Definition.Members.Count;
		for (int i = 0; i < numMembers; i++)
		{
			TeamMember member = CurrentData.Definition.Members[i];
			if (member.Id == userId)
			{
				_ShowBubbleButtons(member.Role);
				return;
			}
		}
	}

	/// <summary>
	/// Owners always get make-coach and can kick roles below coach. Co-owners can only kick roles
	/// below cocoach, and others get neither button.
	/// </summary>
	private void _ShowBubbleButtons(TeamRole role)
	{
		if (CurrentData.IsOwner)
		{
			m_buttonsGroupMakeCoach.gameObject.SetActive(true);
			m_buttonsGroupKickOut.gameObject.SetActive(role < TeamRole.coach);
		}
		else if (CurrentData.IsCoOwner)
		{
			m_buttonsGroupMakeCoach.gameObject.SetActive(false);
			m_buttonsGroupKickOut.gameObject.SetActive(role < TeamRole.cocoach);
		}
		else
		{
			m_buttonsGroupMakeCoach.gameObject.SetActive(false);
			m_buttonsGroupKickOut.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Fades the bubble out; passing true also forgets the selected member.
	/// </summary>
	private void _DeactivateBubble(bool shouldClearData = false)
	{
		m_bubbleFadeOut.Deactivate();

		if (shouldClearData)
		{
			_ClearBubbleData();
		}
	}

	/// <summary>
	/// Forgetting the last clicked button makes the next member click open the bubble instead of
	/// toggling it closed.
	/// </summary>
	private void _ClearBubbleData()
	{
		m_lastMemberButtonClicked = null;
		m_currentMemberSelected = null;
	}
}
