/*
 * Holds two static tables keyed by meta trait type, one with display names and one with composite
 * format strings for descriptions, and two accessors that index them directly. The format strings
 * are returned unformatted, so a caller must pass them to string.Format with three values: the
 * first shown on its own and the next two as a bracketed range. Both tables must list the same
 * trait types, since each accessor reads only its own table.
 */
using System.Collections.Generic;
using System.Linq;

public class MetaDescHelper
{
	/// <summary>
	/// Display names for every trait type; a type added to the enum but not here makes
	/// GetMetaTraitName throw KeyNotFoundException rather than fall back to anything.
	/// </summary>
	private static Dictionary<MetaTraitType, string> metaTraitTypeName = new Dictionary<MetaTraitType, string>
	{
		{ MetaTraitType.IncHealth, "Increase Health" },
		{ MetaTraitType.IncSpeed, "Increase Speed" },
		{ MetaTraitType.IncSkill, "Increase Skill" },
		{ MetaTraitType.IncMorale, "Increase Morale" },
		{ MetaTraitType.DecHealth, "Decrease enemy Health" },
		{ MetaTraitType.DecSpeed, "Decrease enemy Speed" },
		{ MetaTraitType.DecSkill, "Decrease enemy Skill" },
		{ MetaTraitType.DecMorale, "Decrease enemy Morale" },
		{ MetaTraitType.SwapHealthToSpeed, "Swap Health to Speed" },
		{ MetaTraitType.SwapHealthToSkill, "Swap Health to Skill" },
		{ MetaTraitType.SwapHealthToMorale, "Swap Health to Morale" },
		{ MetaTraitType.SwapSpeedToHealth, "Swap Speed to Health" },
		{ MetaTraitType.SwapSpeedToSkill, "Swap Speed to Skill" },
		{ MetaTraitType.SwapSpeedToMorale, "Swap Speed to Morale" },
		{ MetaTraitType.SwapSkillToHealth, "Swap Skill to Health" },
		{ MetaTraitType.SwapSkillToSpeed, "Swap Skill to Speed" },
		{ MetaTraitType.SwapSkillToMorale, "Swap Skill to Morale" },
		{ MetaTraitType.SwapMoraleToHealth, "Swap Morale to Health" },
		{ MetaTraitType.SwapMoraleToSpeed, "Swap Morale to Speed" },
		{ MetaTraitType.SwapMoraleToSkill, "Swap Morale to Skill" },
		{ MetaTraitType.IncMaxHealth, "Increase Max Health" },
		{ MetaTraitType.IncDamage, "Increase Damage Power" },
		{ MetaTraitType.IncHealPower, "Increase Healing Power" },
		{ MetaTraitType.IncShieldPower, "Increase Shielding Power" },
		{ MetaTraitType.IncDodgeRate, "Increase Dodge Rate" },
		{ MetaTraitType.IncAccuracyRate, "Increase Accuracy Rate" },
		{ MetaTraitType.IncSkillAffinity, "Increase Skill Affinity" },
		{ MetaTraitType.IncCriticalRate, "Increase Critical Rate" },
		{ MetaTraitType.IncDefenseRate, "Increase Defense Rate" },
		{ MetaTraitType.IncSun, "Increased Sun Spawn Rate" },
		{ MetaTraitType.IncMoon, "Increased Moon Spawn Rate" },
		{ MetaTraitType.IncStar, "Increased Star Spawn Rate" },
		{ MetaTraitType.IncPower, "Increased Power Spawn Rate" },
		{ MetaTraitType.MightSurge, "Might Surge" },
		{ MetaTraitType.HealSurge, "Heal Surge" },
		{ MetaTraitType.ShieldSurge, "Shield Surge" },
		{ MetaTraitType.Berserker, "Berserker" },
		{ MetaTraitType.ShieldBash, "Shield Bash" },
		{ MetaTraitType.Piercer, "Piercer" },
		{ MetaTraitType.Overheal, "Overheal" },
		{ MetaTraitType.Assassin, "Assassin" },
	};
	/// <summary>
	/// The formats fall into families that expect different value scales: the stat and swap traits
	/// print raw numbers, the rate and perk traits use the "0%" custom format, which multiplies by
	/// 100 and rounds (0.125 shows as "13%"), and the spawn traits print the raw number with a
	/// literal percent sign (5 shows as "5%"), so those values must already be in percent. Piercer
	/// uses only {0}, and string.Format ignores the extra range arguments it is given.
	/// </summary>
	private static Dictionary<MetaTraitType, string> metaTraitDescriptionFormat = new Dictionary<MetaTraitType, string>
	{
		{ MetaTraitType.IncHealth, "{0} [{1}-{2}]" },
		{ MetaTraitType.IncSpeed, "{0} [{1}-{2}]" },
		{ MetaTraitType.IncSkill, "{0} [{1}-{2}]" },
		{ MetaTraitType.IncMorale, "{0} [{1}-{2}]" },
		{ MetaTraitType.DecHealth, "{0} [{1}-{2}]" },
		{ MetaTraitType.DecSpeed, "{0} [{1}-{2}]" },
		{ MetaTraitType.DecSkill, "{0} [{1}-{2}]" },
		{ MetaTraitType.DecMorale, "{0} [{1}-{2}]" },
		{ MetaTraitType.SwapHealthToSpeed, "{0} [{1}-{2}]" },
		{ MetaTraitType.SwapHealthToSkill, "{0} [{1}-{2}]" },
		{ MetaTraitType.SwapHealthToMorale, "{0} [{1}-{2}]" },
		{ MetaTraitType.SwapSpeedToHealth, "{0} [{1}-{2}]" },
		{ MetaTraitType.SwapSpeedToSkill, "{0} [{1}-{2}]" },
		{ MetaTraitType.SwapSpeedToMorale, "{0} [{1}-{2}]" },
		{ MetaTraitType.SwapSkillToHealth, "{0} [{1}-{2}]" },
		{ MetaTraitType.SwapSkillToSpeed, "{0} [{1}-{2}]" },
		{ MetaTraitType.SwapSkillToMorale, "{0} [{1}-{2}]" },
		{ MetaTraitType.SwapMoraleToHealth, "{0} [{1}-{2}]" },
		{ MetaTraitType.SwapMoraleToSpeed, "{0} [{1}-{2}]" },
		{ MetaTraitType.SwapMoraleToSkill, "{0} [{1}-{2}]" },
		{ MetaTraitType.IncMaxHealth, "{0:0%} [{1:0%}-{2:0%}]" },
		{ MetaTraitType.IncDamage, "{0:0%} [{1:0%}-{2:0%}]" },
		{ MetaTraitType.IncHealPower, "{0:0%} [{1:0%}-{2:0%}]" },
		{ MetaTraitType.IncShieldPower, "{0:0%} [{1:0%}-{2:0%}]" },
		{ MetaTraitType.IncDodgeRate, "{0:0%} [{1:0%}-{2:0%}]" },
		{ MetaTraitType.IncAccuracyRate, "{0:0%} [{1:0%}-{2:0%}]" },
		{ MetaTraitType.IncSkillAffinity, "{0:0%} [{1:0%}-{2:0%}]" },
		{ MetaTraitType.IncCriticalRate, "{0:0%} [{1:0%}-{2:0%}]" },
		{ MetaTraitType.IncDefenseRate, "{0:0%} [{1:0%}-{2:0%}]" },
		{ MetaTraitType.IncSun, "{0}% [{1}%-{2}%]" },
		{ MetaTraitType.IncMoon, "{0}% [{1}%-{2}%]" },
		{ MetaTraitType.IncStar, "{0}% [{1}%-{2}%]" },
		{ MetaTraitType.IncPower, "{0}% [{1}%-{2}%]" },
		{ MetaTraitType.MightSurge, "Increase {0:0%} [{1:0%}-{2:0%}] Damage every 20 mana" },
		{ MetaTraitType.HealSurge, "Increase {0:0%} [{1:0%}-{2:0%}] Healing every 20 mana" },
		{ MetaTraitType.ShieldSurge, "Increase {0:0%} [{1:0%}-{2:0%}] Shielding every 20 mana" },
		{ MetaTraitType.Berserker, "Increase {0:0%} [{1:0%}-{2:0%}] Damage every 10% lost health" },
		{ MetaTraitType.ShieldBash, "Attacks deal {0:0%} [{1:0%}-{2:0%}] Damage from Shield" },
		{ MetaTraitType.Piercer, "{0:0%} excessive Shieldbreak turns into Damage on enemy" },
		{ MetaTraitType.Overheal, "{0:0%} [{1:0%}-{2:0%}] Heal beyond Max Health becomes Shield" },
		{ MetaTraitType.Assassin, "Attacks ignore {0:0%} [{1:0%}-{2:0%}] of Defense Rate" },
	};
	/// <summary>
	/// Indexer lookup, so a trait type with no entry throws instead of returning null or an empty
	/// name.
	/// </summary>
	public static string GetMetaTraitName(MetaTraitType metaTraitType)
	{
		return metaTraitTypeName[metaTraitType];
	}
	/// <summary>
	/// Returns the template, not finished text, and throws like the name lookup for an unlisted
	/// type; for example, formatting the IncDamage entry with 0.12, 0.1 and 0.2 gives "12%
	/// [10%-20%]", and the IncSun entry with 5, 2 and 8 gives "5% [2%-8%]".
	/// </summary>
	public static string GetMetaTraitDesc(MetaTraitType metaTraitType)
	{
		return metaTraitDescriptionFormat[metaTraitType];
	}
}
