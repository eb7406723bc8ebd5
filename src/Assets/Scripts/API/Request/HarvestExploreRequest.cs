/*
 * Request body that wraps a wallet id and an explore session id inside a data field; the data
 * type's only constructor takes both ids.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class HarvestExploreRequest
{
    public HarvestExploreRequestData data;
}

[Serializable]
public class HarvestExploreRequestData
{
    public string accountWalletId;
    public string exploreSessionId;

    public HarvestExploreRequestData(string accountWalletId, string exploreSessionId)
    {
        this.accountWalletId = accountWalletId;
        this.exploreSessionId = exploreSessionId;
    }

}
