/*
 * Describes one mana core effect and turns its loosely given type text into a ManaCoreEffectType.
 * GetEffectType resolves the type through GetRawEffectType, and IsStartGainEffect,
 * ConvertToStateData and the sort in ManaCoreBaseObj all rely on that same parsing.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class ManaCoreEffectBaseObj
{
    public string id;
    public int grade;
    public string effectType;
    public string manaCoreEffectType;
    public string effectTypeName;
    public int threshold;
    public float factor;
    public string manaCoreName;
    public string manacorebaseID;

    /// <summary>
    /// Parses case-insensitively after trimming and returns None when no text is present or the
    /// text names no member. For example, " gainmoon " becomes GainMoon.
    /// </summary>
    public ManaCoreEffectType GetEffectType()
    {
        string rawEffectType = this.GetRawEffectType();
        ManaCoreEffectType parsedEffectType;
        if (!String.IsNullOrEmpty(rawEffectType) &&
            Enum.TryParse<ManaCoreEffectType>(rawEffectType, true, out parsedEffectType))
        {
            return parsedEffectType;
        }

        return ManaCoreEffectType.None;
    }

    /// <summary>
    /// True only for a gain effect whose threshold is exactly 0.
    /// </summary>
    public bool IsStartGainEffect()
    {
        return this.threshold == 0 && IsGainEffect(this.GetEffectType());
    }

    public static bool IsGainEffect(ManaCoreEffectType effectType)
    {
        return effectType == ManaCoreEffectType.GainMoon ||
               effectType == ManaCoreEffectType.GainStar ||
               effectType == ManaCoreEffectType.GainSun ||
               effectType == ManaCoreEffectType.GainRandom;
    }

    /// <summary>
    /// Returns an empty string for any type that IsGainEffect rejects.
    /// </summary>
    public static string GetGainResourceLabel(ManaCoreEffectType effectType)
    {
        if (effectType == ManaCoreEffectType.GainMoon)
        {
            return "Moon";
        }

        if (effectType == ManaCoreEffectType.GainStar)
        {
            return "Star";
        }

        if (effectType == ManaCoreEffectType.GainSun)
        {
            return "Sun";
        }

        if (effectType == ManaCoreEffectType.GainRandom)
        {
            return "Random";
        }

        return "";
    }

    /// <summary>
    /// Checks effectType, then effectTypeName, then manaCoreEffectType, and uses the first one that
    /// is not empty. A whitespace-only effectType still wins and trims to an empty string, which
    /// makes GetEffectType return None without trying the other two fields.
    /// </summary>
    private string GetRawEffectType()
    {
        if (!String.IsNullOrEmpty(this.effectType))
        {
            return this.effectType.Trim();
        }

        if (!String.IsNullOrEmpty(this.effectTypeName))
        {
            return this.effectTypeName.Trim();
        }

        if (!String.IsNullOrEmpty(this.manaCoreEffectType))
        {
            return this.manaCoreEffectType.Trim();
        }

        return null;
    }

    /// <summary>
    /// Writes the normalized enum name rather than the raw text, so " gainmoon " is stored as
    /// GainMoon. The charge comes from the caller and is not kept on this object.
    /// </summary>
    public ManaCoreStateHeader ConvertToStateData(int charge)
    {
        return new ManaCoreStateHeader
        {
            id = this.id,
            grade = this.grade,
            manaCoreName = this.manaCoreName,
            manaCoreEffectType = this.GetEffectType().ToString(),
            threshold = this.threshold,
            factor = this.factor,
            charge = charge
        };
    }
}
