/*
 * Request body that wraps a wallet id, an itemBaseId and a quantity under data; the constructor
 * copies them as given.
 */
using System;

[Serializable]
public class GenericItemBaseRequest
{
    public GenericItemBaseRequestData data;
}

[Serializable]
public class GenericItemBaseRequestData
{
    public string accountWalletId;
    public string itemBaseId;
    public int quantity;

    /// <summary>
    /// The quantity is stored without a range check, so zero or negative values pass through.
    /// </summary>
    public GenericItemBaseRequestData(string accountWalletId, string itemBaseId, int quantity)
    {
        this.accountWalletId = accountWalletId;
        this.itemBaseId = itemBaseId;
        this.quantity = quantity;
    }
}
