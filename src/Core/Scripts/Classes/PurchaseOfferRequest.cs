/*
 * Request body for buying an offer: the constructor fills the wallet id, the offer base id and the
 * quantity, and the outer class wraps them under a data field.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class PurchaseOfferRequest
{
    public PurchaseOfferRequestData data;
}

[Serializable]
public class PurchaseOfferRequestData
{
    public string accountWalletId;
    public string offerBaseId;
    public int quantity;
    public PurchaseOfferRequestData(string accountWalletId, string offerBaseId, int quantity)
    {
        this.accountWalletId = accountWalletId;
        this.offerBaseId = offerBaseId;
        this.quantity = quantity;
    }
}
