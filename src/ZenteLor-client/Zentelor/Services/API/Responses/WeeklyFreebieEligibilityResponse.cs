/*
 * Deserializes a weekly freebie eligibility reply whose freebie list may sit at the top level or
 * under a nested data object. GetFreebies prefers the top-level list, falls back to the nested
 * one, and never returns null. HasClaimableFreebie scans that list for an entry flagged claimable
 * and not yet claimed.
 */
using System;

[Serializable]
public class WeeklyFreebieEligibilityResponse {
    public string resultCode;
    public string resultMessage;
    public WeeklyFreebieObj[] freebies;
    public WeeklyFreebieEligibilityData data;

    public WeeklyFreebieObj[] GetFreebies()
    {
        if (freebies != null)
        {
            return freebies;
        }
        if (data != null && data.freebies != null)
        {
            return data.freebies;
        }
        // An empty array lets callers loop without null checks, so HasClaimableFreebie simply
        // returns false.
        return new WeeklyFreebieObj[0];
    }

    public bool HasEligibleFreebie()
    {
        return HasClaimableFreebie();
    }

    public bool HasClaimableFreebie()
    {
        WeeklyFreebieObj[] currentFreebies = GetFreebies();
        for (int i = 0; i < currentFreebies.Length; i++)
        {
            WeeklyFreebieObj freebie = currentFreebies[i];
            // Null entries are skipped rather than ending the scan.
            if (freebie != null && freebie.IsClaimable())
            {
                return true;
            }
        }
        return false;
    }
}

[Serializable]
public class WeeklyFreebieEligibilityData {
    public WeeklyFreebieObj[] freebies;
}

[Serializable]
public class WeeklyFreebieObj {
    public string freebieId;
    public string rewardBundle;
    public bool isClaimable;
    public bool claimed;

    public bool IsClaimable()
    {
        return isClaimable && !claimed;
    }

    public bool HasIdentifier()
    {
        return !string.IsNullOrEmpty(freebieId);
    }
}
