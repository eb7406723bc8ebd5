/*
 * Serializable payload naming the wallet, axie, source part and expected morph id under a data
 * field.
 */
using System;

[Serializable]
public class ExtractMorphPartRequest
{
    public ExtractMorphPartRequestData data;
}

[Serializable]
public class ExtractMorphPartRequestData
{
    public string accountWalletId;
    public string axieId;
    public string sourcePartId;
    public string expectedMorphId;
}
