/*
 * Shows the player's leg history as a paged list with month headers, plus a bubble giving a race's
 * overall multi-leg ranking. Opening resets to page 1, and each page change hides the list, shows
 * the loading icon and requests that page. The response handler then lays out pooled race rows and
 * header rows, cloning more when a pool runs short. A row's multi-leg button requests the player's
 * overall result and places the bubble beside that row, and Update closes the bubble on a click or
 * scroll.
 */
using System.Collections;
using System.Collections.Generic;
using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using Services.GameSparks;
public class OverlayPopupLegHistory : OverlayPopupBase {
    /// <summary>
    /// Rows shown per page. A response holding more than this many races is taken to mean that a
    /// further page exists.
    /// </summary>
    const int maxEltPerPages = 50;

    [SerializeField]
    GameObject raceHistoryPrefab;
    [SerializeField]
    GameObject raceHistoryTitlePrefab;
    [SerializeField]
    RectTransform listRoot;
    List<RaceHistoryDisplay> raceList;
    List<RaceHistoryTitle> raceTitleList;

    [SerializeField]
    Text pageNumberLabel;
    public int PageNumber {
        get { return pageNumber; }
        set {
            pageNumber = value;
            pageNumberLabel.text = pageNumber.ToString();
        }
    }
    int pageNumber = 0;


    [SerializeField]
    FakeScrollBar scrollBar;
    [SerializeField]
    GameObject bottomContainer;
    [SerializeField]
    ButtonScaleOnMouse prevPage;
    [SerializeField]
    ButtonScaleOnMouse nextPage;

    [SerializeField]
    GameObject loadingIcon;
    [SerializeField]
    GameObject listContent;

    /// <summary>
    /// Previous is off on page 1 and next is off when lastPage is true. forceHide overrides both,
    /// which LoadNewPage uses so that neither button can be pressed while a request is pending.
    /// </summary>
    private void ManagePageButton(bool lastPage = true, bool forceHide = false) {

        // Handle prev button
        if (pageNumber == 1) {
            prevPage.IsEnabled = false;
        } else {
            prevPage.IsEnabled = true;
        }

        // Handle next button
        if (lastPage) {
            nextPage.IsEnabled = false;
        } else {
            nextPage.IsEnabled = true;
        }

        // Force hide
        if (forceHide) {
            prevPage.IsEnabled = false;
            nextPage.IsEnabled = false;
        }
    }

    protected override IEnumerator _Setup(object data = null) {
        yield return base._Setup(data);

        // The pools are built once per popup instance. The serialized template objects become the
        // first row and the first header, and further ones are cloned under listRoot as needed.
        if (raceList == null) {
            raceList = new List<RaceHistoryDisplay>();
            raceTitleList = new List<RaceHistoryTitle>();

            // Force static type for the prefabs.
            raceList.Add(raceHistoryPrefab.GetComponent<RaceHistoryDisplay>());
            raceTitleList.Add(raceHistoryTitlePrefab.GetComponent<RaceHistoryTitle>());
        }


        PageNumber = 1;
        LoadNewPage();
        yield break;
    }

    public void OnPageNext() {
        PageNumber++;
        LoadNewPage();
    }

    public void OnPagePrevious() {
        if (PageNumber > 1) {
            PageNumber--;
            LoadNewPage();
        }
    }

    void LoadNewPage() {
        // Clearing bubbleIsOpening makes OnGetPlayerOverallResponse ignore a response that arrives
        // after the page change.
        bubbleIsOpening = false;
        multiLegBubble.gameObject.SetActive(false);

        listContent.SetActive(false);
        loadingIcon.SetActive(true);

        ManagePageButton(lastPage: true, forceHide: true);

        if (Game.Instance != null && Game.Instance.GameSparksManager != null) {
            // The same handler fills all three callback arguments, and it treats a null, invalid
            // or empty response as an empty page.
            Game.Instance.GameSparksManager.GetLegHistory(OnGetLegHistoryResponse, PageNumber, OnGetLegHistoryResponse, OnGetLegHistoryResponse);
        }
    }

    void OnGetLegHistoryResponse(ResponseGetLegHistory response) {
        int i = -1;
        int currentMonth = -1;
        int legMonthIndex = 0;

        if (raceList != null) {
            // Deactivate all.
            while (++i < raceList.Count) {
                raceList[i].gameObject.SetActive(false);
            }

            i = -1;
            while (++i < raceTitleList.Count) {
                raceTitleList[i].gameObject.SetActive(false);
            }
        }

        listContent.SetActive(true);
        loadingIcon.SetActive(false);

        ManagePageButton(lastPage: true, forceHide: false);

        bottomContainer.SetActive(false);
        scrollBar.UpdateValue(Vector2.one);

        if (response != null && response.IsValid && response.raceList != null && response.raceList.Count > 0) {
            // Example: 51 races returned shows the first 50, shows the bottom bar and enables
            // next; 50 or fewer hides the bar and disables next.
            bottomContainer.SetActive(response.raceList.Count > maxEltPerPages);

            ManagePageButton(lastPage: response.raceList.Count <= maxEltPerPages);

            bool vro2Passed = false;
            i = -1;
            int titleCount = 0;
            while (++i < response.raceList.Count && i < maxEltPerPages) {

                bool previousRaceIsVro2 = response.raceList[i].vro2.HasValue && response.raceList[i].vro2.Value;

                // ts is divided by 1000 before conversion, so it is read as milliseconds. A header
                // is added whenever the month differs from that of the last dated non-vro2 entry,
                // and legMonthIndex restarts at 0 under it.
                if (!previousRaceIsVro2 && response.raceList[i].ts.HasValue) {
                    DateTime raceDate = TimeUtils.UnixTimeToDateTime(response.raceList[i].ts.Value / 1000);
                    if (raceDate.Month != currentMonth) {
                        currentMonth = raceDate.Month;

                        // Add missing call dynamically.
                        if (raceTitleList.Count <= titleCount) {
                            raceTitleList.Add(Instantiate(raceHistoryTitlePrefab, listRoot).GetComponent<RaceHistoryTitle>());
                        }

                        // Init call.
                        raceTitleList[titleCount].Init(titleCount == 0, raceDate, false);
                        raceTitleList[titleCount].gameObject.SetActive(true);
                        // Index i + titleCount puts the header just before row i. Example: a first
                        // race in March puts its header at 0 and its row at 1, a second March race
                        // goes to 2, and an April race then gets its header at 3 and its row at 4.
                        raceTitleList[titleCount].transform.SetSiblingIndex(i + titleCount);

                        titleCount++;
                        legMonthIndex = 0;
                    }
                }

                // All vro2 entries share one header, added before the first of them and dated now;
                // vro2 entries never start month headers.
                if (previousRaceIsVro2 && !vro2Passed) {
                    if (raceTitleList.Count <= titleCount) {
                        raceTitleList.Add(Instantiate(raceHistoryTitlePrefab, listRoot).GetComponent<RaceHistoryTitle>());
                    }

                    // Init call.
                    raceTitleList[titleCount].Init(titleCount == 0, DateTime.Now, true);
                    raceTitleList[titleCount].gameObject.SetActive(true);
                    raceTitleList[titleCount].transform.SetSiblingIndex(i + titleCount);

                    titleCount++;
                    legMonthIndex = 0;
                    vro2Passed = true;
                }

                // Add missing call dynamically.
                if (raceList.Count <= i) {
                    raceList.Add(Instantiate(raceHistoryPrefab, listRoot).GetComponent<RaceHistoryDisplay>());
                }

                // Init call.
                raceList[i].Init(response.raceList[i], legMonthIndex++);
                raceList[i].gameObject.SetActive(true);
                raceList[i].transform.SetSiblingIndex(i + titleCount);
            }
        }
    }

    #region MULTI LEG STUFF
    private RaceHistoryDisplay currentRaceButton = null;
    [SerializeField] private MultiLegBubble multiLegBubble = null;
    [SerializeField] private OverlayPopupBase rankingPopup = null;
    void Update() {
        if (currentRaceButton != null) {
            // If we detect a mouse click/scroll, or a click on the board, we close the bubble
            if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetAxis("Mouse ScrollWheel") != 0) {
                if (!bubbleIsClosing && multiLegBubble.gameObject.activeSelf) {
                    // Only a press sets bubbleIsClosing, not a scroll. If that press lands on the
                    // same row's multi-leg button, OnClickOnMultiLegButton then takes the click as
                    // finishing the close instead of reopening the bubble.
                    if (Input.GetAxis("Mouse ScrollWheel") == 0) {
                        bubbleIsClosing = true;
                    }
                    multiLegBubble.gameObject.SetActive(false);
                    currentRaceButton.multiLegButton.GetComponent<ToggleScaleWithIcon>().SetPhase(TogglePhase.Idle);
                }
            }
        }

        // "unsure" which click must be associated with a bubble closure
        if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1)) {
            // Releasing either mouse button clears the flag, so it lasts at most until the button
            // is released.
            bubbleIsClosing = false;
        }
    }

    public void OnClickOnMultiLegButton(RaceHistoryDisplay _ref) {
        if (currentRaceButton != null) {
            currentRaceButton.multiLegButton.GetComponent<ToggleScaleWithIcon>().SetPhase(TogglePhase.Idle);
        }

        if (currentRaceButton == _ref && bubbleIsClosing) {
            bubbleIsClosing = false;
            return;
        }

        bubbleIsClosing = false;
        multiLegBubble.gameObject.SetActive(false);

        // While a request is pending, further clicks only reset toggles and hide the bubble.
        // Otherwise the clicked row becomes current and its toggle shows Phase1 until the response
        // arrives.
        if (!bubbleIsOpening) {
            currentRaceButton = _ref;
            bubbleIsOpening = true;
            currentRaceButton.multiLegButton.GetComponent<ToggleScaleWithIcon>().SetPhase(TogglePhase.Phase1);
            // raceId.Value is read directly, so the row's data must carry a race id here.
            Game.Instance.GameSparksManager.GetPlayerOverall(OnGetPlayerOverallResponse, _ref.data.raceId.Value, null, null);
        }
    }

    private bool bubbleIsOpening = false;
    private bool bubbleIsClosing = false;
    public void OnShowFullRanking(RaceHistoryDisplay _ref) {
        RaceLegInfos raceLegInfos = new RaceLegInfos();
        raceLegInfos.raceId = _ref.data.raceId.GetValueOrDefault();
        raceLegInfos.legNum = _ref.data.legNum.GetValueOrDefault();
        raceLegInfos.nbRegistered = _ref.data.nbPlayers.GetValueOrDefault();
        raceLegInfos.status = LegStatus.ended; // Leg status has to be "ended" so as to show the right content on the popup.
        raceLegInfos.state = (_ref.data.rank != null ? StateInRace.arrived : // "l'équipe a fini la course (il peut y avoir de l'escale ou pas après)"
                                                       StateInRace.dsq); // La team a atteint un max de temps d'escale sur la course
        // Example: a null rank with a time present ends as arrived, while a null rank with no time
        // stays dsq.
        if (raceLegInfos.state == StateInRace.dsq && _ref.data.time != null) {
            raceLegInfos.state = StateInRace.arrived;  // oups les données GS sont pas propres on change la valeur à la main sinon on obtient des info qui n'ont pas de sens (ex rank null et state arrived)
        }

        if (rankingPopup != null) {
            raceLegInfos.IsMultiLegs = _ref.data.multiLeg.GetValueOrDefault(false);
            Singleton<LobbyPopupManager>.Instance.OpenPopup(rankingPopup, raceLegInfos, 0.2f, true);
            // The history popup closes only when a ranking popup is assigned; otherwise the click
            // does nothing.
            Close();
        }
    }

    void OnGetPlayerOverallResponse(ResponseGetPlayerOverall response) {
        if (bubbleIsOpening) {
            // Both positions are read before Setup activates the bubble. The bubble keeps its own
            // x and takes the clicked row's y.
            Vector2 bubblePos = multiLegBubble.GetComponent<RectTransform>().position;
            Vector2 racePos = currentRaceButton.GetComponent<RectTransform>().position;
            if (response != null && !response.HasGSErrors && !response.HasRCError && !String.IsNullOrEmpty(response.raceName)) {
                multiLegBubble.Setup(response.raceName, response.rank, response.nbPlayers, response.rankTemporary);
            } else {
                multiLegBubble.Setup(String.Empty, 0, 0, false);
            }
            multiLegBubble.GetComponent<RectTransform>().position = new Vector2(bubblePos.x, racePos.y);
            bubbleIsOpening = false;
        }
    }
    #endregion
}
