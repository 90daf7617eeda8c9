/*
 * Lets the player change their display name from a lobby profile form. Enabling the form fills the
 * field with the current display name. Confirming runs a coroutine that waits for user infos to
 * load, then sends a rename request only when the trimmed text differs from the stored name. The
 * rename response shows a message or popup, sets changedUserName and reloads user details; that
 * reload's handler moves to the lobby state and raises OnUserDetailsUpdated only when the flag is
 * set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;
using Services.GameSparks;

public class GSSetUserDetails : BasicForm
{
    [Header("Main form")]
    [SerializeField]
    public InputField nameInputField;

    [SerializeField]
    private UnityEngine.Events.UnityEvent onUserDetailsUpdated = new UnityEngine.Events.UnityEvent();
    /// <summary>
    /// Forwards subscriptions to the serialized UnityEvent, so listeners set in the Inspector and
    /// in code share one invocation list.
    /// </summary>
    public event UnityEngine.Events.UnityAction OnUserDetailsUpdated 
    {
        add    { onUserDetailsUpdated.AddListener(value); }
        remove { onUserDetailsUpdated.RemoveListener(value); }
    }

    //State
    //----------------------------------------------------------
    private bool changedUserName;
    //----------------------------------------------------------

#region Monobehaviour
    private new void Awake()
    {
        base.Awake();
    }

    private void OnEnable()
    {
        // The field is filled only once authenticated and player details exist; otherwise it keeps
        // whatever text it held.
        if (GameSparks.Core.GS.Authenticated && Game.Instance != null && Game.Instance.PlayerDetails != null)
        {
            try
            {
                nameInputField.text = Game.Instance.PlayerDetails.DisplayName;
            }
            catch (Exception)
            {

            }
        }
    }

#endregion

#region Internal
    protected override void OnConfirmFormClicked()
    {
        // Stopping first cancels a rename still in progress, so repeated confirms run one
        // coroutine at a time.
        StopAllCoroutines();
        StartCoroutine("UpdateNickname");
    }
#endregion

#region Update nickname
    private IEnumerator UpdateNickname()
    {
        var game = Game.Instance;
        var playerManager = game != null ? game.PlayerManager : null;

        if (playerManager != null)
        {
            var gameSparksManager = game != null ? game.GameSparksManager : null;
            if (gameSparksManager != null)
            {
                var areUserInfosLoaded = playerManager.UserInfos.IsLoaded;

                if(areUserInfosLoaded == false)
                {
                    // The callback only flips the local flag; WaitUntil then polls it each frame,
                    // so the coroutine waits until this callback runs.
                    gameSparksManager.GetUserInfos(response =>
                    {
                        areUserInfosLoaded = true;
                    }, null, null);
                    yield return new WaitUntil(() => areUserInfosLoaded);
                }

                // Trimming both sides means " Bob " against a stored "Bob" sends nothing and
                // leaves changedUserName false.
                if (game.PlayerDetails != null
                    && !string.IsNullOrEmpty(game.PlayerDetails.Name) 
                    && !game.PlayerDetails.Name.Equals(nameInputField.text.Trim()))
                {
                    // OnNameUpdated handles both success and error replies; it checks IsValid
                    // itself.
                    gameSparksManager.SendUserNameModif(OnNameUpdated, true, nameInputField.text.Trim(), OnNameUpdated, OnNameUpdated);
                }
            }
        }

        yield return null;
    }

    private void OnNameUpdated(ResponseSetUserInfos response)
    {
        var game = Game.Instance;
        var playerManager = game != null ? game.PlayerManager : null;

        if (response != null && response.IsValid && playerManager != null)
        {
            // The trimmed field text is stored locally only after the server accepts it.
            game.PlayerDetails.Name = nameInputField.text.Trim();
            GameSparksManager.OnUserDetailsLoaded(game.PlayerDetails);

            SetErrorText("Name Updated", false);
        }
        else if (response != null)
        {
            if (response.HasRCError && response.RCError.Type == GameSparksResponseError.TypeSub.ERR210)
            {
                // This error type returns before the flag is set and before the reload, so no
                // lobby transition or update event follows.
                return;
            }
            else
            {
                Singleton<LobbyPopupManager>.Instance
                    .OpenPopupByTag("PopupInfoGeneric", new PopupInfoParams(
                        PopupInfoOptionButtons.OKOnly,
                        "vro.app.general.ERROR",
                        "ERROR",
                        (string)null,
                        response.ErrorMessageClean,
                        true));
            }
        }
        // Reached for valid replies, shown errors and a null response alike, so the reload below
        // runs in each of those cases.
        changedUserName = true;

        Game.Instance.GameSparksManager.LoadUserDetails(OnUserDetailsLoaded, OnUserDetailsLoaded, OnUserDetailsLoaded);
    }

    private void OnUserDetailsLoaded(ResponseLoadUserDetails response)
    {
        if (response != null && response.playerDetails != null)
        {
            GameSparks.Core.GS.GSPlatform.UserId = response.playerDetails.UserId;
        }
        // Entering the lobby state is skipped when a reconnection manager exists and handles a
        // pushed state.
        if (Singleton<ReconnectionManager>.Instance == null
            || !Singleton<ReconnectionManager>.Instance.ProcessPushedState())
        {
            Game.Instance.FSM.ChangeState("StateInLobby", null, false);
        }
        if(onUserDetailsUpdated != null && changedUserName)
        {
            onUserDetailsUpdated.Invoke();
        }
    }

    public void CheckIfNameChangedBeforeClose()
    {
        // When no rename happened, this triggers the reload and lobby transition that a rename
        // would have, without raising the update event. Resetting the flag readies the form for
        // its next use.
        if (!changedUserName)
        {
            Game.Instance.GameSparksManager.LoadUserDetails(OnUserDetailsLoaded, OnUserDetailsLoaded, OnUserDetailsLoaded);
        }
        changedUserName = false;
    }

    void OnNameUpdatedError(ResponseChangeUserDetails response)
    {
        if (response.HasGSErrors)
        {
            SetErrorText(response.GSErrors.JSON, true);
        }
        else if (response.HasRCError)
        {
            SetErrorText(response.RCError.Message, true);
        }
    }
    #endregion
}
