/*
 * Builds a meta crystal instance from an account item. It finds the template by item name and
 * sorts metadata entries named "Traits" or "Specials" into two lists of MetaTraitObj. The modifier
 * methods fold the modifiers of traits only; specials are not read here. Those methods need
 * traits, which is set only when the item type is MetaCrystal.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class MetaObj
{
    public MetaBaseObj metaBaseObj;
    public List<MetaTraitObj> traits;
    public List<MetaTraitObj> specials;
    public AccountItemObj accountItemObj;

    /// <summary>
    /// The type check is exact and case-sensitive. ItemBase, its type and ItemMetadatas with its
    /// items must all be non-null.
    /// </summary>
    public MetaObj(AccountItemObj accountItemObj)
    {
        ItemBaseObj itemBase = accountItemObj.ItemBase;
        if (itemBase.type.Equals(ItemBaseType.MetaCrystal.ToString()))
        {
            MetaBaseObj metaBaseObj = AxieDatabaseHelper.GetMetaBase(itemBase.name);
            this.metaBaseObj = metaBaseObj;
            this.accountItemObj = accountItemObj;

            traits = new List<MetaTraitObj>();
            specials = new List<MetaTraitObj>();

            foreach (AccountItemMetadataObj metadataObj in accountItemObj.ItemMetadatas.items)
            {
                // A trait object is built for every metadata entry, but only entries named exactly
                // "Traits" or "Specials" are kept.
                MetaTraitObj metaTraitObj = new MetaTraitObj(metadataObj);
                if (metadataObj.name.Equals("Traits"))
                {
                    traits.Add(metaTraitObj);
                }
                else if (metadataObj.name.Equals("Specials"))
                {
                    specials.Add(metaTraitObj);
                }
            }
        }
    }

    public StatModifier GetPassiveBuffModifiers()
    {
        StatModifier statModifier = new StatModifier();
        foreach (MetaTraitObj metaTraitObj in traits)
        {
            statModifier.MergeModifier(metaTraitObj.GetPassiveBuffModifiers());
        }

        return statModifier;
    }

    /// <summary>
    /// Unlike the other methods, this returns one unmerged modifier per trait, in trait order, so
    /// each swap stays separate.
    /// </summary>
    public List<StatModifier> GetPassiveSelfSwapModifiers()
    {
        List<StatModifier> statModifiers = new List<StatModifier>();
        foreach (MetaTraitObj metaTraitObj in traits)
        {
            statModifiers.Add(metaTraitObj.GetPassiveSelfSwapModifiers());
        }

        return statModifiers;
    }

    public StatModifier GetPassiveEnemyDebuffModifiers()
    {
        StatModifier statModifier = new StatModifier();
        foreach (MetaTraitObj metaTraitObj in traits)
        {
            statModifier.MergeModifier(metaTraitObj.GetPassiveEnemyDebuffModifiers());
        }

        return statModifier;
    }

    public BoardModifier GetPassiveBoardModifiers()
    {
        BoardModifier boardModifier = new BoardModifier();
        foreach (MetaTraitObj metaTraitObj in traits)
        {
            boardModifier.MergeModifier(metaTraitObj.GetPassiveBoardModifiers());
        }

        return boardModifier;
    }
}
