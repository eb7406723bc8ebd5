/*
 * Turns one creature's parts, spirit grade, level and passive modifiers into battle stats, and
 * then uses those stats to resolve skill casts, trigger events, shield effects and primal-core
 * effects into BattleActionResult objects. The setup calls depend on each other in order.
 * CalculateStats fills the initial and final stats. CalculateBattlePower turns the final stats
 * into health, powers and factors. CalculateSkillRequirement reads skillAffinity from that step to
 * discount gem costs, and its result feeds CheckSkillReady. The action methods read those fields
 * and the owning PlayerState's resources, health, shield and UI controller. They sum effect
 * factors by type, scale the powers by perk and mana-core increases, and let the target player
 * compute the damage it receives. Explore stats are worked out separately from equipped
 * accessories, and ConvertToStateData copies the computed fields into a header.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Globalization;
using System.Collections.Generic;

/// <summary>
/// Component that holds the computed numbers for one creature in battle or exploration. The fields
/// are public, so other scripts or the inspector can set and read them. Resource arrays are read by
/// index throughout: 0 is Moon, 1 is Star and 2 is Sun, matching the gem checks in
/// GetManaCoreCharge.
/// </summary>
public class AxieState : MonoBehaviour
{
    /// <summary>
    /// Owning player. The class reads its resources, currentHealth, maxHealth, currentShield,
    /// gameModes and battleController.uiController. Most battle methods dereference it without a
    /// null check, so it must be assigned before any damage, heal or shield calculation runs.
    /// </summary>
    public PlayerState playerState;
    public GameObject turnIndicator;
    public GameObject panelTurnIndicator;

    public AxieMixerController mixerController;

    /// <summary>
    /// Source data for every calculation here: base stats, parts, level, spirit grade, meta perks,
    /// equipment, mana core and primal core.
    /// </summary>
    public Axie axie;
    public bool hasAxie;
    public int axieIndex;

    // Explore Stats
    public int initialExploreEnergyRequired;
    public int initialExploreStamina;
    public int initialExploreHealth;
    public int deltaExploreEnergyReduction;
    public int deltaExploreStamina;
    public int deltaExploreHealth;
    /// <summary>
    /// Final explore values are the initial values with accessory totals applied. The energy
    /// requirement drops by deltaExploreEnergyReduction, while stamina and health rise by their
    /// deltas. No bounds are applied, so the energy requirement can go below zero.
    /// </summary>
    public int finalExploreEnergyRequired;
    public int finalExploreStamina;
    public int finalExploreHealth;

    // Base stats from the axie, its parts and spirit grade
    public int initialHealth;
    /// <summary>
    /// Stats before passive buffs, self swaps, enemy debuffs and the level modifier.
    /// GetBaseBattlePowerValues reads these to show unbuffed power.
    /// </summary>
    public int initialSpeed;
    public int initialSkill;
    public int initialMorale;

    // For battle stats
    public int finalHealth;
    /// <summary>
    /// Stats after passive buffs, self swaps, enemy debuffs and the level modifier, clamped to
    /// 1..300 by CalculateStats. CalculateBattlePower reads them.
    /// </summary>
    public int finalSpeed;
    public int finalSkill;
    public int finalMorale;

    /// <summary>
    /// Set by CalculateBattlePower from the final stats, and used as the base amounts for every
    /// damage, heal and shield calculation in this class.
    /// </summary>
    public int maxHealth;
    public int damagePower;
    public int healingPower;
    public int shieldingPower;

    /// <summary>
    /// Capped at 0.80 by CalculateBattlePowerValues. CalculateSkillRequirement also uses it as the
    /// fraction knocked off each gem cost.
    /// </summary>
    public float skillAffinity;
    public float dodgeFactor;
    public float accuracyFactor;
    public float criticalFactor;
    public float defenseFactor;

    // Skill Requirement
    public BoardModifier initialSkillRequirement;
    /// <summary>
    /// Requirements are BoardModifiers whose gemModifiers slots 0..2 hold the Moon, Star and Sun
    /// costs. The final requirement is the discounted cost, and the real-time one scales it by the
    /// number of casts so far.
    /// </summary>
    public BoardModifier finalSkillRequirement;
    public BoardModifier realTimeSkillRequirement;

    /// <summary>
    /// Written by CheckSkillReady. It is true when every real-time gem cost is covered by the
    /// resource counts passed in.
    /// </summary>
    public bool skillReady;

    /// <summary>
    /// Each cast counted here raises the real-time requirement by half of the final requirement,
    /// through RecalculateSkillRequirement. This class reads the counter but never increments it.
    /// </summary>
    public int skillCastCount;

    // Mixer
    public string config;

    /// <summary>
    /// Snapshot of the passive modifiers used by the last CalculateBattlePower call.
    /// </summary>
    public StatModifier calculatedPassiveBuffModifier;

    /// <summary>
    /// Resets the deltas to zero before summing, so calling this again recomputes the values rather
    /// than adding to the old ones. Every equipped accessory is looked up by its alias, and its
    /// reduceEnergy, addStamina and addHealth values are summed. Example: a base energy of 10 with
    /// two accessories reducing 2 and 1 gives finalExploreEnergyRequired = 7.
    /// </summary>
    public void CalculateExploreStats(int energyRequired, int stamina, int health) {
        this.initialExploreEnergyRequired = energyRequired;
        this.initialExploreStamina = stamina;
        this.initialExploreHealth = health;
        this.deltaExploreEnergyReduction = 0;
        this.deltaExploreStamina = 0;
        this.deltaExploreHealth = 0;

        // With no equipment, or an empty array, the deltas stay at zero and the final values equal
        // the inputs.
        if (this.axie.equipmentInstances != null && this.axie.equipmentInstances.Length > 0) {
            foreach (EquipmentInstance equipmentInstance in this.axie.equipmentInstances) {
                AccessoryBaseObj accessoryBase = AxieDatabaseHelper.GetAccessoryBaseByKey(equipmentInstance.alias);
                deltaExploreEnergyReduction += accessoryBase.reduceEnergy;
                deltaExploreStamina += accessoryBase.addStamina;
                deltaExploreHealth += accessoryBase.addHealth;
            }
        }
        this.finalExploreEnergyRequired = this.initialExploreEnergyRequired - deltaExploreEnergyReduction;
        this.finalExploreStamina = this.initialExploreStamina + deltaExploreStamina;
        this.finalExploreHealth = this.initialExploreHealth + deltaExploreHealth;
    }

    /// <summary>
    /// Same calculation, but only accessories whose alias appears in validAccessoryList count. An
    /// alias listed twice in validAccessoryList is still counted once per equipped instance. An
    /// accessory equipped twice counts twice.
    /// </summary>
    public void CalculateExploreStats(int energyRequired, int stamina, int health, List<string> validAccessoryList) {
        this.initialExploreEnergyRequired = energyRequired;
        this.initialExploreStamina = stamina;
        this.initialExploreHealth = health;
        this.deltaExploreEnergyReduction = 0;
        this.deltaExploreStamina = 0;
        this.deltaExploreHealth = 0;

        if (this.axie.equipmentInstances != null && this.axie.equipmentInstances.Length > 0) {
            foreach (EquipmentInstance equipmentInstance in this.axie.equipmentInstances) {
                // List.Contains compares the alias strings by value, so an equipped alias that is
                // missing from the list contributes nothing.
                if(validAccessoryList.Contains(equipmentInstance.alias)) {
                    AccessoryBaseObj accessoryBase = AxieDatabaseHelper.GetAccessoryBaseByKey(equipmentInstance.alias);
                    deltaExploreEnergyReduction += accessoryBase.reduceEnergy;
                    deltaExploreStamina += accessoryBase.addStamina;
                    deltaExploreHealth += accessoryBase.addHealth;
                }
            }
        }
        this.finalExploreEnergyRequired = this.initialExploreEnergyRequired - deltaExploreEnergyReduction;
        this.finalExploreStamina = this.initialExploreStamina + deltaExploreStamina;
        this.finalExploreHealth = this.initialExploreHealth + deltaExploreHealth;
    }

    /// <summary>
    /// Returns a fractional damage bonus, where 0.25 means +25%. The Might Surge perk, the
    /// Berserker perk and the active mana-core damage effect are added together. Each perk that
    /// applies also shows a popup through the UI controller, so every call repeats those popups.
    /// Callers pass the result as totalIncrease to CalculateBuffedAmountWithManaCoreLog.
    /// </summary>
    public float GetDamageIncrease() {
        float damageIncrease = 0.0f;
        if(MetaHelper.HasSpecialPerk(this.axie.meta, MetaTraitType.MightSurge)) {
            // Reads resources[0..2] without a length check, so the array must hold at least three
            // entries here.
            int totalResources = (playerState.resources[0] + playerState.resources[1] + playerState.resources[2]);
            float factor = MetaHelper.GetPerkFactor(this.axie.meta, MetaTraitType.MightSurge);
            // Example: resources 4, 6 and 10 make 20, and 20 / 20 × a perk factor of 0.1 adds 0.1.
            damageIncrease += (((float)totalResources / 20.0f) * factor);
            // The percentage shown is the running total so far, not only this perk's share. It
            // uses the invariant culture, so the format does not change with the device locale.
            string displayPercent = string.Format(CultureInfo.InvariantCulture, "{0:0%}", damageIncrease);
            playerState.battleController.uiController.DisplayAction("MIGHT SURGE " + displayPercent, playerState);
        }
        if(MetaHelper.HasSpecialPerk(this.axie.meta, MetaTraitType.Berserker)) {
            float maxHpRef = playerState.maxHealth;
            // Current health is clamped to at least 1 and at most max health. Overhealed values
            // therefore count as 0% missing, and the missing fraction stays below 1.
            float currentHpRef = Mathf.Clamp(playerState.currentHealth, 1, maxHpRef);
            float missingHpPercent = 1.0f - (currentHpRef / maxHpRef);
            float factor = MetaHelper.GetPerkFactor(this.axie.meta, MetaTraitType.Berserker);
            // Each 10% of missing health is worth one perk factor. Example: max 100 and current 40
            // give 0.6 missing, which is 6 steps. With a factor of 0.05 that adds 0.3, and the
            // popup shows the total including any Might Surge bonus.
            damageIncrease += (missingHpPercent / 0.1f) * factor;
            string displayPercent = string.Format(CultureInfo.InvariantCulture, "{0:0%}", damageIncrease);
            playerState.battleController.uiController.DisplayAction("BERSERKER " + displayPercent, playerState);
        }
        // The mana-core factor is added last, and its own "MANA RUNE" popup is shown inside
        // GetManaCoreIncrease.
        damageIncrease += GetManaCoreIncrease(ManaCoreEffectType.Damage);
        return damageIncrease;
    }

    /// <summary>
    /// Heal counterpart of GetDamageIncrease. Only the Heal Surge perk (total resources / 20 ×
    /// factor) and the mana-core heal effect are added, so there is no health-based term.
    /// </summary>
    public float GetHealIncrease() {
        float healIncrease = 0.0f;
        if(MetaHelper.HasSpecialPerk(this.axie.meta, MetaTraitType.HealSurge)) {
            int totalResources = (playerState.resources[0] + playerState.resources[1] + playerState.resources[2]);
            float factor = MetaHelper.GetPerkFactor(this.axie.meta, MetaTraitType.HealSurge);
            healIncrease += (((float)totalResources / 20.0f) * factor);
            string displayPercent = string.Format(CultureInfo.InvariantCulture, "{0:0%}", healIncrease);
            playerState.battleController.uiController.DisplayAction("HEAL SURGE " + displayPercent, playerState);
        }
        healIncrease += GetManaCoreIncrease(ManaCoreEffectType.Heal);
        return healIncrease;
    }
    /// <summary>
    /// Shield counterpart. The Shield Surge perk uses the same resources / 20 × factor rule, and
    /// the mana-core shield effect is added on top.
    /// </summary>
    public float GetShieldIncrease() {
        float shieldIncrease = 0.0f;
        if(MetaHelper.HasSpecialPerk(this.axie.meta, MetaTraitType.ShieldSurge)) {
            int totalResources = (playerState.resources[0] + playerState.resources[1] + playerState.resources[2]);
            float factor = MetaHelper.GetPerkFactor(this.axie.meta, MetaTraitType.ShieldSurge);
            shieldIncrease += (((float)totalResources / 20.0f) * factor);
            string displayPercent = string.Format(CultureInfo.InvariantCulture, "{0:0%}", shieldIncrease);
            playerState.battleController.uiController.DisplayAction("SHIELD SURGE " + displayPercent, playerState);
        }
        shieldIncrease += GetManaCoreIncrease(ManaCoreEffectType.Shield);
        return shieldIncrease;
    }

    /// <summary>
    /// Charge is the sum of the resource counts for the gem types the mana core accepts. Negative
    /// counts are treated as 0, and missing array slots are skipped. Example: resources [3, -1, 5]
    /// with a core that charges from Star and Sun give 0 + 5 = 5. If the axie, core, player or
    /// resources are null, the charge is 0.
    /// </summary>
    public int GetManaCoreCharge() {
        if(this.axie == null || this.axie.manaCore == null || playerState == null || playerState.resources == null) {
            return 0;
        }
        int charge = 0;
        if(playerState.resources.Length > 0 && this.axie.manaCore.CanChargeFromGem(AxieGemType.Moon)) {
            charge += Mathf.Max(0, playerState.resources[0]);
        }
        if(playerState.resources.Length > 1 && this.axie.manaCore.CanChargeFromGem(AxieGemType.Star)) {
            charge += Mathf.Max(0, playerState.resources[1]);
        }
        if(playerState.resources.Length > 2 && this.axie.manaCore.CanChargeFromGem(AxieGemType.Sun)) {
            charge += Mathf.Max(0, playerState.resources[2]);
        }
        return charge;
    }

    /// <summary>
    /// The core decides which effect of this type is active for the current charge. The result is
    /// null when there is no core or no matching effect.
    /// </summary>
    public ManaCoreEffectBaseObj GetManaCoreActiveEffect(ManaCoreEffectType effectType) {
        if(this.axie == null || this.axie.manaCore == null) {
            return null;
        }
        return this.axie.manaCore.GetActiveEffect(effectType, GetManaCoreCharge());
    }

    /// <summary>
    /// Returns an empty list instead of null when there is no core, so callers can iterate without
    /// checking.
    /// </summary>
    public List<ManaCoreEffectBaseObj> GetManaCoreActiveEffects() {
        if(this.axie == null || this.axie.manaCore == null) {
            return new List<ManaCoreEffectBaseObj>();
        }
        return this.axie.manaCore.GetActiveEffects(GetManaCoreCharge());
    }

    /// <summary>
    /// Returns the active effect's factor as an extra fraction, or 0 when nothing is active. Unlike
    /// the perk popups, the "MANA RUNE" popup is guarded against a missing player, battle
    /// controller or UI controller.
    /// </summary>
    public float GetManaCoreIncrease(ManaCoreEffectType effectType) {
        ManaCoreEffectBaseObj activeEffect = GetManaCoreActiveEffect(effectType);
        if(activeEffect == null) {
            return 0.0f;
        }
        if(playerState != null && playerState.battleController != null && playerState.battleController.uiController != null) {
            string displayPercent = string.Format(CultureInfo.InvariantCulture, "{0:0%}", activeEffect.factor);
            playerState.battleController.uiController.DisplayAction("MANA RUNE " + displayPercent, playerState);
        }
        return activeEffect.factor;
    }

    /// <summary>
    /// Computes round(round(basePower × (1 + totalIncrease)) × actionFactor). Example: power 100,
    /// increase 0.3 and factor 1.5 give round(130) = 130, then 130 × 1.5 = 195. Mathf.RoundToInt
    /// sends halves to the even integer, so 2.5 becomes 2. The returned value is the same whether
    /// or not a mana-core effect is active, and effectType and context do not change it.
    /// totalIncrease is expected to already contain the mana-core factor.
    /// </summary>
    public int CalculateBuffedAmountWithManaCoreLog(int basePower, float totalIncrease, float actionFactor, ManaCoreEffectType effectType, string context) {
        int buffedBeforeRounding = Mathf.RoundToInt(Mathf.RoundToInt(basePower * (1.0f + totalIncrease)) * actionFactor);
        ManaCoreEffectBaseObj activeEffect = GetManaCoreActiveEffect(effectType);
        if(activeEffect == null || activeEffect.factor == 0.0f) {
            return buffedBeforeRounding;
        }
        float totalIncreaseWithoutManaCore = totalIncrease - activeEffect.factor;
        int buffedWithoutManaCore = Mathf.RoundToInt(Mathf.RoundToInt(basePower * (1.0f + totalIncreaseWithoutManaCore)) * actionFactor);
        return buffedBeforeRounding;
    }

    /// <summary>
    /// Real-time cost = round(final cost × (1 + 0.5 × casts)) for each gem. Example: with 3 casts
    /// the factor is 2.5, so a Moon cost of 4 becomes 10 and a Star cost of 3 becomes 7.5, which
    /// rounds to 8. The fourth slot is set to 0. finalSkillRequirement must already be set, and
    /// this must run again whenever skillCastCount changes.
    /// </summary>
    public void RecalculateSkillRequirement() {
        float factor = 1 + (skillCastCount * 0.5f);
        int realTimeMoon = Mathf.RoundToInt(finalSkillRequirement.gemModifiers[0] * factor);
        int realTimeStar = Mathf.RoundToInt(finalSkillRequirement.gemModifiers[1] * factor);
        int realTimeSun = Mathf.RoundToInt(finalSkillRequirement.gemModifiers[2] * factor);
        realTimeSkillRequirement = new BoardModifier(realTimeMoon, realTimeStar, realTimeSun, 0);
    }

    /// <summary>
    /// Stores the result of VerifyResourceRequired, so skillReady reflects only the resource array
    /// from the latest call.
    /// </summary>
    public void CheckSkillReady(int[] resources) {
        if(VerifyResourceRequired(resources)) {
            skillReady = true;
        } else {
            skillReady = false;
        }
    }

    /// <summary>
    /// True when each of the three gem costs is no more than the matching resource count. The
    /// fourth slot is not compared. Both arrays must have at least three entries, and
    /// realTimeSkillRequirement must have been built by RecalculateSkillRequirement.
    /// </summary>
    public bool VerifyResourceRequired(int[] resources) {
        if(realTimeSkillRequirement.gemModifiers[0] <= resources[0] &&
           realTimeSkillRequirement.gemModifiers[1] <= resources[1] &&
           realTimeSkillRequirement.gemModifiers[2] <= resources[2]) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Builds the initial stats as the base stats, plus per-part class bonuses, plus evolution
    /// bonuses for evolved parts, plus spirit-grade bonuses. It then adds flat passive buffs and
    /// applies self-swap modifiers. Finally it adds the enemy debuffs, scales by the level modifier
    /// and clamps to 1..300 to give the final stats. CalculateBattlePower must run afterwards,
    /// because it reads the final stats.
    /// </summary>
    public void CalculateStats(StatModifier enemyDebuffModifiers) {
        StatModifier passiveModifiers = axie.GetPassiveBuffModifiers();
        List <StatModifier> passiveSelfModifiers = axie.GetPassiveSelfSwapModifiers();

        int deltaHealth = 0;
        int deltaSpeed = 0;
        int deltaSkill = 0;
        int deltaMorale = 0;

        int evoDeltaHealth = 0;
        int evoDeltaSpeed = 0;
        int evoDeltaSkill = 0;
        int evoDeltaMorale = 0;

        int spiritHealth = 0;
        int spiritSpeed = 0;
        int spiritSkill = 0;
        int spiritMorale = 0;

        int spiritAddHealth = 0;
        int spiritAddSpeed = 0;
        int spiritAddSkill = 0;
        int spiritAddMorale = 0;

        AxieBase axieBase = axie.axieBase;
        // A spirit grade of 0 or less adds nothing. Otherwise each base spirit stat is multiplied
        // by the grade: grade 2 with a spiritBaseHealth of 3 adds 6 health.
        if(axie.spiritGrade > 0) {
            spiritHealth = axieBase.spiritBaseHealth * axie.spiritGrade;
            spiritSpeed = axieBase.spiritBaseSpeed * axie.spiritGrade;
            spiritSkill = axieBase.spiritBaseSkill * axie.spiritGrade;
            spiritMorale = axieBase.spiritBaseMorale * axie.spiritGrade;
        }

        foreach (Part part in this.axie.parts) {
            // The lookup uses each part's class, not the axie's own base. A part of another class
            // therefore brings that class's add, evo and spirit-add values.
            AxieBase currentBase = AxieDatabaseHelper.GetAxieBase(part.partBase.partClass);
            deltaHealth += currentBase.addHealth;
            deltaSpeed += currentBase.addSpeed;
            deltaSkill += currentBase.addSkill;
            deltaMorale += currentBase.addMorale;

            // Evolution bonuses are flat per evolved part, for any level above 1. A part at level
            // 3 adds the same amount as one at level 2.
            if(part.evoLevel > 1) {
                evoDeltaHealth += currentBase.evoHealth;
                evoDeltaSpeed += currentBase.evoSpeed;
                evoDeltaSkill += currentBase.evoSkill;
                evoDeltaMorale += currentBase.evoMorale;
            }

            if(axie.spiritGrade > 0) {
                spiritAddHealth += currentBase.spiritAddHealth * axie.spiritGrade;
                spiritAddSpeed += currentBase.spiritAddSpeed * axie.spiritGrade;
                spiritAddSkill += currentBase.spiritAddSkill * axie.spiritGrade;
                spiritAddMorale += currentBase.spiritAddMorale * axie.spiritGrade;
            }
        }

        this.initialHealth = axieBase.baseHealth + deltaHealth + evoDeltaHealth + spiritHealth + spiritAddHealth;
        this.initialSpeed = axieBase.baseSpeed + deltaSpeed + evoDeltaSpeed + spiritSpeed + spiritAddSpeed;
        this.initialSkill = axieBase.baseSkill + deltaSkill + evoDeltaSkill + spiritSkill + spiritAddSkill;
        this.initialMorale = axieBase.baseMorale + deltaMorale + evoDeltaMorale + spiritMorale + spiritAddMorale;

        // Computed once here and applied only at the end, after the enemy debuffs, so it scales
        // the debuffed value as well.
        float levelModifier = GetLevelModifier();

        // Flat passive buffs are added before the swaps, so the swaps work on buffed values and
        // the floor of 1 below applies to the buffed stat.
        int currentHealthModifier = this.initialHealth + passiveModifiers.healthModifier;
        int currentSpeedModifier = this.initialSpeed + passiveModifiers.speedModifier;
        int currentSkillModifier = this.initialSkill + passiveModifiers.skillModifier;
        int currentMoraleModifier = this.initialMorale + passiveModifiers.moraleModifier;

        // Each swap lowers the first negative stat, checked in the order health, speed, skill,
        // morale, while keeping it at 1 or more. It then raises the first positive stat in the
        // same order by no more than the amount actually removed. Example: speed 5 with a modifier
        // of speed -10 and skill +8 removes 4 speed, and skill gains min(8, 4) = 4. A modifier
        // that sets several negative or positive fields acts on one of each.
        foreach (StatModifier selfModifier in passiveSelfModifiers) {
            int totalChange = 0;
            if(selfModifier.healthModifier < 0) {
                int healthCanBeReduced = currentHealthModifier - 1;
                totalChange = Mathf.Clamp(-selfModifier.healthModifier, 0, healthCanBeReduced);
                currentHealthModifier -= totalChange;
            } else if(selfModifier.speedModifier < 0) {
                int speedCanBeReduced = currentSpeedModifier - 1;
                totalChange = Mathf.Clamp(-selfModifier.speedModifier, 0, speedCanBeReduced);
                currentSpeedModifier -= totalChange;
            } else if(selfModifier.skillModifier < 0) {
                int skillCanBeReduced = currentSkillModifier - 1;
                totalChange = Mathf.Clamp(-selfModifier.skillModifier, 0, skillCanBeReduced);
                currentSkillModifier -= totalChange;
            } else if(selfModifier.moraleModifier < 0) {
                int moraleCanBeReduced = currentMoraleModifier - 1;
                totalChange = Mathf.Clamp(-selfModifier.moraleModifier, 0, moraleCanBeReduced);
                currentMoraleModifier -= totalChange;
            }
            // The raise happens only when something was actually taken. A swap on a stat that is
            // already 1 therefore changes nothing.
            if(totalChange > 0) {
                int increaseRemaining = 0;
                if(selfModifier.healthModifier > 0) {
                    increaseRemaining = Mathf.Clamp(selfModifier.healthModifier, 0, totalChange);
                    currentHealthModifier += increaseRemaining;
                } else if(selfModifier.speedModifier > 0) {
                    increaseRemaining = Mathf.Clamp(selfModifier.speedModifier, 0, totalChange);
                    currentSpeedModifier += increaseRemaining;
                } else if(selfModifier.skillModifier > 0) {
                    increaseRemaining = Mathf.Clamp(selfModifier.skillModifier, 0, totalChange);
                    currentSkillModifier += increaseRemaining;
                } else if(selfModifier.moraleModifier > 0) {
                    increaseRemaining = Mathf.Clamp(selfModifier.moraleModifier, 0, totalChange);
                    currentMoraleModifier += increaseRemaining;
                }
            }
        }


        // Example: 50 health after the swaps, a -10 debuff and a level modifier of 0.9 give
        // round(40 × 0.9) = 36. The result is clamped to 1..300 whatever the debuff size.
        this.finalHealth = Mathf.Clamp(Mathf.RoundToInt((currentHealthModifier + enemyDebuffModifiers.healthModifier) * levelModifier), 1, 300);
        this.finalSpeed = Mathf.Clamp(Mathf.RoundToInt((currentSpeedModifier + enemyDebuffModifiers.speedModifier) * levelModifier), 1, 300);
        this.finalSkill = Mathf.Clamp(Mathf.RoundToInt((currentSkillModifier + enemyDebuffModifiers.skillModifier) * levelModifier), 1, 300);
        this.finalMorale = Mathf.Clamp(Mathf.RoundToInt((currentMoraleModifier + enemyDebuffModifiers.moraleModifier) * levelModifier), 1, 300);
    }

    /// <summary>
    /// Health scale used only for the maxHealth formula. Non-boss monsters at levels 1 to 6 get a
    /// fixed fraction, rising from 0.2 at level 1 to 0.75 at level 6. Bosses, non-monsters and
    /// monsters at other levels get 1.0.
    /// </summary>
    public float GetHPModifier() {
        float multiplier = 1.0f;
        if(!axie.isBoss && axie.isMonster) {
            if(axie.level == 1) {
                return 0.2f;
            } else if(axie.level == 2) {
                return 0.25f;
            } else if(axie.level == 3) {
                return 0.30f;
            } else if(axie.level == 4) {
                return 0.40f;
            } else if(axie.level == 5) {
                return 0.55f;
            } else if(axie.level == 6) {
                return 0.75f;
            }
        }
        return multiplier;
    }

    /// <summary>
    /// Only monsters are affected. Levels 1 to 4 lose 5% per level, so level 3 gives 0.85. Level 5
    /// stays at 1.0. Above level 5 each extra level adds 1%, so level 12 gives 1.07. Levels of 0 or
    /// less also give 1.0.
    /// </summary>
    public float GetLevelModifier() {
        float multiplier = 1.0f;
        if(axie.isMonster) {
            if(axie.level >= 1 && axie.level <= 4) {
                multiplier -= axie.level * 0.05f;
            } else if(axie.level > 5) {
                int levelDifference = axie.level - 5;
                multiplier += levelDifference * 0.01f;
            }
        }
        return multiplier;
    }

    /// <summary>
    /// Reads the final stats, so CalculateStats must run first. CalculateSkillRequirement depends
    /// on the skillAffinity written here, so it must run afterwards. The flat stat buffs were
    /// already used in CalculateStats; here the passive object supplies the percentage modifiers
    /// for health, powers and factors.
    /// </summary>
    public void CalculateBattlePower() {
        StatModifier passiveModifiers = axie.GetPassiveBuffModifiers();

        calculatedPassiveBuffModifier = passiveModifiers;

        AxieBattlePowerValues battlePowerValues = CalculateBattlePowerValues(
            finalHealth, finalSpeed, finalSkill, finalMorale, passiveModifiers);

        this.maxHealth = battlePowerValues.maxHealth;
        this.damagePower = battlePowerValues.damagePower;
        this.shieldingPower = battlePowerValues.shieldingPower;
        this.healingPower = battlePowerValues.healingPower;
        this.skillAffinity = battlePowerValues.skillAffinity;
        this.dodgeFactor = battlePowerValues.dodgeFactor;
        this.accuracyFactor = battlePowerValues.accuracyFactor;
        this.criticalFactor = battlePowerValues.criticalFactor;
        this.defenseFactor = battlePowerValues.defenseFactor;
    }

    /// <summary>
    /// Packs the stored fields into a new object without recomputing, so it reflects the last
    /// CalculateBattlePower call.
    /// </summary>
    public AxieBattlePowerValues GetFinalBattlePowerValues() {
        AxieBattlePowerValues battlePowerAfterPassiveEffects = new AxieBattlePowerValues {
            maxHealth = maxHealth,
            damagePower = damagePower,
            shieldingPower = shieldingPower,
            healingPower = healingPower,
            skillAffinity = skillAffinity,
            dodgeFactor = dodgeFactor,
            accuracyFactor = accuracyFactor,
            criticalFactor = criticalFactor,
            defenseFactor = defenseFactor
        };
        return battlePowerAfterPassiveEffects;
    }

    /// <summary>
    /// Runs the formulas on the initial stats with an empty modifier. Passive buffs, swaps, debuffs
    /// and the monster level modifier are skipped, but the level scaling and health fraction inside
    /// the formulas still apply. No fields change.
    /// </summary>
    public AxieBattlePowerValues GetBaseBattlePowerValues() {
        AxieBattlePowerValues battlePowerValues = CalculateBattlePowerValues(initialHealth, initialSpeed, initialSkill, initialMorale, new StatModifier());
        return battlePowerValues;
    }

    /// <summary>
    /// Pure formula step that only reads axie.level and GetHPModifier. Example for a level-1
    /// non-monster with no buffs, health 40 and skill 30: maxHealth 15 × 40 = 600, damagePower 1 +
    /// 60 = 61, shieldingPower 1 + 50 + 80 = 131, healingPower 1 + 100 + 120 = 221. At level 3 the
    /// multipliers grow to 2 for health and 2.5 for damage, giving maxHealth 1200 and damagePower 3
    /// + 150 = 153.
    /// </summary>
    private AxieBattlePowerValues CalculateBattlePowerValues(int health, int speed, int skill, int morale, StatModifier passiveBuffModifiers) {
        // A null modifier is treated as all zeros instead of failing.
        if(passiveBuffModifiers == null) {
            passiveBuffModifiers = new StatModifier();
        }
        AxieBattlePowerValues values = new AxieBattlePowerValues();

        float boostFactor = GetHPModifier();
        float levelModifier = 1.0f;

        float traitModifier = 1.0f;

        values.maxHealth = Mathf.RoundToInt(boostFactor * traitModifier * 15 * health *
            (1.0f + 0.50f * (axie.level - 1)) * (1.0f + passiveBuffModifiers.maxHealthModifier));

        values.damagePower = axie.level + Mathf.RoundToInt(levelModifier * 2 * skill *
            (1.0f + 0.75f * (axie.level - 1)) * (1.0f + passiveBuffModifiers.damagePowerModifier));

        values.shieldingPower = axie.level + 50 + Mathf.RoundToInt(levelModifier * 2 * health *
            (1.0f + 0.50f * (axie.level - 1)) * (1.0f + passiveBuffModifiers.shieldingPowerModifier));

        values.healingPower = axie.level + 100 + Mathf.RoundToInt(levelModifier * 3 * health *
            (1.0f + 0.50f * (axie.level - 1)) * (1.0f + passiveBuffModifiers.healingPowerModifier));

        // Speed up to 100 gives 0.003 per point, so 50 gives 0.15 and 100 gives 0.30. Above 100
        // each point adds 0.001, so 150 gives 0.35. The passive modifier is added and the total is
        // capped at 0.80, with no lower bound.
        values.skillAffinity = Mathf.Min(0.80f, speed > 100 ?
            (traitModifier * 1.0f * (0.30f + (speed - 100) * 0.001f) + passiveBuffModifiers.skillAffinityModifier) :
            (traitModifier * 1.0f * speed * 0.003f + passiveBuffModifiers.skillAffinityModifier));

        // Dodge and accuracy are linear at 0.01 per point of speed or morale, with no cap. A speed
        // of 120 gives a dodge factor of 1.2.
        values.dodgeFactor = (traitModifier * 1.0f * (speed * 0.01f) + passiveBuffModifiers.dodgeFactorModifier);

        values.accuracyFactor = (traitModifier * 1.0f * (morale * 0.01f) + passiveBuffModifiers.accuracyFactorModifier);

        // Morale up to 100 gives 0.005 per point, reaching 0.5. Past 100 each point adds only
        // 0.001. The total is capped at 1.
        values.criticalFactor = Mathf.Min(1, morale > 100 ?
            (traitModifier * 1.0f * (0.50f + (morale - 100) * 0.001f) + passiveBuffModifiers.criticalFactorModifier) :
            (traitModifier * 1.0f * morale * 0.005f + passiveBuffModifiers.criticalFactorModifier));

        // Uses health plus morale. Up to 100 the sum gives 0.005 per point; after that each point
        // adds 0.001, so 60 + 70 = 130 gives 0.53. The passive modifier is added and the total is
        // capped at 0.9.
        values.defenseFactor = Mathf.Min(0.9f, (health + morale) > 100 ?
            (traitModifier * 1.0f * (0.50f + (health + morale - 100) * 0.001f) + passiveBuffModifiers.defenseFactorModifier) :
            (traitModifier * 1.0f * (health + morale) * 0.005f + passiveBuffModifiers.defenseFactorModifier));

        return values;
    }

    /// <summary>
    /// Discounts each gem cost by floor(factor × cost). The factor is skillAffinity, plus 0.1 for
    /// the gem matching the axie's base affinity. Example: a Moon cost of 10, affinity 0.3 and a
    /// Moon-affinity axie give a discount of floor(0.4 × 10) = 4. The fourth slot is not
    /// discounted. It ends by rebuilding the real-time requirement, so skillCastCount applies at
    /// once.
    /// </summary>
    public void CalculateSkillRequirement() {
        initialSkillRequirement = axie.GetSkillRequirement();

        float finalMoonSkillFactor = skillAffinity;
        if(axie.axieBase.baseAffinity.Equals(AxieGemType.Moon)) {
            finalMoonSkillFactor += 0.1f;
        }

        float finalStarSkillFactor = skillAffinity;
        if(axie.axieBase.baseAffinity.Equals(AxieGemType.Star)) {
            finalStarSkillFactor += 0.1f;
        }

        float finalSunSkillFactor = skillAffinity;
        if(axie.axieBase.baseAffinity.Equals(AxieGemType.Sun)) {
            finalSunSkillFactor += 0.1f;
        }

        int finalMoonModifier = Mathf.FloorToInt(finalMoonSkillFactor * initialSkillRequirement.gemModifiers[0]);
        int finalStarModifier = Mathf.FloorToInt(finalStarSkillFactor * initialSkillRequirement.gemModifiers[1]);
        int finalSunModifier = Mathf.FloorToInt(finalSunSkillFactor * initialSkillRequirement.gemModifiers[2]);

        BoardModifier skillModifier = new BoardModifier(-finalMoonModifier, -finalStarModifier, -finalSunModifier, 0);
        // The merge is done on a fresh four-slot copy, so initialSkillRequirement keeps the
        // undiscounted costs.
        finalSkillRequirement = new BoardModifier(initialSkillRequirement.gemModifiers[0], initialSkillRequirement.gemModifiers[1],
            initialSkillRequirement.gemModifiers[2], initialSkillRequirement.gemModifiers[3]);
        finalSkillRequirement.MergeModifier(skillModifier);

        RecalculateSkillRequirement();
    }

    /// <summary>
    /// Flattens the active effects of every part, in part order. isMonster selects which skill base
    /// each part returns. Duplicate effects from several parts are kept, so their factors add up
    /// later.
    /// </summary>
    public List<ActiveSkillEffectBase> GetActiveSkillEffects() {
        List<ActiveSkillEffectBase> byActiveEffects = new List<ActiveSkillEffectBase>();
        foreach (Part part in this.axie.parts) {
            foreach (ActiveSkillEffectBase activeEffect in part.GetAxieSkillBase(this.axie.isMonster).activeEffects) {
                byActiveEffects.Add(activeEffect);
            }
        }
        return byActiveEffects;
    }

    /// <summary>
    /// Returns null when the axie has no primal core or no resolved core object.
    /// </summary>
    public PrimalEnchantBaseObj GetPrimalEnchantBase() {
        if(this.axie.primalCore != null && this.axie.primalCore.primalCoreObj != null) {
            return this.axie.primalCore.primalCoreObj.primalEnchantBase;
        }
        return null;
    }

    /// <summary>
    /// Dereferences the primal core without a check, so it must only be called for an axie that has
    /// one; CalculatePrimalEffectResult relies on this.
    /// </summary>
    public List<PrimalEffectBaseObj> GetPrimalEffectBases() {
        return this.axie.primalCore.primalCoreObj.GetPrimalEffectBases();
    }

    /// <summary>
    /// A skill cast resolves every part's active effects with an empty trigger list, so the Trigger
    /// Overload boost never applies to it.
    /// </summary>
    public BattleActionResult CalculateSkillCastResult(PlayerState currentPlayer, PlayerState targetPlayer, float damageModifier) {
        return CalculateBattleActionResult(
            GetActiveSkillEffects(), new List<TriggerSkillEffectBase>(), currentPlayer, targetPlayer, damageModifier);
    }

    /// <summary>
    /// A trigger event resolves only the given trigger effects, each scaled by the Trigger Overload
    /// boost.
    /// </summary>
    public BattleActionResult CalculateTriggerEventResult(
        List<TriggerSkillEffectBase> eligibleTriggerEffects, PlayerState currentPlayer, PlayerState targetPlayer, float damageModifier) {
        return CalculateBattleActionResult(
            new List<ActiveSkillEffectBase>(), eligibleTriggerEffects, currentPlayer, targetPlayer, damageModifier);
    }

    /// <summary>
    /// Adds up the factors of each effect type from both lists. Gains, destroys and gem breaks are
    /// merged into one modifier each, while conversions and steals are kept as separate reduce and
    /// gain entries. The sums are then turned into amounts: damage goes through the target's
    /// CalculateReceiveDamage, then come life steal, heal with Overheal, and shield, followed by
    /// the Assassin perk. With empty lists the result carries no damage, heal or shield.
    /// </summary>
    public BattleActionResult CalculateBattleActionResult(
        List<ActiveSkillEffectBase> activeSkills, List<TriggerSkillEffectBase> triggerSkills,
        PlayerState currentPlayer, PlayerState targetPlayer, float damageModifier) {
        float overloadBoost = 1.0f;
        // The mode factor is clamped to 1..3 and is applied only to trigger factors, not to active
        // skill factors.
        if(ModeHelper.HasMode(playerState.gameModes, ModeType.TriggerOverload)) {
            overloadBoost = Mathf.Clamp(ModeHelper.GetModeFactor(playerState.gameModes, ModeType.TriggerOverload), 1.0f, 3.0f);
        }

        float breakShieldFactor = 0.0f;
        float damageFactor = 0.0f;
        float stealHealthFactor = 0.0f;
        float healFactor = 0.0f;
        float shieldFactor = 0.0f;

        List<BoardModifier> convertResourceReduce = new List<BoardModifier>();
        List<BoardModifier> convertResourceGain = new List<BoardModifier>();
        List<BoardModifier> stealResourceReduce = new List<BoardModifier>();
        List<BoardModifier> stealResourceGain = new List<BoardModifier>();

        BoardModifier gainResources = new BoardModifier();
        BoardModifier destroyResources = new BoardModifier();
        BoardModifier breakBoardGems = new BoardModifier();

        // Active effects use their factor unscaled, and each one is matched to exactly one type
        // branch.
        foreach (ActiveSkillEffectBase activeEffect in activeSkills) {
            float processedFactor = activeEffect.factor;
            if(activeEffect.activeEffectType == ActiveSkillEffectType.Damage) {
                damageFactor += processedFactor;
            } else if(activeEffect.activeEffectType == ActiveSkillEffectType.BreakShield) {
                // With the Piercer perk, a shield-break effect also adds damage. Against a target
                // with no shield the whole break factor × perk factor counts. Against a shielded
                // target only the part above 1.0 counts. Example: break 1.5 with perk 0.5 adds
                // 0.75 unshielded or 0.25 shielded. The full break factor is still added below.
                if(MetaHelper.HasSpecialPerk(this.axie.meta, MetaTraitType.Piercer)) {
                    float factor = MetaHelper.GetPerkFactor(this.axie.meta, MetaTraitType.Piercer);
                    if(targetPlayer.currentShield <= 0) {
                        damageFactor += (processedFactor * factor);
                    } else if (processedFactor > 1.0f) {
                        damageFactor += ((processedFactor - 1.0f) * factor);
                    }
                    // The popup shows the whole damage factor gathered so far, not only the
                    // Piercer share.
                    string displayPercent = string.Format(CultureInfo.InvariantCulture, "{0:0%}", damageFactor);
                    playerState.battleController.uiController.DisplayAction("PIERCER " + displayPercent, playerState);
                }
                breakShieldFactor += processedFactor;
            } else if(activeEffect.activeEffectType == ActiveSkillEffectType.StealHealth) {
                stealHealthFactor += processedFactor;
            } else if(activeEffect.activeEffectType == ActiveSkillEffectType.Heal) {
                healFactor += processedFactor;
            } else if(activeEffect.activeEffectType == ActiveSkillEffectType.Shield) {
                shieldFactor += processedFactor;
            } else if(activeEffect.activeEffectType == ActiveSkillEffectType.ConvertMoonToStar) {
                int convertAmount = Mathf.RoundToInt(processedFactor);
                BoardModifier reduceResource = new BoardModifier(convertAmount, 0, 0, 0);
                BoardModifier gainResource = new BoardModifier(0, convertAmount, 0, 0);
                convertResourceReduce.Add(reduceResource);
                convertResourceGain.Add(gainResource);
            } else if(activeEffect.activeEffectType == ActiveSkillEffectType.ConvertMoonToSun) {
                int convertAmount = Mathf.RoundToInt(processedFactor);
                BoardModifier reduceResource = new BoardModifier(convertAmount, 0, 0, 0);
                BoardModifier gainResource = new BoardModifier(0, 0, convertAmount, 0);
                convertResourceReduce.Add(reduceResource);
                convertResourceGain.Add(gainResource);
            } else if(activeEffect.activeEffectType == ActiveSkillEffectType.ConvertStarToMoon) {
                int convertAmount = Mathf.RoundToInt(processedFactor);
                BoardModifier reduceResource = new BoardModifier(0, convertAmount, 0, 0);
                BoardModifier gainResource = new BoardModifier(convertAmount, 0, 0, 0);
                convertResourceReduce.Add(reduceResource);
                convertResourceGain.Add(gainResource);
            } else if(activeEffect.activeEffectType == ActiveSkillEffectType.ConvertStarToSun) {
                int convertAmount = Mathf.RoundToInt(processedFactor);
                BoardModifier reduceResource = new BoardModifier(0, convertAmount, 0, 0);
                BoardModifier gainResource = new BoardModifier(0, 0, convertAmount, 0);
                convertResourceReduce.Add(reduceResource);
                convertResourceGain.Add(gainResource);
            } else if(activeEffect.activeEffectType == ActiveSkillEffectType.ConvertSunToMoon) {
                int convertAmount = Mathf.RoundToInt(processedFactor);
                BoardModifier reduceResource = new BoardModifier(0, 0, convertAmount, 0);
                BoardModifier gainResource = new BoardModifier(convertAmount, 0, 0, 0);
                convertResourceReduce.Add(reduceResource);
                convertResourceGain.Add(gainResource);
            } else if(activeEffect.activeEffectType == ActiveSkillEffectType.ConvertSunToStar) {
                int convertAmount = Mathf.RoundToInt(processedFactor);
                BoardModifier reduceResource = new BoardModifier(0, 0, convertAmount, 0);
                BoardModifier gainResource = new BoardModifier(0, convertAmount, 0, 0);
                convertResourceReduce.Add(reduceResource);
                convertResourceGain.Add(gainResource);
            } else if(activeEffect.activeEffectType == ActiveSkillEffectType.StealMoon) {
                int stealAmount = Mathf.RoundToInt(processedFactor);
                BoardModifier reduceResource = new BoardModifier(stealAmount, 0, 0, 0);
                BoardModifier gainResource = new BoardModifier(stealAmount, 0, 0, 0);
                stealResourceReduce.Add(reduceResource);
                stealResourceGain.Add(gainResource);
            } else if(activeEffect.activeEffectType == ActiveSkillEffectType.StealStar) {
                int stealAmount = Mathf.RoundToInt(processedFactor);
                BoardModifier reduceResource = new BoardModifier(0, stealAmount, 0, 0);
                BoardModifier gainResource = new BoardModifier(0, stealAmount, 0, 0);
                stealResourceReduce.Add(reduceResource);
                stealResourceGain.Add(gainResource);
            } else if(activeEffect.activeEffectType == ActiveSkillEffectType.StealSun) {
                int stealAmount = Mathf.RoundToInt(processedFactor);
                BoardModifier reduceResource = new BoardModifier(0, 0, stealAmount, 0);
                BoardModifier gainResource = new BoardModifier(0, 0, stealAmount, 0);
                stealResourceReduce.Add(reduceResource);
                stealResourceGain.Add(gainResource);
            } else if(activeEffect.activeEffectType == ActiveSkillEffectType.StealRandom) {
                int randomResult = UnityEngine.Random.Range(0, 3);
                int stealMoon = 0;
                int stealStar = 0;
                int stealSun = 0;
                if(randomResult == 0) {
                    stealMoon = Mathf.RoundToInt(processedFactor);
                } else if(randomResult == 1) {
                    stealStar = Mathf.RoundToInt(processedFactor);
                } else if(randomResult == 2) {
                    stealSun = Mathf.RoundToInt(processedFactor);
                }
                BoardModifier reduceResource = new BoardModifier(stealMoon, stealStar, stealSun, 0);
                BoardModifier gainResource = new BoardModifier(stealMoon, stealStar, stealSun, 0);
                stealResourceReduce.Add(reduceResource);
                stealResourceGain.Add(gainResource);
            } else if(activeEffect.activeEffectType == ActiveSkillEffectType.GainMoon) {
                BoardModifier gainResources1 = new BoardModifier(Mathf.RoundToInt(processedFactor), 0, 0, 0);
                gainResources.MergeModifier(gainResources1);
            } else if(activeEffect.activeEffectType == ActiveSkillEffectType.GainStar) {
                int gainResAmount = Mathf.RoundToInt(processedFactor);
                BoardModifier gainResources1 = new BoardModifier(0, gainResAmount, 0, 0);
                gainResources.MergeModifier(gainResources1);
            } else if(activeEffect.activeEffectType == ActiveSkillEffectType.GainSun) {
                int gainResAmount = Mathf.RoundToInt(processedFactor);
                BoardModifier gainResources1 = new BoardModifier(0, 0, gainResAmount, 0);
                gainResources.MergeModifier(gainResources1);
            } else if(activeEffect.activeEffectType == ActiveSkillEffectType.GainRandom) {
                int randomResult = UnityEngine.Random.Range(0, 3);
                int gainMoon = 0;
                int gainStar = 0;
                int gainSun = 0;
                if(randomResult == 0) {
                    gainMoon = Mathf.RoundToInt(processedFactor);
                } else if(randomResult == 1) {
                    gainStar = Mathf.RoundToInt(processedFactor);
                } else if(randomResult == 2) {
                    gainSun = Mathf.RoundToInt(processedFactor);
                }
                BoardModifier gainResourcesSub = new BoardModifier(gainMoon, gainStar, gainSun, 0);
                gainResources.MergeModifier(gainResourcesSub);
            } else if(activeEffect.activeEffectType == ActiveSkillEffectType.DestroyMoon) {
                BoardModifier destroyResources1 = new BoardModifier(Mathf.RoundToInt(processedFactor), 0, 0, 0);
                destroyResources.MergeModifier(destroyResources1);
            } else if(activeEffect.activeEffectType == ActiveSkillEffectType.DestroyStar) {
                int destroyAmount = Mathf.RoundToInt(processedFactor);
                BoardModifier destroyResources1 = new BoardModifier(0, destroyAmount, 0, 0);
                destroyResources.MergeModifier(destroyResources1);
            } else if(activeEffect.activeEffectType == ActiveSkillEffectType.DestroySun) {
                int destroyAmount = Mathf.RoundToInt(processedFactor);
                BoardModifier destroyResources1 = new BoardModifier(0, 0, destroyAmount, 0);
                destroyResources.MergeModifier(destroyResources1);
            } else if(activeEffect.activeEffectType == ActiveSkillEffectType.DestroyRandom) {
                int randomResult = UnityEngine.Random.Range(0, 3);
                int destroyMoon = 0;
                int destroyStar = 0;
                int destroySun = 0;
                if(randomResult == 0) {
                    destroyMoon = Mathf.RoundToInt(processedFactor);
                } else if(randomResult == 1) {
                    destroyStar = Mathf.RoundToInt(processedFactor);
                } else if(randomResult == 2) {
                    destroySun = Mathf.RoundToInt(processedFactor);
                }
                BoardModifier destroyResourcesSub = new BoardModifier(destroyMoon, destroyStar, destroySun, 0);
                destroyResources.MergeModifier(destroyResourcesSub);
            } else if(activeEffect.activeEffectType == ActiveSkillEffectType.BreakMoon) {
                BoardModifier breakBoardGem1 = new BoardModifier(Mathf.RoundToInt(processedFactor), 0, 0, 0);
                breakBoardGems.MergeModifier(breakBoardGem1);
            } else if(activeEffect.activeEffectType == ActiveSkillEffectType.BreakStar) {
                int breakAmount = Mathf.RoundToInt(processedFactor);
                BoardModifier breakBoardGem1 = new BoardModifier(0, breakAmount, 0, 0);
                breakBoardGems.MergeModifier(breakBoardGem1);
            } else if(activeEffect.activeEffectType == ActiveSkillEffectType.BreakSun) {
                int breakAmount = Mathf.RoundToInt(processedFactor);
                BoardModifier breakBoardGem1 = new BoardModifier(0, 0, breakAmount, 0);
                breakBoardGems.MergeModifier(breakBoardGem1);
            } else if(activeEffect.activeEffectType == ActiveSkillEffectType.BreakPower) {
                int breakAmount = Mathf.RoundToInt(processedFactor);
                BoardModifier breakBoardGem1 = new BoardModifier(0, 0, 0, breakAmount);
                breakBoardGems.MergeModifier(breakBoardGem1);
            } else if(activeEffect.activeEffectType == ActiveSkillEffectType.BreakRandom) {
                int loopCount = Mathf.RoundToInt(processedFactor);
                int gainMoon = 0;
                int gainStar = 0;
                int gainSun = 0;
                int gainPower = 0;
                for(int i = 0; i < loopCount; ++i) {
                    int randomResult = UnityEngine.Random.Range(0, 3);
                    if(randomResult == 0) {
                        ++gainMoon;
                    } else if(randomResult == 1) {
                        ++gainStar;
                    } else if(randomResult == 2) {
                        ++gainSun;
                    } else if(randomResult == 2) {
                        ++gainPower;
                    }
                }
                Debug.Log(gainMoon);
                Debug.Log(gainStar);
                Debug.Log(gainSun);
                Debug.Log(gainPower);
                BoardModifier breakBoardGemSub = new BoardModifier(gainMoon, gainStar, gainSun, gainPower);
                breakBoardGems.MergeModifier(breakBoardGemSub);
            }
        }

        // Trigger factors are multiplied by the overload boost before use. Types are compared
        // against the same ActiveSkillEffectType values, but the gem-break types have no branch
        // here, so trigger effects of those types add nothing.
        foreach (TriggerSkillEffectBase triggerEffect in triggerSkills) {
            float processedFactor = triggerEffect.factor * overloadBoost;
            if(triggerEffect.triggerEffectType == ActiveSkillEffectType.Damage) {
                damageFactor += processedFactor;
            } else if(triggerEffect.triggerEffectType == ActiveSkillEffectType.BreakShield) {
                if(MetaHelper.HasSpecialPerk(this.axie.meta, MetaTraitType.Piercer)) {
                    float factor = MetaHelper.GetPerkFactor(this.axie.meta, MetaTraitType.Piercer);
                    if(targetPlayer.currentShield <= 0) {
                        damageFactor += (processedFactor * factor);
                    } else if (processedFactor > 1.0f) {
                        damageFactor += ((processedFactor - 1.0f) * factor);
                    }
                    string displayPercent = string.Format(CultureInfo.InvariantCulture, "{0:0%}", damageFactor);
                    playerState.battleController.uiController.DisplayAction("PIERCER " + displayPercent, playerState);
                }
                breakShieldFactor += processedFactor;
            } else if(triggerEffect.triggerEffectType == ActiveSkillEffectType.StealHealth) {
                stealHealthFactor += processedFactor;
            } else if(triggerEffect.triggerEffectType == ActiveSkillEffectType.Heal) {
                healFactor += processedFactor;
            } else if(triggerEffect.triggerEffectType == ActiveSkillEffectType.Shield) {
                shieldFactor += processedFactor;
            } else if(triggerEffect.triggerEffectType == ActiveSkillEffectType.ConvertMoonToStar) {
                int convertAmount = Mathf.RoundToInt(processedFactor);
                BoardModifier reduceResource = new BoardModifier(convertAmount, 0, 0, 0);
                BoardModifier gainResource = new BoardModifier(0, convertAmount, 0, 0);
                convertResourceReduce.Add(reduceResource);
                convertResourceGain.Add(gainResource);
            } else if(triggerEffect.triggerEffectType == ActiveSkillEffectType.ConvertMoonToSun) {
                int convertAmount = Mathf.RoundToInt(processedFactor);
                BoardModifier reduceResource = new BoardModifier(convertAmount, 0, 0, 0);
                BoardModifier gainResource = new BoardModifier(0, 0, convertAmount, 0);
                convertResourceReduce.Add(reduceResource);
                convertResourceGain.Add(gainResource);
            } else if(triggerEffect.triggerEffectType == ActiveSkillEffectType.ConvertStarToMoon) {
                int convertAmount = Mathf.RoundToInt(processedFactor);
                BoardModifier reduceResource = new BoardModifier(0, convertAmount, 0, 0);
                BoardModifier gainResource = new BoardModifier(convertAmount, 0, 0, 0);
                convertResourceReduce.Add(reduceResource);
                convertResourceGain.Add(gainResource);
            } else if(triggerEffect.triggerEffectType == ActiveSkillEffectType.ConvertStarToSun) {
                int convertAmount = Mathf.RoundToInt(processedFactor);
                BoardModifier reduceResource = new BoardModifier(0, convertAmount, 0, 0);
                BoardModifier gainResource = new BoardModifier(0, 0, convertAmount, 0);
                convertResourceReduce.Add(reduceResource);
                convertResourceGain.Add(gainResource);
            } else if(triggerEffect.triggerEffectType == ActiveSkillEffectType.ConvertSunToMoon) {
                int convertAmount = Mathf.RoundToInt(processedFactor);
                BoardModifier reduceResource = new BoardModifier(0, 0, convertAmount, 0);
                BoardModifier gainResource = new BoardModifier(convertAmount, 0, 0, 0);
                convertResourceReduce.Add(reduceResource);
                convertResourceGain.Add(gainResource);
            } else if(triggerEffect.triggerEffectType == ActiveSkillEffectType.ConvertSunToStar) {
                int convertAmount = Mathf.RoundToInt(processedFactor);
                BoardModifier reduceResource = new BoardModifier(0, 0, convertAmount, 0);
                BoardModifier gainResource = new BoardModifier(0, convertAmount, 0, 0);
                convertResourceReduce.Add(reduceResource);
                convertResourceGain.Add(gainResource);
            } else if(triggerEffect.triggerEffectType == ActiveSkillEffectType.StealMoon) {
                int stealAmount = Mathf.RoundToInt(processedFactor);
                BoardModifier reduceResource = new BoardModifier(stealAmount, 0, 0, 0);
                BoardModifier gainResource = new BoardModifier(stealAmount, 0, 0, 0);
                stealResourceReduce.Add(reduceResource);
                stealResourceGain.Add(gainResource);
            } else if(triggerEffect.triggerEffectType == ActiveSkillEffectType.StealStar) {
                int stealAmount = Mathf.RoundToInt(processedFactor);
                BoardModifier reduceResource = new BoardModifier(0, stealAmount, 0, 0);
                BoardModifier gainResource = new BoardModifier(0, stealAmount, 0, 0);
                stealResourceReduce.Add(reduceResource);
                stealResourceGain.Add(gainResource);
            } else if(triggerEffect.triggerEffectType == ActiveSkillEffectType.StealSun) {
                int stealAmount = Mathf.RoundToInt(processedFactor);
                BoardModifier reduceResource = new BoardModifier(0, 0, stealAmount, 0);
                BoardModifier gainResource = new BoardModifier(0, 0, stealAmount, 0);
                stealResourceReduce.Add(reduceResource);
                stealResourceGain.Add(gainResource);
            } else if(triggerEffect.triggerEffectType == ActiveSkillEffectType.StealRandom) {
                int randomResult = UnityEngine.Random.Range(0, 3);
                int stealMoon = 0;
                int stealStar = 0;
                int stealSun = 0;
                if(randomResult == 0) {
                    stealMoon = Mathf.RoundToInt(processedFactor);
                } else if(randomResult == 1) {
                    stealStar = Mathf.RoundToInt(processedFactor);
                } else if(randomResult == 2) {
                    stealSun = Mathf.RoundToInt(processedFactor);
                }
                BoardModifier reduceResource = new BoardModifier(stealMoon, stealStar, stealSun, 0);
                BoardModifier gainResource = new BoardModifier(stealMoon, stealStar, stealSun, 0);
                stealResourceReduce.Add(reduceResource);
                stealResourceGain.Add(gainResource);
            } else if(triggerEffect.triggerEffectType == ActiveSkillEffectType.GainMoon) {
                BoardModifier gainResources1 = new BoardModifier(Mathf.RoundToInt(processedFactor), 0, 0, 0);
                gainResources.MergeModifier(gainResources1);
            } else if(triggerEffect.triggerEffectType == ActiveSkillEffectType.GainStar) {
                int gainResAmount = Mathf.RoundToInt(processedFactor);
                BoardModifier gainResources1 = new BoardModifier(0, gainResAmount, 0, 0);
                gainResources.MergeModifier(gainResources1);
            } else if(triggerEffect.triggerEffectType == ActiveSkillEffectType.GainSun) {
                int gainResAmount = Mathf.RoundToInt(processedFactor);
                BoardModifier gainResources1 = new BoardModifier(0, 0, gainResAmount, 0);
                gainResources.MergeModifier(gainResources1);
            } else if(triggerEffect.triggerEffectType == ActiveSkillEffectType.GainRandom) {
                int randomResult = UnityEngine.Random.Range(0, 3);
                int gainMoon = 0;
                int gainStar = 0;
                int gainSun = 0;
                if(randomResult == 0) {
                    gainMoon = Mathf.RoundToInt(processedFactor);
                } else if(randomResult == 1) {
                    gainStar = Mathf.RoundToInt(processedFactor);
                } else if(randomResult == 2) {
                    gainSun = Mathf.RoundToInt(processedFactor);
                }
                BoardModifier gainSubResource = new BoardModifier(gainMoon, gainStar, gainSun, 0);
                gainResources.MergeModifier(gainSubResource);
            } else if(triggerEffect.triggerEffectType == ActiveSkillEffectType.DestroyMoon) {
                BoardModifier destroyResources1 = new BoardModifier(Mathf.RoundToInt(processedFactor), 0, 0, 0);
                destroyResources.MergeModifier(destroyResources1);
            } else if(triggerEffect.triggerEffectType == ActiveSkillEffectType.DestroyStar) {
                int destroyAmount = Mathf.RoundToInt(processedFactor);
                BoardModifier destroyResources1 = new BoardModifier(0, destroyAmount, 0, 0);
                destroyResources.MergeModifier(destroyResources1);
            } else if(triggerEffect.triggerEffectType == ActiveSkillEffectType.DestroySun) {
                int destroyAmount = Mathf.RoundToInt(processedFactor);
                BoardModifier destroyResources1 = new BoardModifier(0, 0, destroyAmount, 0);
                destroyResources.MergeModifier(destroyResources1);
            } else if(triggerEffect.triggerEffectType == ActiveSkillEffectType.DestroyRandom) {
                int randomResult = UnityEngine.Random.Range(0, 3);
                int destroyMoon = 0;
                int destroyStar = 0;
                int destroySun = 0;
                if(randomResult == 0) {
                    destroyMoon = Mathf.RoundToInt(processedFactor);
                } else if(randomResult == 1) {
                    destroyStar = Mathf.RoundToInt(processedFactor);
                } else if(randomResult == 2) {
                    destroySun = Mathf.RoundToInt(processedFactor);
                }
                BoardModifier destroySubResource = new BoardModifier(destroyMoon, destroyStar, destroySun, 0);
                destroyResources.MergeModifier(destroySubResource);
            }
        }

        BattleActionResult result;
        // Damage is calculated only for a positive factor; otherwise the result starts empty, and
        // the fields below are written onto it either way.
        if(damageFactor > 0) {
            // GetDamageIncrease is called here and again for life steal, so its perk popups can
            // appear twice in one action.
            int actionDamage = CalculateBuffedAmountWithManaCoreLog(
                damagePower, GetDamageIncrease(), damageFactor, ManaCoreEffectType.Damage, "Active Skill Attack");
            // Shield Bash adds round(perk factor × own current shield), capped at the damage
            // already computed, so it can at most double the hit. Example: damage 100, shield 300
            // and factor 0.5 give 150, capped to 100, for 200 in total.
            if(MetaHelper.HasSpecialPerk(this.axie.meta, MetaTraitType.ShieldBash) && playerState.currentShield > 0) {
                float factor = MetaHelper.GetPerkFactor(this.axie.meta, MetaTraitType.ShieldBash);
                int shieldBonus = Mathf.Clamp(Mathf.RoundToInt(factor * playerState.currentShield), 0, actionDamage);
                actionDamage += shieldBonus;
                playerState.battleController.uiController.DisplayAction("SHIELDBASH " + shieldBonus.ToString(CultureInfo.InvariantCulture), playerState);
            }

            // The target works out the hit from this axie's accuracy and critical factors, and its
            // result object becomes the base for everything else.
            result = targetPlayer.CalculateReceiveDamage(actionDamage, this.accuracyFactor, this.criticalFactor, damageModifier);
        } else {
            result = new BattleActionResult();
        }
        // Unlike the primal path, the break factor is passed on unclamped and can exceed 1.
        result.breakShieldFactor = breakShieldFactor;

        // Life steal uses the buffed damage and healing powers with an action factor of 1 and
        // combines them through FormulaHelper. It then scales by the steal factor and
        // damageModifier. The same number is stored as damage to the target and as healing.
        if(stealHealthFactor > 0) {
            int stealDamagePower = CalculateBuffedAmountWithManaCoreLog(
                damagePower, GetDamageIncrease(), 1.0f, ManaCoreEffectType.Damage, "Active Skill Lifesteal Damage Power");
            int stealHealingPower = CalculateBuffedAmountWithManaCoreLog(
                healingPower, GetHealIncrease(), 1.0f, ManaCoreEffectType.Heal, "Active Skill Lifesteal Healing Power");
            int stealHealth = Mathf.RoundToInt(
                FormulaHelper.GetStealHealthPower(stealDamagePower, stealHealingPower) * stealHealthFactor * damageModifier);
            result.stealHealthDamage = stealHealth;
            result.stealHealthHeal = result.stealHealthDamage;
        }
        if(healFactor > 0) {
            result.healAmount = CalculateBuffedAmountWithManaCoreLog(
                healingPower, GetHealIncrease(), healFactor, ManaCoreEffectType.Heal, "Active Skill Healing");
            // Overheal turns any healing beyond the player's missing health into shield at the
            // perk factor. Example: 30 missing and 100 healed leave 70 excess, which gives 35
            // shield at a factor of 0.5. The popup shows the total shieldAmount at that point.
            if(MetaHelper.HasSpecialPerk(this.axie.meta, MetaTraitType.Overheal)) {
                float factor = MetaHelper.GetPerkFactor(this.axie.meta, MetaTraitType.Overheal);
                int remainingHp = playerState.maxHealth - playerState.currentHealth;
                if(result.healAmount > remainingHp) {
                    int excessHeal = result.healAmount - remainingHp;
                    result.shieldAmount += Mathf.RoundToInt(excessHeal * factor);
                    playerState.battleController.uiController.DisplayAction("OVERHEAL " + result.shieldAmount.ToString(CultureInfo.InvariantCulture), playerState);
                }
            }
        }
        // Shield from the skill is added on top of any Overheal shield instead of replacing it.
        if(shieldFactor > 0) {
            result.shieldAmount += CalculateBuffedAmountWithManaCoreLog(
                shieldingPower, GetShieldIncrease(), shieldFactor, ManaCoreEffectType.Shield, "Active Skill Shielding");
        }
        // Gain, destroy and break modifiers are attached only when non-empty, so the result keeps
        // its own defaults otherwise.
        if(gainResources != null && gainResources.HasValues()) {
            result.gainResources = gainResources;
        }
        // The entries are appended to lists that the result must already hold, whether it came
        // from the constructor or from the target's CalculateReceiveDamage.
        if(convertResourceReduce.Count > 0 || convertResourceGain.Count > 0) {
            result.convertResourcesReduce.AddRange(convertResourceReduce);
            result.convertResourcesGain.AddRange(convertResourceGain);
        }
        if(stealResourceReduce.Count > 0 || stealResourceGain.Count > 0) {
            result.stealResourcesReduce.AddRange(stealResourceReduce);
            result.stealResourcesGain.AddRange(stealResourceGain);
        }
        if(destroyResources != null && destroyResources.HasValues()) {
            result.destroyResources = destroyResources;
        }
        if(breakBoardGems != null && breakBoardGems.HasValues()) {
            result.breakBoardGems = breakBoardGems;
        }

        // Assassin perk
        if(damageFactor > 0 || stealHealthFactor > 0) {
            // The perk sets ignoreDefense to the perk factor whenever the action deals damage or
            // steals health, replacing any value the target's result carried.
            if(MetaHelper.HasSpecialPerk(this.axie.meta, MetaTraitType.Assassin)) {
                float factor = MetaHelper.GetPerkFactor(this.axie.meta, MetaTraitType.Assassin);
                result.ignoreDefense = factor;
                string displayPercent = string.Format(CultureInfo.InvariantCulture, "{0:0%}", result.ignoreDefense);
                playerState.battleController.uiController.DisplayAction("ASSASSIN " + displayPercent, playerState);
            }
        }

        return result;
    }

    /// <summary>
    /// Uses only the Shield effects among the active skill effects and scales their sum by
    /// shieldMultiplier. Example: factors 0.5 and 0.3 with a multiplier of 2 give an action factor
    /// of 1.6. The returned result sets only shieldAmount, which stays at its default when there is
    /// no Shield effect.
    /// </summary>
    public BattleActionResult CalculateShieldEffect(float shieldMultiplier) {
        float shieldFactor = 0.0f;
        foreach (ActiveSkillEffectBase activeEffect in GetActiveSkillEffects()) {
            if(activeEffect.activeEffectType == ActiveSkillEffectType.Shield) {
                shieldFactor += activeEffect.factor;
            }
        }

        BattleActionResult result = new BattleActionResult();

        if(shieldFactor > 0) {
            result.shieldAmount = CalculateBuffedAmountWithManaCoreLog(
                shieldingPower, GetShieldIncrease(), shieldFactor * shieldMultiplier, ManaCoreEffectType.Shield, "Shield Effect");
        }

        return result;
    }

    /// <summary>
    /// Resolves the primal core's effects for an integer block count. Accuracy and critical come
    /// from the caller rather than from this axie, and no perk popups are shown. The axie must have
    /// a primal core, because GetPrimalEffectBases is not null-checked. Destroy and gain amounts
    /// are floored from summed factors instead of rounded per effect, and break shield is clamped
    /// to 0..1.
    /// </summary>
    public BattleActionResult CalculatePrimalEffectResult(
        int blockMultiplier, PlayerState targetPlayer, float sourceAccuracyFactor, float sourceCriticalFactor, float damageModifier) {
        float breakShieldFactor = 0.0f;
        float damageFactor = 0.0f;
        float stealHealthFactor = 0.0f;
        float healFactor = 0.0f;
        float shieldFactor = 0.0f;
        float destroyMoonFactor = 0.0f;
        float destroyStarFactor = 0.0f;
        float destroySunFactor = 0.0f;
        float destroyRandomFactor = 0.0f;
        float gainMoonFactor = 0.0f;
        float gainStarFactor = 0.0f;
        float gainSunFactor = 0.0f;
        float gainRandomFactor = 0.0f;

        List<BoardModifier> stealResourceReduce = new List<BoardModifier>();
        List<BoardModifier> stealResourceGain = new List<BoardModifier>();

        List<PrimalEffectBaseObj> primalEffectBases = GetPrimalEffectBases();
        if(primalEffectBases.Count > 0) {
            foreach(PrimalEffectBaseObj primalEffectBase in primalEffectBases) {
                float processedFactor;
                // Every factor scales with the block count. Example: 0.4 × 3 gives 1.2, and a
                // count of 0 zeroes every effect.
                processedFactor = primalEffectBase.factor * blockMultiplier;

                PrimalEffectType primalType = primalEffectBase.GetEffectType();
                if(primalType == PrimalEffectType.Damage) {
                    damageFactor += processedFactor;
                } else if(primalType == PrimalEffectType.Heal) {
                    healFactor += processedFactor;
                } else if(primalType == PrimalEffectType.Shield) {
                    shieldFactor += processedFactor;
                } else if(primalType == PrimalEffectType.StealHealth) {
                    stealHealthFactor += processedFactor;
                } else if(primalType == PrimalEffectType.BreakShield) {
                    if(MetaHelper.HasSpecialPerk(this.axie.meta, MetaTraitType.Piercer)) {
                        float factor = MetaHelper.GetPerkFactor(this.axie.meta, MetaTraitType.Piercer);
                        if(targetPlayer.currentShield <= 0) {
                            damageFactor += (processedFactor * factor);
                        } else if (processedFactor > 1.0f) {
                            damageFactor += ((processedFactor - 1.0f) * factor);
                        }
                    }
                    // Piercer adds damage here just as in the skill path, but without a popup.
                    breakShieldFactor += processedFactor;
                } else if(primalType == PrimalEffectType.DestroyMoon) {
                    // Destroy and gain factors are only summed in this loop. They become whole
                    // amounts after it, so two DestroyMoon effects of 0.6 make 1.2, which floors
                    // to 1 destroyed gem.
                    destroyMoonFactor += processedFactor;
                } else if(primalType == PrimalEffectType.DestroyStar) {
                    destroyStarFactor += processedFactor;
                } else if(primalType == PrimalEffectType.DestroySun) {
                    destroySunFactor += processedFactor;
                } else if(primalType == PrimalEffectType.DestroyRandom) {
                    destroyRandomFactor += processedFactor;
                } else if(primalType == PrimalEffectType.GainMoon) {
                    gainMoonFactor += processedFactor;
                } else if(primalType == PrimalEffectType.GainStar) {
                    gainStarFactor += processedFactor;
                } else if(primalType == PrimalEffectType.GainSun) {
                    gainSunFactor += processedFactor;
                } else if(primalType == PrimalEffectType.GainRandom) {
                    gainRandomFactor += processedFactor;
                } else if(primalType == PrimalEffectType.StealMoon) {
                    int stealAmount = Mathf.RoundToInt(processedFactor);
                    BoardModifier reduceResource = new BoardModifier(stealAmount, 0, 0, 0);
                    BoardModifier gainResource = new BoardModifier(stealAmount, 0, 0, 0);
                    stealResourceReduce.Add(reduceResource);
                    stealResourceGain.Add(gainResource);
                } else if(primalType == PrimalEffectType.StealStar) {
                    int stealAmount = Mathf.RoundToInt(processedFactor);
                    BoardModifier reduceResource = new BoardModifier(0, stealAmount, 0, 0);
                    BoardModifier gainResource = new BoardModifier(0, stealAmount, 0, 0);
                    stealResourceReduce.Add(reduceResource);
                    stealResourceGain.Add(gainResource);
                } else if(primalType == PrimalEffectType.StealSun) {
                    int stealAmount = Mathf.RoundToInt(processedFactor);
                    BoardModifier reduceResource = new BoardModifier(0, 0, stealAmount, 0);
                    BoardModifier gainResource = new BoardModifier(0, 0, stealAmount, 0);
                    stealResourceReduce.Add(reduceResource);
                    stealResourceGain.Add(gainResource);
                } else if(primalType == PrimalEffectType.StealRandom) {
                    int randomResult = UnityEngine.Random.Range(0, 3);
                    int stealMoon = 0;
                    int stealStar = 0;
                    int stealSun = 0;
                    if(randomResult == 0) {
                        stealMoon = Mathf.RoundToInt(processedFactor);
                    } else if(randomResult == 1) {
                        stealStar = Mathf.RoundToInt(processedFactor);
                    } else if(randomResult == 2) {
                        stealSun = Mathf.RoundToInt(processedFactor);
                    }
                    BoardModifier reduceResource = new BoardModifier(stealMoon, stealStar, stealSun, 0);
                    BoardModifier gainResource = new BoardModifier(stealMoon, stealStar, stealSun, 0);
                    stealResourceReduce.Add(reduceResource);
                    stealResourceGain.Add(gainResource);
                }
            }
        }

        // Starts empty and is replaced by the target's damage result when there is damage, so heal
        // and shield below are written onto whichever object is current.
        BattleActionResult result = new BattleActionResult();
        if(damageFactor > 0) {
            int actionDamage = CalculateBuffedAmountWithManaCoreLog(
                damagePower, GetDamageIncrease(), damageFactor, ManaCoreEffectType.Damage, "Primal Attack");
            // Shield Bash uses the same cap as the skill path, at most doubling the hit, but shows
            // no popup.
            if(MetaHelper.HasSpecialPerk(this.axie.meta, MetaTraitType.ShieldBash) && playerState.currentShield > 0) {
                float factor = MetaHelper.GetPerkFactor(this.axie.meta, MetaTraitType.ShieldBash);
                int shieldBonus = Mathf.Clamp(Mathf.RoundToInt(factor * playerState.currentShield), 0, actionDamage);
                actionDamage += shieldBonus;
            }

            result = targetPlayer.CalculateReceiveDamage(
                actionDamage, sourceAccuracyFactor, sourceCriticalFactor, damageModifier);
        }

        // Healing is computed before the shield, so Overheal's excess shield comes first and the
        // primal shield amount is added to it.
        if(healFactor > 0) {
            result.healAmount = CalculateBuffedAmountWithManaCoreLog(
                healingPower, GetHealIncrease(), healFactor, ManaCoreEffectType.Heal, "Primal Healing");
            if(MetaHelper.HasSpecialPerk(this.axie.meta, MetaTraitType.Overheal)) {
                float factor = MetaHelper.GetPerkFactor(this.axie.meta, MetaTraitType.Overheal);
                int remainingHp = playerState.maxHealth - playerState.currentHealth;
                if(result.healAmount > remainingHp) {
                    int excessHeal = result.healAmount - remainingHp;
                    result.shieldAmount += Mathf.RoundToInt(excessHeal * factor);
                }
            }
        }
        if(shieldFactor > 0) {
            result.shieldAmount += CalculateBuffedAmountWithManaCoreLog(
                shieldingPower, GetShieldIncrease(), shieldFactor, ManaCoreEffectType.Shield, "Primal Shielding");
        }
        if(stealHealthFactor > 0) {
            int stealDamagePower = CalculateBuffedAmountWithManaCoreLog(
                damagePower, GetDamageIncrease(), 1.0f, ManaCoreEffectType.Damage, "Primal Lifesteal Damage Power");
            int stealHealingPower = CalculateBuffedAmountWithManaCoreLog(
                healingPower, GetHealIncrease(), 1.0f, ManaCoreEffectType.Heal, "Primal Lifesteal Healing Power");
            int stealHealth = Mathf.RoundToInt(
                FormulaHelper.GetStealHealthPower(stealDamagePower, stealHealingPower) * stealHealthFactor * damageModifier);
            result.stealHealthDamage = stealHealth;
            result.stealHealthHeal = result.stealHealthDamage;
        }
        // The summed break factor is clamped to 0..1, so a break factor of 1.5 is sent as 1.
        if(breakShieldFactor > 0) {
            result.breakShieldFactor = Mathf.Clamp(breakShieldFactor, 0.0f, 1.0f);
        }

        // Both destroyResources and gainResources are replaced with fresh modifiers even when
        // empty, unlike the skill path, which attaches them only when they hold values.
        result.destroyResources = new BoardModifier();
        if(destroyMoonFactor > 0) {
            BoardModifier destroyResources2 = new BoardModifier(Mathf.FloorToInt(destroyMoonFactor), 0, 0, 0);
            result.destroyResources.MergeModifier(destroyResources2);
        }
        if(destroyStarFactor > 0) {
            int destroyAmount = Mathf.FloorToInt(destroyStarFactor);
            BoardModifier destroyResources2 = new BoardModifier(0, destroyAmount, 0, 0);
            result.destroyResources.MergeModifier(destroyResources2);
        }
        if(destroySunFactor > 0) {
            int destroyAmount = Mathf.FloorToInt(destroySunFactor);
            BoardModifier destroyResources2 = new BoardModifier(0, 0, destroyAmount, 0);
            result.destroyResources.MergeModifier(destroyResources2);
        }
        // The whole floored random factor goes to one gem chosen with equal chance among the
        // three.
        if(destroyRandomFactor > 0) {
            int randomResult = UnityEngine.Random.Range(0, 3);
            int destroyMoon = 0;
            int destroyStar = 0;
            int destroySun = 0;
            if(randomResult == 0) {
                destroyMoon = Mathf.FloorToInt(destroyRandomFactor);
            } else if(randomResult == 1) {
                destroyStar = Mathf.FloorToInt(destroyRandomFactor);
            } else if(randomResult == 2) {
                destroySun = Mathf.FloorToInt(destroyRandomFactor);
            }
            BoardModifier destroyResources2 = new BoardModifier(destroyMoon, destroyStar, destroySun, 0);
            result.destroyResources.MergeModifier(destroyResources2);
        }

        result.gainResources = new BoardModifier();
        if(gainMoonFactor > 0) {
            BoardModifier gainResources1 = new BoardModifier(Mathf.FloorToInt(gainMoonFactor), 0, 0, 0);
            result.gainResources.MergeModifier(gainResources1);
        }
        if(gainStarFactor > 0) {
            int gainResAmount = Mathf.FloorToInt(gainStarFactor);
            BoardModifier gainResources1 = new BoardModifier(0, gainResAmount, 0, 0);
            result.gainResources.MergeModifier(gainResources1);
        }
        if(gainSunFactor > 0) {
            int gainResAmount = Mathf.FloorToInt(gainSunFactor);
            BoardModifier gainResources1 = new BoardModifier(0, 0, gainResAmount, 0);
            result.gainResources.MergeModifier(gainResources1);
        }
        if(gainRandomFactor > 0) {
            int randomResult = UnityEngine.Random.Range(0, 3);
            int gainMoon = 0;
            int gainStar = 0;
            int gainSun = 0;
            if(randomResult == 0) {
                gainMoon = Mathf.FloorToInt(gainRandomFactor);
            } else if(randomResult == 1) {
                gainStar = Mathf.FloorToInt(gainRandomFactor);
            } else if(randomResult == 2) {
                gainSun = Mathf.FloorToInt(gainRandomFactor);
            }
            BoardModifier gainSubResource = new BoardModifier(gainMoon, gainStar, gainSun, 0);
            result.gainResources.MergeModifier(gainSubResource);
        }
        
        // Steals are appended as index-aligned reduce and gain entries, as in the skill path.
        if(stealResourceReduce.Count > 0 || stealResourceGain.Count > 0) {
            result.stealResourcesReduce.AddRange(stealResourceReduce);
            result.stealResourcesGain.AddRange(stealResourceGain);
        }

        // Assassin perk
        if(damageFactor > 0 || stealHealthFactor > 0) {
            // Assassin sets ignoreDefense for any primal result that dealt damage or stole health,
            // with no popup.
            if(MetaHelper.HasSpecialPerk(this.axie.meta, MetaTraitType.Assassin)) {
                float factor = MetaHelper.GetPerkFactor(this.axie.meta, MetaTraitType.Assassin);
                result.ignoreDefense = factor;
            }
        }

        return result;
    }

    // ## STATE ##

    public AxieStateHeader ConvertToStateData() {
        // Fills a header from the fields computed by CalculateStats, CalculateBattlePower and
        // CalculateSkillRequirement. Nothing is recomputed here, so those steps must have run
        // first. The real-time requirement, skillReady and skillCastCount are not included.
        AxieStateHeader axieState = new AxieStateHeader();
        axieState.axie = this.axie;
        axieState.axieId = this.axie.id;
        axieState.initialHealth = this.initialHealth;
        axieState.initialSpeed = this.initialSpeed;
        axieState.initialSkill = this.initialSkill;
        axieState.initialMorale = this.initialMorale;
        axieState.finalHealth = this.finalHealth;
        axieState.finalSpeed = this.finalSpeed;
        axieState.finalSkill = this.finalSkill;
        axieState.finalMorale = this.finalMorale;
        axieState.maxHealth = this.maxHealth;
        axieState.damagePower = this.damagePower;
        axieState.healingPower = this.healingPower;
        axieState.shieldingPower = this.shieldingPower;
        axieState.skillAffinity = this.skillAffinity;
        axieState.dodgeFactor = this.dodgeFactor;
        axieState.accuracyFactor = this.accuracyFactor;
        axieState.criticalFactor = this.criticalFactor;
        axieState.defenseFactor = this.defenseFactor;
        axieState.initialSkillRequirement = this.initialSkillRequirement;
        axieState.finalSkillRequirement = this.finalSkillRequirement;
        // Only the first primal effect base is written to the header, even when the core has
        // several.
        if(this.axie.primalCore != null && this.axie.primalCore.primalCoreObj != null && this.axie.primalCore.primalCoreObj.primalEffectBases.Count > 0) {
            axieState.primalCore = this.axie.primalCore.primalCoreObj.primalEffectBases[0].ConvertToStateData();
        }
        // Only the mana-core effects active at the current charge are stored. The charge is
        // recomputed for each effect, and the first entry also fills the single manaCore field.
        // With no active effects, both mana-core fields keep their defaults.
        if(this.axie.manaCore != null) {
            List<ManaCoreEffectBaseObj> activeManaCoreEffects = GetManaCoreActiveEffects();
            if(activeManaCoreEffects.Count > 0) {
                axieState.manaCoreEffects = new List<ManaCoreStateHeader>();
                foreach(ManaCoreEffectBaseObj manaCoreEffect in activeManaCoreEffects) {
                    axieState.manaCoreEffects.Add(manaCoreEffect.ConvertToStateData(GetManaCoreCharge()));
                }
                axieState.manaCore = axieState.manaCoreEffects[0];
            }
        }
        return axieState;
    }
}
