/*
 * Request body for moving experience from one axie to another for a wallet, using an item base id,
 * wrapped under data.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class TransferExpRequest
{
    public TransferExpRequestData data;
}

[Serializable]
public class TransferExpRequestData
{
    public string accountWalletId;
    public string fromAxieId;
    public string toAxieId;
    public string itemBaseId;
}
