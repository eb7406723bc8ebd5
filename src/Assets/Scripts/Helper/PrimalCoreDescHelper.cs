/*
 * Maps each primal effect type to a display label and to a format string for its factor. It uses
 * two static dictionaries that hold the same keys.
 */
using System.Collections.Generic;
using UnityEngine;

public class PrimalCoreDescHelper {
    /// <summary>
    /// Labels are not always the enum name; for example, StealHealth shows as Lifesteal and
    /// BreakShield as Shieldbreak.
    /// </summary>
    private static Dictionary<PrimalEffectType, string> primalEffectTypeName = new Dictionary<PrimalEffectType, string> {
        { PrimalEffectType.Damage, "Damage" },
        { PrimalEffectType.Shield, "Shield" },
        { PrimalEffectType.Heal, "Heal" },
        { PrimalEffectType.StealHealth, "Lifesteal" },
        { PrimalEffectType.BreakShield, "Shieldbreak" },
        { PrimalEffectType.DestroyMoon, "Destroy Moon" },
        { PrimalEffectType.DestroyStar, "Destroy Star" },
        { PrimalEffectType.DestroySun, "Destroy Sun" },
        { PrimalEffectType.DestroyRandom, "Destroy Random" },
        { PrimalEffectType.GainMoon, "Gain Moon" },
        { PrimalEffectType.GainStar, "Gain Star" },
        { PrimalEffectType.GainSun, "Gain Sun" },
        { PrimalEffectType.GainRandom, "Gain Random" },
        { PrimalEffectType.StealMoon, "Steal Moon" },
        { PrimalEffectType.StealStar, "Steal Star" },
        { PrimalEffectType.StealSun, "Steal Sun" },
        { PrimalEffectType.StealRandom, "Steal Random" },
        { PrimalEffectType.None, "None" }
    };
    /// <summary>
    /// The first five effects format the factor as a whole percentage, so 0.25 becomes 25%. The gem
    /// effects show two decimals and an x, so 1.5 becomes 1.50x. None prints the raw value.
    /// </summary>
    private static Dictionary<PrimalEffectType, string> primalEffectFactorFormat = new Dictionary<PrimalEffectType, string> {
        { PrimalEffectType.Damage, "{0:0%}" },
        { PrimalEffectType.Shield, "{0:0%}" },
        { PrimalEffectType.Heal, "{0:0%}" },
        { PrimalEffectType.StealHealth, "{0:0%}" },
        { PrimalEffectType.BreakShield, "{0:0%}" },
        { PrimalEffectType.DestroyMoon, "{0:0.00}x" },
        { PrimalEffectType.DestroyStar, "{0:0.00}x" },
        { PrimalEffectType.DestroySun, "{0:0.00}x" },
        { PrimalEffectType.DestroyRandom, "{0:0.00}x" },
        { PrimalEffectType.GainMoon, "{0:0.00}x" },
        { PrimalEffectType.GainStar, "{0:0.00}x" },
        { PrimalEffectType.GainSun, "{0:0.00}x" },
        { PrimalEffectType.GainRandom, "{0:0.00}x" },
        { PrimalEffectType.StealMoon, "{0:0.00}x" },
        { PrimalEffectType.StealStar, "{0:0.00}x" },
        { PrimalEffectType.StealSun, "{0:0.00}x" },
        { PrimalEffectType.StealRandom, "{0:0.00}x" },
        { PrimalEffectType.None, "{0}" }
    };

    public static string GetPrimalCoreDesc(PrimalEffectType primalEffectType) {
        // The indexer throws KeyNotFoundException for a type missing from the map, so a new enum
        // value needs an entry in both dictionaries.
        return primalEffectTypeName[primalEffectType];
    }

    public static string GetPrimalEffectFactorFormat(PrimalEffectType primalEffectType) {
        // Returns only the pattern, with {0} as the placeholder where the factor goes.
        return primalEffectFactorFormat[primalEffectType];
    }
}
