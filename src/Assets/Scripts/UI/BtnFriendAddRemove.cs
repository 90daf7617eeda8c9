/*
 * Drives a follow/unfollow control for one selected player. Two ToggleScaleWithIcon buttons are
 * used, and InitFriendState shows only one of them according to boolFriendUnfriend. Both buttons
 * report phase changes to OnButtonClicked, which sends SocialFollowUser through the GameSparks
 * manager. In game the request carries the race id and leg; in the lobby it carries zeros. The
 * success callback flips the stored state, fades in a localized confirmation, refreshes the social
 * popup's list and, in game, updates follow flags and may add boats. SetSocialInfoPlayer supplies
 * the target, and a click with an empty id sends nothing.
 */
using System;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Services.GameSparks;

public class BtnFriendAddRemove : MonoBehaviour
{
    #region Fields

    [SerializeField]
    private ToggleScaleWithIcon ButtonFriendIcon;

    [SerializeField]
    private ToggleScaleWithIcon ButtonUnfriendIcon;

    [SerializeField]
    private CanvasGroup messagePanel;

    [SerializeField]
    private Text messageText;

    /// <summary>
    /// The counter runs from 0 to 6 and is written straight into the message panel's alpha;
    /// messageAlphaState chooses whether it is rising or falling.
    /// </summary>
    private bool messageAlphaState = false;
    private float messageAlpha = 0.0f;
    private OverlayPopupSocial PopupSocialHandle;

    private SocialInfoPlayer currentSocialInfoPlayerSelected = new SocialInfoPlayer();

    private bool boolFriendUnfriend = false;

    private RectTransform m_transform;
    protected ToggleScaleWithIcon m_openingButtonScale;
    #endregion

    void Update()
    {
        // A press anywhere outside this button's rect puts both toggles back to Idle; m_transform
        // comes from Awake.
        if (Input.GetMouseButtonDown(0) && !RectTransformUtility.RectangleContainsScreenPoint(m_transform, Input.mousePosition))
        {
            if(ButtonUnfriendIcon != null) ButtonUnfriendIcon.SetPhase(TogglePhase.Idle);
            if(ButtonFriendIcon != null) ButtonFriendIcon.SetPhase(TogglePhase.Idle);
        }

        //messages
        messageAlpha = Mathf.Clamp(messageAlpha + (messageAlphaState ? 2.0f : -2.0f) * Time.deltaTime, 0.0f, 6.0f);
        // At 2 per second the counter takes 3 s to climb from 0 to 6, flips to falling there, and
        // takes 3 s to return to 0, where the clamp holds it until the next success.
        if (messageAlpha >= 6.0f)
        {
            messageAlphaState = false;
        }
        messagePanel.alpha = messageAlpha;
    }

    /// <summary>
    /// True means the player is already followed, so the unfriend icon is shown and the friend icon
    /// hidden. Both icons are re-enabled here, undoing the disabling done in OnButtonClicked, and
    /// both are reset to Idle.
    /// </summary>
    public void InitFriendState(bool value)
    {
        boolFriendUnfriend = value;

        if (ButtonFriendIcon != null)
        {
            if (ButtonFriendIcon.gameObject != null)
            {
                ButtonFriendIcon.gameObject.SetActive(!value);
            }
            ButtonFriendIcon.enabled = true;
            ButtonFriendIcon.SetPhase( TogglePhase.Idle );
        }

        if (ButtonUnfriendIcon != null)
        {
            if (ButtonUnfriendIcon.gameObject != null)
            {
                ButtonUnfriendIcon.gameObject.SetActive(value);
            }
            ButtonUnfriendIcon.enabled = true;
            ButtonUnfriendIcon.SetPhase( TogglePhase.Idle );            
        }

        // The whole control hides only when no display name is set and the player is not followed;
        // a followed player with no name keeps it visible.
        if (currentSocialInfoPlayerSelected.displayName == String.Empty || (currentSocialInfoPlayerSelected.displayName == null ))
        {
            if(!boolFriendUnfriend)
            this.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// This resets and refills the same instance in place. The callbacks created in OnButtonClicked
    /// read the field when they run, so a later call made before a reply arrives changes what they
    /// receive.
    /// </summary>
    public void SetSocialInfoPlayer(string id, string displayname, string hash, string pict)
    {
        currentSocialInfoPlayerSelected.FromDefault();
        currentSocialInfoPlayerSelected.displayName = displayname;
        currentSocialInfoPlayerSelected._id = id;
        currentSocialInfoPlayerSelected.gravatarHash = hash;
        currentSocialInfoPlayerSelected.avatarPict = pict;
    }

    /// <summary>
    /// Both toggles route here, and only Phase2 sends a request. Before sending, the icon hidden in
    /// the current state is disabled; InitFriendState enables it again.
    /// </summary>
    private void OnButtonClicked(TogglePhase toggleValue)
    {
        if (boolFriendUnfriend && toggleValue == TogglePhase.Phase2)
        {
            // Add in order to unafe onClick fisrt event (triggered by OnClick)
            if (ButtonFriendIcon != null)
            {
                ButtonFriendIcon.enabled = false;
            }
            this.OnButtonClicked();
        }
        else if (!boolFriendUnfriend && toggleValue == TogglePhase.Phase2)
        {
            // Add in order to unafe onClick fisrt event (triggered by OnClick)
            if (ButtonUnfriendIcon != null)
            {
                ButtonUnfriendIcon.enabled = false;
            }
            this.OnButtonClicked();
        }        
    }

    private void OnButtonClicked()
    {
        // "yes" asks to follow when the player is not yet followed and "no" asks to unfollow. The
        // same comparison gives _Callback its addFriend flag.
        string stateFriendUnfriend = (!boolFriendUnfriend) ? "yes" : "no";

        if (currentSocialInfoPlayerSelected._id != String.Empty)
        {
            // From the lobby there is no race, so 0 is sent for both the race id and the leg
            // number.
            if(Game.Instance.FSM.CurrState is StateInLobby)
            {
                Game.Instance.GameSparksManager.SocialFollowUser(
                    (response) => _Callback(response, currentSocialInfoPlayerSelected, stateFriendUnfriend == "yes"),
                    currentSocialInfoPlayerSelected._id, stateFriendUnfriend, 0, 0,
                    _ErrorCallback
                );
            }
            else if(Game.Instance.FSM.CurrState is StateInGame)
            {
                StateInGame stateInGame = Game.Instance.FSM.CurrState as StateInGame;

                RaceLegInfos raceInfos = stateInGame.EnterRaceData.RaceInfos;

                Game.Instance.GameSparksManager.SocialFollowUser(
                    (response) => _Callback(response, currentSocialInfoPlayerSelected, stateFriendUnfriend == "yes"),
                    currentSocialInfoPlayerSelected._id, stateFriendUnfriend,
                    raceInfos.raceId, raceInfos.legNum,
                    _ErrorCallback
                );
            }
            else
            {
                // In any other state no request is sent and the toggles are reset, but the local
                // follow flags below are still changed.
                Debug.LogError("button add friend called in an unexpected state".ColorTo("ff4000ff"));
                InitFriendState(boolFriendUnfriend);
            }

            // Flags change at once, before the server answers. A player already in AllFollowees
            // gets IsFollowee false; otherwise a match in AllPlayers gets true.
            var followee = Game.Instance.PlayersManager.AllFollowees.Find(idCheck => idCheck.Id == currentSocialInfoPlayerSelected._id);
            if(followee != null)
            {
                followee.IsFollowee = false;
            }
            else
            {
                var player = Game.Instance.PlayersManager.AllPlayers.Find(idCheck => idCheck.Id == currentSocialInfoPlayerSelected._id);
                if(player != null)
                {
                    player.IsFollowee = true;
                }
            }
        }
    }

    /// <summary>
    /// Shows the server's error text in a generic OK popup, then puts the icons back for the
    /// unchanged state.
    /// </summary>
    private void _ErrorCallback(ResponseSocialFollowUser response)
    {
        Singleton<LobbyPopupManager>.Instance.OpenPopupByTag("PopupInfoGeneric", new PopupInfoParams(PopupInfoOptionButtons.OKOnly, "vro.app.general.ERROR", "ERROR", null, response.RCError.Message, true, null, null), 0f, false);
        InitFriendState(boolFriendUnfriend);
    }

    /// <summary>
    /// addFriend reflects the request that was sent, not the current state. Flipping
    /// boolFriendUnfriend before InitFriendState swaps which icon is visible.
    /// </summary>
    private void _Callback(ResponseSocialFollowUser response, SocialInfoPlayer socialInfoPlayer, bool addFriend)
    {
        messageAlphaState = true;
        messageText.text = Game.Instance.Localizator.GetLoc(addFriend ? "vro.app.information.playerFollowed" : "vro.app.information.playerUnfollowed", string.Empty);

        boolFriendUnfriend = !boolFriendUnfriend;
        InitFriendState(boolFriendUnfriend);

        // update social response result
        if (PopupSocialHandle != null)
        {
            PopupSocialHandle.RefreshScrollViewFriendModif(socialInfoPlayer, addFriend);
        }
        else
        {
            // The popup is found by tag only when no handle is cached; after the first success the
            // reference is reused.
            GameObject tmpPopupSocialObject = GameObject.FindGameObjectWithTag("PopupSocial");

            if (tmpPopupSocialObject != null && tmpPopupSocialObject.GetComponent<OverlayPopupSocial>())
            {
                tmpPopupSocialObject.GetComponent<OverlayPopupSocial>().RefreshScrollViewFriendModif(socialInfoPlayer, addFriend);
                PopupSocialHandle = tmpPopupSocialObject.GetComponent<OverlayPopupSocial>();
            }
        }

        // GhostsManager
        if (Game.Instance.FSM.CurrState is StateInGame
            && response!=null
            && response.BoatStates!=null )
        {
            // On follow, a boat's user who is missing from AllPlayers is added and their boat is
            // reset, unless GetById returns the local player. Users already listed are marked
            // followee. On unfollow, listed users lose the flag.
            foreach (DataBoatState boatState in response.BoatStates)
            {
                if (addFriend)
                {
                    if (Game.Instance.PlayersManager.AllPlayers.Find(idCheck => idCheck.Id == boatState._id.user_id) == null)
                    {
                        PlayerBase player = Game.Instance.PlayersManager.GetById(boatState._id.user_id);

                        if (player == null || !player.IsMe)
                        {
                            player = Game.Instance.PlayersManager.Add(boatState);
                            player.IsFollowee = true;
                            (Game.Instance.FSM.CurrState as StateInGame).ResetBoatByUser(player, true);
                        }
                    }
                    else
                    {
                        PlayerBase player = Game.Instance.PlayersManager.GetById(boatState._id.user_id);
                        if (player != null)
                        {
                            player.IsFollowee = true;
                        }
                    }
                }
                else
                {
                    PlayerBase player = Game.Instance.PlayersManager.AllPlayers.Find(idCheck => idCheck.Id == boatState._id.user_id);

                    if (player != null)
                    {
                        player.IsFollowee = false;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Caches the RectTransform for Update's outside-click test. Both toggles share one handler,
    /// which tells them apart by the current state.
    /// </summary>
    private void Awake()
    {
        m_transform = GetComponent<RectTransform>();
        if (ButtonFriendIcon != null)
        {
            ButtonFriendIcon.AddToggleEventListener(OnButtonClicked);
        }
        
        if (ButtonUnfriendIcon != null)
        {
            ButtonUnfriendIcon.AddToggleEventListener(OnButtonClicked);
        }
  
    }

    /// <summary>
    /// Clearing the fade on enable and on disable keeps an old confirmation from showing when the
    /// control reappears.
    /// </summary>
    void OnEnable()
    {
        messagePanel.alpha = 0.0f;
        messageAlphaState = false;
        messageAlpha = 0.0f;
    }

    void OnDisable()
    {
        messagePanel.alpha = 0.0f;
        messageAlphaState = false;
        messageAlpha = 0.0f;
    }

    /// <summary>
    /// Removes the listeners that Awake added.
    /// </summary>
    private void OnDestroy()
    {
        if (ButtonFriendIcon != null)
        {
            ButtonFriendIcon.RemoveToggleEventListener(OnButtonClicked);
        }

        if (ButtonUnfriendIcon != null)
        {
           ButtonUnfriendIcon.RemoveToggleEventListener(OnButtonClicked);
        }
    }
}
