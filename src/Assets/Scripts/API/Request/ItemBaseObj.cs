/*
 * Fixed definition of an item: rank, category, name, description, type, image and info URLs,
 * listing flag, base price and metadata.
 */
using System;

using UnityEngine;
using UnityEngine.Networking;

[System.Serializable]
public class ItemBaseObj
{
    public string id;
    public int rank;
    public string category;
    public string name;
    public string desc;
    public string type;
    public string imageUrl;
    public string infoUrl;
    public int listable;
    public int basePrice;

    public ItemBaseMetadataObjList metadatas;

}
