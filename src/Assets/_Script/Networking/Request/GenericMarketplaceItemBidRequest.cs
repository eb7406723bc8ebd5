/*
 * Request body that wraps a wallet id and a marketplaceItemBidId under data; the constructor
 * copies both strings unchanged, so null stays null.
 */
using System;

[Serializable]
public class GenericMarketplaceItemBidRequest
{
    public GenericMarketplaceItemBidRequestData data;
}

[Serializable]
public class GenericMarketplaceItemBidRequestData
{
    public string accountWalletId;
    public string marketplaceItemBidId;

    public GenericMarketplaceItemBidRequestData(string accountWalletId, string marketplaceItemBidId)
    {
        this.accountWalletId = accountWalletId;
        this.marketplaceItemBidId = marketplaceItemBidId;
    }
}
