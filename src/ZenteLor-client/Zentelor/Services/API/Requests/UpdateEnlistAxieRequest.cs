/*
 * Serializable request body that nests a wallet id and a list of axie ids under a single data
 * field, set together through the constructor.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class UpdateEnlistAxieRequest
{
    public UpdateEnlistAxieRequestData data;
}

[Serializable]
public class UpdateEnlistAxieRequestData
{
    public string accountWalletId;
    public List<string> axieIds;

    public UpdateEnlistAxieRequestData(string accountWalletId, List<string> axieIds)
    {
        this.accountWalletId = accountWalletId;
        this.axieIds = axieIds;
    }
}
