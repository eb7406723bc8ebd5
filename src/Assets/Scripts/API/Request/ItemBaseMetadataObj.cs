/*
 * One named metadata entry of an item base, with its value, factor and image URL.
 */
using System;

using UnityEngine;
using UnityEngine.Networking;

[System.Serializable]
public class ItemBaseMetadataObj
{
    public string id;
    public string name;
    public string value;
    public float factor;
    public string imageUrl;
}
