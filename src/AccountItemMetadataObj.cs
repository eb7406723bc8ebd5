/*
 * Serializable metadata entry holding a name, a string value and a float factor.
 */
using System;

[Serializable]
public class AccountItemMetadataObj
{
    public string name;
    public string value;
    public float factor;
}
