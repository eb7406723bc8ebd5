/*
 * Builds marketplace display text: a grade suffix, and an item name that, for morph scrolls, is
 * followed by the part name found through the item's Part metadata.
 */
using System;
using Spine;
using Spine.Unity;
using UnityEngine;

public class MarketplaceHelper : MonoBehaviour
{
	public static string FormatGrade(int grade)
	{
		// Zero or negative grades give no suffix, while grade 3 gives "+3".
		if (grade <= 0)
		{
			return "";
		}
		return $"+{grade}";
	}
	public static string GetMarketplaceItemName(ItemBaseObj itemBaseRef)
	{
		return itemBaseRef.name;
	}
	public static string GetMarketplaceItemName(AccountItemObj accountItemRef)
	{
		ItemBaseObj itemBase = accountItemRef.ItemBase;
		// The type is stored as a string, so it is compared to the enum's name.
		if (itemBase.type.Equals(ItemBaseType.MorphScroll.ToString()))
		{
			AccountItemMetadataObj itemMetadata = accountItemRef.ItemMetadatas.GetMetadataByName(ItemMetadataName.Part.ToString());
			if (itemMetadata != null)
			{
				PartBase part = AxieDatabaseHelper.GetPartBase(itemMetadata.value);
				if (part != null)
				{
					return $"{itemBase.name} ({part.partName})";
				}
			}
		}
		// Plain name fallback: not a morph scroll, no Part metadata, or no part for its value.
		return itemBase.name;
	}
}
