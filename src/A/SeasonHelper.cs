/*
 * Adds gained season points to an account's stats in place, carrying leftover points through
 * successive levels until they no longer cover the next requirement or the maximum level is
 * reached.
 */
using AxieMixer.Unity;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SeasonHelper
{
    public static void UpdateSeasonPointGained(AccountStatObj accountStat, int toGainPoint)
    {
        int currentLevel = accountStat.seasonLevel;
        var seasonPoint = accountStat.seasonPoint;
        // An account already at or above the maximum is clamped to it, and the gained points are
        // discarded.
        if (accountStat.seasonLevel >= AxieDatabaseHelper.GetMaxSeasonLevel())
        {
            accountStat.seasonLevel = AxieDatabaseHelper.GetMaxSeasonLevel();
            accountStat.seasonPoint = 0;
            return;
        }

        var expRequired = AxieDatabaseHelper.GetSeasonExpRequired(currentLevel);
        var pointToLevel = seasonPoint + toGainPoint;
        var levelIndex = currentLevel;
        // Example: at level 3 needing 100 with 80 points, gaining 50 gives 130, so the level
        // becomes 4 with 30 points left. The loop stops there if level 4 needs more than 30.
        while (pointToLevel >= expRequired && levelIndex < AxieDatabaseHelper.GetMaxSeasonLevel())
        {
            levelIndex++;
            pointToLevel = pointToLevel - expRequired;
            expRequired = AxieDatabaseHelper.GetSeasonExpRequired(levelIndex);
        }

        // Leftover points are dropped at the maximum level, matching the early return.
        if (levelIndex == AxieDatabaseHelper.GetMaxSeasonLevel())
        {
            pointToLevel = 0;
        }

        accountStat.seasonLevel = levelIndex;
        accountStat.seasonPoint = pointToLevel;
    }
}
