/*
 * Shows a rating prompt and an update prompt through a popup prefab loaded at startup, and records
 * in ZPlayerPrefs when the rating prompt was last shown and when a reminder was requested. Other
 * code calls it through the static actions; Start subscribes them only once the popup is found,
 * and OnDestroy unsubscribes them.
 */
using System;
using UnityEngine;

public class RatingManager : MonoBehaviour
{
    public static Action<bool> OnShowRatingPopup;
    public static Action<bool> OnRemindMeLater;
    public static Action OnShowUpdatePopup;
    public static Action OnOpenMarketPage;

    private RatingPopup popup;

    void Start()
    {
        // If the prefab fails to load, the component is disabled; if it has no RatingPopup, Start
        // returns before subscribing, so the actions do nothing for this instance.
        GameObject ratingCanvas = Instantiate(Resources.Load("Prefabs/Misc/RatingCanvas")) as GameObject;
        if (ratingCanvas == null)
        {
            enabled = false;
            return;
        }

        popup = ratingCanvas.GetComponent<RatingPopup>();
        if (popup != null)
        {
            DontDestroyOnLoad(ratingCanvas);
            popup.gameObject.SetActive(false);
        }
        else
            return;

        OnShowRatingPopup += ShowRatingPopup;
        OnRemindMeLater += RemindMeLater;
        OnShowUpdatePopup += ShowUpdatePopup;
        OnOpenMarketPage += OpenMarketPage;
    }

    public void ShowRatingPopup(bool isUserAction = false)
    {
        int serverTime = (int)TimeUtils.UnixTimeStampNowServer;
        int lastShownTime = ZPlayerPrefs.GetInt("ratingLastShownTime");
        int remindLaterTime = ZPlayerPrefs.GetInt("remindLaterRatingTime");

        // An automatic request is dropped if the prompt was shown within the last 24 kHour, if the
        // remind-later time is not more than 3 days and 2 hours (in kHour) in the past (a future
        // time such as "never" counts as not past), or if fewer than 5 device logins are stored; a
        // stored 0 passes both time checks.
        if (!isUserAction)
        {
            int delta = Mathf.Max(0, serverTime - lastShownTime);
            if (delta > 0 && delta <= 24 * Constants.kHour)
                return;

            delta = serverTime - remindLaterTime;
            if (delta > 0)
            {
                if (delta <= 3 * 24 * Constants.kHour + 2 * Constants.kHour)
                    return;
            }
            else
                return;

            if (PlayerPrefs.GetInt ("deviceLogin", 0) < 5) {
                return;
            }
        }

        popup.ShowRatingPopup(isUserAction);
        ZPlayerPrefs.SetInt("ratingLastShownTime", serverTime);
        ZPlayerPrefs.Save();
    }

    public void RemindMeLater(bool never = false)
    {
        int time = (int)TimeUtils.UnixTimeStampNowServer;
        if (never)
            time += 3600 * 24 * 365; // 1 year
        ZPlayerPrefs.SetInt("remindLaterRatingTime", time);
        ZPlayerPrefs.Save();
    }

    public void OpenMarketPage()
    {
        // Opening the store page counts as "never", which moves the remind-later time a year
        // ahead.
        RemindMeLater(true);
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.talriria");
    }

    public void ShowUpdatePopup()
    {
        popup.ShowUpdatePopup();
        // Setting 0 lets automatic prompts pass the remind-later check, because the elapsed time
        // then equals the whole timestamp.
        ZPlayerPrefs.SetInt("remindLaterRatingTime", 0);
        ZPlayerPrefs.Save();
    }

    void OnDestroy()
    {
        OnShowRatingPopup -= ShowRatingPopup;
        OnRemindMeLater -= RemindMeLater;
        OnShowUpdatePopup -= ShowUpdatePopup;
        OnOpenMarketPage -= OpenMarketPage;
    }
}
