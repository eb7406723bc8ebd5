/*
 * Serializable explore session record holding ids, two long time values, a land key, an integer
 * status, an accessories string and a cached map.
 */
using System;

[Serializable]
public class ExploreSessionObj
{
    public string id;
    public string accountWalletID;
    public string scoutSessionID;
    public long timestamp;
    public long endDate;
    public string landKey;
    public int status;
    public string scoutAccessories;

    public ExploreMapObj cachedData;
}
