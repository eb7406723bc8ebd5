/*
 * Holds the result of collecting gym earnings: a result code and message, plus data with the
 * owner's session and the shard, dojo point and honor core amounts earned.
 */
using System;

[Serializable]
public class CollectGymEarningResponse {
    public string resultCode;
    public string resultMessage;
    public CollectGymEarningResponseData data;
}

[Serializable]
public class CollectGymEarningResponseData {
    public GymOwnerSessionObj gymOwnerSession;

    public int shardEarned;
    public int dojoPointEarned;
    public int honorCoreEarned;
}
