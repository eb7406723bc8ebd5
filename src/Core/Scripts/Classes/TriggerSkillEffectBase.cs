/*
 * Converts a serializable trigger effect record with string types into a ScriptableObject with
 * enum fields.
 */
using System;
using UnityEngine;

public class TriggerSkillEffectBase : ScriptableObject
{
    public string id;
    public TriggerEventType triggerEventType;
    public ActiveSkillEffectType triggerEffectType;
    public float factor;
}

[Serializable]
public class TriggerSkillEffectBaseObj
{
    public string id;
    public string skillbaseID;
    public string triggerEventType;
    public string triggerEffectType;
    public float factor;

    /// <summary>
    /// Each type starts as None and is replaced only when its string is non-null; Enum.Parse is
    /// case-sensitive and throws ArgumentException for an empty or unknown name. For example, a
    /// null triggerEventType gives None, and a known name gives that member.
    /// </summary>
    public TriggerSkillEffectBase ConvertToBase()
    {
        // CreateInstance is the ScriptableObject factory, so the result is a new Unity object
        // created on every call.
        TriggerSkillEffectBase triggerSkillEffectBase = TriggerSkillEffectBase.CreateInstance<TriggerSkillEffectBase>();

        triggerSkillEffectBase.triggerEventType = TriggerEventType.None;
        if (triggerEventType != null)
            triggerSkillEffectBase.triggerEventType = (TriggerEventType) Enum.Parse(typeof(TriggerEventType), triggerEventType);

        triggerSkillEffectBase.triggerEffectType = ActiveSkillEffectType.None;
        if (triggerEffectType != null)
            triggerSkillEffectBase.triggerEffectType = (ActiveSkillEffectType) Enum.Parse(typeof(ActiveSkillEffectType), triggerEffectType);

        // The factor is copied across unchanged.
        triggerSkillEffectBase.factor = factor; 

        return triggerSkillEffectBase;
    }
}

[Serializable]
public class TriggerSkillEffectBaseObjList
{
    public TriggerSkillEffectBaseObj[] items;
}
