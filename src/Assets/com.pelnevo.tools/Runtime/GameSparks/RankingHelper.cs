/*
 * Turns leaderboard responses into display rows: a RankingLine wraps one LeaderboardRank and
 * exposes values ready for display, and RankingHelper fills lists of them. ProcessRanking resets
 * the helper's best-distance and best-time state and picks Distance, Time or Points mode. It then
 * passes each entry through ProcessRankingLine, which compares the row with those best values to
 * build text such as "+ 1.23 km". Because that state is shared, rows must be processed in
 * leaderboard order after a reset, and the champion and player lines are processed last against
 * the same values. ProcessRankingSection and ProcessVSRRanking handle other response shapes.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;
using Services.GameSparks;
using Object = UnityEngine.Object;

[Serializable]
public class RankingLine
{
	/// <summary>
	/// Every display property reads from or writes to this wrapped entry.
	/// </summary>
	private LeaderboardRank rank;

	public float distanceDelta;
	public long millisecondsDelta;

	public RankingLine()
	{
		this.rank = default(LeaderboardRank);
	}

	public RankingLine(LeaderboardRank rank)
	{
		this.rank = rank;
	}

	public RankingLine(LeaderboardItem item)
	{
		// Distance and date are set to 0, so distanceDisplayed and dateDisplayed read 0 for lines
		// built from a LeaderboardItem.
		this.rank = new LeaderboardRank {
			_id = item.userId,
			displayName = item.userName,
			time = item.time,
			points = item.points,
			country = item.country,
			distance = 0,
			rank = (int)item.rank,
			date = 0
		};
	}

	public virtual int rankDisplayed
	{
		get
		{
			return rank.rank;
		}
		set
		{
			rank.rank = value;
		}
	}

	public virtual string nameDisplayed
	{
		get
		{
			// A null or empty name shows as "-".
			return string.IsNullOrEmpty(rank.displayName) ? "-" : rank.displayName.Trim();
		}
		set
		{
			rank.displayName = value;
		}
	}

	public virtual string idDisplayed
	{
		get
		{
			return rank._id;
		}
	}

	public virtual float distanceDisplayed
	{
		get
		{
			return rank.distance;
		}
	}

	public virtual long dateDisplayed
	{
		get
		{
			return rank.date;
		}
	}

	public virtual long dateInSeconds
	{
		get
		{
			// Integer division truncates, so 1999 gives 1.
			return dateDisplayed / 1000;
		}
	}

	public virtual long dateInSecondsMinOne
	{
		get
		{
			// Raises the result to at least 1, so 500 gives 0 and then 1; record mode relies on
			// this to keep bestTime nonzero.
			return (long)(Mathf.Max(dateDisplayed / 1000, 1));
		}
	}

	public virtual long time
	{
		get
		{
			return rank.time;
		}
	}

	public virtual string countryDisplayed
	{
		get
		{
			return (rank.country ?? string.Empty).Trim();
		}
        set
        {
            rank.country = value;
        }
	}

	public string avatarHash
	{
		get
		{
			return rank.avatarHash;
		}
	}

	public virtual string unitsDisplayed
	{
		get; set;
	}
	
	public bool IsNull
	{
		get
		{
			return rank.IsNull;
		}
	}

	internal bool? isOdd;
	public bool IsOdd
	{
		get
		{
			// A value set by ProcessRanking wins; otherwise rank parity is used, so rank 2 reads
			// true.
			return isOdd.HasValue ? isOdd.Value : rankDisplayed % 2 == 0;
		}
	}

	public override string ToString()
	{
		StringBuilder sb = new StringBuilder("[")
			.Append(rank)
			.Append("]")
			.Append(" + distanceDelta: ").Append(distanceDelta)
			.Append(" + millisecondsDelta: ").Append(millisecondsDelta)
			.Append(" + Units Displayed: ").Append(unitsDisplayed)
		;

		return sb.ToString();
	}
}

[Serializable]
public class RankingHelper
{
	public List<RankingLine> processedRanking = new List<RankingLine>();
	public RankingLine myProcessedRanking;
	public RankingLine championProcessedRanking;

	/// <summary>
	/// The first nonzero value seen in the current pass; 0 means not yet set.
	/// </summary>
	[SerializeField] float bestDistance;
	[SerializeField] long bestTime;

	/// <summary>
	/// Set once a line with distance 0 or below is processed; from then on, distance rows show
	/// absolute distances instead of deltas.
	/// </summary>
	bool isFirstArrived;
	string durationDeltaFormatLoc;
	string distanceLoc;
	RaceLegInfos currentRaceInfos;
	bool isLegRanking;
	bool m_isRecord;
	public RankingType rankingType;

    /// <summary>
    /// Team scores are divided by this for display, so 2500000 shows "2.50".
    /// </summary>
    const float teamScoreMultiplier = 1000000f;

	public void ProcessRanking(ResponseGetLeaderboardRank ranking, RaceLegInfos raceInfos, bool isLegRanking = true, bool isRecord = false)
	{
		int myRank = 0;
		processedRanking.Clear();
		bestDistance = 0;
		bestTime = 0;
		isFirstArrived = false;
		currentRaceInfos = raceInfos;
		m_isRecord = isRecord;
		this.isLegRanking = isLegRanking;
		// Record and leg rankings sort by distance, others by time; Points overrides both when the
		// first entry has positive points.
		rankingType = (isRecord || isLegRanking) ? RankingType.Distance : RankingType.Time;
		if(ranking.res.Count > 0) 
		{
			if(ranking.res[0].points > 0)
			{
				rankingType = RankingType.Points;
			}
		}

		durationDeltaFormatLoc = Game.Instance.Localizator.GetLoc("vro.app.ranking.durationDeltaFormat", "dd'j' HH'h' mm'm' ss's'");
		distanceLoc = Game.Instance.Localizator.GetLoc(PlayerPreferences.Current.IsUsingMetric ? "vro.app.general.Km" : "vro.app.general.Mille", string.Empty);

		// Tied entries share a displayed rank, which changes only when date and distance (in
		// Points mode, points and distance) differ from the previous entry. Three entries where
		// the last two match give 1, 2, 2. In Time mode it stays 0, so each line keeps its server
		// rank.
		int trackDisplayedRank = 0;
		int rankCounter = 0;
		long currentDate = -1;
		float currentDistance = -1;

        bool isOdd = false;

		foreach (LeaderboardRank userRank in ranking.res)
		{
			++rankCounter;

			if (rankingType == RankingType.Distance &&
				(userRank.date != currentDate || userRank.distance != currentDistance))
			{
				trackDisplayedRank = rankCounter;
				currentDate = userRank.date;
				currentDistance = userRank.distance;
			}
			else if (rankingType == RankingType.Points &&
				(userRank.points != currentDate || userRank.distance != currentDistance))
			{
				trackDisplayedRank = rankCounter;
				currentDate = userRank.points;
				currentDistance = userRank.distance;
			}

			// Null lines (zero points) are skipped before isOdd flips, so striping alternates over
			// the rows shown, while rankCounter still counts them.
			RankingLine line = ProcessRankingLine(userRank, trackDisplayedRank);
            if (line == null)
            {
                continue;
            }
            line.isOdd = isOdd;
            isOdd = !isOdd;

			processedRanking.Add(line);
			if (ranking.me._id == userRank._id)
			{
				// The player's rank comes from the list when their id appears in it; otherwise the
				// server rank is used below.
				myRank = line.rankDisplayed;
			}
		}

		// Processed after the loop, so deltas use the best values from the list; the force flag
		// shows full durations where deltas would appear.
		championProcessedRanking = ProcessRankingLine(ranking.champion, ranking.champion.rank, true);
		myProcessedRanking = ProcessRankingLine(ranking.me, myRank > 0 ? myRank : ranking.me.rank, true);

		if (myProcessedRanking != null && string.IsNullOrEmpty(myProcessedRanking.countryDisplayed))
		{
			myProcessedRanking.countryDisplayed = Game.Instance.PlayerDetails.country;
		}
	}

	/// <summary>
	/// Builds one line and sets unitsDisplayed by mode, updating bestTime and bestDistance on the
	/// first qualifying row. It returns null for zero-point rows in Points mode.
	/// </summary>
	public RankingLine ProcessRankingLine(LeaderboardRank rank, int rankDisplayed = -1, bool shouldForceFullDuration = false)
	{
		var rankLine = new RankingLine(rank);
		if (rankDisplayed > 0)
		{
			rankLine.rankDisplayed = rankDisplayed;
		}

		if (m_isRecord)
		{
			// The first record row stores its seconds as bestTime and shows them in full; later
			// rows show the difference. For example, 3600 and then 3725 shows "+" 125 seconds.
			if (bestTime == 0)
			{
				rankLine.unitsDisplayed = TimeUtils.DurationToReadable(bestTime = rankLine.dateInSecondsMinOne, durationDeltaFormatLoc, true);
			}else if (shouldForceFullDuration)
			{
				rankLine.unitsDisplayed = TimeUtils.DurationToReadable(rankLine.dateInSecondsMinOne, durationDeltaFormatLoc, true);
			}else
			{
				rankLine.unitsDisplayed = TimeUtils.DurationToReadable(
					rankLine.dateInSecondsMinOne - bestTime, 
					string.Format("+ {0}", durationDeltaFormatLoc),
					true
				);
			}
            return rankLine;
		}

		if(rankingType == RankingType.Points)
		{
			if(rank.points == 0)
			{
				return null;
			}
			// Invisible padding (alpha 00) aligns the grey leg count: two characters for one-digit
			// counts and one for two-digit counts.
			string hexPadding = rank.nbLeg > 9 ? "1" : "11";
			rankLine.unitsDisplayed = string.Format("{0}<color='#FFFFFF00'>{1}</color><color='#808080AA'>({2})</color>", VRStringUtils.FormatInt((int)rank.points), hexPadding, rank.nbLeg);
			return rankLine;
		}
		else if (!isLegRanking)
		{
			// rank.time is in milliseconds here. A first row of 7200000 sets bestTime and shows
			// 7200 s; a next row of 7260500 gives a delta of 60500, shown as "+" 60 s.
			if (bestTime == 0)
			{
				bestTime = rank.time;
				rankLine.unitsDisplayed = TimeUtils.DurationToReadable(bestTime / 1000, durationDeltaFormatLoc, true);
			}
			else
			{
				rankLine.millisecondsDelta = rank.time - bestTime;
				rankLine.unitsDisplayed = TimeUtils.DurationToReadable(
					rankLine.millisecondsDelta / 1000, "+ " + durationDeltaFormatLoc, true
				);
			}
            return rankLine;
		}

		// The first positive distance becomes the reference for every later distanceDelta.
		if (bestDistance == 0 && rankLine.distanceDisplayed > 0)
		{
			bestDistance = rankLine.distanceDisplayed;
		} 

		if (rankLine.distanceDisplayed <= 0)
		{
			isFirstArrived = true;
		}

		rankLine.distanceDelta = rankLine.distanceDisplayed - bestDistance;

		// The row that sets bestTime keeps millisecondsDelta at 0.
		if (bestTime == 0 && rankLine.dateDisplayed > 0)
		{
			bestTime = rankLine.dateDisplayed;
		} 
		else
		{
			rankLine.millisecondsDelta = rankLine.dateDisplayed - bestTime;
		}
		
		if (rankLine.distanceDisplayed <= 0)
		{
			// The best-date row or a forced row shows the elapsed time since
			// currentRaceInfos.StartDateTS. Deltas over 1000 ms use the duration format; smaller
			// ones show fractional seconds, so 450 ms is formatted from 0.45.
			if (bestTime == rankLine.dateDisplayed || shouldForceFullDuration)
			{
				rankLine.unitsDisplayed = TimeUtils.DurationToReadable(rankLine.dateInSeconds - currentRaceInfos.StartDateTS, durationDeltaFormatLoc, true);
			}
			else if (rankLine.millisecondsDelta > 1000)
			{
				rankLine.unitsDisplayed = TimeUtils.DurationToReadable(rankLine.millisecondsDelta / 1000, "+ " + durationDeltaFormatLoc, true);
			}
			else
			{
				rankLine.unitsDisplayed = string.Format("+ {0} s", VRStringUtils.FormatFloat(rankLine.millisecondsDelta / 1000f));
			}
		}
		else
		{
			// Multiplies by 1.852, the number of kilometres in a nautical mile, when metric units
			// are chosen.
			float formattedDistanceDisplayed = PlayerPreferences.Current.IsUsingMetric ? rankLine.distanceDisplayed * 1.852f : rankLine.distanceDisplayed;

			rankLine.unitsDisplayed = string.Format("{0:0.00} {1}", formattedDistanceDisplayed, distanceLoc);
			// A delta replaces the absolute distance only for rows other than rank 1, and only
			// before any arrived row.
			if (!isFirstArrived && rankDisplayed != 1)
			{
				float deltaFormatted = PlayerPreferences.Current.IsUsingMetric ? rankLine.distanceDelta * 1.852f : rankLine.distanceDelta;

				rankLine.unitsDisplayed = string.Format("+ {0} {1}", VRStringUtils.FormatFloat(deltaFormatted), distanceLoc);
			}
		}
		
		return rankLine;
	}

	//Gestion des sections (API Leaderboard Events)
	public List<RankingLine> ProcessRankingSection(List<LeaderboardItem> leaderboardSection)
	{
		List<RankingLine> processedLines = new List<RankingLine>();

		// Resets the shared best values but leaves processedRanking untouched; the rows are
		// returned in a new list.
		bestTime = 0;
		bestDistance = 0;

		durationDeltaFormatLoc = Game.Instance.Localizator.GetLoc("vro.app.ranking.durationDeltaFormat", "dd'j' HH'h' mm'm' ss's'");
		distanceLoc = Game.Instance.Localizator.GetLoc(PlayerPreferences.Current.IsUsingMetric ? "vro.app.general.Km" : "vro.app.general.Mille", string.Empty);

		foreach (LeaderboardItem leaderboardItem in leaderboardSection)
		{
			RankingLine current = new RankingLine(leaderboardItem);
			current.millisecondsDelta = 0;
			current.distanceDelta = 0;

			// Uses the item's own time and distance, since the wrapped rank holds 0 for distance.
			if (bestTime == 0 && leaderboardItem.time > 0)
			{
				bestTime = leaderboardItem.time;
			} 
			else
			{
				current.millisecondsDelta = leaderboardItem.time - bestTime;
			}

			if (bestDistance == 0 && leaderboardItem.distance > 0)
			{
				bestDistance = leaderboardItem.distance;
			} 
			else
			{
				current.distanceDelta = leaderboardItem.distance - bestDistance;
			}

			if (leaderboardItem.distance > 0)
			{
				float formattedDistanceDisplayed = PlayerPreferences.Current.IsUsingMetric ? leaderboardItem.distance * 1.852f : leaderboardItem.distance;

				// A zero delta shows the absolute distance and a positive one shows "+"; a
				// negative delta leaves unitsDisplayed unset.
				if (current.distanceDelta == 0)
				{
					current.unitsDisplayed = string.Format("{0:0.00} {1}", formattedDistanceDisplayed, distanceLoc);
				} 
				else if (current.distanceDelta > 0)
				{
					current.unitsDisplayed = string.Format("+ {0} {1}", VRStringUtils.FormatFloat(PlayerPreferences.Current.IsUsingMetric ? current.distanceDelta * 1.852f : current.distanceDelta), distanceLoc);
				}
			}
			else if (! leaderboardItem.IsTeamData)
			{
				// Deltas of 10 ms or less, including the best row, show the absolute time instead.
				if (current.millisecondsDelta > 10)
				{
					current.unitsDisplayed = TimeUtils.DurationToReadable(current.millisecondsDelta / 1000, "+ " + durationDeltaFormatLoc, true);
				}
				else
				{
					current.unitsDisplayed = TimeUtils.DurationToReadable(leaderboardItem.time / 1000, durationDeltaFormatLoc, true);
				}
			}
			else
			{
				// Team entries show their scaled score instead of a time.
				current.unitsDisplayed = string.Format("{0:0.00}", leaderboardItem.score / teamScoreMultiplier);
			}
			
			processedLines.Add(current);
		}
		return processedLines;
	}

	public void ProcessVSRRanking(ResponseGetVSRRank ranking)
	{
		processedRanking.Clear();

		// VSR rows get sequential ranks 1, 2, 3 with no tie handling, so equal entries still get
		// distinct ranks.
		if(ranking.genRank != null && ranking.genRank.Count > 0)
		{
			int trackDisplayedRank = 1;
			foreach (VSRRank userRank in ranking.genRank)
			{
				var line = ProcessVSRRankingLine(userRank);
				line.rankDisplayed = trackDisplayedRank++;
				processedRanking.Add(line);
			}
		}
	}

	public void ProcessVSRRanking(ResponseGetLeaderboard ranking)
	{
		processedRanking.Clear();

		if(ranking.leaderboard != null && ranking.leaderboard.Count > 0)
		{
			int trackDisplayedRank = 1;
			foreach (LeaderboardItem userRank in ranking.leaderboard)
			{
				var line = ProcessVSRRankingLine(userRank);
				line.rankDisplayed = trackDisplayedRank++;
				processedRanking.Add(line);
			}
		}
	}

	public RankingLine ProcessVSRRankingLine(VSRRank rank)
	{
		// Returns a VSRRankingLine, which is usable wherever a RankingLine is.
		var leaderboardRank = new VSRRankingLine(rank);
		return leaderboardRank;
	}

	public RankingLine ProcessVSRRankingLine(LeaderboardItem rank)
	{
		var leaderboardRank = new VSRRankingLine(rank);
		return leaderboardRank;
	}

	public override string ToString()
	{
		// Summarises the row count and the current best values.
		StringBuilder sb = new StringBuilder("Ranking helper")
			.Append(": ProcessedRanking: ").Append(this.processedRanking.Count)
			.Append(", Best Time: ").Append(this.bestTime)
			.Append(", Best Distance: ").Append(this.bestDistance)
		;

		return sb.ToString();
	}
}
