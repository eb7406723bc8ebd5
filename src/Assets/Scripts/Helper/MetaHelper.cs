/*
 * Answers queries about metas and axies: whether a meta's special traits include a given type and
 * with what factor, which of three meta type names an axie's class maps to, and whether a meta's
 * base type matches that name. It also picks a first axie by searching the default team, then the
 * selected team, then the edit team. Axie class comes from base data when present, otherwise from
 * parsing the axie's type string.
 */
using System;
using System.Collections.Generic;
using DigitalRubyShared;
using UnityEngine;

public class MetaHelper : MonoBehaviour
{
	public const string CresenceMetaType = "Cresence";
	public const string FieryMetaType = "Fiery";
	public const string GlacierMetaType = "Glacier";
	/// <summary>
	/// A null meta, meta object or specials list counts as having no perk.
	/// </summary>
	public static bool HasSpecialPerk(Meta meta, MetaTraitType metaTraitType)
	{
		if (meta != null && meta.metaObj != null && meta.metaObj.specials != null)
		{
			foreach (MetaTraitObj item in meta.metaObj.specials)
			{
				if (item.GetMetaTraitType().Equals(metaTraitType))
				{
					return true;
				}
			}
		}
		return false;
	}
	/// <summary>
	/// Returns the factor of the first matching special, so later duplicates are ignored; 0 is
	/// returned both for absent perks and null input, and cannot be told apart from a real factor
	/// of 0.
	/// </summary>
	public static float GetPerkFactor(Meta meta, MetaTraitType metaTraitType)
	{
		if (meta != null && meta.metaObj != null && meta.metaObj.specials != null)
		{
			foreach (MetaTraitObj item in meta.metaObj.specials)
			{
				if (item.GetMetaTraitType().Equals(metaTraitType))
				{
					return item.factor;
				}
			}
		}
		return 0f;
	}
	public static string GetMetaTypeForAxie(Axie axie)
	{
		return GetMetaTypeForAxieClass(GetAxieClass(axie));
	}
	public static string GetMetaTypeForAxieClass(AxieClass axieClass)
	{
		// Nine classes map to three types; None or any other class gives null, which
		// IsMetaBaseType rejects.
		switch (axieClass)
		{
			case AxieClass.Plant:
			case AxieClass.Reptile:
			case AxieClass.Dusk:
				return CresenceMetaType;
			case AxieClass.Beast:
			case AxieClass.Bug:
			case AxieClass.Mech:
				return FieryMetaType;
			case AxieClass.Aquatic:
			case AxieClass.Bird:
			case AxieClass.Dawn:
				return GlacierMetaType;
			default:
				return null;
		}
	}
	/// <summary>
	/// Each source yields its first non-null axie, skipping null entries; the selected team is
	/// tried only when one exists, and null is returned only if all three sources have none.
	/// </summary>
	public static Axie GetFirstAxieInGuidanceTeam()
	{
		Axie firstAxie = GetFirstAxie(AxieSessionHelper.GetDefaultTeamAxies());
		if (firstAxie != null)
		{
			return firstAxie;
		}

		TeamSetupObj selectedTeam = AxieSessionHelper.GetSelectedTeam();
		if (selectedTeam != null)
		{
			firstAxie = GetFirstAxie(AxieSessionHelper.GetTeamAxies(selectedTeam));
			if (firstAxie != null)
			{
				return firstAxie;
			}
		}

		return GetFirstAxie(AxieSessionHelper.GetCurrentEditTeamAxies());
	}
	public static bool IsMetaCompatibleWithAxie(MetaObj meta, Axie axie)
	{
		return meta != null && IsMetaBaseCompatibleWithAxie(meta.metaBaseObj, axie);
	}
	public static bool IsMetaBaseCompatibleWithAxie(MetaBaseObj metaBase, Axie axie)
	{
		string targetMetaType = GetMetaTypeForAxie(axie);
		return IsMetaBaseType(metaBase, targetMetaType);
	}
	public static bool IsMetaBaseType(MetaBaseObj metaBase, string targetMetaType)
	{
		// The comparison ignores case, so a base type of "fiery" matches FieryMetaType.
		return metaBase != null
			&& !string.IsNullOrEmpty(targetMetaType)
			&& string.Equals(metaBase.type, targetMetaType, StringComparison.OrdinalIgnoreCase);
	}
	private static AxieClass GetAxieClass(Axie axie)
	{
		if (axie != null && axie.axieBase != null)
		{
			return axie.axieBase.axieClass;
		}
		// Reached only without base data; parsing ignores case, so "beast" gives AxieClass.Beast.
		if (axie != null && !string.IsNullOrEmpty(axie.type) && Enum.TryParse(axie.type, true, out AxieClass parsedAxieClass))
		{
			return parsedAxieClass;
		}
		return AxieClass.None;
	}
	private static Axie GetFirstAxie(List<Axie> axies)
	{
		if (axies == null)
		{
			return null;
		}
		for (int axieIndex = 0; axieIndex < axies.Count; axieIndex++)
		{
			Axie axie = axies[axieIndex];
			if (axie != null)
			{
				return axie;
			}
		}
		return null;
	}
}
