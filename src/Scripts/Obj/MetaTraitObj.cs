/*
 * Holds one trait taken from an account item metadata entry: the entry's value becomes the type,
 * its name the category, and its factor the magnitude. Each modifier method first parses type into
 * a MetaTraitType. It then turns factor into a StatModifier or BoardModifier. Whole-number stats
 * such as health, speed, skill and morale get factor rounded, while rate and power stats get
 * factor unchanged. A trait whose type a method does not handle yields an empty modifier from that
 * method.
 */
using System;

[Serializable]
public class MetaTraitObj
{
    public string type;
    public string category;
    public float factor;
    /// <summary>
    /// None marks the type as not yet parsed, so a stored type of "None" is parsed again on every
    /// call.
    /// </summary>
    public MetaTraitType metaTraitType = MetaTraitType.None;
    public AccountItemMetadataObj accountItemMetadataObj;

    public MetaTraitObj(AccountItemMetadataObj accountItemMetadataObj)
    {
        this.accountItemMetadataObj = accountItemMetadataObj;

        type = accountItemMetadataObj.value;
        category = accountItemMetadataObj.name;
        factor = accountItemMetadataObj.factor;
    }

    public MetaTraitType GetMetaTraitType()
    {
        if (metaTraitType.Equals(MetaTraitType.None))
        {
            // Enum.Parse here is case-sensitive and throws on a null or unknown type string, so
            // every modifier method throws for such a trait.
            metaTraitType = (MetaTraitType) Enum.Parse(typeof(MetaTraitType), type);
        }

        return metaTraitType;
    }

    public StatModifier GetPassiveEnemyDebuffModifiers()
    {
        StatModifier statModifier = new StatModifier();

        GetMetaTraitType();
        // Decrease traits subtract the rounded factor; for example, DecHealth with factor 2.6
        // gives healthModifier -3.
        if (metaTraitType == MetaTraitType.DecHealth)
        {
            statModifier.healthModifier -= UnityEngine.Mathf.RoundToInt(factor);
        }
        else if (metaTraitType == MetaTraitType.DecSpeed)
        {
            statModifier.speedModifier -= UnityEngine.Mathf.RoundToInt(factor);
        }
        else if (metaTraitType == MetaTraitType.DecSkill)
        {
            statModifier.skillModifier -= UnityEngine.Mathf.RoundToInt(factor);
        }
        else if (metaTraitType == MetaTraitType.DecMorale)
        {
            statModifier.moraleModifier -= UnityEngine.Mathf.RoundToInt(factor);
        }

        return statModifier;
    }

    public StatModifier GetPassiveBuffModifiers()
    {
        StatModifier statModifier = new StatModifier();

        GetMetaTraitType();
        // Health, speed, skill and morale add the rounded factor. The later branches add factor as
        // a float.
        if (metaTraitType == MetaTraitType.IncHealth)
        {
            statModifier.healthModifier += UnityEngine.Mathf.RoundToInt(factor);
        }
        else if (metaTraitType == MetaTraitType.IncSpeed)
        {
            statModifier.speedModifier += UnityEngine.Mathf.RoundToInt(factor);
        }
        else if (metaTraitType == MetaTraitType.IncSkill)
        {
            statModifier.skillModifier += UnityEngine.Mathf.RoundToInt(factor);
        }
        else if (metaTraitType == MetaTraitType.IncMorale)
        {
            statModifier.moraleModifier += UnityEngine.Mathf.RoundToInt(factor);
        }
        else if (metaTraitType == MetaTraitType.IncMaxHealth)
        {
            statModifier.maxHealthModifier += factor;
        }
        else if (metaTraitType == MetaTraitType.IncDamage)
        {
            statModifier.damagePowerModifier += factor;
        }
        else if (metaTraitType == MetaTraitType.IncHealPower)
        {
            statModifier.healingPowerModifier += factor;
        }
        else if (metaTraitType == MetaTraitType.IncShieldPower)
        {
            statModifier.shieldingPowerModifier += factor;
        }
        else if (metaTraitType == MetaTraitType.IncSkillAffinity)
        {
            statModifier.skillAffinityModifier += factor;
        }
        else if (metaTraitType == MetaTraitType.IncDodgeRate)
        {
            statModifier.dodgeFactorModifier += factor;
        }
        else if (metaTraitType == MetaTraitType.IncAccuracyRate)
        {
            statModifier.accuracyFactorModifier += factor;
        }
        else if (metaTraitType == MetaTraitType.IncCriticalRate)
        {
            statModifier.criticalFactorModifier += factor;
        }
        else if (metaTraitType == MetaTraitType.IncDefenseRate)
        {
            statModifier.defenseFactorModifier += factor;
        }

        return statModifier;
    }

    public StatModifier GetPassiveSelfSwapModifiers()
    {
        StatModifier statModifier = new StatModifier();

        GetMetaTraitType();
        // A swap works in two independent steps: this chain subtracts from the source stat and the
        // next chain adds the same rounded amount to the target. Example: SwapHealthToSpeed with
        // factor 4 gives health -4 and speed +4.
        if (metaTraitType == MetaTraitType.SwapHealthToSpeed || metaTraitType == MetaTraitType.SwapHealthToSkill ||
            metaTraitType == MetaTraitType.SwapHealthToMorale)
        {
            statModifier.healthModifier -= UnityEngine.Mathf.RoundToInt(factor);
        }
        else if (metaTraitType == MetaTraitType.SwapSpeedToHealth || metaTraitType == MetaTraitType.SwapSpeedToSkill ||
                 metaTraitType == MetaTraitType.SwapSpeedToMorale)
        {
            statModifier.speedModifier -= UnityEngine.Mathf.RoundToInt(factor);
        }
        else if (metaTraitType == MetaTraitType.SwapSkillToHealth || metaTraitType == MetaTraitType.SwapSkillToSpeed ||
                 metaTraitType == MetaTraitType.SwapSkillToMorale)
        {
            statModifier.skillModifier -= UnityEngine.Mathf.RoundToInt(factor);
        }
        else if (metaTraitType == MetaTraitType.SwapMoraleToHealth || metaTraitType == MetaTraitType.SwapMoraleToSpeed ||
                 metaTraitType == MetaTraitType.SwapMoraleToSkill)
        {
            statModifier.moraleModifier -= UnityEngine.Mathf.RoundToInt(factor);
        }

        if (metaTraitType == MetaTraitType.SwapSkillToHealth || metaTraitType == MetaTraitType.SwapSpeedToHealth ||
            metaTraitType == MetaTraitType.SwapMoraleToHealth)
        {
            statModifier.healthModifier += UnityEngine.Mathf.RoundToInt(factor);
        }
        else if (metaTraitType == MetaTraitType.SwapHealthToSpeed || metaTraitType == MetaTraitType.SwapSkillToSpeed ||
                 metaTraitType == MetaTraitType.SwapMoraleToSpeed)
        {
            statModifier.speedModifier += UnityEngine.Mathf.RoundToInt(factor);
        }
        else if (metaTraitType == MetaTraitType.SwapHealthToSkill || metaTraitType == MetaTraitType.SwapSpeedToSkill ||
                 metaTraitType == MetaTraitType.SwapMoraleToSkill)
        {
            statModifier.skillModifier += UnityEngine.Mathf.RoundToInt(factor);
        }
        else if (metaTraitType == MetaTraitType.SwapHealthToMorale || metaTraitType == MetaTraitType.SwapSpeedToMorale ||
                 metaTraitType == MetaTraitType.SwapSkillToMorale)
        {
            statModifier.moraleModifier += UnityEngine.Mathf.RoundToInt(factor);
        }

        return statModifier;
    }

    public BoardModifier GetPassiveBoardModifiers()
    {
        BoardModifier boardModifier = new BoardModifier();

        GetMetaTraitType();
        // Slots 0 to 2 are Moon, Star and Sun, as in ManaCoreObj, and slot 3 receives IncPower.
        if (metaTraitType == MetaTraitType.IncMoon)
        {
            boardModifier.gemModifiers[0] += UnityEngine.Mathf.RoundToInt(factor);
        }
        else if (metaTraitType == MetaTraitType.IncStar)
        {
            boardModifier.gemModifiers[1] += UnityEngine.Mathf.RoundToInt(factor);
        }
        else if (metaTraitType == MetaTraitType.IncSun)
        {
            boardModifier.gemModifiers[2] += UnityEngine.Mathf.RoundToInt(factor);
        }
        else if (metaTraitType == MetaTraitType.IncPower)
        {
            boardModifier.gemModifiers[3] += UnityEngine.Mathf.RoundToInt(factor);
        }

        return boardModifier;
    }
}
