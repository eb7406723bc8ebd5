/*
 * Wraps one owned mana core: its base template, its grade, and the effects that apply at that
 * grade. From these it works out the effects active at a given charge, the gems gained at the
 * start of a board, which gem colours can charge it, and a tier parsed from the base name.
 * ConvertFromAccountItem fills manaCoreBase and grade from an account item and then refreshes the
 * effect list. GetManaCoreEffectBases fetches the list again whenever grade has changed since the
 * last refresh. GetTierInt works out the tier once per instance and then reuses it.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;

[Serializable]
public class ManaCoreObj
{
    /// <summary>
    /// A value of -1 means the tier has not been worked out yet. GetTierInt stores 0 when the name
    /// has no numeral suffix, so that result is cached as well.
    /// </summary>
    private int tier = -1;
    public int grade;
    public ManaCoreBaseObj manaCoreBase;
    public List<ManaCoreEffectBaseObj> manaCoreEffectBases;
    /// <summary>
    /// Holds the grade the effect list was last fetched for. It starts at int.MinValue so that the
    /// first read always fetches, and it is not serialized.
    /// </summary>
    [NonSerialized] private int cachedEffectGrade = int.MinValue;
    public AccountItemObj accountItemObj;

    public List<ManaCoreEffectBaseObj> GetManaCoreEffectBases()
    {
        // If grade is set directly, for example from 2 to 3, the next call fetches the effects for
        // grade 3 instead of returning the stale list.
        if (manaCoreEffectBases == null || cachedEffectGrade != grade)
        {
            RefreshManaCoreEffectBases();
        }

        return manaCoreEffectBases;
    }

    public void RefreshManaCoreEffectBases()
    {
        // A missing base gives an empty list rather than null, so callers can iterate the result
        // without a null check.
        manaCoreEffectBases = manaCoreBase != null
            ? manaCoreBase.RetrieveManaEffectByGrade(grade)
            : new List<ManaCoreEffectBaseObj>();
        cachedEffectGrade = grade;
    }

    /// <summary>
    /// For each effect type, keeps the effect with the highest threshold that is still at or below
    /// charge. Start-gain effects and None types are skipped. Example: Damage effects with
    /// thresholds 3 and 6 give the 3 one at charge 5 and the 6 one at charge 6.
    /// </summary>
    public List<ManaCoreEffectBaseObj> GetActiveEffects(int charge)
    {
        var highestByType = new Dictionary<ManaCoreEffectType, ManaCoreEffectBaseObj>();
        foreach (ManaCoreEffectBaseObj effectBase in GetManaCoreEffectBases())
        {
            if (effectBase == null || effectBase.IsStartGainEffect() || charge < effectBase.threshold)
            {
                continue;
            }

            ManaCoreEffectType effectType = effectBase.GetEffectType();
            if (effectType == ManaCoreEffectType.None)
            {
                continue;
            }

            // The comparison is strict, so when two effects of a type share a threshold the first
            // one in the list is kept.
            if (!highestByType.TryGetValue(effectType, out ManaCoreEffectBaseObj currentHighestEffect) ||
                effectBase.threshold > currentHighestEffect.threshold)
            {
                highestByType[effectType] = effectBase;
            }
        }

        var result = new List<ManaCoreEffectBaseObj>();
        // The result holds at most one effect each for Damage, Heal and Shield, in that order. Any
        // other type collected above is left out.
        ManaCoreEffectType[] effectPriority =
        {
            ManaCoreEffectType.Damage,
            ManaCoreEffectType.Heal,
            ManaCoreEffectType.Shield
        };

        foreach (ManaCoreEffectType effectType in effectPriority)
        {
            if (highestByType.TryGetValue(effectType, out ManaCoreEffectBaseObj highestEffect))
            {
                result.Add(highestEffect);
            }
        }

        return result;
    }

    /// <summary>
    /// Rebuilds the active list on every call, so only Damage, Heal or Shield can be found. Any
    /// other type, or a charge below every threshold, gives null.
    /// </summary>
    public ManaCoreEffectBaseObj GetActiveEffect(ManaCoreEffectType effectType, int charge)
    {
        foreach (ManaCoreEffectBaseObj activeEffect in GetActiveEffects(charge))
        {
            if (activeEffect != null && effectType.Equals(activeEffect.GetEffectType()))
            {
                return activeEffect;
            }
        }

        return null;
    }

    /// <summary>
    /// Sums start-gain effects into gem slots regardless of charge or threshold. Each effect's
    /// factor is rounded, and zero or negative amounts are skipped; for example, 1.6 adds 2 and 0.4
    /// adds nothing.
    /// </summary>
    public BoardModifier GetStartResourceGain()
    {
        BoardModifier modifier = new BoardModifier();

        foreach (ManaCoreEffectBaseObj effectBase in GetManaCoreEffectBases())
        {
            if (effectBase == null || !effectBase.IsStartGainEffect())
            {
                continue;
            }

            int amount = Mathf.Max(0, Mathf.RoundToInt(effectBase.factor));
            if (amount <= 0)
            {
                continue;
            }

            switch (effectBase.GetEffectType())
            {
                case ManaCoreEffectType.GainMoon:
                    // Slots 0, 1 and 2 hold Moon, Star and Sun, matching the slot order
                    // MetaTraitObj uses for the same gems.
                    modifier.gemModifiers[0] += amount;
                    break;
                case ManaCoreEffectType.GainStar:
                    modifier.gemModifiers[1] += amount;
                    break;
                case ManaCoreEffectType.GainSun:
                    modifier.gemModifiers[2] += amount;
                    break;
                case ManaCoreEffectType.GainRandom:
                    // The integer Random.Range excludes its upper bound, so each random-gain
                    // effect picks slot 0, 1 or 2 independently.
                    modifier.gemModifiers[UnityEngine.Random.Range(0, 3)] += amount;
                    break;
            }
        }

        return modifier;
    }

    /// <summary>
    /// Only Moon, Star and Sun gems can charge a core, and never when the base or its colour is
    /// missing.
    /// </summary>
    public bool CanChargeFromGem(AxieGemType gemType)
    {
        if (manaCoreBase == null || string.IsNullOrEmpty(manaCoreBase.manaColor))
        {
            return false;
        }

        if (gemType != AxieGemType.Moon && gemType != AxieGemType.Star && gemType != AxieGemType.Sun)
        {
            return false;
        }

        // "All", in any letter case, accepts all three colours. Otherwise the colour must equal
        // the gem's enum name ignoring case, so "sun" matches Sun.
        if (manaCoreBase.manaColor.Equals("All", StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        return manaCoreBase.manaColor.Equals(gemType.ToString(), StringComparison.OrdinalIgnoreCase);
    }

    public string GetTier()
    {
        string manaCoreName = manaCoreBase != null ? manaCoreBase.name : "";
        if (manaCoreName.EndsWith(" I"))
        {
            return "I";
        }

        if (manaCoreName.EndsWith(" II"))
        {
            return "II";
        }

        if (manaCoreName.EndsWith(" III"))
        {
            return "III";
        }

        if (manaCoreName.EndsWith(" IV"))
        {
            return "IV";
        }

        if (manaCoreName.EndsWith(" V"))
        {
            return "V";
        }

        if (manaCoreName.EndsWith(" VI"))
        {
            return "VI";
        }

        if (manaCoreName.EndsWith(" VII"))
        {
            return "VII";
        }

        if (manaCoreName.EndsWith(" VIII"))
        {
            return "VIII";
        }

        if (manaCoreName.EndsWith(" IX"))
        {
            return "IX";
        }

        if (manaCoreName.EndsWith(" X"))
        {
            return "X";
        }

        if (manaCoreName.EndsWith(" XI"))
        {
            return "XI";
        }

        if (manaCoreName.EndsWith(" XII"))
        {
            return "XII";
        }

        if (manaCoreName.EndsWith(" XIII"))
        {
            return "XIII";
        }

        if (manaCoreName.EndsWith(" XIV"))
        {
            return "XIV";
        }

        if (manaCoreName.EndsWith(" XV"))
        {
            return "XV";
        }

        return "";
    }

    /// <summary>
    /// Maps the numeral from GetTier to 1 through 15, or to 0 when there is none, and stores the
    /// result in tier.
    /// </summary>
    public int GetTierInt()
    {
        if (tier >= 0)
        {
            return tier;
        }

        string tierString = GetTier();
        if (tierString.Equals("I"))
        {
            tier = 1;
        }
        else if (tierString.Equals("II"))
        {
            tier = 2;
        }
        else if (tierString.Equals("III"))
        {
            tier = 3;
        }
        else if (tierString.Equals("IV"))
        {
            tier = 4;
        }
        else if (tierString.Equals("V"))
        {
            tier = 5;
        }
        else if (tierString.Equals("VI"))
        {
            tier = 6;
        }
        else if (tierString.Equals("VII"))
        {
            tier = 7;
        }
        else if (tierString.Equals("VIII"))
        {
            tier = 8;
        }
        else if (tierString.Equals("IX"))
        {
            tier = 9;
        }
        else if (tierString.Equals("X"))
        {
            tier = 10;
        }
        else if (tierString.Equals("XI"))
        {
            tier = 11;
        }
        else if (tierString.Equals("XII"))
        {
            tier = 12;
        }
        else if (tierString.Equals("XIII"))
        {
            tier = 13;
        }
        else if (tierString.Equals("XIV"))
        {
            tier = 14;
        }
        else if (tierString.Equals("XV"))
        {
            tier = 15;
        }
        else
        {
            tier = 0;
        }

        return tier;
    }

    /// <summary>
    /// Returns without changing anything when the item is null, the item base cannot be resolved,
    /// the database is missing, the type is not ManaCore, or no mana core base matches the name.
    /// </summary>
    public void ConvertFromAccountItem(AccountItemObj accountItemObj)
    {
        if (accountItemObj == null)
        {
            return;
        }

        ItemBaseObj itemBase = accountItemObj.ItemBase;
        if (itemBase == null || string.IsNullOrEmpty(itemBase.type) || string.IsNullOrEmpty(itemBase.name))
        {
            // The lookup by id runs only when the attached base is missing or lacks a type or
            // name. A failed lookup keeps the original base.
            ItemBaseObj resolvedItemBase = AxieDatabaseHelper.GetItemBaseById(accountItemObj.GetItemBaseId());
            if (resolvedItemBase != null)
            {
                itemBase = resolvedItemBase;
            }
        }

        if (itemBase == null || string.IsNullOrEmpty(itemBase.name) || AxieDatabaseHelper.instance == null || AxieDatabaseHelper.instance.database == null)
        {
            return;
        }

        // An empty type is allowed through, and the name lookup below then decides. A non-empty
        // type must equal ManaCore ignoring case.
        if (!string.IsNullOrEmpty(itemBase.type) &&
            !string.Equals(itemBase.type, ItemBaseType.ManaCore.ToString(), StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        ManaCoreBaseObj manaCoreBase = AxieDatabaseHelper.GetManaCoreBase(itemBase.name);
        if (manaCoreBase != null)
        {
            // Writes the resolved base back onto the account item, so later readers of that item
            // see it too.
            accountItemObj.ItemBase = itemBase;
            this.accountItemObj = accountItemObj;
            // Grade starts from 0 and stays there when there is no Grade metadata.
            grade = 0;
            if (accountItemObj.ItemMetadatas != null && accountItemObj.ItemMetadatas.items != null)
            {
                // Uses the first metadata entry named Grade, compared ignoring case.
                AccountItemMetadataObj gradeMetadata = accountItemObj.ItemMetadatas.items.Find(metadata =>
                    metadata != null &&
                    string.Equals(metadata.name, ItemMetadataName.Grade.ToString(), StringComparison.OrdinalIgnoreCase));
                if (gradeMetadata != null)
                {
                    // The rounded factor wins when it is positive. Otherwise a parseable value
                    // string is used; for example, factor 0 with value "3" gives grade 3.
                    grade = Mathf.RoundToInt(gradeMetadata.factor);
                    if (grade <= 0 && !string.IsNullOrEmpty(gradeMetadata.value))
                    {
                        int parsedGrade = 0;
                        if (int.TryParse(gradeMetadata.value, out parsedGrade))
                        {
                            grade = parsedGrade;
                        }
                    }
                }
            }
            this.manaCoreBase = manaCoreBase;
            // Refreshing after both manaCoreBase and grade are set keeps the effect list and
            // cachedEffectGrade consistent with the new values.
            RefreshManaCoreEffectBases();
        }
    }
}
