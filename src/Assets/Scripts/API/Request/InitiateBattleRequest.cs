/*
 * Request body for starting a battle on a stage, with the wallet id, stage id, multiplier and
 * transaction id nested under data.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class InitiateBattleRequest
{
    public InitiateBattleRequestData data;
}

[Serializable]
public class InitiateBattleRequestData
{
    public string accountWalletId;
    public string stageId;
    public string transactionId;
    public int multiplier;

    /// <summary>
    /// Leaves transactionId null and stores the multiplier as given, with no range check.
    /// </summary>
    public InitiateBattleRequestData(string accountWalletId, string stageId, int multiplier)
    {
        this.accountWalletId = accountWalletId;
        this.stageId = stageId;
        this.multiplier = multiplier;
    }

}
