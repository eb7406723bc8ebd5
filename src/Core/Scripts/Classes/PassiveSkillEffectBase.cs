/*
 * Turns one passive skill effect, made of an effect type and a numeric factor, into stat or board
 * modifiers, and builds such effects from serialized records. Each of the four getters tests the
 * type against its own set of enum values and returns a fresh modifier. A type outside that set
 * yields a modifier left at its defaults, so a caller can query all four getters and merge the
 * results. PassiveSkillEffectBaseObj carries the type as text, and ConvertToBase parses it into a
 * new instance.
 */
using System;
using UnityEngine;

public class PassiveSkillEffectBase : ScriptableObject
{
    public string id;
    public PassiveSkillEffectType passiveEffectType;
    /// <summary>
    /// Amount the effect applies. The integer stats and gem counts receive it through
    /// Mathf.RoundToInt, while the float multipliers and rates receive it unrounded.
    /// </summary>
    public float factor; 

    /// <summary>
    /// Self buffs add the factor to the single stat named by an Inc type. Mathf.RoundToInt rounds
    /// halves to the even integer, so a factor of 2.5 on IncHealth gives healthModifier 2, while
    /// 2.5 on IncDamage gives damagePowerModifier 2.5.
    /// </summary>
    public StatModifier GetPassiveBuffModifiers()
    {
        StatModifier statModifier = new StatModifier();
        if (passiveEffectType == PassiveSkillEffectType.IncHealth)
            statModifier.healthModifier += Mathf.RoundToInt(factor);
        else if (passiveEffectType == PassiveSkillEffectType.IncSpeed)
            statModifier.speedModifier += Mathf.RoundToInt(factor);
        else if (passiveEffectType == PassiveSkillEffectType.IncSkill)
            statModifier.skillModifier += Mathf.RoundToInt(factor);
        else if (passiveEffectType == PassiveSkillEffectType.IncMorale)
            statModifier.moraleModifier += Mathf.RoundToInt(factor);
        else if (passiveEffectType == PassiveSkillEffectType.IncMaxHealth)
            statModifier.maxHealthModifier += factor;
        else if (passiveEffectType == PassiveSkillEffectType.IncDamage)
            statModifier.damagePowerModifier += factor;
        else if (passiveEffectType == PassiveSkillEffectType.IncHealPower)
            statModifier.healingPowerModifier += factor;
        else if (passiveEffectType == PassiveSkillEffectType.IncShieldPower)
            statModifier.shieldingPowerModifier += factor;
        else if (passiveEffectType == PassiveSkillEffectType.IncSkillAffinity)
            statModifier.skillAffinityModifier += factor;
        else if (passiveEffectType == PassiveSkillEffectType.IncDodgeRate)
            statModifier.dodgeFactorModifier += factor;
        else if (passiveEffectType == PassiveSkillEffectType.IncAccuracyRate)
            statModifier.accuracyFactorModifier += factor;
        else if (passiveEffectType == PassiveSkillEffectType.IncCriticalRate)
            statModifier.criticalFactorModifier += factor;
        else if (passiveEffectType == PassiveSkillEffectType.IncDefenseRate)
            statModifier.defenseFactorModifier += factor;

        return statModifier;
    }

    /// <summary>
    /// Moves points between two of the four integer stats. The first chain subtracts the rounded
    /// factor from the source stat, and the second adds the same amount to the target. For
    /// SwapHealthToSpeed with factor 3.4 the result is healthModifier -3 and speedModifier +3, so
    /// the sum over the four stats is unchanged.
    /// </summary>
    public StatModifier GetPassiveSelfSwapModifiers()
    {
        StatModifier statModifier = new StatModifier();
        if (passiveEffectType == PassiveSkillEffectType.SwapHealthToSpeed ||
            passiveEffectType == PassiveSkillEffectType.SwapHealthToSkill ||
            passiveEffectType == PassiveSkillEffectType.SwapHealthToMorale)
            statModifier.healthModifier -= Mathf.RoundToInt(factor);
        else if (passiveEffectType == PassiveSkillEffectType.SwapSpeedToHealth ||
            passiveEffectType == PassiveSkillEffectType.SwapSpeedToSkill ||
            passiveEffectType == PassiveSkillEffectType.SwapSpeedToMorale)
            statModifier.speedModifier -= Mathf.RoundToInt(factor);
        else if (passiveEffectType == PassiveSkillEffectType.SwapSkillToHealth ||
            passiveEffectType == PassiveSkillEffectType.SwapSkillToSpeed ||
            passiveEffectType == PassiveSkillEffectType.SwapSkillToMorale)
            statModifier.skillModifier -= Mathf.RoundToInt(factor);
        else if (passiveEffectType == PassiveSkillEffectType.SwapMoraleToHealth ||
            passiveEffectType == PassiveSkillEffectType.SwapMoraleToSpeed ||
            passiveEffectType == PassiveSkillEffectType.SwapMoraleToSkill)
            statModifier.moraleModifier -= Mathf.RoundToInt(factor);

        // Runs separately from the chain above. A swap type matches exactly one branch in each
        // chain, and a non-swap type matches neither.
        if (passiveEffectType == PassiveSkillEffectType.SwapSkillToHealth ||
            passiveEffectType == PassiveSkillEffectType.SwapSpeedToHealth ||
            passiveEffectType == PassiveSkillEffectType.SwapMoraleToHealth)
            statModifier.healthModifier += Mathf.RoundToInt(factor);
        else if (passiveEffectType == PassiveSkillEffectType.SwapHealthToSpeed ||
            passiveEffectType == PassiveSkillEffectType.SwapSkillToSpeed ||
            passiveEffectType == PassiveSkillEffectType.SwapMoraleToSpeed)
            statModifier.speedModifier += Mathf.RoundToInt(factor);
        else if (passiveEffectType == PassiveSkillEffectType.SwapHealthToSkill ||
            passiveEffectType == PassiveSkillEffectType.SwapSpeedToSkill ||
            passiveEffectType == PassiveSkillEffectType.SwapMoraleToSkill)
            statModifier.skillModifier += Mathf.RoundToInt(factor);
        else if (passiveEffectType == PassiveSkillEffectType.SwapHealthToMorale ||
            passiveEffectType == PassiveSkillEffectType.SwapSpeedToMorale ||
            passiveEffectType == PassiveSkillEffectType.SwapSkillToMorale)
            statModifier.moraleModifier += Mathf.RoundToInt(factor);

        return statModifier;
    }

    /// <summary>
    /// Debuffs return negative values: DecSpeed with factor 4 gives speedModifier -4. Which unit
    /// receives them is decided by the caller.
    /// </summary>
    public StatModifier GetPassiveEnemyDebuffModifiers()
    {
        StatModifier statModifier = new StatModifier();
        if (passiveEffectType == PassiveSkillEffectType.DecHealth)
            statModifier.healthModifier -= Mathf.RoundToInt(factor);
        else if (passiveEffectType == PassiveSkillEffectType.DecSpeed)
            statModifier.speedModifier -= Mathf.RoundToInt(factor);
        else if (passiveEffectType == PassiveSkillEffectType.DecSkill)
            statModifier.skillModifier -= Mathf.RoundToInt(factor);
        else if (passiveEffectType == PassiveSkillEffectType.DecMorale)
            statModifier.moraleModifier -= Mathf.RoundToInt(factor);

        return statModifier;
    }

    /// <summary>
    /// Each gem effect maps to a fixed slot of gemModifiers: Moon 0, Star 1, Sun 2, Power 3.
    /// </summary>
    public BoardModifier GetPassiveBoardModifiers()
    {
        BoardModifier boardModifier = new BoardModifier();

        if (passiveEffectType == PassiveSkillEffectType.IncMoon)
            boardModifier.gemModifiers[0] += Mathf.RoundToInt(factor);
        else if (passiveEffectType == PassiveSkillEffectType.IncStar)
            boardModifier.gemModifiers[1] += Mathf.RoundToInt(factor);
        else if (passiveEffectType == PassiveSkillEffectType.IncSun)
            boardModifier.gemModifiers[2] += Mathf.RoundToInt(factor);
        else if (passiveEffectType == PassiveSkillEffectType.IncPower)
            boardModifier.gemModifiers[3] += Mathf.RoundToInt(factor);

        return boardModifier;
    }
}

/// <summary>
/// Serialized form of a passive effect, with the effect type held as the enum member's name in
/// text.
/// </summary>
[Serializable]
public class PassiveSkillEffectBaseObj
{
    public string id;
    public string skillbaseID;
    public string passiveEffectType;
    public float factor;

    /// <summary>
    /// Creates a new PassiveSkillEffectBase and copies the parsed type and the factor into it.
    /// </summary>
    public PassiveSkillEffectBase ConvertToBase()
    {
        PassiveSkillEffectBase passiveSkillEffectBase = PassiveSkillEffectBase.CreateInstance<PassiveSkillEffectBase>();

        // A null type string leaves the effect as None, so every getter returns default modifiers.
        // Any other string goes through Enum.Parse, which is case-sensitive and throws
        // ArgumentException for an empty string or a name that isn't a member.
        passiveSkillEffectBase.passiveEffectType = PassiveSkillEffectType.None;
        if (passiveEffectType != null)
            passiveSkillEffectBase.passiveEffectType = (PassiveSkillEffectType) Enum.Parse(typeof(PassiveSkillEffectType), passiveEffectType);

        passiveSkillEffectBase.factor = factor; 

        return passiveSkillEffectBase;
    }
}

/// <summary>
/// Holds a batch of effect records under a single items field.
/// </summary>
[Serializable]
public class PassiveSkillEffectBaseObjList
{
    public PassiveSkillEffectBaseObj[] items;
}
