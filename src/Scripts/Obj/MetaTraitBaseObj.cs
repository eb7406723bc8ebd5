/*
 * Serializable trait template giving a category, a type and the min, max and delta factor values.
 */
using System;

[Serializable]
public class MetaTraitBaseObj
{
    public string category;
    public string type;
    public float minFactor;
    public float maxFactor;
    public float deltaFactor;
    public string metabaseID;
}
