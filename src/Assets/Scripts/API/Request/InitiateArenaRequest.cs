/*
 * Request body that starts an arena battle for an account wallet, with its fields nested under
 * data.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class InitiateArenaRequest
{
    public InitiateArenaRequestData data;
}

[Serializable]
public class InitiateArenaRequestData
{
    public string accountWalletId;
    public string transactionId;

    /// <summary>
    /// Sets only the wallet id, and transactionId stays null until it is assigned.
    /// </summary>
    public InitiateArenaRequestData(string accountWalletId)
    {
        this.accountWalletId = accountWalletId;
    }

}
