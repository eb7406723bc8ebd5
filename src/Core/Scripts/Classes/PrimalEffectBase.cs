/*
 * Holds one primal effect record and resolves its type lazily from the text name, caching the
 * parsed enum in effectType.
 */
using System;
using UnityEngine;

[Serializable]
public class PrimalEffectBaseObj
{
    public string id;
    public int grade;
    public PrimalEffectType effectType;
    public string primalEffectType;
    public float factor;
    public string primalCoreName;

    /// <summary>
    /// While effectType is None, each call parses primalEffectType again. A null, empty or unknown
    /// name makes Enum.Parse throw.
    /// </summary>
    public PrimalEffectType GetEffectType()
    {
        if (effectType.Equals(PrimalEffectType.None))
        {
            effectType = (PrimalEffectType)Enum.Parse(typeof(PrimalEffectType), primalEffectType);
        }
        return effectType;
    }

    /// <summary>
    /// Copies the fields into a state header and passes the type as its text name, not as the enum.
    /// </summary>
    public PrimalCoreStateHeader ConvertToStateData()
    {
        return new PrimalCoreStateHeader { id=id, grade = grade, primalCoreName = primalCoreName, primalEffectType = primalEffectType,  factor=factor};
    }
}

[Serializable]
public class PrimalEffectBaseObjList
{
    public PrimalEffectBaseObj[] items;
}
