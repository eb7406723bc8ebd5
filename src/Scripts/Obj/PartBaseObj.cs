/*
 * Serializable part record with its skill templates, which ConvertToBase turns into a PartBase
 * asset.
 */
using System;
using UnityEngine;


[Serializable]
public class PartBaseObj
{
    public string id;
    public string axiebaseID;
    public string partId;
    public string partName;
    public string specialType;
    public string partType;
    public AxieSkillBaseObjList skillBases;

    /// <summary>
    /// Creates a new PartBase instance on each call; skillBases is not copied. partType is parsed
    /// ignoring case and throws when unknown. The sprite key is the lower-cased class name, a
    /// hyphen and partType as stored, so Beast with "Horn" loads "beast-Horn".
    /// </summary>
    public PartBase ConvertToBase(AxieClass axieClassEnum)
    {
        PartBase partBase = ScriptableObject.CreateInstance<PartBase>();
        partBase.id = id;
        partBase.partId = partId;
        partBase.partClass = axieClassEnum;
        partBase.partName = partName;
        partBase.specialType = specialType;
        partBase.partType = (PartType)Enum.Parse(typeof(PartType), partType, true);
        partBase.image = ResourceHelper.LoadPartSprite(axieClassEnum.ToString().ToLower() + "-" + partType);
        return partBase;
    }
}
