/*
 * Holds an item base's metadata entries and finds one of them by name.
 */
using System;

using UnityEngine;
using UnityEngine.Networking;

[System.Serializable]
public class ItemBaseMetadataObjList
{
    public ItemBaseMetadataObj[] items;

    /// <summary>
    /// Searches linearly, comparing each entry's name case-sensitively with the enum value's name,
    /// and returns the first match, or null when items is null or nothing matches.
    /// </summary>
    public ItemBaseMetadataObj GetItemBaseMetadataByName(ItemMetadataName name)
    {
        if (items != null)
        {
            foreach (var obj in items)
            {
                if (obj.name.Equals(name.ToString()))
                {
                    return obj;
                }
            }
        }
        
        return null;
    }
}
