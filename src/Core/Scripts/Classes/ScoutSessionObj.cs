/*
 * Record of a scouting session, with a helper that splits the comma-separated accessory text into
 * a list.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class ScoutSessionObj
{
    public string id;
    public string accountWalletID;
    public long timestamp;
    public long completeDate;
    public long expiryDate;
    public string landKeys;
    public int explored;
    public string scoutAxieId;
    public string scoutAccessories;
    public ExploreSessionObj exploreSession;

    /// <summary>
    /// Never returns null: null or empty text gives an empty list. Empty entries are kept, so
    /// "a,,b" yields three items.
    /// </summary>
    public List<string> GetAccessoryList()
    {
        List<string> newAccessoryList = null;
        if (scoutAccessories != null && !scoutAccessories.Equals(""))
        {
            newAccessoryList = new List<string>(scoutAccessories.Split(",", StringSplitOptions.None));
        }
        else
        {
            newAccessoryList = new List<string>();
        }
        return newAccessoryList;
    }
}
