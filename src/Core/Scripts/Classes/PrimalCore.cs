/*
 * Turns an owned account item into a primal core with its grade, optional enchant, base data and
 * graded effect list. ConvertFromAccountItem fills these fields in order, and the effect lookup
 * reads the base name and grade set before it. PrimalCoreObj works out the tier from the Roman
 * numeral at the end of the base name. The tier can be read as a string on each call, or as a
 * number that is computed once and then kept.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// MonoBehaviour that attaches one PrimalCoreObj to a scene object.
/// </summary>
public class PrimalCore : MonoBehaviour
{
    public PrimalCoreObj primalCoreObj;
}

[Serializable]
public class PrimalCoreBaseObj
{
    public string id;
    public string name;
    public int salvageDustQuantity;
    public string salvageItemName;
    public int salvageItemQuantity;

    /// <summary>
    /// Uses grade directly as a zero-based index into items, so grade 0 returns the first effect; a
    /// grade outside the array throws IndexOutOfRangeException.
    /// </summary>
    public PrimalEffectBaseObj RetrievePrimalEffectByGrade(int grade)
    {
        return primalEffectBases.items[grade];
    }

    public PrimalEffectBaseObjList primalEffectBases;
}

[Serializable]
public class PrimalCoreBaseObjList
{
    public PrimalCoreBaseObj[] items;
}

[Serializable]
public class PrimalCoreObj
{
    public int grade;

    public PrimalCoreBaseObj primalCoreBase;

    /// <summary>
    /// -1 means not yet computed; GetTierInt sets it once and returns the stored value from then
    /// on, with 0 meaning the name has no tier suffix.
    /// </summary>
    private int tier = -1;
    public List<PrimalEffectBaseObj> primalEffectBases;

    public PrimalEnchantBaseObj primalEnchantBase;

    public AccountItemObj accountItemObj;

    /// <summary>
    /// Loads effects by core name and grade when the list is null or empty, and otherwise returns
    /// the list as it is; primalCoreBase must already be set.
    /// </summary>
    public List<PrimalEffectBaseObj> GetPrimalEffectBases()
    {
        if (primalEffectBases == null || primalEffectBases.Count <= 0)
        {
            primalEffectBases = AxieDatabaseHelper.GetPrimalEffectBases(primalCoreBase.name, grade);
        }
        return primalEffectBases;
    }

    public string GetTier()
    {
        if (primalCoreBase.name.EndsWith(" I"))
        {
            //tier 1
            return "I";
        }
        else if (primalCoreBase.name.EndsWith(" II"))
        {
            //tier 2
            return "II";
        }
        else if (primalCoreBase.name.EndsWith(" III"))
        {
            //tier 3
            return "III";
        }
        else if (primalCoreBase.name.EndsWith(" IV"))
        {
            //tier 4
            return "IV";
        }
        else if (primalCoreBase.name.EndsWith(" V"))
        {
            //tier 5
            return "V";
        }
        else if (primalCoreBase.name.EndsWith(" VI"))
        {
            //tier 6
            return "VI";
        }
        else if (primalCoreBase.name.EndsWith(" VII"))
        {
            //tier 7
            return "VII";
        }
        else if (primalCoreBase.name.EndsWith(" VIII"))
        {
            //tier 8
            return "VIII";
        }
        else if (primalCoreBase.name.EndsWith(" IX"))
        {
            //tier 9
            return "IX";
        }
        else if (primalCoreBase.name.EndsWith(" X"))
        {
            //tier 10
            return "X";
        }
        return "";
    }

    public int GetTierInt()
    {
        // Example: for "Fire Core IV", " V" fails because the character before V is I, not a
        // space, and " IV" then sets tier 4. Later calls skip this block.
        if (tier < 0)
        {
            //calculate the tier level
            if (primalCoreBase.name.EndsWith(" I"))
            {
                //tier 1
                tier = 1;
            }
            else if (primalCoreBase.name.EndsWith(" II"))
            {
                //tier 2
                tier = 2;
            }
            else if (primalCoreBase.name.EndsWith(" III"))
            {
                //tier 3
                tier = 3;
            }
            else if (primalCoreBase.name.EndsWith(" IV"))
            {
                //tier 4
                tier = 4;
            }
            else if (primalCoreBase.name.EndsWith(" V"))
            {
                //tier 5
                tier = 5;
            }
            else if (primalCoreBase.name.EndsWith(" VI"))
            {
                //tier 6
                tier = 6;
            }
            else if (primalCoreBase.name.EndsWith(" VII"))
            {
                //tier 7
                tier = 7;
            }
            else if (primalCoreBase.name.EndsWith(" VIII"))
            {
                //tier 8
                tier = 8;
            }
            else if (primalCoreBase.name.EndsWith(" IX"))
            {
                //tier 9
                tier = 9;
            }
            else if (primalCoreBase.name.EndsWith(" X"))
            {
                //tier 10
                tier = 10;
            }
            else
            {
                //no tier
                tier = 0;
            }
        }
        return tier;
    }

    /// <summary>
    /// Does nothing unless the item base type string equals the PrimalCore enum name, so passing
    /// any other item leaves this object unchanged.
    /// </summary>
    public void ConvertFromAccountItem(AccountItemObj accountItemObj)
    {

        ItemBaseObj itemBaseObj = accountItemObj.ItemBase;
        if (itemBaseObj.type.Equals(ItemBaseType.PrimalCore.ToString()))
        {
            this.accountItemObj = accountItemObj;
            AccountItemMetadataObj gradeAccountItemMetadataObj = accountItemObj.ItemMetadatas.GetMetadataByName(ItemMetadataName.Grade.ToString());
            // The grade metadata factor is a float rounded to the nearest int, for example 2.6
            // becomes 3; missing grade metadata gives grade 0.
            grade = gradeAccountItemMetadataObj != null ? Mathf.RoundToInt(gradeAccountItemMetadataObj.factor) : 0;
            AccountItemMetadataObj enchantAccountItemMetadataObj = accountItemObj.ItemMetadatas.GetMetadataByName(ItemMetadataName.Enchant.ToString());
            // Without enchant metadata, primalEnchantBase keeps whatever value it already held.
            if (enchantAccountItemMetadataObj != null)
            {
                primalEnchantBase = AxieDatabaseHelper.GetPrimalEnchantBaseByEnchantMetadata(enchantAccountItemMetadataObj);
            }
            // Must run before GetPrimalEffectBases, because that lookup reads this base's name
            // together with the grade set above.
            primalCoreBase = AxieDatabaseHelper.GetPrimalCoreBase(itemBaseObj.name);
            GetPrimalEffectBases();
        }
    }
}
