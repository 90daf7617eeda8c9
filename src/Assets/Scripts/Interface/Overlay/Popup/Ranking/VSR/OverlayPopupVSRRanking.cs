/*
 * Shows a VSR ranking popup. It requests a leaderboard of up to 200 entries, waits for the reply,
 * and then fills labels for the player's current and best VSR, their last race, the ranking rows
 * and their own row. _Setup runs the base setup, creates a RankingHelper, sends the request and
 * polls the shared reply field each frame until a callback has set it. The callback turns a null
 * reply into an invalid one, so a failed call still ends the wait and closes the popup.
 * VSRRankingLine adapts a VSRRank or a LeaderboardItem into the RankingLine shape that each
 * RankingRow displays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;


public class OverlayPopupVSRRanking : OverlayPopupBase
{
    [SerializeField] private Text topLabel;
    
    [Header("My VSR")]
    [SerializeField] private SliderHelper VSRSlider;
    [SerializeField] private Text currentPoints;
    [SerializeField] private Text currentPointsCopy;
    [SerializeField] private Text currentRank;
    [SerializeField] private Text pointsNextLevelLabel;
    [SerializeField] private GameObject m_vsrInfosBubble;

    [Header("My Max VSR")]
    [SerializeField] private SliderHelper maxSlider;
    [SerializeField] private GameObject maxContainer;
    [SerializeField] private Text maxLevel;
    [SerializeField] private Text maxPoints;
    [SerializeField] private Text maxRank;
    
    [Header("Last race")]
    [SerializeField] private GameObject lastRaceContainer;
    [SerializeField] private Text lastRaceName;
    [SerializeField] private Text lastRacePoints;
    
    [Header("Ranking list")]
    [SerializeField] private Transform rankingListRoot;
    [SerializeField] private RankingRow myRanking;
    [SerializeField] private GameObject myRankingBlocker;

    private RankingHelper rankingHelper;
    /// <summary>
    /// Holds the latest reply, and null means none has arrived yet. The response callback sets it,
    /// _OnLeaderboardRetrieved reads and clears it, and Close also clears it.
    /// </summary>
    private Services.GameSparks.ResponseGetLeaderboard m_lastLeaderboatResponse;

    public override void Hide(bool shouldForce)
    {
        // The info bubble is turned off before the base hide runs, so it is not still open when
        // the popup comes back.
        if (m_vsrInfosBubble != null && m_vsrInfosBubble.activeSelf)
        {
            m_vsrInfosBubble.SetActive(false);
        }
        
        base.Hide(shouldForce);
    }

    public override void Close()
    {
        // Clearing the reply here means a later _Setup cannot pick up an old leaderboard.
        m_lastLeaderboatResponse = null;
        base.Close();
    }

    protected override IEnumerator _Setup(object data = null)
    {
        yield return base._Setup(data);

        rankingHelper = new RankingHelper();
        
        _VSRRequest();

        // WaitUntil checks this condition once per frame, so setup stays here until one of the
        // callbacks stores a reply.
        yield return new WaitUntil(() => m_lastLeaderboatResponse != null);

        yield return _OnLeaderboardRetrieved();
    }
    
    private void _VSRRequest()
    {
        // The field is reset before sending, so the wait in _Setup only ends on a reply to this
        // request.
        m_lastLeaderboatResponse = null;
        
        var leaderboardData = new Services.GameSparks.LeaderboardFilter {
            entryCount = 200
        };
        // The same handler is passed in all three callback positions, so whichever one the manager
        // calls stores its reply in the same field.
        Game.Instance.GameSparksManager.GetLeaderboard(_OnLeaderboatResponse, leaderboardData, _OnLeaderboatResponse, _OnLeaderboatResponse);
    }

    private void _OnLeaderboatResponse(Services.GameSparks.ResponseGetLeaderboard response)
    {
        if (response == null)
        {
            // A null reply becomes an invalid response object, which ends the wait and makes
            // _OnLeaderboardRetrieved close the popup.
            response = new Services.GameSparks.ResponseGetLeaderboard();
            response.IsValid = false;
        }

        m_lastLeaderboatResponse = response;
    }

    private IEnumerator _OnLeaderboardRetrieved()
    {
        Services.GameSparks.ResponseGetLeaderboard response = m_lastLeaderboatResponse;
        // The reply is taken and the field cleared in one step, so each reply is drawn once.
        m_lastLeaderboatResponse = null;

        // A missing or invalid reply closes the popup and stops the coroutine before any label is
        // touched.
        if (response == null || !response.IsValid)
        {
            Close();
            yield break;
        }

        var loc = Game.Instance.Localizator;

        if (topLabel != null)
        {
            // ts is divided by 1000 before formatting with the "d" pattern, so 1,700,000,000,000
            // becomes 1,700,000,000.
            var timeStamp = TimeUtils.TimeStampToDateTimeString(response.lastLeg.ts / 1000, "d");
            string dateTxt = string.Format(loc.GetLoc("vro.app.ranking.vsrPopupDate", "Au {0}"), timeStamp); 
            
            topLabel.text = loc.GetLoc("vro.app.ranking.vsrPopupTitle", "Classement VSR");
            // The date string is always built, but it is only appended when ts is positive, so a
            // zero timestamp leaves just the title.
            if (response.lastLeg.ts > 0)
            {
                topLabel.text += "  -  <size=22>" + StringExtension.ColorTo(dateTxt, "646464") + "</size>";
            }
        }
        
        if (VSRSlider != null)
        {
            VSRSlider.Init(response.vsr.current);
        }

        // When PointsForNextLevel is zero or below, the label keeps whatever text it had before.
        if (pointsNextLevelLabel != null && response.vsr.current.PointsForNextLevel > 0)
        {
            pointsNextLevelLabel.text = string.Format(loc.GetLoc("vro.app.ranking.vsrNextLevel", "Prochain niveau : {0} points"),
                VRStringUtils.FormatLong(response.vsr.current.PointsForNextLevel));
        }

        if (currentPoints != null)
        {
            currentPoints.text = VRStringUtils.FormatLong(response.vsr.current.points);
            if (currentPointsCopy != null)
            {
                currentPointsCopy.text = currentPoints.text;
            }
        }
        
        if (currentRank != null)
        {
            currentRank.text = VRStringUtils.FormatRank(response.vsr.current.rank, Game.Instance.Localizator, null, null, null, true);
        }

        if (maxSlider != null)
        {
            maxSlider.Init(response.vsr.max);
        }

        if (maxContainer != null)
        {
            // The best-VSR block shows when the level is 2 or more or when there is at least one
            // point. Level 1 with 0 points hides it, and level 1 with 5 points shows it.
            maxContainer.SetActive(response.vsr.max.level >= 2 || response.vsr.max.points >= 1);
        }

        if (maxLevel != null)
        {
            maxLevel.text = VRStringUtils.FormatInt(response.vsr.max.level);
        }
        
        if (maxPoints != null)
        {
            maxPoints.text = string.Format(loc.GetLoc("vro.app.information.pointsLabel", "{0} pts"), VRStringUtils.FormatLong(response.vsr.max.points));
        }
        
        if (maxRank != null)
        {
            maxRank.text = VRStringUtils.FormatRank(response.vsr.max.rank, Game.Instance.Localizator, null, null, null, true);
        }

        if (lastRaceContainer != null)
        {
            // The last-race block is hidden when the leg name is null or empty.
            lastRaceContainer.SetActive(!string.IsNullOrEmpty(response.lastLeg.legName));
        }
        
        if (lastRaceName != null)
        {
            lastRaceName.text = response.lastLeg.legName;
        }
        
        if (lastRacePoints != null)
        {
            lastRacePoints.text = string.Format(loc.GetLoc("vro.app.information.pointsLabel", "{0} pts"), VRStringUtils.FormatLongSigned(response.lastLeg.vsrPoints));
            // Zero counts as a gain and shows in green, while any negative value shows in red.
            if (response.lastLeg.vsrPoints >= 0)
            {
                lastRacePoints.color = ColorExtensions.PositiveGreen;
            }
            else if (response.lastLeg.vsrPoints < 0)
            {
                lastRacePoints.color = ColorExtensions.NegativeRed;
            }
        }
        
        // These yields spread the work over several frames, with the labels drawn first, then the
        // list, then the player's own row.
        yield return null;

        // The helper builds processedRanking from this reply, and UpdateList then reads that list.
        rankingHelper.ProcessVSRRanking(response);

        if (rankingListRoot != null)
        {
            UpdateList(rankingHelper.processedRanking, rankingListRoot);
        }
        yield return null;

        if (myRanking != null)
        {
            // The player's own row is only built and shown once the top level is reached.
            // Otherwise it is hidden and the blocker below is shown instead.
            if (response.vsr.current.TopLevelReached)
            {
                myRanking.gameObject.SetActive(true);
                VSRRank currentRank = new VSRRank
                {
                    _id = Game.Instance.PlayerDetails.Id,
                    displayName = Game.Instance.PlayerDetails.Name,
                    country = Game.Instance.PlayerDetails.country
                };

                if (response.vsr != null)
                {
                    currentRank.points = response.vsr.current.points;
                    currentRank.level = response.vsr.current.level;
                }

                // The row's last-race delta comes from lastLeg, and its rank comes from the
                // current VSR.
                currentRank.last = response.lastLeg.vsrPoints;
                currentRank.rank = response.vsr.current.rank;
                myRanking.UpdateVSRRow(new VSRRankingLine(currentRank));
            }
            else
            {
                myRanking.gameObject.SetActive(false);
            }
        }

        if (myRankingBlocker != null)
        {
            myRankingBlocker.SetActive(!response.vsr.current.TopLevelReached);
        }
        yield return null;
    }

    private void UpdateList(List<RankingLine> users, Transform RectRoot)
    {
        // The true argument also finds inactive rows, so rows hidden on an earlier pass are
        // reused.
        RankingRow[] Rows = RectRoot.GetComponentsInChildren<RankingRow>(true);
        int nUsers = 0;
        if (users != null)
        {
            nUsers = users.Count;
            // An empty list hides the whole root. A null list skips this block, so the rows are
            // left exactly as they were.
            if (nUsers == 0)
            {
                RectRoot.gameObject.SetActive(false);
                return;
            }
            RectRoot.gameObject.SetActive(true);
            
            // The first row is cloned until there are enough rows, which needs at least one row
            // under the root as a template. The rows are queried again after each clone, so 3 rows
            // and 5 users give 2 clones.
            while (Rows.Length < nUsers)
            {
                var newRow = Instantiate(Rows[0].gameObject);
                newRow.transform.SetParent(Rows[0].transform.parent, false);
                Rows = RectRoot.GetComponentsInChildren<RankingRow>(true);
            }
            VSRRankingLine RLine;
            for (var i = 0; i < Rows.Length; i++)
            {
                if (users != null && nUsers > i)
                {
                    // The as-cast gives null for any line that is not a VSRRankingLine, and
                    // UpdateVSRRow receives that null.
                    RLine = users[i] as VSRRankingLine;
                    Rows[i].gameObject.SetActive(true);
                    Rows[i].UpdateVSRRow(RLine);
                }
                else
                {
                    // Rows beyond the user count stay in the hierarchy but are hidden, ready for
                    // reuse.
                    Rows[i].gameObject.SetActive(false);
                }
            }
        }
    }

    private void OnVSRFailed(Services.GameSparks.ResponseGetVSRRank response)
    {
        // Logs the error message from a VSR rank response.
        Debug.LogError("VSR failed: " + response.ErrorMessage);
    }
}

/// <summary>
/// Wraps a VSRRank so rows can read its rank, name, country, points and last-race delta through
/// RankingLine's display properties.
/// </summary>
public class VSRRankingLine : RankingLine
{
    protected VSRRank vsrRank;

    public VSRRankingLine(VSRRank vsrRank)
    {
        this.vsrRank = vsrRank;
    }

    public VSRRankingLine(LeaderboardItem leaderboardItem)
    {
        // Copies a leaderboard entry field by field, casting its rank to int.
        vsrRank = new VSRRank {
            _id = leaderboardItem.userId,
            rank = (int)leaderboardItem.rank,
            displayName = leaderboardItem.userName,
            last = leaderboardItem.last,
            level = leaderboardItem.level,
            points = leaderboardItem.points,
            country = leaderboardItem.country
        };
    }

    public override int rankDisplayed
    {
        get
        {
            return vsrRank.rank;
        }
        set
        {
            vsrRank.rank = value;
        }
    }

    public override string nameDisplayed
    {
        get
        {
            // A null name reads as an empty string, and surrounding spaces are trimmed.
            return (vsrRank.displayName ?? string.Empty).Trim();
        }
        set
        {
            vsrRank.displayName = value;
        }
    }

    public override string countryDisplayed
    {
        get
        {
            return (vsrRank.country ?? string.Empty).Trim();
        }
    }

    public override string unitsDisplayed
    {
        get
        {
            // The units column shows the total points, formatted by VRStringUtils.FormatLong.
            return VRStringUtils.FormatLong(vsrRank.points);
        }
    }

    public long lastPoints
    {
        get
        {
            return vsrRank.last;
        }
    }

    public string pointsDelta
    {
        get
        {
            // The delta is the last-race points with an explicit sign.
            return VRStringUtils.FormatLongSigned(lastPoints);
        }
    }

    public override string ToString()
    {
        // Builds "[" plus the VSRRank's own string, "]" and " + lastPoints: " with the delta, for
        // logging.
        System.Text.StringBuilder sb = new System.Text.StringBuilder("[")
            .Append(vsrRank)
            .Append("]")
            .Append(" + lastPoints: ").Append(lastPoints)
        ;
        return sb.ToString();
    }
}
