/*
 * Holds one account's quest counters as a serializable record of public int fields beside two
 * identifying strings, and maps quest-type names onto those fields. Both methods turn the caller's
 * string into a QuestBaseType with Enum.Parse, then switch to the field whose name matches the
 * enum member: GetSequenceClaimByType reads that field and IncreaseSequenceClaimByType adds one to
 * it. Callers reach a counter only through that string, so a counter works only when an enum
 * member, a field and a case in each switch agree by name. Calls may come in any order, because
 * each touches a single field and keeps no other state.
 */
using System;

/// <summary>
/// The attribute marks the type for runtime serialization, and all of its data sits in public
/// fields, so those fields are the whole serialized form. A serializer that goes by field name
/// stores each value under that name, so renaming a field changes its stored key.
/// </summary>
[Serializable]
public class AccountQuestClaimObj
{
    /// <summary>
    /// Identifier for this record. Neither method reads or writes it, so it passes through the
    /// class unchanged.
    /// </summary>
    public string id;
    /// <summary>
    /// Identifying string stored with the counters. The switch methods never touch it, and no enum
    /// case maps to it, so it cannot be read or increased by name.
    /// </summary>
    public string accountQuestClaimedAccountWalletId;
    /// <summary>
    /// The counters from here through HonorPlateCount have no Season, Weekly or Daily prefix. Each
    /// one is reached by the enum member of exactly the same name, for example the string
    /// "DailyLoginStreak" selects this field in both methods.
    /// </summary>
    public int DailyLoginStreak;
    public int BlessingStreak;
    public int PrimalChestOpened;
    public int ManaChestOpened;
    public int ArenaPointReached;
    public int DojoPointGained;
    public int HunterPointGained;
    public int ExplorePointGained;
    /// <summary>
    /// The three WildHunt fields are independent counters. Raising WildHuntCount does not change
    /// WildHuntBattleWon or WildHuntStageCleared, so a win and an attempt take two separate
    /// increment calls if both are to move.
    /// </summary>
    public int WildHuntStageCleared;
    public int WildHuntBattleWon;
    public int WildHuntCount;
    public int EnlistAxieCount;
    /// <summary>
    /// Won and Count pairs, such as DojoChallengeWon and DojoChallengeCount, are kept apart with no
    /// rule tying them. The class does not check that a Won value stays at or below its Count.
    /// </summary>
    public int DojoChallengeWon;
    public int DojoChallengeCount;
    public int ArenaChallengeWon;
    public int ArenaChallengeCount;
    public int HonorPlateCount;
    /// <summary>
    /// The Season block starts here. Weekly and Daily blocks later in the class repeat most of its
    /// suffixes as separate fields, so SeasonDamage, WeeklyDamage and DailyDamage are three
    /// unrelated ints. The class has no code that copies one block into another or clears any of
    /// them.
    /// </summary>
    public int SeasonExplorePoints;
    public int SeasonArenaPoints;
    public int SeasonDojoPoints;
    public int SeasonHunterPoints;
    public int SeasonBossRaidDefeated;
    /// <summary>
    /// Boss raid counters for the season: defeats, summons and attempts each move only when their
    /// own name is passed to the increment method.
    /// </summary>
    public int SeasonBossSummonCount;
    public int SeasonBossRaidAttempts;
    public int SeasonWildHuntWon;
    public int SeasonWildHuntCount;
    public int SeasonChallengeWon;
    public int SeasonChallengeCount;
    public int SeasonArenaWon;
    public int SeasonArenaCount;
    public int SeasonEnergyCount;
    public int SeasonHonorPlateCount;
    public int SeasonComboStreak;
    /// <summary>
    /// Through IncreaseSequenceClaimByType this field grows by exactly one per call, just like the
    /// count fields. Any larger step has to be written straight to the public field. For example,
    /// starting at 120, one call gives 121.
    /// </summary>
    public int SeasonDamage;
    public int SeasonHeal;
    public int SeasonShield;
    public int SeasonMatchStar;
    /// <summary>
    /// The four Match counters are separate fields with one enum name each. A name that covers
    /// several of them does not exist here, so raising all four takes four calls.
    /// </summary>
    public int SeasonMatchSun;
    public int SeasonMatchMoon;
    public int SeasonMatchPower;
    public int SeasonUseSkill;
    public int SeasonScoutCount;
    public int SeasonExploreCount;
    /// <summary>
    /// Stamina and heart usage for the season. As with every counter here, the increment method
    /// adds one and never subtracts, so a value only goes down if code assigns the field directly.
    /// </summary>
    public int SeasonStaminaUsed;
    public int SeasonHeartUsed;
    public int SeasonTilesExplored;
    public int SeasonSpendShard;
    public int SeasonSpendGem;
    public int SeasonBreakShield;
    public int SeasonLifesteal;
    /// <summary>
    /// The Highest fields get no max-of comparison in this class. The increment method adds one as
    /// it does for any counter, and the getter returns whatever is stored.
    /// </summary>
    public int SeasonHighestDamage;
    public int SeasonHighestHeal;
    public int SeasonHighestShield;
    public int SeasonHighestLifesteal;
    /// <summary>
    /// Win counters keyed by name, one field per name for this period. The Weekly and Daily blocks
    /// repeat the same names with their own fields.
    /// </summary>
    public int SeasonPlantWon;
    public int SeasonReptileWon;
    public int SeasonDuskWon;
    public int SeasonBeastWon;
    public int SeasonBugWon; 
    public int SeasonMechWon;
    public int SeasonAquaWon;
    public int SeasonBirdWon;
    public int SeasonDawnWon;
    /// <summary>
    /// SeasonCritical and SeasonDodge close the per-period suffix list. The Weekly and Daily blocks
    /// end with the same two names.
    /// </summary>
    public int SeasonCritical;
    public int SeasonDodge;
    /// <summary>
    /// The Weekly block follows the Season suffix order from WildHuntWon onward. It has no
    /// counterparts of the four Season points fields that open the Season block, so strings such as
    /// "WeeklyArenaPoints" map to no field in this class.
    /// </summary>
    public int WeeklyWildHuntWon;
    public int WeeklyWildHuntCount;
    public int WeeklyBossRaidDefeated;
    public int WeeklyBossSummonCount;
    public int WeeklyBossRaidAttempts;
    public int WeeklyChallengeWon;
    public int WeeklyChallengeCount;
    public int WeeklyArenaWon;
    public int WeeklyArenaCount;
    public int WeeklyEnergyCount;
    public int WeeklyHonorPlateCount;
    public int WeeklyComboStreak;
    /// <summary>
    /// Like SeasonDamage, this field only changes by one per increment call. The getter returns the
    /// raw stored value.
    /// </summary>
    public int WeeklyDamage;
    public int WeeklyHeal;
    public int WeeklyShield;
    public int WeeklyMatchStar;
    public int WeeklyMatchSun;
    public int WeeklyMatchMoon;
    public int WeeklyMatchPower;
    public int WeeklyUseSkill;
    public int WeeklyScoutCount;
    public int WeeklyExploreCount;
    public int WeeklyStaminaUsed;
    public int WeeklyHeartUsed;
    public int WeeklyTilesExplored;
    public int WeeklySpendShard;
    public int WeeklySpendGem;
    public int WeeklyBreakShield;
    public int WeeklyLifesteal;
    /// <summary>
    /// Weekly highest values follow the same plus-one rule as the season ones, with no comparison
    /// against a new value.
    /// </summary>
    public int WeeklyHighestDamage;
    public int WeeklyHighestHeal;
    public int WeeklyHighestShield;
    public int WeeklyHighestLifesteal;
    public int WeeklyPlantWon;
    public int WeeklyReptileWon;
    public int WeeklyDuskWon;
    public int WeeklyBeastWon;
    public int WeeklyBugWon; 
    public int WeeklyMechWon;
    public int WeeklyAquaWon;
    public int WeeklyBirdWon;
    public int WeeklyDawnWon;
    public int WeeklyCritical;
    public int WeeklyDodge;
    /// <summary>
    /// The Daily block mirrors the Weekly one field for field, with the prefix Daily. It is
    /// separate from DailyLoginStreak at the top, which belongs to the unprefixed group.
    /// </summary>
    public int DailyWildHuntWon;
    public int DailyWildHuntCount;
    public int DailyBossRaidDefeated;
    public int DailyBossSummonCount;
    public int DailyBossRaidAttempts;
    public int DailyChallengeWon;
    public int DailyChallengeCount;
    public int DailyArenaWon;
    public int DailyArenaCount;
    public int DailyEnergyCount;
    public int DailyHonorPlateCount;
    public int DailyComboStreak;
    public int DailyDamage;
    public int DailyHeal;
    public int DailyShield;
    public int DailyMatchStar;
    public int DailyMatchSun;
    public int DailyMatchMoon;
    public int DailyMatchPower;
    public int DailyUseSkill;
    public int DailyScoutCount;
    public int DailyExploreCount;
    /// <summary>
    /// Daily exploration counters. In the increment switch their cases sit near the end rather than
    /// in block order. This makes no difference, because a switch picks its case by value.
    /// </summary>
    public int DailyStaminaUsed;
    public int DailyHeartUsed;
    public int DailyTilesExplored;
    public int DailySpendShard;
    public int DailySpendGem;
    public int DailyBreakShield;
    public int DailyLifesteal;
    /// <summary>
    /// Daily highest values, also raised only by one per increment call.
    /// </summary>
    public int DailyHighestDamage;
    public int DailyHighestHeal;
    public int DailyHighestShield;
    public int DailyHighestLifesteal;
    public int DailyPlantWon;
    public int DailyReptileWon;
    public int DailyDuskWon;
    public int DailyBeastWon;
    public int DailyBugWon; 
    public int DailyMechWon;
    public int DailyAquaWon;
    public int DailyBirdWon;
    public int DailyDawnWon;
    public int DailyCritical;
    public int DailyDodge;
    /// <summary>
    /// These season progression values have no Weekly or Daily counterparts. Each has its own enum
    /// case in both methods and follows the same read and plus-one rules as the counters.
    /// </summary>
    public int SeasonPoint;
    public int SeasonLevel;
    public int SeasonValor;
    public int SeasonGemBought;
    /// <summary>
    /// Kept apart from SeasonLevel. Raising one leaves the other as it was, so the two levels can
    /// differ.
    /// </summary>
    public int PremiumSeasonLevel;

    /// <summary>
    /// Returns the stored value of the field named by type. The string must match a QuestBaseType
    /// member exactly, and the switch then returns the field of the same name. For example, with
    /// SeasonDamage at 41, passing "SeasonDamage" returns 41. A parsed value that matches no case
    /// returns 0, which looks the same as a counter that is still at 0.
    /// </summary>
    public int GetSequenceClaimByType(string type)
    {
        // Enum.Parse is case-sensitive here. "seasondamage" fails with ArgumentException, as do an
        // empty string and any unknown name, and null throws ArgumentNullException, so none of
        // these reach the default branch. A numeric string parses to that underlying value even if
        // no member has it, and then falls to the default.
        switch ((QuestBaseType)Enum.Parse(typeof(QuestBaseType), type))
        {
            // The unprefixed counters come first. Each case returns the field whose name equals
            // the enum member, with no conversion or arithmetic.
            case QuestBaseType.DailyLoginStreak:
                return DailyLoginStreak;
            case QuestBaseType.BlessingStreak:
                return BlessingStreak;
            case QuestBaseType.PrimalChestOpened:
                return PrimalChestOpened;
            case QuestBaseType.ManaChestOpened:
                return ManaChestOpened;
            case QuestBaseType.ArenaPointReached:
                return ArenaPointReached;
            case QuestBaseType.DojoPointGained:
                return DojoPointGained;
            case QuestBaseType.HunterPointGained:
                return HunterPointGained;
            // ExplorePointGained appears here in the getter's order, but near the end of the
            // increment switch. Both still map the same name to the same field.
            case QuestBaseType.ExplorePointGained:
                return ExplorePointGained;
            case QuestBaseType.WildHuntStageCleared:
                return WildHuntStageCleared;
            case QuestBaseType.WildHuntBattleWon:
                return WildHuntBattleWon;
            case QuestBaseType.WildHuntCount:
                return WildHuntCount;
            case QuestBaseType.EnlistAxieCount:
                return EnlistAxieCount;
            case QuestBaseType.DojoChallengeWon:
                return DojoChallengeWon;
            case QuestBaseType.DojoChallengeCount:
                return DojoChallengeCount;
            case QuestBaseType.ArenaChallengeWon:
                return ArenaChallengeWon;
            case QuestBaseType.ArenaChallengeCount:
                return ArenaChallengeCount;
            case QuestBaseType.HonorPlateCount:
                return HonorPlateCount;
            // The Season reads start here, in the same order as the field declarations. The order
            // is only for reading, since each case is an independent value match.
            case QuestBaseType.SeasonExplorePoints:
                return SeasonExplorePoints;
            case QuestBaseType.SeasonArenaPoints:
                return SeasonArenaPoints;
            case QuestBaseType.SeasonDojoPoints:
                return SeasonDojoPoints;
            case QuestBaseType.SeasonHunterPoints:
                return SeasonHunterPoints;
            case QuestBaseType.SeasonBossRaidDefeated:
                return SeasonBossRaidDefeated;
            case QuestBaseType.SeasonBossSummonCount:
                return SeasonBossSummonCount;
            case QuestBaseType.SeasonBossRaidAttempts:
                return SeasonBossRaidAttempts;
            case QuestBaseType.SeasonWildHuntWon:
                return SeasonWildHuntWon;
            case QuestBaseType.SeasonWildHuntCount:
                return SeasonWildHuntCount;
            case QuestBaseType.SeasonChallengeWon:
                return SeasonChallengeWon;
            case QuestBaseType.SeasonChallengeCount:
                return SeasonChallengeCount;
            case QuestBaseType.SeasonArenaWon:
                return SeasonArenaWon;
            case QuestBaseType.SeasonArenaCount:
                return SeasonArenaCount;
            case QuestBaseType.SeasonEnergyCount:
                return SeasonEnergyCount;
            case QuestBaseType.SeasonHonorPlateCount:
                return SeasonHonorPlateCount;
            case QuestBaseType.SeasonComboStreak:
                return SeasonComboStreak;
            // Returns the stored amount as is. Whatever was written, whether by increments or by
            // direct assignment, comes back unchanged.
            case QuestBaseType.SeasonDamage:
                return SeasonDamage;
            case QuestBaseType.SeasonHeal:
                return SeasonHeal;
            case QuestBaseType.SeasonShield:
                return SeasonShield;
            case QuestBaseType.SeasonMatchStar:
                return SeasonMatchStar;
            case QuestBaseType.SeasonMatchSun:
                return SeasonMatchSun;
            case QuestBaseType.SeasonMatchMoon:
                return SeasonMatchMoon;
            case QuestBaseType.SeasonMatchPower:
                return SeasonMatchPower;
            case QuestBaseType.SeasonUseSkill:
                return SeasonUseSkill;
            case QuestBaseType.SeasonScoutCount:
                return SeasonScoutCount;
            case QuestBaseType.SeasonExploreCount:
                return SeasonExploreCount;
            case QuestBaseType.SeasonStaminaUsed:
                return SeasonStaminaUsed;
            case QuestBaseType.SeasonHeartUsed:
                return SeasonHeartUsed;
            case QuestBaseType.SeasonTilesExplored:
                return SeasonTilesExplored;
            case QuestBaseType.SeasonSpendShard:
                return SeasonSpendShard;
            case QuestBaseType.SeasonSpendGem:
                return SeasonSpendGem;
            case QuestBaseType.SeasonBreakShield:
                return SeasonBreakShield;
            case QuestBaseType.SeasonLifesteal:
                return SeasonLifesteal;
            // A Highest read returns the stored number with no comparison. If the increment method
            // has been the only writer, this equals the number of calls made for this name.
            case QuestBaseType.SeasonHighestDamage:
                return SeasonHighestDamage;
            case QuestBaseType.SeasonHighestHeal:
                return SeasonHighestHeal;
            case QuestBaseType.SeasonHighestShield:
                return SeasonHighestShield;
            case QuestBaseType.SeasonHighestLifesteal:
                return SeasonHighestLifesteal;
            // Per-name win reads. A missing or misspelled name throws in the parse step rather
            // than returning 0.
            case QuestBaseType.SeasonPlantWon:
                return SeasonPlantWon;
            case QuestBaseType.SeasonReptileWon:
                return SeasonReptileWon;
            case QuestBaseType.SeasonDuskWon:
                return SeasonDuskWon;
            case QuestBaseType.SeasonBeastWon:
                return SeasonBeastWon;
            case QuestBaseType.SeasonBugWon:
                return SeasonBugWon; 
            case QuestBaseType.SeasonMechWon:
                return SeasonMechWon;
            case QuestBaseType.SeasonAquaWon:
                return SeasonAquaWon;
            case QuestBaseType.SeasonBirdWon:
                return SeasonBirdWon;
            case QuestBaseType.SeasonDawnWon:
                return SeasonDawnWon;
            case QuestBaseType.SeasonCritical:
                return SeasonCritical;
            case QuestBaseType.SeasonDodge:
                return SeasonDodge;
            // The Weekly reads start here. As in the declarations, this group has no points cases,
            // so a string like "WeeklyDojoPoints" resolves here only if the enum defines it, and
            // would then return 0 through the default.
            case QuestBaseType.WeeklyWildHuntWon:
                return WeeklyWildHuntWon;
            case QuestBaseType.WeeklyWildHuntCount:
                return WeeklyWildHuntCount;
            case QuestBaseType.WeeklyBossRaidDefeated:
                return WeeklyBossRaidDefeated;
            case QuestBaseType.WeeklyBossSummonCount:
                return WeeklyBossSummonCount;
            case QuestBaseType.WeeklyBossRaidAttempts:
                return WeeklyBossRaidAttempts;
            case QuestBaseType.WeeklyChallengeWon:
                return WeeklyChallengeWon;
            case QuestBaseType.WeeklyChallengeCount:
                return WeeklyChallengeCount;
            case QuestBaseType.WeeklyArenaWon:
                return WeeklyArenaWon;
            case QuestBaseType.WeeklyArenaCount:
                return WeeklyArenaCount;
            case QuestBaseType.WeeklyEnergyCount:
                return WeeklyEnergyCount;
            case QuestBaseType.WeeklyHonorPlateCount:
                return WeeklyHonorPlateCount;
            case QuestBaseType.WeeklyComboStreak:
                return WeeklyComboStreak;
            case QuestBaseType.WeeklyDamage:
                return WeeklyDamage;
            case QuestBaseType.WeeklyHeal:
                return WeeklyHeal;
            case QuestBaseType.WeeklyShield:
                return WeeklyShield;
            case QuestBaseType.WeeklyMatchStar:
                return WeeklyMatchStar;
            case QuestBaseType.WeeklyMatchSun:
                return WeeklyMatchSun;
            case QuestBaseType.WeeklyMatchMoon:
                return WeeklyMatchMoon;
            case QuestBaseType.WeeklyMatchPower:
                return WeeklyMatchPower;
            case QuestBaseType.WeeklyUseSkill:
                return WeeklyUseSkill;
            case QuestBaseType.WeeklyScoutCount:
                return WeeklyScoutCount;
            case QuestBaseType.WeeklyExploreCount:
                return WeeklyExploreCount;
            case QuestBaseType.WeeklyStaminaUsed:
                return WeeklyStaminaUsed;
            case QuestBaseType.WeeklyHeartUsed:
                return WeeklyHeartUsed;
            case QuestBaseType.WeeklyTilesExplored:
                return WeeklyTilesExplored;
            case QuestBaseType.WeeklySpendShard:
                return WeeklySpendShard;
            case QuestBaseType.WeeklySpendGem:
                return WeeklySpendGem;
            case QuestBaseType.WeeklyBreakShield:
                return WeeklyBreakShield;
            case QuestBaseType.WeeklyLifesteal:
                return WeeklyLifesteal;
            // Weekly highest reads, which return the stored values directly.
            case QuestBaseType.WeeklyHighestDamage:
                return WeeklyHighestDamage;
            case QuestBaseType.WeeklyHighestHeal:
                return WeeklyHighestHeal;
            case QuestBaseType.WeeklyHighestShield:
                return WeeklyHighestShield;
            case QuestBaseType.WeeklyHighestLifesteal:
                return WeeklyHighestLifesteal;
            case QuestBaseType.WeeklyPlantWon:
                return WeeklyPlantWon;
            case QuestBaseType.WeeklyReptileWon:
                return WeeklyReptileWon;
            case QuestBaseType.WeeklyDuskWon:
                return WeeklyDuskWon;
            case QuestBaseType.WeeklyBeastWon:
                return WeeklyBeastWon;
            case QuestBaseType.WeeklyBugWon:
                return WeeklyBugWon; 
            case QuestBaseType.WeeklyMechWon:
                return WeeklyMechWon;
            case QuestBaseType.WeeklyAquaWon:
                return WeeklyAquaWon;
            case QuestBaseType.WeeklyBirdWon:
                return WeeklyBirdWon;
            case QuestBaseType.WeeklyDawnWon:
                return WeeklyDawnWon;
            case QuestBaseType.WeeklyCritical:
                return WeeklyCritical;
            case QuestBaseType.WeeklyDodge:
                return WeeklyDodge;
            // The Daily reads start here and mirror the Weekly group name for name.
            case QuestBaseType.DailyWildHuntWon:
                return DailyWildHuntWon;
            case QuestBaseType.DailyWildHuntCount:
                return DailyWildHuntCount;
            case QuestBaseType.DailyBossRaidDefeated:
                return DailyBossRaidDefeated;
            case QuestBaseType.DailyBossSummonCount:
                return DailyBossSummonCount;
            case QuestBaseType.DailyBossRaidAttempts:
                return DailyBossRaidAttempts;
            case QuestBaseType.DailyChallengeWon:
                return DailyChallengeWon;
            case QuestBaseType.DailyChallengeCount:
                return DailyChallengeCount;
            case QuestBaseType.DailyArenaWon:
                return DailyArenaWon;
            case QuestBaseType.DailyArenaCount:
                return DailyArenaCount;
            case QuestBaseType.DailyEnergyCount:
                return DailyEnergyCount;
            case QuestBaseType.DailyHonorPlateCount:
                return DailyHonorPlateCount;
            case QuestBaseType.DailyComboStreak:
                return DailyComboStreak;
            case QuestBaseType.DailyDamage:
                return DailyDamage;
            case QuestBaseType.DailyHeal:
                return DailyHeal;
            case QuestBaseType.DailyShield:
                return DailyShield;
            case QuestBaseType.DailyMatchStar:
                return DailyMatchStar;
            case QuestBaseType.DailyMatchSun:
                return DailyMatchSun;
            case QuestBaseType.DailyMatchMoon:
                return DailyMatchMoon;
            case QuestBaseType.DailyMatchPower:
                return DailyMatchPower;
            case QuestBaseType.DailyUseSkill:
                return DailyUseSkill;
            case QuestBaseType.DailyScoutCount:
                return DailyScoutCount;
            case QuestBaseType.DailyExploreCount:
                return DailyExploreCount;
            // Daily exploration reads. The increment switch handles the same names later in its
            // list, with the same field mapping.
            case QuestBaseType.DailyStaminaUsed:
                return DailyStaminaUsed;
            case QuestBaseType.DailyHeartUsed:
                return DailyHeartUsed;
            case QuestBaseType.DailyTilesExplored:
                return DailyTilesExplored;
            case QuestBaseType.DailySpendShard:
                return DailySpendShard;
            case QuestBaseType.DailySpendGem:
                return DailySpendGem;
            case QuestBaseType.DailyBreakShield:
                return DailyBreakShield;
            case QuestBaseType.DailyLifesteal:
                return DailyLifesteal;
            case QuestBaseType.DailyHighestDamage:
                return DailyHighestDamage;
            case QuestBaseType.DailyHighestHeal:
                return DailyHighestHeal;
            case QuestBaseType.DailyHighestShield:
                return DailyHighestShield;
            case QuestBaseType.DailyHighestLifesteal:
                return DailyHighestLifesteal;
            case QuestBaseType.DailyPlantWon:
                return DailyPlantWon;
            case QuestBaseType.DailyReptileWon:
                return DailyReptileWon;
            case QuestBaseType.DailyDuskWon:
                return DailyDuskWon;
            case QuestBaseType.DailyBeastWon:
                return DailyBeastWon;
            case QuestBaseType.DailyBugWon:
                return DailyBugWon; 
            case QuestBaseType.DailyMechWon:
                return DailyMechWon;
            case QuestBaseType.DailyAquaWon:
                return DailyAquaWon;
            case QuestBaseType.DailyBirdWon:
                return DailyBirdWon;
            case QuestBaseType.DailyDawnWon:
                return DailyDawnWon;
            case QuestBaseType.DailyCritical:
                return DailyCritical;
            case QuestBaseType.DailyDodge:
                return DailyDodge;
            // The season progression reads follow. SeasonLevel and PremiumSeasonLevel are returned
            // separately, never combined.
            case QuestBaseType.SeasonPoint:
                return SeasonPoint;
            case QuestBaseType.SeasonLevel:
                return SeasonLevel;
            case QuestBaseType.SeasonValor:
                return SeasonValor;
            case QuestBaseType.SeasonGemBought:
                return SeasonGemBought;
            case QuestBaseType.PremiumSeasonLevel:
                return PremiumSeasonLevel;
            // Reached when the parsed enum value has no case above, for example a numeric string
            // whose value matches none of the listed members. It returns 0 instead of throwing, so
            // a caller cannot tell an unmapped name from an untouched counter.
            default:
                return 0;
        }
    }

    /// <summary>
    /// Adds one to the field named by type, using the same parse and name match as
    /// GetSequenceClaimByType. Calling GetSequenceClaimByType("SeasonLevel") before and after one
    /// call shows the change, for example 4 then 5. The change is made on this object's field only,
    /// and the method returns nothing. Anything else that reads the object sees the new value only
    /// after this call has run.
    /// </summary>
    public void IncreaseSequenceClaimByType(string type)
    {
        // Parsing comes before any field is touched. A null, empty, unknown or wrongly cased name
        // throws there, so no counter changes on a failed call.
        switch ((QuestBaseType)Enum.Parse(typeof(QuestBaseType), type))
        {
            case QuestBaseType.DailyLoginStreak:
                // In C#'s default unchecked context, ++ on int.MaxValue (2147483647) wraps to
                // int.MinValue (-2147483648) with no error. The same applies to every case below.
                DailyLoginStreak++;
                break;
            case QuestBaseType.BlessingStreak:
                BlessingStreak++;
                break;
            case QuestBaseType.PrimalChestOpened:
                PrimalChestOpened++;
                break;
            case QuestBaseType.ManaChestOpened:
                ManaChestOpened++;
                break;
            // ArenaPointReached and the other points fields rise by exactly one per call, the same
            // step as the plain counts.
            case QuestBaseType.ArenaPointReached:
                ArenaPointReached++;
                break;
            case QuestBaseType.DojoPointGained:
                DojoPointGained++;
                break;
            case QuestBaseType.HunterPointGained:
                HunterPointGained++;
                break;
            // ExplorePointGained is not handled here but in the last case of this switch. The
            // result is the same because case order has no effect.
            case QuestBaseType.WildHuntStageCleared:
                WildHuntStageCleared++;
                break;
            case QuestBaseType.WildHuntBattleWon:
                WildHuntBattleWon++;
                break;
            case QuestBaseType.WildHuntCount:
                WildHuntCount++;
                break;
            case QuestBaseType.EnlistAxieCount:
                EnlistAxieCount++;
                break;
            case QuestBaseType.DojoChallengeWon:
                DojoChallengeWon++;
                break;
            case QuestBaseType.DojoChallengeCount:
                DojoChallengeCount++;
                break;
            case QuestBaseType.ArenaChallengeWon:
                ArenaChallengeWon++;
                break;
            case QuestBaseType.ArenaChallengeCount:
                ArenaChallengeCount++;
                break;
            case QuestBaseType.HonorPlateCount:
                HonorPlateCount++;
                break;
            // SeasonExplorePoints is handled near the end of this switch rather than here. The
            // other three Season points fields follow in the getter's order.
            case QuestBaseType.SeasonArenaPoints:
                SeasonArenaPoints++;
                break;
            case QuestBaseType.SeasonDojoPoints:
                SeasonDojoPoints++;
                break;
            case QuestBaseType.SeasonHunterPoints:
                SeasonHunterPoints++;
                break;
            case QuestBaseType.SeasonBossRaidDefeated:
                SeasonBossRaidDefeated++;
                break;
            case QuestBaseType.SeasonBossSummonCount:
                SeasonBossSummonCount++;
                break;
            case QuestBaseType.SeasonBossRaidAttempts:
                SeasonBossRaidAttempts++;
                break;
            case QuestBaseType.SeasonWildHuntWon:
                SeasonWildHuntWon++;
                break;
            case QuestBaseType.SeasonWildHuntCount:
                SeasonWildHuntCount++;
                break;
            case QuestBaseType.SeasonChallengeWon:
                SeasonChallengeWon++;
                break;
            case QuestBaseType.SeasonChallengeCount:
                SeasonChallengeCount++;
                break;
            case QuestBaseType.SeasonArenaWon:
                SeasonArenaWon++;
                break;
            case QuestBaseType.SeasonArenaCount:
                SeasonArenaCount++;
                break;
            case QuestBaseType.SeasonEnergyCount:
                SeasonEnergyCount++;
                break;
            case QuestBaseType.SeasonHonorPlateCount:
                SeasonHonorPlateCount++;
                break;
            case QuestBaseType.SeasonComboStreak:
                SeasonComboStreak++;
                break;
            // SeasonDamage, SeasonHeal and SeasonShield each go up by one, whatever amount the
            // caller has in mind. Larger steps need a direct write to the field.
            case QuestBaseType.SeasonDamage:
                SeasonDamage++;
                break;
            case QuestBaseType.SeasonHeal:
                SeasonHeal++;
                break;
            case QuestBaseType.SeasonShield:
                SeasonShield++;
                break;
            case QuestBaseType.SeasonMatchStar:
                SeasonMatchStar++;
                break;
            case QuestBaseType.SeasonMatchSun:
                SeasonMatchSun++;
                break;
            case QuestBaseType.SeasonMatchMoon:
                SeasonMatchMoon++;
                break;
            case QuestBaseType.SeasonMatchPower:
                SeasonMatchPower++;
                break;
            // The Season scout, explore, stamina, heart and tile cases come after the Daily and
            // Weekly groups further down, not in declaration order.
            case QuestBaseType.SeasonSpendShard:
                SeasonSpendShard++;
                break;
            case QuestBaseType.SeasonSpendGem:
                SeasonSpendGem++;
                break;
            case QuestBaseType.SeasonBreakShield:
                SeasonBreakShield++;
                break;
            case QuestBaseType.SeasonLifesteal:
                SeasonLifesteal++;
                break;
            // The Highest cases add one, the same as every other counter. No new value is passed
            // in to compare against.
            case QuestBaseType.SeasonHighestDamage:
                SeasonHighestDamage++;
                break;
            case QuestBaseType.SeasonHighestHeal:
                SeasonHighestHeal++;
                break;
            case QuestBaseType.SeasonHighestShield:
                SeasonHighestShield++;
                break;
            case QuestBaseType.SeasonHighestLifesteal:
                SeasonHighestLifesteal++;
                break;
            // The per-name win increments map one name to one field, so a single call changes only
            // the named counter.
            case QuestBaseType.SeasonPlantWon:
                SeasonPlantWon++;
                break;
            case QuestBaseType.SeasonReptileWon:
                SeasonReptileWon++;
                break;
            case QuestBaseType.SeasonDuskWon:
                SeasonDuskWon++;
                break;
            case QuestBaseType.SeasonBeastWon:
                SeasonBeastWon++;
                break;
            case QuestBaseType.SeasonBugWon:
                SeasonBugWon++;
                break;
            case QuestBaseType.SeasonMechWon:
                SeasonMechWon++;
                break;
            case QuestBaseType.SeasonAquaWon:
                SeasonAquaWon++;
                break;
            case QuestBaseType.SeasonBirdWon:
                SeasonBirdWon++;
                break;
            case QuestBaseType.SeasonDawnWon:
                SeasonDawnWon++;
                break;
            case QuestBaseType.SeasonCritical:
                SeasonCritical++;
                break;
            case QuestBaseType.SeasonDodge:
                SeasonDodge++;
                break;
            // SeasonUseSkill is handled after SeasonDodge here, although the getter places it
            // earlier. Both switches still tie the name to the same field.
            case QuestBaseType.SeasonUseSkill:
                SeasonUseSkill++;
                break;
            // The Weekly increments follow the same shape as the Season group. Their scout,
            // explore, stamina, heart and tile cases sit further down.
            case QuestBaseType.WeeklyWildHuntWon:
                WeeklyWildHuntWon++;
                break;
            case QuestBaseType.WeeklyWildHuntCount:
                WeeklyWildHuntCount++;
                break;
            case QuestBaseType.WeeklyBossRaidDefeated:
                WeeklyBossRaidDefeated++;
                break;
            case QuestBaseType.WeeklyBossSummonCount:
                WeeklyBossSummonCount++;
                break;
            case QuestBaseType.WeeklyBossRaidAttempts:
                WeeklyBossRaidAttempts++;
                break;
            case QuestBaseType.WeeklyChallengeWon:
                WeeklyChallengeWon++;
                break;
            case QuestBaseType.WeeklyChallengeCount:
                WeeklyChallengeCount++;
                break;
            case QuestBaseType.WeeklyArenaWon:
                WeeklyArenaWon++;
                break;
            case QuestBaseType.WeeklyArenaCount:
                WeeklyArenaCount++;
                break;
            case QuestBaseType.WeeklyEnergyCount:
                WeeklyEnergyCount++;
                break;
            case QuestBaseType.WeeklyHonorPlateCount:
                WeeklyHonorPlateCount++;
                break;
            case QuestBaseType.WeeklyComboStreak:
                WeeklyComboStreak++;
                break;
            case QuestBaseType.WeeklyDamage:
                WeeklyDamage++;
                break;
            case QuestBaseType.WeeklyHeal:
                WeeklyHeal++;
                break;
            case QuestBaseType.WeeklyShield:
                WeeklyShield++;
                break;
            case QuestBaseType.WeeklyMatchStar:
                WeeklyMatchStar++;
                break;
            case QuestBaseType.WeeklyMatchSun:
                WeeklyMatchSun++;
                break;
            case QuestBaseType.WeeklyMatchMoon:
                WeeklyMatchMoon++;
                break;
            case QuestBaseType.WeeklyMatchPower:
                WeeklyMatchPower++;
                break;
            // WeeklySpendShard and WeeklySpendGem count calls, one per call. Each call adds one
            // regardless of how much was spent.
            case QuestBaseType.WeeklySpendShard:
                WeeklySpendShard++;
                break;
            case QuestBaseType.WeeklySpendGem:
                WeeklySpendGem++;
                break;
            case QuestBaseType.WeeklyBreakShield:
                WeeklyBreakShield++;
                break;
            case QuestBaseType.WeeklyLifesteal:
                WeeklyLifesteal++;
                break;
            // Weekly highest values go up by one per call, with no comparison.
            case QuestBaseType.WeeklyHighestDamage:
                WeeklyHighestDamage++;
                break;
            case QuestBaseType.WeeklyHighestHeal:
                WeeklyHighestHeal++;
                break;
            case QuestBaseType.WeeklyHighestShield:
                WeeklyHighestShield++;
                break;
            case QuestBaseType.WeeklyHighestLifesteal:
                WeeklyHighestLifesteal++;
                break;
            case QuestBaseType.WeeklyPlantWon:
                WeeklyPlantWon++;
                break;
            case QuestBaseType.WeeklyReptileWon:
                WeeklyReptileWon++;
                break;
            case QuestBaseType.WeeklyDuskWon:
                WeeklyDuskWon++;
                break;
            case QuestBaseType.WeeklyBeastWon:
                WeeklyBeastWon++;
                break;
            case QuestBaseType.WeeklyBugWon:
                WeeklyBugWon++;
                break;
            case QuestBaseType.WeeklyMechWon:
                WeeklyMechWon++;
                break;
            case QuestBaseType.WeeklyAquaWon:
                WeeklyAquaWon++;
                break;
            case QuestBaseType.WeeklyBirdWon:
                WeeklyBirdWon++;
                break;
            case QuestBaseType.WeeklyDawnWon:
                WeeklyDawnWon++;
                break;
            case QuestBaseType.WeeklyCritical:
                WeeklyCritical++;
                break;
            case QuestBaseType.WeeklyDodge:
                WeeklyDodge++;
                break;
            // WeeklyUseSkill comes after WeeklyDodge, mirroring where the Season group places
            // SeasonUseSkill.
            case QuestBaseType.WeeklyUseSkill:
                WeeklyUseSkill++;
                break;
            // The Daily increments start here. Their exploration-related cases are handled after
            // the season progression cases further down.
            case QuestBaseType.DailyWildHuntWon:
                DailyWildHuntWon++;
                break;
            case QuestBaseType.DailyWildHuntCount:
                DailyWildHuntCount++;
                break;
            case QuestBaseType.DailyBossRaidDefeated:
                DailyBossRaidDefeated++;
                break;
            case QuestBaseType.DailyBossSummonCount:
                DailyBossSummonCount++;
                break;
            case QuestBaseType.DailyBossRaidAttempts:
                DailyBossRaidAttempts++;
                break;
            case QuestBaseType.DailyChallengeWon:
                DailyChallengeWon++;
                break;
            case QuestBaseType.DailyChallengeCount:
                DailyChallengeCount++;
                break;
            case QuestBaseType.DailyArenaWon:
                DailyArenaWon++;
                break;
            case QuestBaseType.DailyArenaCount:
                DailyArenaCount++;
                break;
            case QuestBaseType.DailyEnergyCount:
                DailyEnergyCount++;
                break;
            case QuestBaseType.DailyHonorPlateCount:
                DailyHonorPlateCount++;
                break;
            case QuestBaseType.DailyComboStreak:
                DailyComboStreak++;
                break;
            case QuestBaseType.DailyDamage:
                DailyDamage++;
                break;
            case QuestBaseType.DailyHeal:
                DailyHeal++;
                break;
            case QuestBaseType.DailyShield:
                DailyShield++;
                break;
            case QuestBaseType.DailyMatchStar:
                DailyMatchStar++;
                break;
            case QuestBaseType.DailyMatchSun:
                DailyMatchSun++;
                break;
            case QuestBaseType.DailyMatchMoon:
                DailyMatchMoon++;
                break;
            case QuestBaseType.DailyMatchPower:
                DailyMatchPower++;
                break;
            case QuestBaseType.DailySpendShard:
                DailySpendShard++;
                break;
            case QuestBaseType.DailySpendGem:
                DailySpendGem++;
                break;
            case QuestBaseType.DailyBreakShield:
                DailyBreakShield++;
                break;
            case QuestBaseType.DailyLifesteal:
                DailyLifesteal++;
                break;
            // Daily highest values go up by one per call.
            case QuestBaseType.DailyHighestDamage:
                DailyHighestDamage++;
                break;
            case QuestBaseType.DailyHighestHeal:
                DailyHighestHeal++;
                break;
            case QuestBaseType.DailyHighestShield:
                DailyHighestShield++;
                break;
            case QuestBaseType.DailyHighestLifesteal:
                DailyHighestLifesteal++;
                break;
            case QuestBaseType.DailyPlantWon:
                DailyPlantWon++;
                break;
            case QuestBaseType.DailyReptileWon:
                DailyReptileWon++;
                break;
            case QuestBaseType.DailyDuskWon:
                DailyDuskWon++;
                break;
            case QuestBaseType.DailyBeastWon:
                DailyBeastWon++;
                break;
            case QuestBaseType.DailyBugWon:
                DailyBugWon++;
                break;
            case QuestBaseType.DailyMechWon:
                DailyMechWon++;
                break;
            case QuestBaseType.DailyAquaWon:
                DailyAquaWon++;
                break;
            case QuestBaseType.DailyBirdWon:
                DailyBirdWon++;
                break;
            case QuestBaseType.DailyDawnWon:
                DailyDawnWon++;
                break;
            case QuestBaseType.DailyCritical:
                DailyCritical++;
                break;
            case QuestBaseType.DailyDodge:
                DailyDodge++;
                break;
            // DailyUseSkill is placed after DailyDodge, the same as the other two periods.
            case QuestBaseType.DailyUseSkill:
                DailyUseSkill++;
                break;
            // The season progression values also step by one per call. For example, SeasonPoint at
            // 99 becomes 100 after one call. Any bigger jump has to be a direct write to the
            // field.
            case QuestBaseType.SeasonPoint:
                SeasonPoint++;
                break;
            case QuestBaseType.SeasonLevel:
                SeasonLevel++;
                break;
            case QuestBaseType.SeasonValor:
                SeasonValor++;
                break;
            case QuestBaseType.SeasonGemBought:
                SeasonGemBought++;
                break;
            // Only PremiumSeasonLevel changes here. SeasonLevel stays as it was, and the reverse
            // holds for the SeasonLevel case.
            case QuestBaseType.PremiumSeasonLevel:
                PremiumSeasonLevel++;
                break;
            // The Daily exploration cases follow, then the Weekly and then the Season ones.
            // Together they cover the names skipped earlier in this switch.
            case QuestBaseType.DailyScoutCount:
                DailyScoutCount++;
                break;
            case QuestBaseType.DailyExploreCount:
                DailyExploreCount++;
                break;
            case QuestBaseType.DailyStaminaUsed:
                DailyStaminaUsed++;
                break;
            case QuestBaseType.DailyHeartUsed:
                DailyHeartUsed++;
                break;
            case QuestBaseType.DailyTilesExplored:
                DailyTilesExplored++;
                break;
            // Weekly exploration increments, each raising its own field by one.
            case QuestBaseType.WeeklyScoutCount:
                WeeklyScoutCount++;
                break;
            case QuestBaseType.WeeklyExploreCount:
                WeeklyExploreCount++;
                break;
            case QuestBaseType.WeeklyStaminaUsed:
                WeeklyStaminaUsed++;
                break;
            case QuestBaseType.WeeklyHeartUsed:
                WeeklyHeartUsed++;
                break;
            case QuestBaseType.WeeklyTilesExplored:
                WeeklyTilesExplored++;
                break;
            // Season exploration increments, handled this late in the switch but matched by value
            // like the rest.
            case QuestBaseType.SeasonScoutCount:
                SeasonScoutCount++;
                break;
            case QuestBaseType.SeasonExploreCount:
                SeasonExploreCount++;
                break;
            case QuestBaseType.SeasonStaminaUsed:
                SeasonStaminaUsed++;
                break;
            case QuestBaseType.SeasonHeartUsed:
                SeasonHeartUsed++;
                break;
            case QuestBaseType.SeasonTilesExplored:
                SeasonTilesExplored++;
                break;
            // SeasonExplorePoints and ExplorePointGained are handled last. The getter has them
            // near the top of its switch.
            case QuestBaseType.SeasonExplorePoints:
                SeasonExplorePoints++;
                break;
            // This switch has no default. A parsed value that matches none of the cases, such as
            // an undefined numeric string, returns normally and changes nothing.
            // GetSequenceClaimByType returns 0 in that case instead.
            case QuestBaseType.ExplorePointGained:
                ExplorePointGained++;
                break;
        }
    }
}
