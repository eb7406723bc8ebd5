/*
 * Serializable response whose data extends the shared item-reward fields with axie, source part
 * and morph part ids.
 */
using System;

[Serializable]
public class ExtractMorphPartResponse : GenericResponse
{
    public ExtractMorphPartResponseData data;
}

[Serializable]
public class ExtractMorphPartResponseData : GenericItemResponseData
{
    public string axieId;
    public string sourcePartId;
    public string morphPartId;
}
