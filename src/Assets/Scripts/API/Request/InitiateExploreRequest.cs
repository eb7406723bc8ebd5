/*
 * Request body that wraps a wallet id, a scout session id and an integer useHonorPlates value
 * inside a data field.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class InitiateExploreRequest
{
    public InitiateExploreRequestData data;
}

[Serializable]
public class InitiateExploreRequestData
{
    public string accountWalletId;
    public string scoutSessionId;
    public int useHonorPlates;

    /// <summary>
    /// Sets useHonorPlates to 0, the same result as calling the three-argument constructor with 0.
    /// </summary>
    public InitiateExploreRequestData(string accountWalletId, string scoutSessionId)
    {
        this.accountWalletId = accountWalletId;
        this.scoutSessionId = scoutSessionId;
        this.useHonorPlates = 0;
    }



    public InitiateExploreRequestData(string accountWalletId, string scoutSessionId, int useHonorPlates)
    {
        this.accountWalletId = accountWalletId;
        this.scoutSessionId = scoutSessionId;
        this.useHonorPlates = useHonorPlates;
    }
}
