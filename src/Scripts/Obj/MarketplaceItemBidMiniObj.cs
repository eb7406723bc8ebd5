/*
 * Serializable compact bid on a marketplace item: price, status, time and the bidding wallet.
 */
using System;

[Serializable]
public class MarketplaceItemBidMiniObj
{
	public string id;
	public int price;
	public int status;
	public long timestamp;
	public string accountWalletId;
	public AccountWalletMiniObj AccountWallet;
}
