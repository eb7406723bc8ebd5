/*
 * Request body that wraps a wallet id and one axieId under data; the constructor copies both
 * without checks.
 */
using System;

[Serializable]
public class GenericAxieRequest
{
    public GenericAxieRequestData data;
}

[Serializable]
public class GenericAxieRequestData
{
    public string accountWalletId;
    public string axieId;

    public GenericAxieRequestData(string accountWalletId, string axieId)
    {
        this.accountWalletId = accountWalletId;
        this.axieId = axieId;
    }
}
