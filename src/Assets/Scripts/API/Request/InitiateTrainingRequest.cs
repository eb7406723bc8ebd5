/*
 * Request body for starting training on an axie part, with the wallet, axie, part, shard amount
 * and gem amount nested under data.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class InitiateTrainingRequest
{
    public InitiateTrainingRequestData data;

    /// <summary>
    /// Leaves data null for code that fills it in after construction.
    /// </summary>
    public InitiateTrainingRequest() { }

    public InitiateTrainingRequest(InitiateTrainingRequestData data)
    {
        this.data = data;
    }
}

[Serializable]
public class InitiateTrainingRequestData
{
    public string accountWalletId;
    public string axieId;
    public string partId; // PartBase.Id
    public int shardAmount;
    public int gemAmount;

    /// <summary>
    /// This is the only constructor, so every data instance is built with all five values, and the
    /// amounts are not validated.
    /// </summary>
    public InitiateTrainingRequestData(string accountWalletId, string axieId, string partId, int shardAmount, int gemAmount)
    {
        this.accountWalletId = accountWalletId;
        this.axieId = axieId;
        this.partId = partId;
        this.shardAmount = shardAmount;
        this.gemAmount = gemAmount;
       
    }
}
