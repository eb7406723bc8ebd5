/*
 * Stores one skill's part and name, its level, its moon, star and sun gem requirements, and three
 * lists of effect assets, and folds those effects into combined values. Passive effects are summed
 * into one stat buff, one enemy debuff and one board modifier, each starting from a fresh empty
 * modifier. Self-swap modifiers are kept as one entry per effect instead. The description getters
 * join each effect's text with newlines and return "None" when the list is empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class AxieSkillBase : ScriptableObject {
    public string partName;
    public string skillName;
    public PartBase partBase;

    public List<ActiveSkillEffectBase> activeEffects = new List<ActiveSkillEffectBase>();
    public List<PassiveSkillEffectBase> passiveEffects = new List<PassiveSkillEffectBase>();
    public List<TriggerSkillEffectBase> triggerEffects = new List<TriggerSkillEffectBase>();

    public int level = 1;
    public int moonReq;
    public int starReq;
    public int sunReq;

    /// <summary>
    /// With no passive effects this returns a new StatModifier with nothing merged into it.
    /// </summary>
    public StatModifier GetPassiveBuffModifiers() {
        var combinedModifier = new StatModifier();
        foreach (var passiveEffect in passiveEffects) {
            combinedModifier.MergeModifier(passiveEffect.GetPassiveBuffModifiers());
        }
        return combinedModifier;
    }

    /// <summary>
    /// Nothing is merged here: the list holds one modifier per passive effect, in list order, and
    /// is empty when there are no passives.
    /// </summary>
    public List<StatModifier> GetPassiveSelfSwapModifiers() {
        var selfSwapModifiers = new List<StatModifier>();
        foreach (var passiveEffect in passiveEffects) {
            selfSwapModifiers.Add(passiveEffect.GetPassiveSelfSwapModifiers());
        }
        return selfSwapModifiers;
    }

    public StatModifier GetPassiveEnemyDebuffModifiers() {
        var combinedModifier = new StatModifier();
        foreach (var passiveEffect in passiveEffects) {
            combinedModifier.MergeModifier(passiveEffect.GetPassiveEnemyDebuffModifiers());
        }
        return combinedModifier;
    }

    public BoardModifier GetPassiveBoardModifiers() {
        var combinedModifier = new BoardModifier();
        foreach (var passiveEffect in passiveEffects) {
            combinedModifier.MergeModifier(passiveEffect.GetPassiveBoardModifiers());
        }
        return combinedModifier;
    }

    /// <summary>
    /// Puts the three requirements in BoardModifier's moon, star, sun, power order, with power
    /// fixed at 0; for example, moonReq 2 and sunReq 1 give [2,0,1,0].
    /// </summary>
    public BoardModifier GetSkillRequirement() {
        return new BoardModifier(moonReq, starReq, sunReq, 0);
    }

    public string GetActiveSkillEffectDesc() {
        string desc = "";
        if (activeEffects.Count > 0) {
            for (int i = 0; i < activeEffects.Count; i++) {
                if (i > 0) {
                    desc += "\n";
                }
                desc += SkillDescHelper.GetActiveSkillDesc(activeEffects[i].activeEffectType, activeEffects[i].factor);

            }
        } else {
            desc = "None";
        }
        return desc;

    }

    public string GetPassiveSkillEffectDesc() {
        string desc = "";
        if (passiveEffects.Count > 0) {
            for (int i = 0; i < passiveEffects.Count; i++) {
                if (i > 0) {
                    desc += "\n";
                }
                desc += SkillDescHelper.GetPassiveSkillDesc(passiveEffects[i].passiveEffectType, passiveEffects[i].factor);
            }
        } else {
            desc = "None";
        }
        return desc;

    }

    /// <summary>
    /// Each line is the trigger event text, a space, and then the active description for the
    /// triggered effect type and its factor.
    /// </summary>
    public string GetTriggerSkillEffectDesc() {
        string desc = "";
        if (triggerEffects.Count > 0) {
            for (int i = 0; i < triggerEffects.Count; i++) {
                if (i > 0) {
                    desc += "\n";
                }
                desc += SkillDescHelper.GetTriggerSkillDesc(triggerEffects[i].triggerEventType);
                desc += " " + SkillDescHelper.GetActiveSkillDesc(triggerEffects[i].triggerEffectType, triggerEffects[i].factor);
            }
        } else {
            desc = "None";
        }
        return desc;
    }

}
