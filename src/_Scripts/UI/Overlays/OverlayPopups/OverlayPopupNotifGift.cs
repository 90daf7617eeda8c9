/*
 * Runs a popup that shows exactly one of four content panels for a notification gift. When shown,
 * it opens panel 1 if StateInLobby.receiviedNotifGift is empty. Otherwise it waits for
 * Game.Instance and its GameSparksManager, shows panel 3 and asks the server to validate that
 * stored code, and OnResponseValidateCode then moves to panel 4 or reports an error and closes.
 * Separately, SendCode only arms a flag, and the send request goes out the next time the
 * application loses focus. OpenNotificationSettings opens this app's Android settings screen
 * through JNI calls.
 */
using System.Collections;
using UnityEngine;

using Services.GameSparks;

public class OverlayPopupNotifGift : OverlayPopupBase
{
    [SerializeField]
    GameObject m_content1;
    [SerializeField]
    GameObject m_content2;
    [SerializeField]
    GameObject m_content3;
    [SerializeField]
    GameObject m_content4;

    /// <summary>
    /// Set by SendCode and consumed by OnApplicationFocus, so each SendCode call leads to at most
    /// one send request.
    /// </summary>
    bool sendCode;

    void OnDisable()
    {
        // Stops, by name, the coroutines that GoToContent3 and OnApplicationFocus start by name
        // through StopAndStartCoroutine.
        StopCoroutine("_GoToContent3");
        StopCoroutine("_DoSend");
    }

    protected override IEnumerator _Show(System.Action callback = null, object data = null)
    {
        yield return base._Show(callback, data);
        if (string.IsNullOrEmpty(StateInLobby.receiviedNotifGift))
        {
            GoToContent1();
        }
        else
        {
            // Runs the validation step inline, so _Show completes once panel 3 is shown and the
            // validate request is issued, not when the response arrives.
            yield return _GoToContent3();
        }
    }

    public void GoToContent1()
    {
        m_content1.SetActive(true);
        m_content2.SetActive(false);
        m_content3.SetActive(false);
        m_content4.SetActive(false);
    }

    public void GoToContent2()
    {
        m_content1.SetActive(false);
        m_content2.SetActive(true);
        m_content3.SetActive(false);
        m_content4.SetActive(false);
    }

    public void SendCode()
    {
        sendCode = true;
    }

	public void GoToContent3()
    {
        this.StopAndStartCoroutine("_GoToContent3");
    }

    IEnumerator _GoToContent3()
    {
        // Game.Instance or its GameSparksManager may not exist yet when the popup opens, so the
        // panel switch and the request wait until both are set.
        yield return new WaitUntil(() => Game.Instance != null && Game.Instance.GameSparksManager != null);

        m_content1.SetActive(false);
        m_content2.SetActive(false);
        m_content3.SetActive(true);
        m_content4.SetActive(false);

        // Sends the code stored in StateInLobby; the result comes back through
        // OnResponseValidateCode.
        Game.Instance.GameSparksManager.NotificationsValidateCode(OnResponseValidateCode, StateInLobby.receiviedNotifGift);
    }

    void OnApplicationFocus(bool hasFocus)
    {
        // Acts only on focus loss after SendCode; the flag is cleared at once so a later focus
        // loss does not send again.
        if (!hasFocus && sendCode)
        {
            this.StopAndStartCoroutine("_DoSend");
            sendCode = false;
        }
    }

    IEnumerator _DoSend()
    {
        yield return new WaitUntil(() => Game.Instance != null && Game.Instance.GameSparksManager != null);

        // Sends with a null callback, so nothing in this popup reacts to the result.
        Game.Instance.GameSparksManager.NotificationsSendCode(null);
    }

    void OnResponseValidateCode(ResponseNotificationsValidateCode response)
    {
        // A null or invalid response shows a generic localized error popup when the popup manager
        // exists, then closes this popup; the stored code is not cleared in that case.
        if (response == null || !response.IsValid)
        {
            if (LobbyPopupManager.Instance != null)
            {
                LobbyPopupManager.Instance.OpenPopupByTag("PopupInfoGeneric", new PopupInfoParams(PopupInfoOptionButtons.OKOnly, "vro.app.general.ERROR", "ERROR", null, Game.Instance.Localizator.GetLoc("gamesparks.errors.ERR000"), true, null, null, null));
            }
            Close();
        }
        else
        {
            GoToContent4();

            if (Game.Instance != null)
            {
                if (Game.Instance.PlayerDetails != null)
                {
                    Game.Instance.PlayerDetails.gotNotificationsCredits = true;
                }
                // Replaces the permanent credits with the player balance returned by the server
                // rather than adding to them.
                Game.Instance.PermanentCredits = response.balance.player;
            }

            // Clearing the code makes the next _Show open panel 1 instead of validating again.
            StateInLobby.receiviedNotifGift = null;
        }
    }

    public void GoToContent4()
    {
        m_content1.SetActive(false);
        m_content2.SetActive(false);
        m_content3.SetActive(false);
        m_content4.SetActive(true);
    }

    public void OpenNotificationSettings()
    {
        try
        {
            using (AndroidJavaClass jclass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject currentActivityObject = jclass.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    string packageName = currentActivityObject.Call<string>("getPackageName");

                    using (AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri"))
                    {
                        // Builds a package URI naming this app, which the application details
                        // settings intent uses to choose the screen to open.
                        using (AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("fromParts", "package", packageName, null))
                        {
                            using (AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent", "android.settings.APPLICATION_DETAILS_SETTINGS", uriObject))
                            {
                                intentObject.Call<AndroidJavaObject>("addCategory", "android.intent.category.DEFAULT");
                                intentObject.Call<AndroidJavaObject>("setFlags", 0x10000000); //FLAG_ACTIVITY_NEW_TASK
                                // Starts the settings screen from the current Unity activity; any
                                // exception from these JNI calls is caught and logged below
                                // instead of propagating.
                                currentActivityObject.Call("startActivity", intentObject);
                            }
                        }
                    }
                }
            }
        }
        catch (System.Exception e)
        {
            // Logs the exception message when there is one, otherwise a fixed message.
            if (e != null && !string.IsNullOrEmpty(e.Message))
            {
                Debug.LogErrorFormat("Error on starting settings activity : {0}".ColorTo("ff4000ff"), e.Message);
            }
            else
            {
                Debug.LogError("Error on starting settings activity".ColorTo("ff4000ff"));
            }
        }
    }

    /// <summary>
    /// Hides every panel on reset, so none is visible until _Show picks panel 1 or 3.
    /// </summary>
    protected override void _Reset()
    {
        base._Reset();
        m_content1.SetActive(false);
        m_content2.SetActive(false);
        m_content3.SetActive(false);
        m_content4.SetActive(false);
    }
}
