/*
 * Serializable item holdings that pair stock counts with an item base, whose id may arrive in
 * either of two fields. NormalizeItemBaseId copies one id field into the other, or takes
 * ItemBase.id when both are empty. GetItemBaseId reads them back with accountItemItemBaseId
 * preferred. The quantity helpers all derive from quantity minus quantityOnSale.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class AccountItemObj
{
    public string id;
    public int quantity;
    public int quantityOnSale;
    public string accountItemItemBaseId;
    public string itemBaseID;
    public string accountItemAccountWalletId;

    public ItemBaseObj ItemBase;
    public AccountItemMetadataObjList ItemMetadatas;

    /// <summary>
    /// Result is negative, zero or positive for sorting ascending by rank, and an item without
    /// ItemBase counts as rank 1; for example, rank 3 against a missing ItemBase gives 2.
    /// </summary>
    public int CompareByRank(AccountItemObj targetItem)
    {
        int currentRank = ItemBase != null ? ItemBase.rank : 1;
        int targetRank = targetItem.ItemBase != null ? targetItem.ItemBase.rank : 1;
        return currentRank - targetRank;
    }

    public string GetItemBaseId()
    {
        if (string.IsNullOrEmpty(accountItemItemBaseId))
        {
            return itemBaseID;
        }
        return accountItemItemBaseId;
    }

    /// <summary>
    /// If both ids are already set they stay as they are, even when they differ.
    /// </summary>
    public void NormalizeItemBaseId()
    {
        if (string.IsNullOrEmpty(accountItemItemBaseId) && string.IsNullOrEmpty(itemBaseID) && ItemBase != null && !string.IsNullOrEmpty(ItemBase.id))
        {
            accountItemItemBaseId = ItemBase.id;
            itemBaseID = ItemBase.id;
            return;
        }

        if (string.IsNullOrEmpty(accountItemItemBaseId))
        {
            accountItemItemBaseId = itemBaseID;
        }

        if (string.IsNullOrEmpty(itemBaseID))
        {
            itemBaseID = accountItemItemBaseId;
        }
    }

    /// <summary>
    /// Goes negative when quantityOnSale exceeds quantity; for example, 5 held with 2 on sale gives
    /// 3.
    /// </summary>
    public int GetAvailableQuantity()
    {
        return quantity - quantityOnSale;
    }

    public bool HasAvailableQuantity()
    {
        return GetAvailableQuantity() > 0;
    }

    /// <summary>
    /// True only when nothing is free and some units are listed: quantity 2 with 2 on sale gives
    /// true, quantity 3 with 2 on sale gives false.
    /// </summary>
    public bool IsOnSale()
    {
        return GetAvailableQuantity() <= 0 && quantityOnSale > 0;
    }
}

[Serializable]
public class AccountItemObjList
{
    public List<AccountItemObj> items;
}
