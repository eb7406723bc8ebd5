/*
 * Serializable template for a meta item: its crafting, upgrade and salvage settings, trait and
 * special counts, and the trait templates it allows.
 */
using System;

[Serializable]
public class MetaBaseObj
{
    public string name;
    public string type;
    public string affinity;
    public int craftable;
    public int essenceRequired;
    public int shardRequired;
    public int grade;
    public int traitsNo;
    public int specialsNo;
    public int upgradable;
    public int upgradeEssenceRequired;
    public int upgradeShardRequired;
    public float upgradeRate;
    public int salvagable;
    public int salvageReturn;
    public MetaTraitBaseObjList metaTraitBases;

    /// <summary>
    /// Linear search that returns the first trait template whose type string exactly equals the
    /// enum name, case-sensitive, or null when none matches. metaTraitBases and its items must be
    /// non-null.
    /// </summary>
    public MetaTraitBaseObj FindMetaTraitBase(MetaTraitType type)
    {
        foreach (MetaTraitBaseObj metaTraitBase in metaTraitBases.items)
        {
            if (type.ToString().Equals(metaTraitBase.type))
            {
                return metaTraitBase;
            }
        }

        return null;
    }
}
