/*
 * Serializable request body wrapping wallet, axie and account item ids under a data field.
 */
using System;
using UnityEngine;


[Serializable]
public class MorphPartRequest
{
    public MorphPartRequestData data;
}

[Serializable]
public class MorphPartRequestData
{
    public string accountWalletId;
    public string axieId;
    public string accountItemId;
}
