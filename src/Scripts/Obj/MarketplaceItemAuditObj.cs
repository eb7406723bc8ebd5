/*
 * Serializable record of one action a wallet took on a marketplace item, with a timestamp.
 */
using System;

[Serializable]
public class MarketplaceItemAuditObj
{
    public string id;
    public string accountWalletId;
    public string marketplaceItemId;
    public string action;
    public long timestamp;
}
