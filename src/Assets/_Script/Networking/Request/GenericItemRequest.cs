/*
 * Request body that wraps a wallet id and an accountItemId under data; the constructor stores both
 * as given, without validation.
 */
using System;

[Serializable]
public class GenericItemRequest
{
    public GenericItemRequestData data;
}

[Serializable]
public class GenericItemRequestData
{
    public string accountWalletId;
    public string accountItemId;

    public GenericItemRequestData(string accountWalletId, string accountItemId)
    {
        this.accountWalletId = accountWalletId;
        this.accountItemId = accountItemId;
    }
}
