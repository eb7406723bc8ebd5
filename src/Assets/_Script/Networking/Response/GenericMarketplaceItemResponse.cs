/*
 * Reply with a result code and message; the marketplace item is nested one level down, as
 * data.marketplaceItem.
 */
using System;

[Serializable]
public class GenericMarketplaceItemResponse
{
    public string resultCode;
    public string resultMessage;
    public GenericMarketplaceItemResponseData data;
}

[Serializable]
public class GenericMarketplaceItemResponseData
{
    public MarketplaceItemObj marketplaceItem;
}
