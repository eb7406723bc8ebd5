/*
 * Request body that wraps a wallet id and a marketplaceItemId under data; the constructor copies
 * both strings unchanged, so null stays null.
 */
using System;

[Serializable]
public class GenericMarketplaceItemRequest
{
    public GenericMarketplaceItemRequestData data;
}

[Serializable]
public class GenericMarketplaceItemRequestData
{
    public string accountWalletId;
    public string marketplaceItemId;

    public GenericMarketplaceItemRequestData(string accountWalletId, string marketplaceItemId)
    {
        this.accountWalletId = accountWalletId;
        this.marketplaceItemId = marketplaceItemId;
    }
}
