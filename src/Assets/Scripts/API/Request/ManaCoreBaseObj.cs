/*
 * Defines a mana core with its color, salvage yields and effect list, and picks the effects of one
 * grade in a fixed order. The ordering relies on ManaCoreEffectBaseObj.GetEffectType, so effects
 * whose type text fails to parse all sort as None.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class ManaCoreBaseObj
{
    public string id;
    public string name;
    public string manaColor;
    public int salvageDustQuantity;
    public string salvageItemName;
    public int salvageItemQuantity;

    public ManaCoreEffectBaseObjList manaCoreEffectBases;

    /// <summary>
    /// Returns a new list, which is empty when there are no effects or none match, and skips null
    /// entries.
    /// </summary>
    public List<ManaCoreEffectBaseObj> RetrieveManaEffectByGrade(int grade)
    {
        List<ManaCoreEffectBaseObj> result = new List<ManaCoreEffectBaseObj>();
        if (this.manaCoreEffectBases == null || this.manaCoreEffectBases.items == null)
        {
            return result;
        }

        foreach (var item in this.manaCoreEffectBases.items)
        {
            if (item != null && item.grade == grade)
            {
                result.Add(item);
            }
        }

        // Sorts by threshold ascending, then by effect type enum value, then by id ordinally,
        // since List.Sort is unstable and ties would otherwise come out in any order. Example: two
        // GainSun effects at threshold 5 with ids b1 and a2 come out as a2, then b1.
        result.Sort((ManaCoreEffectBaseObj x, ManaCoreEffectBaseObj y) =>
        {
            int thresholdComparison = x.threshold.CompareTo(y.threshold);
            if (thresholdComparison != 0)
            {
                return thresholdComparison;
            }

            int effectTypeComparison = x.GetEffectType().CompareTo(y.GetEffectType());
            if (effectTypeComparison != 0)
            {
                return effectTypeComparison;
            }

            return String.CompareOrdinal(x.id, y.id);
        });

        return result;
    }
}
