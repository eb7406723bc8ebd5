/*
 * Serializable mail records whose reward items come either as an array or as one name and quantity
 * pair. GetRewardItems turns both shapes into a single array. Each reward item then resolves its
 * name and count from whichever of its alternate fields is filled.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class AccountMailObj
{
    public string id;
    public string accountWalletID;
    public long timestamp;
    public long expiryDate;
    public string sender;
    public string subject;
    public string body;
    public int rewardShard;
    public int rewardGem;
    public string rewardItemName;
    public int rewardItemQuantity;
    public AccountMailRewardItemObj[] rewardItems;
    public int active;
    public int collected;

    /// <summary>
    /// A non-empty rewardItems array wins. Otherwise the single pair is wrapped if it has a name
    /// and a positive quantity. Otherwise the result is an empty array, never null.
    /// </summary>
    public AccountMailRewardItemObj[] GetRewardItems()
    {
        if (rewardItems != null && rewardItems.Length > 0)
        {
            return rewardItems;
        }

        if (!string.IsNullOrEmpty(rewardItemName) && rewardItemQuantity > 0)
        {
            return new AccountMailRewardItemObj[]
            {
                new AccountMailRewardItemObj(rewardItemName, rewardItemQuantity)
            };
        }

        return new AccountMailRewardItemObj[0];
    }
}

[Serializable]
public class AccountMailRewardItemObj
{
    public string itemName;
    public string rewardItemName;
    public string name;
    public int quantity;
    public int rewardItemQuantity;

    public AccountMailRewardItemObj()
    {
    }

    public AccountMailRewardItemObj(string itemName, int quantity)
    {
        this.itemName = itemName;
        this.quantity = quantity;
    }

    /// <summary>
    /// Checks itemName, then rewardItemName, then name; it can still return null or empty when all
    /// three are unset.
    /// </summary>
    public string GetDisplayName()
    {
        if (!string.IsNullOrEmpty(itemName))
        {
            return itemName;
        }

        if (!string.IsNullOrEmpty(rewardItemName))
        {
            return rewardItemName;
        }

        return name;
    }

    /// <summary>
    /// quantity is used only when positive; otherwise rewardItemQuantity is returned as is,
    /// including zero.
    /// </summary>
    public int GetQuantity()
    {
        if (quantity > 0)
        {
            return quantity;
        }

        return rewardItemQuantity;
    }
}

[Serializable]
public class AccountMailObjList
{
    public List<AccountMailObj> items;
}
