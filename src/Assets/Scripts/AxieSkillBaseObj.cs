/*
 * Serializable skill records and their list wrappers, where ConvertToBase builds a runtime
 * AxieSkillBase asset from one record. Scalar fields are copied, the names come from the part
 * passed in, and each of the three effect lists is rebuilt by converting every item with its own
 * ConvertToBase.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class AxieSkillBaseList {
    public AxieSkillBaseObj[] axieSkillBases;
}

[Serializable]
public class AxieSkillBaseObj  {
    public string id;
    public string partbaseID;
    public PartBase partBase;
    public int level;
    public int moonReq;
    public int starReq;
    public int sunReq;

    public ActiveSkillEffectBaseObjList activeSkillEffectBases;
    public PassiveSkillEffectBaseObjList passiveSkillEffectBases;
    public TriggerSkillEffectBaseObjList triggerSkillEffectBases;

    /// <summary>
    /// The partBase argument, not this record's own partBase field, is attached to the new asset
    /// and supplies skillName from partId and partName. A null argument leaves both names unset.
    /// </summary>
    public AxieSkillBase ConvertToBase(PartBase partBase) {
        var axieSkillBase = ScriptableObject.CreateInstance<AxieSkillBase>();
        axieSkillBase.partBase = partBase;
        if (partBase != null) {
            axieSkillBase.skillName = partBase.partId;
            axieSkillBase.partName = partBase.partName;
        }
        axieSkillBase.level = level;
        axieSkillBase.moonReq = moonReq;
        axieSkillBase.starReq = starReq;
        axieSkillBase.sunReq = sunReq;


        // A null wrapper or an empty items array still leaves an empty list rather than null. The
        // same holds for the passive and trigger lists below.
        axieSkillBase.activeEffects = new List<ActiveSkillEffectBase>();
        if (activeSkillEffectBases != null && activeSkillEffectBases.items.Length > 0) {
            foreach (var obj in activeSkillEffectBases.items) {
                axieSkillBase.activeEffects.Add(obj.ConvertToBase());
            }
        }

        axieSkillBase.passiveEffects = new List<PassiveSkillEffectBase>();
        if (passiveSkillEffectBases != null && passiveSkillEffectBases.items.Length > 0) {
            foreach (var obj in passiveSkillEffectBases.items) {
                axieSkillBase.passiveEffects.Add(obj.ConvertToBase());
            }
        }

        axieSkillBase.triggerEffects = new List<TriggerSkillEffectBase>();
        if (triggerSkillEffectBases != null && triggerSkillEffectBases.items.Length > 0) {
            foreach (var obj in triggerSkillEffectBases.items) {
                axieSkillBase.triggerEffects.Add(obj.ConvertToBase());
            }
        }
        return axieSkillBase;
    }
}


[Serializable]
public class AxieSkillBaseObjList {
    public AxieSkillBaseObj[] items;
}
