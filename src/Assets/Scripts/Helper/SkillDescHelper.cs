/*
 * Turns effect types and their float factors into display text by looking up a format string for
 * each enum value and passing the factor to string.Format. It also maps part ids to and from their
 * evolution stage suffix. The lookups use the dictionary indexer, so an enum value with no entry
 * throws KeyNotFoundException; for primal enchants only the five break types have entries. A
 * {0:0%} placeholder multiplies the factor by 100 and rounds, while {0:0} rounds to a whole
 * number. A part id is split at its last dash, which marks a stage only when it is followed by
 * digits that make a number of 2 or more.
 */
using System.Collections.Generic;

/// <summary>
/// Builds the texts shown for part skills (active, passive and trigger effects),
/// primal enchants, and resolves the part id of each evolution stage of a part.
/// </summary>
public static class SkillDescHelper
{
    // Damage, Shield, Heal, BreakShield and StealHealth factors multiply the axie's power;
    // the gem effects use the factor as a gem count.
    private static Dictionary<ActiveSkillEffectType, string> activeSkillDescFormat = new Dictionary<ActiveSkillEffectType, string>
    {
        { ActiveSkillEffectType.None, "None" },
        { ActiveSkillEffectType.Damage, "Deal {0:0%} Damage" },
        { ActiveSkillEffectType.Shield, "Gain {0:0%} Shield" },
        { ActiveSkillEffectType.Heal, "Heal {0:0%}" },
        { ActiveSkillEffectType.BreakShield, "Break {0:0%} enemy Shield" },
        { ActiveSkillEffectType.StealHealth, "Steal {0:0%} Health" },
        { ActiveSkillEffectType.GainMoon, "Gain {0:0} Moon" },
        { ActiveSkillEffectType.GainStar, "Gain {0:0} Star" },
        { ActiveSkillEffectType.GainSun, "Gain {0:0} Sun" },
        { ActiveSkillEffectType.GainRandom, "Gain {0:0} Random" },
        { ActiveSkillEffectType.StealMoon, "Steal {0:0} Moon" },
        { ActiveSkillEffectType.StealStar, "Steal {0:0} Star" },
        { ActiveSkillEffectType.StealSun, "Steal {0:0} Sun" },
        { ActiveSkillEffectType.StealRandom, "Steal {0:0} Random" },
        { ActiveSkillEffectType.DestroyMoon, "Destroy {0:0} enemy Moon" },
        { ActiveSkillEffectType.DestroyStar, "Destroy {0:0} enemy Star" },
        { ActiveSkillEffectType.DestroySun, "Destroy {0:0} enemy Sun" },
        { ActiveSkillEffectType.DestroyRandom, "Destroy {0:0} enemy Random" },
        { ActiveSkillEffectType.ConvertMoonToStar, "Convert {0:0} Moon to Star" },
        { ActiveSkillEffectType.ConvertMoonToSun, "Convert {0:0} Moon to Sun" },
        { ActiveSkillEffectType.ConvertStarToMoon, "Convert {0:0} Star to Moon" },
        { ActiveSkillEffectType.ConvertStarToSun, "Convert {0:0} Star to Sun" },
        { ActiveSkillEffectType.ConvertSunToMoon, "Convert {0:0} Sun to Moon" },
        { ActiveSkillEffectType.ConvertSunToStar, "Convert {0:0} Sun to Star" },
        { ActiveSkillEffectType.BreakMoon, "Break {0:0} Moon gems" },
        { ActiveSkillEffectType.BreakStar, "Break {0:0} Star gems" },
        { ActiveSkillEffectType.BreakSun, "Break {0:0} Sun gems" },
        { ActiveSkillEffectType.BreakPower, "Break {0:0} Power gems" },
        { ActiveSkillEffectType.BreakRandom, "Break {0:0} random gems" },
    };

    // Stat and gem spawn factors are flat amounts; power and rate factors are fractions.
    private static Dictionary<PassiveSkillEffectType, string> passiveSkillDescFormat = new Dictionary<PassiveSkillEffectType, string>
    {
        { PassiveSkillEffectType.None, "None" },
        { PassiveSkillEffectType.IncHealth, "Increase {0:0} Health" },
        { PassiveSkillEffectType.IncSpeed, "Increase {0:0} Speed" },
        { PassiveSkillEffectType.IncSkill, "Increase {0:0} Skill" },
        { PassiveSkillEffectType.IncMorale, "Increase {0:0} Morale" },
        { PassiveSkillEffectType.DecHealth, "Decrease enemy Health by {0:0}" },
        { PassiveSkillEffectType.DecSpeed, "Decrease enemy Speed by {0:0}" },
        { PassiveSkillEffectType.DecSkill, "Decrease enemy Skill by {0:0}" },
        { PassiveSkillEffectType.DecMorale, "Decrease enemy Morale by {0:0}" },
        { PassiveSkillEffectType.SwapHealthToSpeed, "Swap {0:0} Health to Speed" },
        { PassiveSkillEffectType.SwapHealthToSkill, "Swap {0:0} Health to Skill" },
        { PassiveSkillEffectType.SwapHealthToMorale, "Swap {0:0} Health to Morale" },
        { PassiveSkillEffectType.SwapSpeedToHealth, "Swap {0:0} Speed to Health" },
        { PassiveSkillEffectType.SwapSpeedToSkill, "Swap {0:0} Speed to Skill" },
        { PassiveSkillEffectType.SwapSpeedToMorale, "Swap {0:0} Speed to Morale" },
        { PassiveSkillEffectType.SwapSkillToHealth, "Swap {0:0} Skill to Health" },
        { PassiveSkillEffectType.SwapSkillToSpeed, "Swap {0:0} Skill to Speed" },
        { PassiveSkillEffectType.SwapSkillToMorale, "Swap {0:0} Skill to Morale" },
        { PassiveSkillEffectType.SwapMoraleToHealth, "Swap {0:0} Morale to Health" },
        { PassiveSkillEffectType.SwapMoraleToSpeed, "Swap {0:0} Morale to Speed" },
        { PassiveSkillEffectType.SwapMoraleToSkill, "Swap {0:0} Morale to Skill" },
        { PassiveSkillEffectType.IncMaxHealth, "Increase {0:0%} Max Health" },
        { PassiveSkillEffectType.IncDamage, "Increase {0:0%} Damage Power" },
        { PassiveSkillEffectType.IncHealPower, "Increase {0:0%} Healing Power" },
        { PassiveSkillEffectType.IncShieldPower, "Increase {0:0%} Shielding Power" },
        { PassiveSkillEffectType.IncSkillAffinity, "Increase {0:0%} Skill Affinity" },
        { PassiveSkillEffectType.IncDodgeRate, "Increase {0:0%} Dodge Rate" },
        { PassiveSkillEffectType.IncAccuracyRate, "Increase {0:0%} Accuracy Rate" },
        { PassiveSkillEffectType.IncCriticalRate, "Increase {0:0%} Critical Rate" },
        { PassiveSkillEffectType.IncDefenseRate, "Increase {0:0%} Defense Rate" },
        { PassiveSkillEffectType.IncSun, "Increase {0:0}% Sun Spawn Rate" },
        { PassiveSkillEffectType.IncMoon, "Increase {0:0}% Moon Spawn Rate" },
        { PassiveSkillEffectType.IncStar, "Increase {0:0}% Star Spawn Rate" },
        { PassiveSkillEffectType.IncPower, "Increase {0:0}% Power Spawn Rate" },
    };

    /// <summary>
    /// Fixed labels with no placeholder, so trigger lookups take no factor.
    /// </summary>
    private static Dictionary<TriggerEventType, string> triggerSkillDesc = new Dictionary<TriggerEventType, string>
    {
        { TriggerEventType.None, "None" },
        { TriggerEventType.EndTurn, "On End Turn:" },
        { TriggerEventType.BreakSun, "On Break Sun:" },
        { TriggerEventType.BreakMoon, "On Break Moon:" },
        { TriggerEventType.BreakStar, "On Break Star:" },
        { TriggerEventType.BreakPower, "On Break Power:" },
        { TriggerEventType.Attack, "On Attack:" },
        { TriggerEventType.EnemyHeal, "On Enemy Heal:" },
        { TriggerEventType.EnemyShield, "On Enemy Shield:" },
        { TriggerEventType.ReceiveDamage, "On Receive Damage:" },
        { TriggerEventType.ReceiveHeal, "On Receive Heal:" },
        { TriggerEventType.ReceiveShield, "On Receive Shield:" },
        { TriggerEventType.ReceiveShieldBreak, "On Shield Broken:" },
        { TriggerEventType.BreakShield, "On Break Shield:" },
        { TriggerEventType.Dodge, "On Dodge:" },
        { TriggerEventType.DealCritical, "On Critical Hit:" },
        { TriggerEventType.ReceiveLifeSteal, "On Receive Lifesteal:" },
        { TriggerEventType.LifeSteal, "On Lifesteal:" },
    };

    /// <summary>
    /// Short names for the five break enchants; any other type throws on lookup.
    /// </summary>
    private static Dictionary<PrimalEnchantType, string> enchantTypeName = new Dictionary<PrimalEnchantType, string>
    {
        { PrimalEnchantType.BreakMoon, "Break Moon" },
        { PrimalEnchantType.BreakStar, "Break Star" },
        { PrimalEnchantType.BreakSun, "Break Sun" },
        { PrimalEnchantType.BreakPower, "Break Power" },
        { PrimalEnchantType.BreakRandom, "Break Random" },
    };

    // The enchant factor is the number of gems broken (BoardState.ApplyPrimalEnchant).
    private static Dictionary<PrimalEnchantType, string> enchantTypeTriggerFormat = new Dictionary<PrimalEnchantType, string>
    {
        { PrimalEnchantType.BreakMoon, "Break {0:0} Moon" },
        { PrimalEnchantType.BreakStar, "Break {0:0} Star" },
        { PrimalEnchantType.BreakSun, "Break {0:0} Sun" },
        { PrimalEnchantType.BreakPower, "Break {0:0} Power" },
        { PrimalEnchantType.BreakRandom, "Break {0:0} Random" },
    };

    /// <summary>
    /// Sentence-length versions of the same break counts.
    /// </summary>
    private static Dictionary<PrimalEnchantType, string> enchantTypeDescFormat = new Dictionary<PrimalEnchantType, string>
    {
        { PrimalEnchantType.BreakMoon, "After each swap that matches gems, break {0:0} more Moon gems on the board" },
        { PrimalEnchantType.BreakStar, "After each swap that matches gems, break {0:0} more Star gems on the board" },
        { PrimalEnchantType.BreakSun, "After each swap that matches gems, break {0:0} more Sun gems on the board" },
        { PrimalEnchantType.BreakPower, "After each swap that matches gems, break {0:0} more Power gems on the board" },
        { PrimalEnchantType.BreakRandom, "After each swap that matches gems, break {0:0} more random gems on the board" },
    };

    /// <summary>
    /// Example: Damage with factor 0.25 gives "Deal 25% Damage", and GainMoon with 2 gives "Gain 2
    /// Moon".
    /// </summary>
    public static string GetActiveSkillDesc(ActiveSkillEffectType activeSkillEffectType, float factor)
    {
        return string.Format(activeSkillDescFormat[activeSkillEffectType], factor);
    }

    /// <summary>
    /// Example: IncHealth 15 gives "Increase 15 Health" and IncDamage 0.1 gives "Increase 10%
    /// Damage Power"; IncSun 5 gives "Increase 5% Sun Spawn Rate", where the percent sign is
    /// literal text and the factor is not scaled.
    /// </summary>
    public static string GetPassiveSkillDesc(PassiveSkillEffectType passiveSkillEffectType, float factor)
    {
        return string.Format(passiveSkillDescFormat[passiveSkillEffectType], factor);
    }

    /// <summary>
    /// Returns the label without formatting.
    /// </summary>
    public static string GetTriggerSkillDesc(TriggerEventType triggerEventType)
    {
        return triggerSkillDesc[triggerEventType];
    }

    public static string GetEnchantTypeName(PrimalEnchantType primalEnchantType)
    {
        return enchantTypeName[primalEnchantType];
    }

    /// <summary>
    /// Example: BreakMoon with 3 gives "Break 3 Moon".
    /// </summary>
    public static string GetEnchantTypeTrigger(PrimalEnchantType primalEnchantType, float factor)
    {
        return string.Format(enchantTypeTriggerFormat[primalEnchantType], factor);
    }

    /// <summary>
    /// Example: BreakStar with 2 gives "After each swap that matches gems, break 2 more Star gems
    /// on the board".
    /// </summary>
    public static string GetEnchantTypeDesc(PrimalEnchantType primalEnchantType, float factor)
    {
        return string.Format(enchantTypeDescFormat[primalEnchantType], factor);
    }

    /// <summary>
    /// Returns the part id of the given evolution stage: the base id for stage 1,
    /// "baseId-N" for stage N (the "-2"/"-3" keys of the part base map).
    /// Any stage suffix already on partId is replaced.
    /// </summary>
    public static string GetPartId(string partId, int evoLevel)
    {
        // Any existing suffix is removed first, so stage 3 of "abc-2" is "abc-3", not "abc-2-3".
        string basePartId = GetBasePartId(partId);
        // Stage 1, 0 or a negative stage gives the bare base id; a null partId is returned as
        // null.
        if (basePartId == null || evoLevel <= 1)
        {
            return basePartId;
        }

        // Example: "abc-def" with evoLevel 2 gives "abc-def-2".
        return basePartId + "-" + evoLevel;
    }

    /// <summary>
    /// Returns the evolution stage encoded in a part id ("baseId-N" is stage N), 1 for a base id.
    /// </summary>
    public static int GetEvoLevel(string partId)
    {
        // Example: "abc-3" gives 3, while "abc", "abc-1" and "abc-x" give 1.
        int evoLevel;
        if (TryGetEvoSuffix(partId, out evoLevel))
        {
            return evoLevel;
        }

        return 1;
    }

    private static string GetBasePartId(string partId)
    {
        int evoLevel;
        if (TryGetEvoSuffix(partId, out evoLevel))
        {
            // Cuts at the last dash, the same one TryGetEvoSuffix checked: "abc-def-2" gives
            // "abc-def".
            return partId.Substring(0, partId.LastIndexOf('-'));
        }

        return partId;
    }

    // A stage suffix is a trailing "-N" with N >= 2; base ids may hold dashes themselves ("ears-lion-ear").
    private static bool TryGetEvoSuffix(string partId, out int evoLevel)
    {
        // Starts at 1, so every false return leaves the base stage.
        evoLevel = 1;
        if (string.IsNullOrEmpty(partId))
        {
            return false;
        }

        int dashIndex = partId.LastIndexOf('-');
        // A dash at index 0 or at the very end never marks a suffix, so "-2" and "abc-" are
        // treated as base ids.
        if (dashIndex <= 0 || dashIndex == partId.Length - 1)
        {
            return false;
        }

        string suffix = partId.Substring(dashIndex + 1);
        // The digit check rejects suffixes such as "+2" or " 2" that int.TryParse alone would
        // accept.
        for (int i = 0; i < suffix.Length; i++)
        {
            if (suffix[i] < '0' || suffix[i] > '9')
            {
                return false;
            }
        }

        int parsedEvoLevel;
        // TryParse still fails on digit runs too large for an int, and 0 or 1 is not a stage, so
        // "abc-0" stays a base id while "abc-02" is stage 2.
        if (!int.TryParse(suffix, out parsedEvoLevel) || parsedEvoLevel < 2)
        {
            return false;
        }

        evoLevel = parsedEvoLevel;
        return true;
    }
}
