/// <summary>
/// Builds the texts shown for a mana core effect tier: the mana charge it needs
/// (threshold, 0 = applied at battle start) and what it gives (factor).
/// Damage, Heal and Shield factors are power increases; Gain factors are gem counts.
/// </summary>
public static class ManaCoreDescHelper
{
    /// <summary>
    /// "Start" for a battle-start effect, else the mana charge needed, e.g. "20 Mana".
    /// </summary>
    public static string FormatThreshold(ManaCoreEffectBaseObj effectBase)
    {
        if (effectBase == null)
        {
            return "";
        }

        return effectBase.threshold == 0 ? "Start" : effectBase.threshold + " Mana";
    }

    /// <summary>
    /// The factor with its effect, e.g. "+25% Damage" or "+2 Moon".
    /// </summary>
    public static string FormatFactor(ManaCoreEffectBaseObj effectBase)
    {
        if (effectBase == null)
        {
            return "";
        }

        ManaCoreEffectType effectType = effectBase.GetEffectType();
        if (effectType == ManaCoreEffectType.None)
        {
            return "";
        }

        if (ManaCoreEffectBaseObj.IsGainEffect(effectType))
        {
            return FormatCompactFactor(effectBase) + " " + ManaCoreEffectBaseObj.GetGainResourceLabel(effectType);
        }

        return FormatCompactFactor(effectBase) + " " + effectType;
    }

    /// <summary>
    /// The factor alone, e.g. "+25%" or "+2", for rows that already show the effect icon.
    /// </summary>
    public static string FormatCompactFactor(ManaCoreEffectBaseObj effectBase)
    {
        if (effectBase == null || effectBase.GetEffectType() == ManaCoreEffectType.None)
        {
            return "";
        }

        if (ManaCoreEffectBaseObj.IsGainEffect(effectBase.GetEffectType()))
        {
            return string.Format("+{0:0}", effectBase.factor);
        }

        return string.Format("+{0:0%}", effectBase.factor);
    }

    /// <summary>
    /// One tier on a single line, e.g. "20 Mana: +25% Damage" or "Start: +2 Moon".
    /// </summary>
    public static string FormatTier(ManaCoreEffectBaseObj effectBase)
    {
        if (effectBase == null)
        {
            return "";
        }

        return FormatThreshold(effectBase) + ": " + FormatFactor(effectBase);
    }

    /// <summary>
    /// One tier with its tier number, e.g. "T1 20 Mana: +25% Damage".
    /// </summary>
    public static string FormatTierRow(int tierIndex, ManaCoreEffectBaseObj effectBase)
    {
        if (effectBase == null)
        {
            return "";
        }

        return "T" + tierIndex + " " + FormatTier(effectBase);
    }
}
