/*
 * Serializable compact marketplace listing with the item base id, dates, quantity, price, status
 * and bid count, plus the nested item, wallet and latest bid.
 */
using System;

[Serializable]
public class MarketplaceItemMiniObj
{
    public string id;
    public string itemBaseId;
    public long createdDate;
    public long endDate;
    public int bidCount;
    public int quantity;
    public int price;
    public int status;
    public string itemType;
    public int listType;
    public ItemBaseObj ItemBase;
    public AccountItemObj AccountItem;
    public AccountWalletMiniObj AccountWallet;
    public MarketplaceItemBidMiniObj latestBid;
}
