/*
 * Searchable, paged list of teams drawn by a pool of TeamDisplayer views. The search button, the
 * Enter key and the page buttons all go through _Search, which updates the shared query, locks the
 * controls and sends the request. _OnGetTeamListResponse stores the result, unlocks the controls
 * and starts a coroutine that fills the displayers in batches. The query and result fields persist
 * between shows, so the panel reopens on the last results until Clear resets them.
 */
using Services.GameSparks;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

[Serializable]
public class TeamsScreenPanelSearch : TeamScreenPanel
{
    const string                            DefaultPageFormat = "Page {0}";
    const string                            TagPageFormat = "vro.app.teams.PanelSearchLabelPageFormat";
    
    [SerializeField] UnityEngine.UI.Text    m_labelPage;
    [SerializeField] ButtonScaleOnMouse     m_btnPagePrev;
    [SerializeField] ButtonScaleOnMouse     m_btnPageNext;
    [SerializeField] ButtonScaleOnMouse     m_btnSearch;
    [SerializeField] InputField             m_searchInput;
    [SerializeField] FadeInOnEnable         m_panelFadeIn;

    /// <summary>
    /// Index of the first result in the batch being loaded; it advances by the batch size.
    /// </summary>
    int                                     m_teamDisplayLoadingIndex;
    /// <summary>
    /// Pool of views. Awake hides them, and new ones are cloned from the first entry when a result
    /// holds more teams than the pool.
    /// </summary>
    [SerializeField]
    List<TeamDisplayer>                     m_teamDisplayers = new List<TeamDisplayer>();
    /// <summary>
    /// Used as the number of displayers loaded per batch before waiting for their load callbacks.
    /// </summary>
    [SerializeField, Range(1, 100)]
    int                                     m_numTeamDisplayLoadingBatches = 10;

    /// <summary>
    /// The query is kept across pages so Prev, Next and Same can adjust the page number of the last
    /// search.
    /// </summary>
    TeamSearchQueryData                     m_currentQuery;
    TeamSearchResultData                    m_currentResult;
    
    EventSystem                             m_eventSystem;
    /// <summary>
    /// Cached so Update and _Search can check whether the search input has focus.
    /// </summary>
    void OnEnable()                         { m_eventSystem = EventSystem.current; }
    void OnDisable()                        { m_eventSystem = null; }
    void Awake()
    {
        {
            int numDisplayers = m_teamDisplayers.Count;
            for(int i = 0; i < numDisplayers; i++)
            {
                TeamDisplayer displayer = m_teamDisplayers[i];
                displayer.RemoveAllClickListeners();
                m_teamDisplayers[i].gameObject.SetActive(false);
            }
        }
                                        m_btnSearch.AddClickListener(_OnBtnSearch);
                                        m_btnPageNext.AddClickListener(_OnBtnNextPage);
                                        m_btnPagePrev.AddClickListener(_OnBtnPrevPage);
    }
    void Update()
    {
        // Enter submits the search only while the input field is selected, so the key does nothing
        // elsewhere in the UI.
        if (Input.GetKeyDown(KeyCode.Return) && m_eventSystem != null && m_eventSystem.currentSelectedGameObject == m_searchInput.gameObject)
            _OnBtnSearch();
    }

	// [TeamScreenPanel]
    public override IEnumerator Show(Action<bool> callback = null)
    {
                                        _SetCommandsActive(true);
        // The page label needs the localizator, so the label is set only once it exists.
        yield return new WaitUntil(() => 
                                        Game.Instance != null && 
                                        Game.Instance.Localizator != null);
                                        _SetPageLabel();

        float delayS                    = Singleton<TeamsScreen>.Instance.AnimationTimeS;
                                        gameObject.SetActive(true);
                                        if (callback != null) callback(true);
        // A stored query means results are already shown, so reopening keeps them instead of
        // searching again.
        if (m_currentQuery != null) yield break;
        // Waits for the screen animation before searching, so the first search happens after the
        // panel has appeared.
        yield return new WaitForSeconds(delayS);
                                        _Search(TeamSearchCommand.New);
    }
    public override void Clear()
    {
                                        // Resetting the query makes the next Show run a fresh
                                        // search from page 1.
                                        m_searchInput.text = null;
                                        m_currentQuery = null;
                                        m_currentResult = null;
                                        _ClearDisplayers();
                                        _SetCommandsActive(true);
                                        _SetPageLabel();
    }

    public void RefreshCurrentSearch()
    {
        // Inactive panels skip the refresh, since their coroutines could not run.
        if(gameObject.activeSelf)
        {
            // Same keeps the page number and refreshes the filter from the input field.
            _Search(TeamSearchCommand.Same);
        }
    }
    void _ClearDisplayers()
    {
        {
            int numDisplayers = m_teamDisplayers.Count;
            for(int i = 0; i < numDisplayers; i++)
            {
                TeamDisplayer displayer = m_teamDisplayers[i];
                displayer.Clear();
                displayer.gameObject.SetActive(false);
                displayer.RemoveAllClickListeners();
            }
        }
    }

    void _OnBtnSearch()
    {
                                        _Search(TeamSearchCommand.New);
    }
    void _OnBtnNextPage()
    {
                                        _Search(TeamSearchCommand.Next);
    }
    void _OnBtnPrevPage()
    {
                                        _Search(TeamSearchCommand.Prev);
    }
    void _SetPageLabel()
    {
        // Without a query the label shows page 1.
        int currentPage                 = m_currentQuery != null ? m_currentQuery.PageNumber : 1;
        m_labelPage.text                = string.Format(Game.Instance != null && Game.Instance.Localizator != null ? Game.Instance.Localizator.GetLoc(TagPageFormat, DefaultPageFormat) : DefaultPageFormat,
                                                        currentPage.ToString());
    }
    void _Search(TeamSearchCommand command)
    {
                                        // Stops a displayer load still in progress or a pending
                                        // first search in Show, so old results cannot fill
                                        // displayers after the new request.
                                        StopAllCoroutines();
        if(Game.Instance == null || Game.Instance.GameSparksManager == null)
        {
            Debug.LogWarning("Could not send search as GameSparks manager could not be found");
            return;  
        }
        
        if (m_currentQuery == null)     m_currentQuery = new TeamSearchQueryData();
        // Page moves: Prev lowers the page but never below 1. Next goes to page 1 when there is no
        // result, moves up one page when HasNextPage is set, and otherwise stays. New returns to
        // page 1, and Same leaves the page as it is.
        if (command == TeamSearchCommand.Prev)
        {
            if (m_currentQuery.PageNumber > 1) m_currentQuery.PageNumber--;
            else m_currentQuery.PageNumber = 1;
        }
        else if (command == TeamSearchCommand.Next)
        {
            if (m_currentResult == null)
                m_currentQuery.PageNumber = 1;
            else if(m_currentResult.HasNextPage) 
                m_currentQuery.PageNumber++;
        }
        else if(command == TeamSearchCommand.New)
            m_currentQuery.PageNumber = 1;


        // An empty input becomes a null filter.
        m_currentQuery.Filter           = !string.IsNullOrEmpty(m_searchInput.text) ? m_searchInput.text : null;

        // Drops focus from the input so that the Enter key in Update does not search again.
        if(m_eventSystem.currentSelectedGameObject == m_searchInput.gameObject)
            m_eventSystem.SetSelectedGameObject(null, new BaseEventData(m_eventSystem));
		
        // Controls stay locked until the response arrives, which blocks overlapping requests.
        _SetCommandsActive(false);
                                        Singleton<TeamsScreen>.Instance.ShowLoading();
                                        Game.Instance.GameSparksManager.GetTeamList(_OnGetTeamListResponse, m_currentQuery);
    }
    void _OnGetTeamListResponse(ResponseGetTeamList response)
    {
                                        Singleton<TeamsScreen>.Instance.HideLoading();
                                        // A null or invalid response leaves no result, so the list
                                        // empties and both page buttons are disabled.
                                        m_currentResult                 = (response != null && response.IsValid) ? response.Result : null;
                                        _SetCommandsActive(true);
                                        _SetPageLabel();
        StartCoroutine(_UpdateTeamDisplayers());
    }
    IEnumerator _UpdateTeamDisplayers()
    {
        // Frees assets from the previous page's displayers before the views are reused.
        yield return Resources.UnloadUnusedAssets();
        _InitTeamDisplayers();

        yield return null;

        int numTeams                    = m_currentResult != null ? m_currentResult.Data.Count : 0;
                                        m_teamDisplayLoadingIndex = 0;
        int numToLoad;
        // Example with 25 teams and a batch size of 10: batches cover 0–9, 10–19 and 20–24. Each
        // batch waits until every Load callback in it has counted numToLoad down to zero.
        while(m_teamDisplayLoadingIndex < numTeams)
        {
            int batchIndexMin           = m_teamDisplayLoadingIndex;
            int batchIndexMax           = Mathf.Min(m_teamDisplayLoadingIndex + m_numTeamDisplayLoadingBatches, numTeams);
                                        numToLoad = batchIndexMax - batchIndexMin;
            for (int i = batchIndexMin; i < batchIndexMax; i++)
            {
                TeamSemiExtendedData teamData = m_currentResult.Data[i];
                m_teamDisplayers[i].Load(teamData, () =>
                {
                                        numToLoad--;
                });
                // Starts one load per frame to spread the work.
                yield return null;
            }
            yield return new WaitUntil(() => numToLoad <= 0);
                                        m_teamDisplayLoadingIndex += m_numTeamDisplayLoadingBatches;
        }
    }
    void _InitTeamDisplayers()
    {
        // The pool grows to the result count. Clones come from entry 0, so the list must hold at
        // least one displayer when results exist.
        int numNeeded = m_currentResult != null ? m_currentResult.Data.Count : 0;
        int numAvailable = m_teamDisplayers.Count;
        TeamDisplayer displayer;
        for (int i = 0; i < numNeeded; i++)
        {
            if(i >= numAvailable)
            {
                displayer = Instantiate(m_teamDisplayers[0]);
                GameObject displayerGameObject = displayer.gameObject;
                // Parenting to the template's parent puts clones in the same layout; passing false
                // keeps their local transform.
                displayerGameObject.transform.SetParent(m_teamDisplayers[0].transform.parent, false);
                m_teamDisplayers.Add(displayer);
                numAvailable++;
            }
            else
            {
                displayer = m_teamDisplayers[i];
            }
            displayer.Clear();
            displayer.SetClickListener(_OnTeamViewClicked);
            // Each needed displayer is cleared, given the click handler, named by its index and
            // hidden; extra ones below also lose their listeners.
            displayer.gameObject.name = string.Format("Team_{0}", i.ToString());
            displayer.gameObject.SetActive(false);
        }
        for (int i = numNeeded; i < numAvailable; i++)
        {
            displayer = m_teamDisplayers[i];
            displayer.Clear();
            displayer.gameObject.SetActive(false);
            displayer.RemoveAllClickListeners();
        }
    }
    void _SetCommandsActive(bool value)
    {
        // Locking disables everything at once. Unlocking enables Prev only past page 1 with a
        // result, and Next only when the result reports another page.
        if(!value)
        {
                                        m_btnPageNext.IsEnabled = m_btnSearch.IsEnabled = m_btnPagePrev.IsEnabled = m_searchInput.interactable = value;
            return;
        }
                                        m_btnPagePrev.IsEnabled = m_currentResult != null && m_currentQuery != null && m_currentQuery.PageNumber > 1;
                                        m_btnPageNext.IsEnabled = m_currentResult != null && m_currentResult.HasNextPage;
                                        m_btnSearch.IsEnabled = m_searchInput.interactable = value;
    }
    void _OnTeamViewClicked(string teamId, string teamName)
    {
                                        // A single LastSearch field is filled on each click and
                                        // passed to TeamsScreen.OnTeamSearched.
                                        m_lastTeamSearch.Id = teamId;
                                        m_lastTeamSearch.Name = teamName;
                                        Singleton<TeamsScreen>.Instance.OnTeamSearched(m_lastTeamSearch, true);
    }
    TeamsScreen.LastSearch m_lastTeamSearch = new TeamsScreen.LastSearch();
}
