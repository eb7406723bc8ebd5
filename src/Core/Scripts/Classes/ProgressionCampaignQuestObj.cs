/*
 * Describes the data exchanged for a day-based progression quest campaign: quest definitions,
 * their requirements and rewards, the player's claim status, and the claim request and response.
 * Requirements and reward bundles arrive as JSON text inside each quest and are parsed on demand
 * through ProgressionJsonHelper. Claim responses carry their rewards as a ready array.
 * ProgressionRewardBundleObj also classifies each reward and derives the sprite key used to show
 * it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ProgressionCampaignQuestObj
{
    public string id;
    public string campaignId;
    public int day;
    public int index;
    public string title;
    public string description;
    public string requirements;
    public string rewardBundle;
    public string ctaTarget;
    public int isEnabled;
    public long startDate;
    public long endDate;

    /// <summary>
    /// Parses the requirements text anew on every call. Nothing is cached, so repeated calls return
    /// separate lists.
    /// </summary>
    public List<ProgressionQuestRequirementObj> GetRequirements()
    {
        return ProgressionJsonHelper.FromJsonArray<ProgressionQuestRequirementObj>(requirements);
    }

    public List<ProgressionRewardBundleObj> GetRewardBundle()
    {
        return ProgressionJsonHelper.FromJsonArray<ProgressionRewardBundleObj>(rewardBundle);
    }
}

[Serializable]
public class ProgressionQuestRequirementObj
{
    public string field;
    /// <summary>
    /// The @ prefix lets the C# keyword operator serve as the field name, so a JSON key named
    /// operator maps onto it.
    /// </summary>
    public string @operator;
    public int value;
    public string completionSource;

    public string GetOperator()
    {
        return @operator;
    }
}

[Serializable]
public class ProgressionRewardBundleObj
{
    public string type;
    public string key;
    public int quantity;

    /// <summary>
    /// Type checks ignore case, so "Currency" and "CURRENCY" both count. A null or empty type is
    /// neither currency nor item.
    /// </summary>
    public bool IsCurrency()
    {
        return !string.IsNullOrEmpty(type) && type.Equals("currency", StringComparison.OrdinalIgnoreCase);
    }

    public bool IsItem()
    {
        return !string.IsNullOrEmpty(type) && type.Equals("item", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Maps a reward key to a sprite name. The explicit names are checked first, in order, ignoring
    /// case. A null or empty key gives an empty string.
    /// </summary>
    public string GetSpriteKey()
    {
        if (string.IsNullOrEmpty(key))
        {
            return "";
        }

        if (key.Equals("RainbowGem", StringComparison.OrdinalIgnoreCase))
        {
            return "Gem";
        }

        if (key.Equals("Shard", StringComparison.OrdinalIgnoreCase))
        {
            return "Shard";
        }

        // This is a substring match, so any key containing Energy, such as "Energy Refill", maps
        // to Energy. Because it runs before the remaining exact checks, a key that also contains
        // Energy never reaches them.
        if (key.IndexOf("Energy", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return "Energy";
        }

        if (key.Equals("Meta Fragment", StringComparison.OrdinalIgnoreCase))
        {
            return "MetaFragment";
        }

        if (key.Equals("Primal Dust", StringComparison.OrdinalIgnoreCase))
        {
            return "PrimalDust";
        }

        if (key.Equals("Primal Chest", StringComparison.OrdinalIgnoreCase))
        {
            return "PrimalChest";
        }

        if (key.Equals("Authority Charm", StringComparison.OrdinalIgnoreCase))
        {
            return "AuthCharm";
        }

        if (key.Equals("Honor Plate", StringComparison.OrdinalIgnoreCase))
        {
            return "HonorCore";
        }

        // The fallback strips spaces and parentheses but keeps case, so "Primal Key (Rare)"
        // becomes "PrimalKeyRare".
        return key.Replace(" ", "").Replace("(", "").Replace(")", "");
    }
}

[Serializable]
public class ProgressionQuestsResponse
{
    public string resultCode;
    public string resultMessage;
    public long serverTime;
    public string campaignId;
    public ProgressionCampaignQuestObj[] quests;
}

[Serializable]
public class ProgressionQuestStatusResponse
{
    public string resultCode;
    public string resultMessage;
    public ProgressionQuestStatusData data;
}

[Serializable]
public class ProgressionQuestStatusData
{
    public long serverTime;
    public string campaignId;
    public string campaignState;
    public int currentDay;
    public int unlockedDay;
    public long enrollDate;
    public ProgressionQuestClaimStateObj[] quests;
    public bool enabled;
    public bool isEnabled;
}

[Serializable]
public class ProgressionQuestClaimStateObj
{
    public string campaignQuestId;
    public bool isClaimed;
}

[Serializable]
public class ProgressionClaimRequest
{
    public string accountWalletId;
    public string claimQuestId;

    public ProgressionClaimRequest(string accountWalletId, string claimQuestId)
    {
        this.accountWalletId = accountWalletId;
        this.claimQuestId = claimQuestId;
    }
}

[Serializable]
public class ProgressionClaimResponse
{
    public string resultCode;
    public string resultMessage;
    public long serverTime;
    public string campaignId;
    public string claimQuestId;
    public int day;
    public int index;
    public string claimStatus;
    public GenericItemResponseData data;
    public ProgressionRewardBundleObj[] rewardBundle;
    public ProgressionQuestClaimStateObj[] quests;

    /// <summary>
    /// Returns a new list holding the same reward objects. A missing rewardBundle array gives an
    /// empty list rather than null.
    /// </summary>
    public List<ProgressionRewardBundleObj> GetRewardBundleList()
    {
        List<ProgressionRewardBundleObj> rewards = new List<ProgressionRewardBundleObj>();
        if (rewardBundle != null)
        {
            for (int i = 0; i < rewardBundle.Length; i++)
            {
                rewards.Add(rewardBundle[i]);
            }
        }
        return rewards;
    }
}
