/*
 * Holds per-axie battle stats as plain serializable field containers with no behavior.
 * AxieStateData keeps an id, paired initial and final values for health, speed, skill and morale,
 * power values, float factors and skill requirements. AxieStateHeader repeats those fields and
 * adds an Axie reference, a defense factor and core state headers.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AxieStateData
{
    public string axieId;
    public int initialHealth;
    public int initialSpeed;          // this is important for turn sequence
    public int initialSkill;
    public int initialMorale;
    public int finalHealth;
    public int finalSpeed;
    public int finalSkill;
    public int finalMorale;
    public int maxHealth;
    public int damagePower;
    public int healingPower;
    public int shieldingPower;
    public float skillAffinity;
    public float dodgeFactor;
    public float accuracyFactor;
    public float criticalFactor;
    public BoardModifier initialSkillRequirement;   // Original Requirement
    public BoardModifier finalSkillRequirement;     // Requirement with Card attacks
}
/// <summary>
/// Its overlapping fields are declared separately rather than inherited, so a field added to one
/// class must be added to the other by hand.
/// </summary>
[Serializable]
public class AxieStateHeader
{
    public Axie axie;
    public string axieId;
    public int initialHealth;
    public int initialSpeed;          // this is important for turn sequence
    public int initialSkill;
    public int initialMorale;
    public int finalHealth;
    public int finalSpeed;
    public int finalSkill;
    public int finalMorale;
    public int maxHealth;
    public int damagePower;
    public int healingPower;
    public int shieldingPower;
    public float skillAffinity;
    public float dodgeFactor;
    public float accuracyFactor;
    public float criticalFactor;
    public float defenseFactor;
    public BoardModifier initialSkillRequirement;   // Original Requirement
    public BoardModifier finalSkillRequirement;     // Requirement with Card attacks
    public PrimalCoreStateHeader primalCore;
    public ManaCoreStateHeader manaCore;
    /// <summary>
    /// Like the other reference fields, this list is null after construction with new until
    /// something assigns it.
    /// </summary>
    public List<ManaCoreStateHeader> manaCoreEffects;
}
