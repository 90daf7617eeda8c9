/*
 * Links one leaderboard partition to its toggle button and decides whether that button is shown,
 * enabled and toggled on for a race leg. Visibility depends on the branding's ranking flag and on
 * whether the branding has a parent. The team button also depends on the player having a team. The
 * status overload limits validated records to the gs partition.
 */
using Services.GameSparks;
using System;

[Serializable]
public class PartitionSelector
{
    public ToggleScaleWithIcon selectorButton;
    public LeaderboardPartition selectorPartition;

    /// <summary>
    /// Returns true only when the button ends up both shown and enabled. The toggle phase changes
    /// only when a selected partition is passed.
    /// </summary>
    public bool UpdateVisibility(RaceLegInfos currentRaceInfos, LeaderboardPartition? selectedPartitionNullable = null)
    {
        if (selectorButton == null)
        {
            return false;
        }

        bool isVisible = false;
        bool isEnabled = true;
        bool isSelected = false;

        bool isRankingAuthorized = currentRaceInfos.branding.ranking;
        bool isBrandingChild = !string.IsNullOrEmpty(currentRaceInfos.branding.parent);

        switch (selectorPartition)
        {
            case LeaderboardPartition.branding_id:
                isVisible = isRankingAuthorized;
                break;
            case LeaderboardPartition.branding_parent:
                isVisible = isBrandingChild && isRankingAuthorized;
                break;
            case LeaderboardPartition.club:
                isVisible = !isBrandingChild;
                break;
            case LeaderboardPartition.team:
                // The team button is always shown, but it stays disabled until the player has a
                // team and the leg's ranking is final.
                isEnabled = Game.Instance.PlayerDetails.team != null && currentRaceInfos.IsRankingFinal;
                isVisible = true;
                break;
            default:
                isVisible = true;
                break;
        }

        selectorButton.gameObject.SetActive(isVisible);
        selectorButton.IsEnabled = isEnabled;

        if (selectedPartitionNullable.HasValue)
        {
            isSelected = (selectedPartitionNullable.Value == selectorPartition);
            selectorButton.SetPhase(isSelected ? TogglePhase.On : TogglePhase.Off);
        }

        return isVisible && isEnabled;
    }

    public bool UpdateVisibility(RaceLegInfos currentRaceInfos, RecordFilter.Status recordStatus)
    {
        if (recordStatus == RecordFilter.Status.VALIDATED)
        {
            if (selectorButton != null)
            {
                if (selectorPartition == LeaderboardPartition.gs)
                {
                    selectorButton.gameObject.SetActive(true);
                    return true;
                }
                else
                {
                    selectorButton.gameObject.SetActive(false);
                }
            }

            return false;
        }

        // Other statuses use the general rules and leave the toggle phase unchanged.
        return UpdateVisibility(currentRaceInfos);
    }
}
