/*
 * Runs a short player survey and reports the answers to two analytics services. Part 1 asks about
 * practice with four toggles, the fourth acting as an exclusive choice, and its answer leads to
 * part 2 about equipment or part 3 about interest. Next from part 2 or 3 calls SendData, which
 * turns toggle phases into 0 or 1 values, logs them as a DevToDev custom event and a GameSparks
 * log event, and closes without waiting for the reply. ToggleClick keeps the exclusive toggles
 * consistent and decides when Next is enabled.
 */
using System.Collections;
using UnityEngine;

using GameSparks.Api.Responses;

public class OverlayPopupPoll : OverlayPopupBase
{
    [SerializeField]
    GameObject firstPart;
    [SerializeField]
    ToggleScaleWithIcon fp_toggle1;
    [SerializeField]
    ToggleScaleWithIcon fp_toggle2;
    [SerializeField]
    ToggleScaleWithIcon fp_toggle3;
    [SerializeField]
    ToggleScaleWithIcon fp_toggle4;

    [SerializeField]
    GameObject secondPart;
    [SerializeField]
    ToggleScaleWithIcon sp_toggle1;
    [SerializeField]
    ToggleScaleWithIcon sp_toggle2;
    [SerializeField]
    ToggleScaleWithIcon sp_toggle3;

    [SerializeField]
    GameObject thirdPart;
    [SerializeField]
    ToggleScaleWithIcon tp_toggle1;
    [SerializeField]
    ToggleScaleWithIcon tp_toggle2;
    [SerializeField]
    ToggleScaleWithIcon tp_toggle3;

    [SerializeField]
    ButtonScaleOnMouse nextButton;

    /// <summary>
    /// 1, 2 or 3 for the visible part; 0 only before the first _Setup.
    /// </summary>
    int currentPart = 0;

    protected override IEnumerator _Setup(object data = null)
    {
        // Hides all parts first, then shows part 1 with every toggle idle, before the base setup
        // runs.
        firstPart.SetActive(false);
        secondPart.SetActive(false);
        thirdPart.SetActive(false);

        SetupFirstPart();

        yield return base._Setup(data);
    }

    public void ClickNextButton()
    {
        if (currentPart == 1)
        {
            // After any part-1 click fp_toggle4 is Phase0 or Phase1: Phase1 (exclusive option
            // chosen, or the others all cleared) leads to part 3, Phase0 (at least one of the
            // other three chosen) leads to part 2.
            if (fp_toggle4.Phase != TogglePhase.Phase0)
            {
                SetupThirdPart();
            }
            else
            {
                SetupSecondPart();
            }
        }
        else if (currentPart == 2 || currentPart == 3)
        {
            SendData();
        }
    }

    public void SendData()
    {
        int practiceLevel = 0;

        int lessonInterestVal = 0;
        int licenceInterestVal = 0;
        int practiceAtSeaVal = 0;
        int practiceOnLakeVal = 0;
        int otherPracticeVal = 0;
        int ownMaterialVal = 0;
        int rentMaterialVal = 0;
        int otherMaterialVal = 0;

        DevToDev.CustomEventParams event_params = new DevToDev.CustomEventParams();

        // practice is 1 when at least one of the first three part-1 toggles was picked, which is
        // the path through part 2.
        practiceLevel = (fp_toggle4.Phase == TogglePhase.Phase0) ? 1 : 0;
        event_params.AddParam("practice", practiceLevel);

        // Mirrors ClickNextButton: the part-2 path reports practice and equipment flags, the
        // part-3 path the two interest flags; flags of the other branch stay 0 in the GameSparks
        // event and are left out of the DevToDev event.
        if (fp_toggle4.Phase != TogglePhase.Phase1)
        {
            // With toggles 1 and 3 selected this gives practice_motor 1, practice_sail 0 and
            // practice_other 1.
            practiceAtSeaVal = fp_toggle1.Phase == TogglePhase.Phase1 ? 1 : 0;
            practiceOnLakeVal = fp_toggle2.Phase == TogglePhase.Phase1 ? 1 : 0;
            otherPracticeVal = fp_toggle3.Phase == TogglePhase.Phase1 ? 1 : 0;

            event_params.AddParam("practice_motor", practiceAtSeaVal);
            event_params.AddParam("practice_sail", practiceOnLakeVal);
            event_params.AddParam("practice_other", otherPracticeVal);

            ownMaterialVal = sp_toggle1.Phase == TogglePhase.Phase1 ? 1 : 0;
            rentMaterialVal = sp_toggle2.Phase == TogglePhase.Phase1 ? 1 : 0;
            otherMaterialVal = sp_toggle3.Phase == TogglePhase.Phase1 ? 1 : 0;

            event_params.AddParam("equipment_own", ownMaterialVal);
            event_params.AddParam("equipment_rent", rentMaterialVal);
            event_params.AddParam("equipment_others", otherMaterialVal);
        }
        else
        {
            lessonInterestVal = tp_toggle1.Phase == TogglePhase.Phase1 ? 1 : 0;
            licenceInterestVal = tp_toggle2.Phase == TogglePhase.Phase1 ? 1 : 0;

            event_params.AddParam("interest_lessons", lessonInterestVal);
            event_params.AddParam("interest_licence", licenceInterestVal);
        }

        DevToDev.Analytics.CustomEvent("Survey", event_params);

        // Sends all nine attributes whatever the branch; only a reply without errors marks the
        // survey as answered in PlayerDetails.
        new GameSparks.Api.Requests.LogEventRequest()
            .SetEventKey("User_Survey")
            .SetEventAttribute("practice", practiceLevel)
            .SetEventAttribute("interest_licence", licenceInterestVal)
            .SetEventAttribute("interest_lessons", lessonInterestVal)
            .SetEventAttribute("practice_motor", practiceAtSeaVal)
            .SetEventAttribute("practice_sail", practiceOnLakeVal)
            .SetEventAttribute("practice_other", otherPracticeVal)
            .SetEventAttribute("equipment_own", ownMaterialVal)
            .SetEventAttribute("equipment_rent", rentMaterialVal)
            .SetEventAttribute("equipment_others", otherMaterialVal)
            .Send((response) =>
            {
                if (response != null && !response.HasErrors)
                {
                    if (Game.Instance != null)
                    {
                        if (Game.Instance.PlayerDetails != null)
                        {
                            Game.Instance.PlayerDetails.isSurveyAnswered = true;
                        }
                    }
                }
            });

        // Closes right away; the reply callback runs later and touches only Game.Instance.
        Close();
    }

    public void ToggleClick(TogglePhase phase, ToggleScaleWithLabel toggleObj)
    {
        if (currentPart == 1)
        {
            // fp_toggle4 is the exclusive option: choosing it sets it to Phase1 and clears the
            // other three to Idle.
            if (toggleObj == fp_toggle4)
            {
                toggleObj.SetPhase(TogglePhase.Phase1);
                fp_toggle1.SetPhase(TogglePhase.Idle);
                fp_toggle2.SetPhase(TogglePhase.Idle);
                fp_toggle3.SetPhase(TogglePhase.Idle);
            }
            else
            {
                bool phase1 = fp_toggle1.Phase == TogglePhase.Phase1 || fp_toggle2.Phase == TogglePhase.Phase1 || fp_toggle3.Phase == TogglePhase.Phase1;
                // Otherwise fp_toggle4 follows the others, Phase0 if any is selected and Phase1 if
                // all were cleared, so part 1 always holds an answer and Next can be enabled.
                fp_toggle4.SetPhase(phase1 ? TogglePhase.Phase0 : TogglePhase.Phase1);
            }

            nextButton.IsEnabled = true;
        }
        else if (currentPart == 2)
        {
            // Part 2 needs at least one selected equipment toggle before Next is enabled; clearing
            // all of them disables it again.
            nextButton.IsEnabled = sp_toggle1.Phase == TogglePhase.Phase1 || sp_toggle2.Phase == TogglePhase.Phase1 || sp_toggle3.Phase == TogglePhase.Phase1;
        }
        else if (currentPart == 3)
        {
            // tp_toggle3 plays the same exclusive role in part 3 as fp_toggle4 in part 1.
            if (toggleObj == tp_toggle3)
            {
                toggleObj.SetPhase(TogglePhase.Phase1);
                tp_toggle1.SetPhase(TogglePhase.Idle);
                tp_toggle2.SetPhase(TogglePhase.Idle);
            }
            else
            {
                bool phase1 = tp_toggle1.Phase == TogglePhase.Phase1 || tp_toggle2.Phase == TogglePhase.Phase1;
                tp_toggle3.SetPhase(phase1 ? TogglePhase.Phase0 : TogglePhase.Phase1);
            }

            nextButton.IsEnabled = true;
        }
    }

    void SetupFirstPart()
    {
        // Each Setup*Part shows its part, resets its toggles to Idle and disables Next until
        // ToggleClick enables it.
        currentPart = 1;
        firstPart.SetActive(true);
        secondPart.SetActive(false);
        thirdPart.SetActive(false);

        fp_toggle1.SetPhase(TogglePhase.Idle);
        fp_toggle2.SetPhase(TogglePhase.Idle);
        fp_toggle3.SetPhase(TogglePhase.Idle);
        fp_toggle4.SetPhase(TogglePhase.Idle);
        nextButton.IsEnabled = false;
    }

    void SetupSecondPart()
    {
        currentPart = 2;
        firstPart.SetActive(false);
        secondPart.SetActive(true);
        thirdPart.SetActive(false);

        sp_toggle1.SetPhase(TogglePhase.Idle);
        sp_toggle2.SetPhase(TogglePhase.Idle);
        sp_toggle3.SetPhase(TogglePhase.Idle);
        nextButton.IsEnabled = false;
    }

    void SetupThirdPart()
    {
        currentPart = 3;
        firstPart.SetActive(false);
        secondPart.SetActive(false);
        thirdPart.SetActive(true);

        tp_toggle1.SetPhase(TogglePhase.Idle);
        tp_toggle2.SetPhase(TogglePhase.Idle);
        tp_toggle3.SetPhase(TogglePhase.Idle);
        nextButton.IsEnabled = false;
    }
}
