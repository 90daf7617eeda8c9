/*
 * Shows the leg schedule as a paged list of rows sorted by start time, with a month title at the
 * top of each page. Setup resets to page 1 and requests the schedule from the GameSparks manager.
 * Every callback of that request goes to OnGetScheduleResponse. That handler hides all pooled rows
 * and titles, then activates rows for the current page, growing the pools by instantiating prefabs
 * under listRoot. The page buttons change PageNumber and request the whole list again, and
 * ManagePageButton sets which arrows are usable.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;

public class OverlayPopupLegSchedule : OverlayPopupBase
{
	/// <summary>
	/// Number of rows per page. It is also the size above which the bottom page bar is shown.
	/// </summary>
	const int maxEltPerPages = 50;

	[SerializeField] private GameObject raceSchedulePrefab; 
	[SerializeField] private GameObject raceScheduleTitlePrefab; 
	[SerializeField] private RectTransform listRoot; 
	private List<RaceScheduleDisplay> raceList; 
	private List<RaceHistoryTitle> raceTitleList; 

	[SerializeField] private Text pageNumberLabel;
	private int pageNumber;

	[SerializeField] private FakeScrollBar scrollBar;
	[SerializeField] private GameObject bottomContainer;
	[SerializeField] private ButtonScaleOnMouse prevPage;
	[SerializeField] private ButtonScaleOnMouse nextPage;
	[SerializeField] private GameObject loadingIcon;
	[SerializeField] private GameObject listContent;

	public int PageNumber 
	{
		get
		{
			return this.pageNumber;
		}
		set
		{
			this.pageNumber = value;
			pageNumberLabel.text = this.pageNumber.ToString();	
		}
	}


    /// <summary>
    /// Previous is disabled on page 1 and next is disabled on the last page. forceHide overrides
    /// both and disables the two arrows.
    /// </summary>
    private void ManagePageButton(bool lastPage = true, bool forceHide = false)
	{
		if(pageNumber == 1)
		{
			prevPage.IsEnabled = false;
		}
		else
		{
			prevPage.IsEnabled = true;
		}

		if(lastPage)
		{
			nextPage.IsEnabled = false;
		}
		else
		{
			nextPage.IsEnabled = true;
		}

		if(forceHide)
		{
			prevPage.IsEnabled = false;
			nextPage.IsEnabled = false;
		}

	}

	protected override IEnumerator _Setup(object data = null)
	{
		yield return base._Setup(data);

		// The pools are seeded once with the prefab objects themselves, so the first row and title
		// reuse those objects and later ones are clones.
		if (this.raceList == null)
		{
			this.raceList = new List<RaceScheduleDisplay>();
			this.raceTitleList = new List<RaceHistoryTitle>();

			this.raceList.Add( raceSchedulePrefab.GetComponent<RaceScheduleDisplay>() );
			this.raceTitleList.Add( raceScheduleTitlePrefab.GetComponent<RaceHistoryTitle>() );
		}

		PageNumber = 1;
		LoadNewPage();
	}

	public void OnPageNext()
	{
		PageNumber++;
		LoadNewPage();
	}

	public void OnPagePrevious()
	{
		if (PageNumber > 1)
		{
			PageNumber--;
			LoadNewPage();
		}
	}

	private void LoadNewPage()
	{
		listContent.SetActive(false);
		loadingIcon.SetActive(true);
		
		// Both arrows stay disabled until a response arrives, which blocks paging while a request
		// is pending.
		ManagePageButton(true, true);

		if (Game.Instance != null && Game.Instance.GameSparksManager != null)
		{

			// Success, error and the third callback all use the same handler, which treats a null
			// or invalid response as an empty list.
			Game.Instance.GameSparksManager.GetScheduleList((response) => { OnGetScheduleResponse(response); }, (response) => { OnGetScheduleResponse(response); }, (response) => { OnGetScheduleResponse(response); });
		}
	}

	private void OnGetScheduleResponse(Services.GameSparks.ResponseGetScheduleLeg response)
	{
		int i = -1;
		int mCurrent = -1;
		int nbOfRace = 0;

		if(raceList != null)
		{
			i = -1;
			while(++i < raceList.Count)
			{
				raceList[i].gameObject.SetActive(false);
			}

			i = -1;
			while(++i < raceTitleList.Count)
			{
				raceTitleList[i].gameObject.SetActive(false);
			}
		}

		listContent.SetActive(true);
		loadingIcon.SetActive(false);
		// These are the defaults for an empty or invalid response: next is disabled, previous is
		// enabled only past page 1, and the bottom bar is hidden.
		ManagePageButton(true);
		bottomContainer.SetActive(false);

		scrollBar.UpdateValue(Vector2.one);

		// list
		if (response != null && response.IsValid && response.LegSchedule != null && response.LegSchedule.Count > 0)
		{
			// Next stays enabled while entries remain past this page. With 120 entries on page 2,
			// 120 <= 100 is false, so next is enabled. On page 3, 120 <= 150 is true, so next is
			// disabled.
			bottomContainer.SetActive(response.LegSchedule.Count > maxEltPerPages);
			ManagePageButton(response.LegSchedule.Count <= pageNumber * maxEltPerPages);

			// Sorting by start timestamp, ascending, happens before slicing, so the pages run in
			// chronological order.
			response.LegSchedule.Sort((RaceLegInfos x, RaceLegInfos y) => 
				{
					return x.StartDateTS.CompareTo(y.StartDateTS);
				});
			
			i = -1;
			int titleOffset = 0;
			int pageOffset = (pageNumber - 1) * maxEltPerPages;
			// i indexes the pooled row and pageOffset + i indexes the entry. For example, page 3
			// of 120 entries gives pageOffset 100, so rows 0..19 show entries 100..119.
			while (++i < response.LegSchedule.Count - pageOffset && i < maxEltPerPages)
			{
				DateTime date = TimeUtils.UnixTimeToDateTime(response.LegSchedule[pageOffset + i].StartDateTS);
				mCurrent = date.Month;

				//month 
				if (titleOffset == 0)
				{
					// Only one title is placed per page, before the first row, and it is dated
					// from that row's start. After it, titleOffset pushes every row down one
					// sibling index.
					if (raceTitleList.Count <= titleOffset)
					{
						raceTitleList.Add(GameObject.Instantiate(raceScheduleTitlePrefab, listRoot).GetComponent<RaceHistoryTitle>());
					}
					raceTitleList[titleOffset].Init(titleOffset == 0, date);
					raceTitleList[titleOffset].gameObject.SetActive(true);
					raceTitleList[titleOffset].transform.SetSiblingIndex(i + titleOffset);
					titleOffset++;
				}

				if (raceList.Count <= i)
				{
					raceList.Add(GameObject.Instantiate(raceSchedulePrefab, listRoot).GetComponent<RaceScheduleDisplay>());
				}

				// nbOfRace restarts at 0 on each page, so the value passed is the row's position
				// within the page.
				raceList[i].Init(response.LegSchedule[pageOffset + i], nbOfRace++);
				raceList[i].gameObject.SetActive(true);
				raceList[i].transform.SetSiblingIndex(i + titleOffset);
			}
		}
	}
}
