/*
 * Request body that wraps a wallet id and an axie id inside a data field; the data type's only
 * constructor takes both.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class InitiateScoutingRequest
{
    public InitiateScoutingRequestData data;
}

[Serializable]
public class InitiateScoutingRequestData
{
    public string accountWalletId;
    public string axieId;

    public InitiateScoutingRequestData(string accountWalletId, string axieId)
    {
        this.accountWalletId = accountWalletId;
        this.axieId = axieId;
    }

}
