/*
 * Serializable record pairing a mana core's grade and name with one effect's type, threshold,
 * factor and charge.
 */
using System;

[Serializable]
public class ManaCoreStateHeader
{
    public string id;
    public int grade;
    public string manaCoreName;
    public string manaCoreEffectType;
    public int threshold;
    public float factor;
    public int charge;
}
