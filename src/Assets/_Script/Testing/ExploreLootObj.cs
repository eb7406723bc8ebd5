/*
 * Serializable loot entry pairing an item name with how many of that item.
 */
using System;

[Serializable]
public class ExploreLootObj
{
    public string itemName;
    public int quantity;
}
