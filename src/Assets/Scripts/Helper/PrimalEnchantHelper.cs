/*
 * Holds the fixed crystal count an enchant needs, and maps each Break enchant type to the gem type
 * it targets.
 */
using System.Collections.Generic;
using UnityEngine;

public class PrimalEnchantHelper {
    private static int ENCHANT_CRYSTAL_REQUIRED = 3;
    private static Dictionary<PrimalEnchantType, AxieGemType> axieGemTypeMap = new Dictionary<PrimalEnchantType, AxieGemType> {
        { PrimalEnchantType.BreakMoon, AxieGemType.Moon },
        { PrimalEnchantType.BreakStar, AxieGemType.Star },
        { PrimalEnchantType.BreakSun, AxieGemType.Sun },
        { PrimalEnchantType.BreakPower, AxieGemType.Power },
        { PrimalEnchantType.BreakRandom, AxieGemType.Random }
    };

    public static int GetEnchantCrystalRequired() {
        return ENCHANT_CRYSTAL_REQUIRED;
    }

    public static AxieGemType GetAxieGemTypeByEnchantType(PrimalEnchantType primalEnchantType) {
        // Only the five Break types are mapped; a type not in the map makes the indexer throw
        // KeyNotFoundException.
        return axieGemTypeMap[primalEnchantType];
    }
}
