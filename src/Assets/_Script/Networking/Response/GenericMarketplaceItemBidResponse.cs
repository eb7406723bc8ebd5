/*
 * Reply with a result code and message; the marketplace item bid is nested one level down, as
 * data.marketplaceItemBid.
 */
using System;

[Serializable]
public class GenericMarketplaceItemBidResponse
{
    public string resultCode;
    public string resultMessage;
    public GenericMarketplaceItemBidResponseData data;
}

[Serializable]
public class GenericMarketplaceItemBidResponseData
{
    public MarketplaceItemBidObj marketplaceItemBid;
}
