/*
 * Request body that wraps a wallet id and a single scoutSessionId under data; the constructor
 * stores both strings unchanged, without checks.
 */
using System;

[Serializable]
public class GenericScoutingRequest
{
    public GenericScoutingRequestData data;
}

[Serializable]
public class GenericScoutingRequestData
{
    public string accountWalletId;
    public string scoutSessionId;

    public GenericScoutingRequestData(string accountWalletId, string scoutSessionId)
    {
        this.accountWalletId = accountWalletId;
        this.scoutSessionId = scoutSessionId;
    }
}
