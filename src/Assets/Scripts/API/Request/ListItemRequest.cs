/*
 * Request body that wraps a wallet id, an account item id, an integer price and a quantity inside
 * a data field; the only constructor stores all four as given, with no range checks.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class ListItemRequest
{
    public ListItemRequestData data;
}

[Serializable]
public class ListItemRequestData
{
    public string accountWalletId;
    public string accountItemId;
    public int price;
    public int quantity;

    public ListItemRequestData(string accountWalletId, string accountItemId, int price, int quantity)
    {
        this.accountWalletId = accountWalletId;
        this.accountItemId = accountItemId;
        this.price = price;
        this.quantity = quantity;
    }

}
