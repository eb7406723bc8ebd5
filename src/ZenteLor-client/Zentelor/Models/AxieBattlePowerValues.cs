/*
 * Serializable battle-stat record: integer health and power amounts plus float affinity, dodge,
 * accuracy, critical and defense factors.
 */
using System;

[Serializable]
public class AxieBattlePowerValues
{
    public int maxHealth;
    public int damagePower;
    public int healingPower;
    public int shieldingPower;
    public float skillAffinity;
    public float dodgeFactor;
    public float accuracyFactor;
    public float criticalFactor;
    public float defenseFactor;
}
