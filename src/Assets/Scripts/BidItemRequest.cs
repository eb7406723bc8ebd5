/*
 * Holds a request to bid on a marketplace item. The outer object wraps a data object carrying the
 * item id, the bidding wallet id and the bid price, which the constructor sets.
 */
using System;
using UnityEngine;

[Serializable]
public class BidItemRequest {
    public BidItemRequestData data;
}

[Serializable]
public class BidItemRequestData {
    public string marketplaceItemId;
    public string accountWalletId;
    public int price;

    public BidItemRequestData(string marketplaceItemId, string accountWalletId, int price) {
        this.marketplaceItemId = marketplaceItemId;
        this.accountWalletId = accountWalletId;
        this.price = price;
    }
}
