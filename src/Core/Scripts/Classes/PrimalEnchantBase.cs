/*
 * Plain serializable records for primal enchant data, with a wrapper holding them under items.
 */
using System;

[Serializable]
public class PrimalEnchantBaseObj
{
    public string id;
    public string key;
    public string type;
    public float factor;
    public float rate;
    public int rank;
    public int sequence;
}

[Serializable]
public class PrimalEnchantBaseObjList
{
    public PrimalEnchantBaseObj[] items;
}
