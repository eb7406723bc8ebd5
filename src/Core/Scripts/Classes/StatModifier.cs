/*
 * Accumulates stat changes: four integer point adjustments and nine float adjustments for
 * multipliers and rates, all starting at zero.
 */
using System;
using UnityEngine;


[Serializable]
public class StatModifier
{
    public int healthModifier = 0;
    public int speedModifier = 0;
    public int skillModifier = 0;
    public int moraleModifier = 0;

    public float maxHealthModifier = 0;
    public float damagePowerModifier = 0;
    public float healingPowerModifier = 0;
    public float shieldingPowerModifier = 0;
    public float skillAffinityModifier = 0;
    public float dodgeFactorModifier = 0;
    public float accuracyFactorModifier = 0;
    public float criticalFactorModifier = 0;
    public float defenseFactorModifier = 0;

    /// <summary>
    /// Adds each field of the other modifier into this one, so merging in any order gives the same
    /// totals. For example, health 2 merged with health -3 gives -1. The argument is left
    /// unchanged, and passing null throws NullReferenceException.
    /// </summary>
    public void MergeModifier(StatModifier otherModifiers)
    {
        healthModifier += otherModifiers.healthModifier;
        speedModifier += otherModifiers.speedModifier;
        skillModifier += otherModifiers.skillModifier;
        moraleModifier += otherModifiers.moraleModifier;
        maxHealthModifier += otherModifiers.maxHealthModifier;
        damagePowerModifier += otherModifiers.damagePowerModifier;
        healingPowerModifier += otherModifiers.healingPowerModifier;
        shieldingPowerModifier += otherModifiers.shieldingPowerModifier;
        skillAffinityModifier += otherModifiers.skillAffinityModifier;
        dodgeFactorModifier += otherModifiers.dodgeFactorModifier;
        accuracyFactorModifier += otherModifiers.accuracyFactorModifier;
        criticalFactorModifier += otherModifiers.criticalFactorModifier;
        defenseFactorModifier += otherModifiers.defenseFactorModifier;
    }
}
