/*
 * Turns a player's AccountStatObj counters into quest progress numbers and pass/fail results.
 * Event quests run through IsEventQuestFulfilled, then IsEventQuestRequirementFulfilled, then
 * GetCurrentEventQuestProgress. Each requirement names a stat field, an operator and a target, and
 * the quest passes only when every requirement does. GetCurrentProgress is a separate lookup keyed
 * by a QuestBaseType name and covers all-time, season, weekly and daily counters. All methods are
 * static and only read the stat object. Unrecognised field names, operators and type names give 0
 * or false rather than an exception.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class QuestHelper
{
    /// <summary>
    /// Checks if an EventQuest is fulfilled based on player progress.
    /// Uses all requirements defined in the quest.
    /// </summary>
    /// <param name="quest">The EventQuest to check.</param>
    /// <param name="accountStat">Player account stats loaded from backend.</param>
    /// <returns>True if the quest is fulfilled, otherwise false.</returns>
    public static bool IsEventQuestFulfilled(ProgressionCampaignQuestObj quest, AccountStatObj accountStat)
    {
        // A missing quest counts as not fulfilled, so a failed quest lookup can be passed straight
        // in.
        if (quest == null)
        {
            return false;
        }

        List<ProgressionQuestRequirementObj> requirements = quest.GetRequirements();
        // A null or empty requirement list leaves nothing to fail, so the quest counts as
        // fulfilled. This return comes before accountStat is used, so a null accountStat still
        // gives true here.
        if (requirements == null || requirements.Count <= 0)
        {
            return true;
        }

        // Requirements are ANDed in list order and the loop stops at the first failure. With three
        // requirements where the second fails, the third is never evaluated and the result is
        // false.
        for (int i = 0; i < requirements.Count; i++)
        {
            if (!IsEventQuestRequirementFulfilled(requirements[i], accountStat))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Evaluates one requirement as "current stat, operator, requirement.value". The current stat
    /// comes from GetCurrentEventQuestProgress using requirement.field, and the operator string
    /// comes from GetOperator().
    /// </summary>
    public static bool IsEventQuestRequirementFulfilled(ProgressionQuestRequirementObj requirement, AccountStatObj accountStat)
    {
        // Either null makes the requirement fail instead of throwing.
        if (requirement == null || accountStat == null)
        {
            return false;
        }

        // An unknown or empty field reads as 0 rather than failing, so the comparison below still
        // runs against 0. For example, field "foo" with operator "<" and value 1 evaluates 0 < 1,
        // which is true.
        int currentValue = GetCurrentEventQuestProgress(requirement.field, accountStat);
        string op = requirement.GetOperator();

        // Operators are matched as exact strings, and "=" and "==" are the same test. For example,
        // with currentValue 7 and value 5, ">=" and ">" give true, while "<=", "<" and "==" give
        // false.
        switch (op)
        {
            case ">=": return currentValue >= requirement.value;
            case ">": return currentValue > requirement.value;
            case "<=": return currentValue <= requirement.value;
            case "<": return currentValue < requirement.value;
            case "=":
            case "==": return currentValue == requirement.value;
        }

        // Any other operator fails the requirement after logging a warning. That includes null and
        // strings with stray spaces such as " >=".
        Debug.LogWarning("Unsupported EventQuest operator: " + op);
        return false;
    }

    /// <summary>
    /// Maps an event-quest field name to the matching AccountStatObj counter. C# string switches
    /// compare exactly, so "loginCount" matches and "LoginCount" does not.
    /// </summary>
    public static int GetCurrentEventQuestProgress(string field, AccountStatObj accountStat)
    {
        // A null or empty field and a null accountStat all read as 0, not as an error.
        if (string.IsNullOrEmpty(field) || accountStat == null)
        {
            return 0;
        }

        switch (field)
        {
            case "loginCount": return accountStat.loginCount;
            case "dailyLoginStreak": return accountStat.dailyLoginStreak;
            case "blessingCount": return accountStat.blessingCount;
            case "wildHuntCount": return accountStat.wildHuntCount;
            case "wildHuntWon": return accountStat.wildHuntWon;
            case "latestStageCleared": return accountStat.latestStageCleared;
            case "primalChestOpened": return accountStat.primalChestOpened;
            case "challengeCount": return accountStat.challengeCount;
            case "challengeWon": return accountStat.challengeWon;
            case "arenaCount": return accountStat.arenaCount;
            case "arenaWon": return accountStat.arenaWon;
            // This flag is returned as a number like the other counters, so requirements test it
            // with the same numeric operators, e.g. ">=" with value 1.
            case "autoBattleEnabled": return accountStat.autoBattleEnabled;
            case "enlistAxieCount": return accountStat.enlistAxieCount;
            case "explorePoints": return accountStat.explorePoints;
            case "dojoPoints": return accountStat.dojoPoints;
            case "arenaPoints": return accountStat.arenaPoints;
            case "highestPrimalGrade": return accountStat.highestPrimalGrade;
            case "salvagePrimalCount": return accountStat.salvagePrimalCount;
            case "equipPrimalCount": return accountStat.equipPrimalCount;
            case "highestPartLevel": return accountStat.highestPartLevel;
            case "highestAxieLevel": return accountStat.highestAxieLevel;
            case "scoutCount": return accountStat.scoutCount;
            case "harvestCount": return accountStat.harvestCount;
            case "speedUpCount": return accountStat.speedUpCount;
            case "metaCraftCount": return accountStat.metaCraftCount;
            case "equipMetaCount": return accountStat.equipMetaCount;
        }

        // An unlisted name logs a warning on every call and counts as 0.
        Debug.LogWarning("Unsupported EventQuest field: " + field);
        return 0;
    }

    /// <summary>
    /// Gets a current player's progress based on the questBaseTypeString
    /// Returns the corresponding field from AccountStatObj, or 0 if not defined
    /// </summary>
    public static int GetCurrentProgress(string questBaseTypeString, AccountStatObj accountStat)
    {
        QuestBaseType questBaseType;
        // Parsing ignores case, so "dailyloginstreak" resolves to DailyLoginStreak, and a null or
        // unmatched string returns 0. Enum.TryParse also accepts numeric text. A number that has
        // no case below falls through to the final return 0.
        if (!Enum.TryParse(questBaseTypeString, true, out questBaseType))
        {
            return 0;
        }
        // Enum names don't always match field names, so each mapping is written out.
        // BlessingStreak reads blessingCount and WildHuntStageCleared reads latestStageCleared.
        // The DojoChallenge and ArenaChallenge cases read challengeWon, challengeCount, arenaWon
        // and arenaCount.
        switch (questBaseType)
        {
            case QuestBaseType.DailyLoginStreak: return accountStat.dailyLoginStreak;
            case QuestBaseType.BlessingStreak: return accountStat.blessingCount;
            case QuestBaseType.PrimalChestOpened: return accountStat.primalChestOpened;
            case QuestBaseType.ManaChestOpened: return accountStat.manaChestOpened;
            case QuestBaseType.ArenaPointReached: return accountStat.arenaPoints;
            case QuestBaseType.DojoPointGained: return accountStat.dojoPoints;
            case QuestBaseType.HunterPointGained: return accountStat.hunterPoints;
            case QuestBaseType.ExplorePointGained: return accountStat.explorePoints;
            case QuestBaseType.WildHuntStageCleared: return accountStat.latestStageCleared;
            case QuestBaseType.WildHuntBattleWon: return accountStat.wildHuntWon;
            case QuestBaseType.WildHuntCount: return accountStat.wildHuntCount;
            case QuestBaseType.EnlistAxieCount: return accountStat.enlistAxieCount;
            case QuestBaseType.DojoChallengeWon: return accountStat.challengeWon;
            case QuestBaseType.DojoChallengeCount: return accountStat.challengeCount;
            case QuestBaseType.ArenaChallengeWon: return accountStat.arenaWon;
            case QuestBaseType.ArenaChallengeCount: return accountStat.arenaCount;
            case QuestBaseType.HonorPlateCount: return accountStat.honorPlateCount;
            // From here the Season, Weekly and Daily groups each read their own period-prefixed
            // field. SeasonWildHuntWon, WeeklyWildHuntWon and DailyWildHuntWon are three
            // independent counters, and none is derived from another here.
            case QuestBaseType.SeasonExplorePoints: return accountStat.seasonExplorePoints;
            case QuestBaseType.SeasonArenaPoints: return accountStat.seasonArenaPoints;
            case QuestBaseType.SeasonDojoPoints: return accountStat.seasonDojoPoints;
            case QuestBaseType.SeasonHunterPoints: return accountStat.seasonHunterPoints;
            case QuestBaseType.SeasonBossRaidDefeated: return accountStat.seasonBossRaidDefeated;
            case QuestBaseType.SeasonBossSummonCount: return accountStat.seasonBossSummonCount;
            case QuestBaseType.SeasonBossRaidAttempts: return accountStat.seasonBossRaidAttempts;
            case QuestBaseType.SeasonWildHuntWon: return accountStat.seasonWildHuntWon;
            case QuestBaseType.SeasonWildHuntCount: return accountStat.seasonWildHuntCount;
            case QuestBaseType.SeasonChallengeWon: return accountStat.seasonChallengeWon;
            case QuestBaseType.SeasonChallengeCount: return accountStat.seasonChallengeCount;
            case QuestBaseType.SeasonArenaWon: return accountStat.seasonArenaWon;
            case QuestBaseType.SeasonArenaCount: return accountStat.seasonArenaCount;
            case QuestBaseType.SeasonEnergyCount: return accountStat.seasonEnergyCount;
            case QuestBaseType.SeasonHonorPlateCount: return accountStat.seasonHonorPlateCount;
            case QuestBaseType.SeasonComboStreak: return accountStat.seasonComboStreak;
            case QuestBaseType.SeasonDamage: return accountStat.seasonDamage;
            case QuestBaseType.SeasonHeal: return accountStat.seasonHeal;
            case QuestBaseType.SeasonShield: return accountStat.seasonShield;
            case QuestBaseType.SeasonMatchStar: return accountStat.seasonMatchStar;
            case QuestBaseType.SeasonMatchSun: return accountStat.seasonMatchSun;
            case QuestBaseType.SeasonMatchMoon: return accountStat.seasonMatchMoon;
            case QuestBaseType.SeasonMatchPower: return accountStat.seasonMatchPower;
            case QuestBaseType.SeasonUseSkill: return accountStat.seasonUseSkill;
            case QuestBaseType.SeasonScoutCount: return accountStat.seasonScoutCount;
            case QuestBaseType.SeasonExploreCount: return accountStat.seasonExploreCount;
            case QuestBaseType.SeasonStaminaUsed: return accountStat.seasonStaminaUsed;
            case QuestBaseType.SeasonHeartUsed: return accountStat.seasonHeartUsed;
            case QuestBaseType.SeasonTilesExplored: return accountStat.seasonTilesExplored;
            case QuestBaseType.SeasonSpendShard: return accountStat.seasonSpendShard;
            case QuestBaseType.SeasonSpendGem: return accountStat.seasonSpendGem;
            case QuestBaseType.SeasonBreakShield: return accountStat.seasonBreakShield;
            case QuestBaseType.SeasonLifesteal: return accountStat.seasonLifesteal;
            case QuestBaseType.SeasonHighestDamage: return accountStat.seasonHighestDamage;
            case QuestBaseType.SeasonHighestHeal: return accountStat.seasonHighestHeal;
            case QuestBaseType.SeasonHighestShield: return accountStat.seasonHighestShield;
            case QuestBaseType.SeasonHighestLifesteal: return accountStat.seasonHighestLifesteal;
            case QuestBaseType.SeasonPlantWon: return accountStat.seasonPlantWon;
            case QuestBaseType.SeasonReptileWon: return accountStat.seasonReptileWon;
            case QuestBaseType.SeasonDuskWon: return accountStat.seasonDuskWon;
            case QuestBaseType.SeasonBeastWon: return accountStat.seasonBeastWon;
            case QuestBaseType.SeasonBugWon: return accountStat.seasonBugWon;
            case QuestBaseType.SeasonMechWon: return accountStat.seasonMechWon;
            case QuestBaseType.SeasonAquaWon: return accountStat.seasonAquaWon;
            case QuestBaseType.SeasonBirdWon: return accountStat.seasonBirdWon;
            case QuestBaseType.SeasonDawnWon: return accountStat.seasonDawnWon;
            case QuestBaseType.SeasonCritical: return accountStat.seasonCritical;
            case QuestBaseType.SeasonDodge: return accountStat.seasonDodge;
            case QuestBaseType.WeeklyWildHuntWon: return accountStat.weeklyWildHuntWon;
            case QuestBaseType.WeeklyWildHuntCount: return accountStat.weeklyWildHuntCount;
            case QuestBaseType.WeeklyBossRaidDefeated: return accountStat.weeklyBossRaidDefeated;
            case QuestBaseType.WeeklyBossSummonCount: return accountStat.weeklyBossSummonCount;
            case QuestBaseType.WeeklyBossRaidAttempts: return accountStat.weeklyBossRaidAttempts;
            case QuestBaseType.WeeklyChallengeWon: return accountStat.weeklyChallengeWon;
            case QuestBaseType.WeeklyChallengeCount: return accountStat.weeklyChallengeCount;
            case QuestBaseType.WeeklyArenaWon: return accountStat.weeklyArenaWon;
            case QuestBaseType.WeeklyArenaCount: return accountStat.weeklyArenaCount;
            case QuestBaseType.WeeklyEnergyCount: return accountStat.weeklyEnergyCount;
            case QuestBaseType.WeeklyHonorPlateCount: return accountStat.weeklyHonorPlateCount;
            case QuestBaseType.WeeklyComboStreak: return accountStat.weeklyComboStreak;
            case QuestBaseType.WeeklyDamage: return accountStat.weeklyDamage;
            case QuestBaseType.WeeklyHeal: return accountStat.weeklyHeal;
            case QuestBaseType.WeeklyShield: return accountStat.weeklyShield;
            case QuestBaseType.WeeklyMatchStar: return accountStat.weeklyMatchStar;
            case QuestBaseType.WeeklyMatchSun: return accountStat.weeklyMatchSun;
            case QuestBaseType.WeeklyMatchMoon: return accountStat.weeklyMatchMoon;
            case QuestBaseType.WeeklyMatchPower: return accountStat.weeklyMatchPower;
            case QuestBaseType.WeeklyUseSkill: return accountStat.weeklyUseSkill;
            case QuestBaseType.WeeklyScoutCount: return accountStat.weeklyScoutCount;
            case QuestBaseType.WeeklyExploreCount: return accountStat.weeklyExploreCount;
            case QuestBaseType.WeeklyStaminaUsed: return accountStat.weeklyStaminaUsed;
            case QuestBaseType.WeeklyHeartUsed: return accountStat.weeklyHeartUsed;
            case QuestBaseType.WeeklyTilesExplored: return accountStat.weeklyTilesExplored;
            case QuestBaseType.WeeklySpendShard: return accountStat.weeklySpendShard;
            case QuestBaseType.WeeklySpendGem: return accountStat.weeklySpendGem;
            case QuestBaseType.WeeklyBreakShield: return accountStat.weeklyBreakShield;
            case QuestBaseType.WeeklyLifesteal: return accountStat.weeklyLifesteal;
            case QuestBaseType.WeeklyHighestDamage: return accountStat.weeklyHighestDamage;
            case QuestBaseType.WeeklyHighestHeal: return accountStat.weeklyHighestHeal;
            case QuestBaseType.WeeklyHighestShield: return accountStat.weeklyHighestShield;
            case QuestBaseType.WeeklyHighestLifesteal: return accountStat.weeklyHighestLifesteal;
            case QuestBaseType.WeeklyPlantWon: return accountStat.weeklyPlantWon;
            case QuestBaseType.WeeklyReptileWon: return accountStat.weeklyReptileWon;
            case QuestBaseType.WeeklyDuskWon: return accountStat.weeklyDuskWon;
            case QuestBaseType.WeeklyBeastWon: return accountStat.weeklyBeastWon;
            case QuestBaseType.WeeklyBugWon: return accountStat.weeklyBugWon;
            case QuestBaseType.WeeklyMechWon: return accountStat.weeklyMechWon;
            case QuestBaseType.WeeklyAquaWon: return accountStat.weeklyAquaWon;
            case QuestBaseType.WeeklyBirdWon: return accountStat.weeklyBirdWon;
            case QuestBaseType.WeeklyDawnWon: return accountStat.weeklyDawnWon;
            case QuestBaseType.WeeklyCritical: return accountStat.weeklyCritical;
            case QuestBaseType.WeeklyDodge: return accountStat.weeklyDodge;
            case QuestBaseType.DailyWildHuntWon: return accountStat.dailyWildHuntWon;
            case QuestBaseType.DailyWildHuntCount: return accountStat.dailyWildHuntCount;
            case QuestBaseType.DailyBossRaidDefeated: return accountStat.dailyBossRaidDefeated;
            case QuestBaseType.DailyBossSummonCount: return accountStat.dailyBossSummonCount;
            case QuestBaseType.DailyBossRaidAttempts: return accountStat.dailyBossRaidAttempts;
            case QuestBaseType.DailyChallengeWon: return accountStat.dailyChallengeWon;
            case QuestBaseType.DailyChallengeCount: return accountStat.dailyChallengeCount;
            case QuestBaseType.DailyArenaWon: return accountStat.dailyArenaWon;
            case QuestBaseType.DailyArenaCount: return accountStat.dailyArenaCount;
            case QuestBaseType.DailyEnergyCount: return accountStat.dailyEnergyCount;
            case QuestBaseType.DailyHonorPlateCount: return accountStat.dailyHonorPlateCount;
            case QuestBaseType.DailyComboStreak: return accountStat.dailyComboStreak;
            case QuestBaseType.DailyDamage: return accountStat.dailyDamage;
            case QuestBaseType.DailyHeal: return accountStat.dailyHeal;
            case QuestBaseType.DailyShield: return accountStat.dailyShield;
            case QuestBaseType.DailyMatchStar: return accountStat.dailyMatchStar;
            case QuestBaseType.DailyMatchSun: return accountStat.dailyMatchSun;
            case QuestBaseType.DailyMatchMoon: return accountStat.dailyMatchMoon;
            case QuestBaseType.DailyMatchPower: return accountStat.dailyMatchPower;
            case QuestBaseType.DailyUseSkill: return accountStat.dailyUseSkill;
            case QuestBaseType.DailyScoutCount: return accountStat.dailyScoutCount;
            case QuestBaseType.DailyExploreCount: return accountStat.dailyExploreCount;
            case QuestBaseType.DailyStaminaUsed: return accountStat.dailyStaminaUsed;
            case QuestBaseType.DailyHeartUsed: return accountStat.dailyHeartUsed;
            case QuestBaseType.DailyTilesExplored: return accountStat.dailyTilesExplored;
            case QuestBaseType.DailySpendShard: return accountStat.dailySpendShard;
            case QuestBaseType.DailySpendGem: return accountStat.dailySpendGem;
            case QuestBaseType.DailyBreakShield: return accountStat.dailyBreakShield;
            case QuestBaseType.DailyLifesteal: return accountStat.dailyLifesteal;
            case QuestBaseType.DailyHighestDamage: return accountStat.dailyHighestDamage;
            case QuestBaseType.DailyHighestHeal: return accountStat.dailyHighestHeal;
            case QuestBaseType.DailyHighestShield: return accountStat.dailyHighestShield;
            case QuestBaseType.DailyHighestLifesteal: return accountStat.dailyHighestLifesteal;
            case QuestBaseType.DailyPlantWon: return accountStat.dailyPlantWon;
            case QuestBaseType.DailyReptileWon: return accountStat.dailyReptileWon;
            case QuestBaseType.DailyDuskWon: return accountStat.dailyDuskWon;
            case QuestBaseType.DailyBeastWon: return accountStat.dailyBeastWon;
            case QuestBaseType.DailyBugWon: return accountStat.dailyBugWon;
            case QuestBaseType.DailyMechWon: return accountStat.dailyMechWon;
            case QuestBaseType.DailyAquaWon: return accountStat.dailyAquaWon;
            case QuestBaseType.DailyBirdWon: return accountStat.dailyBirdWon;
            case QuestBaseType.DailyDawnWon: return accountStat.dailyDawnWon;
            case QuestBaseType.DailyCritical: return accountStat.dailyCritical;
            case QuestBaseType.DailyDodge: return accountStat.dailyDodge;
            // These four season values are read directly. Only PremiumSeasonLevel below is gated
            // on the pass flag.
            case QuestBaseType.SeasonPoint: return accountStat.seasonPoint;
            case QuestBaseType.SeasonLevel: return accountStat.seasonLevel;
            case QuestBaseType.SeasonValor: return accountStat.seasonValor;
            case QuestBaseType.SeasonGemBought: return accountStat.seasonGemBought;
            // PremiumSeasonLevel reuses seasonLevel, but only when seasonPassEnabled is positive.
            // With seasonLevel 12, seasonPassEnabled 0 gives 0 and seasonPassEnabled 1 gives 12.
            // Any value of 0 or below, including negatives, counts as disabled.
            case QuestBaseType.PremiumSeasonLevel:
                {
                    if (accountStat.seasonPassEnabled <= 0)
                    {
                        return 0;
                    }

                    return accountStat.seasonLevel;
                }
        }
        // Enum values that parse but have no case read as 0 without a warning, unlike
        // GetCurrentEventQuestProgress, which logs one.
        return 0;
    }
}
