/*
 * Request body that wraps a wallet id and an exploreSessionId under data; the constructor stores
 * both unchanged, null included.
 */
using System;

[Serializable]
public class GenericExploreRequest
{
    public GenericExploreRequestData data;
}

[Serializable]
public class GenericExploreRequestData
{
    public string accountWalletId;
    public string exploreSessionId;

    public GenericExploreRequestData(string accountWalletId, string exploreSessionId)
    {
        this.accountWalletId = accountWalletId;
        this.exploreSessionId = exploreSessionId;
    }
}
