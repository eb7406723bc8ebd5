/*
 * Wraps the land base definitions as an items array.
 */
using System;

using UnityEngine;
using UnityEngine.Networking;

[System.Serializable]
public class LandBaseObjList
{
    public LandBaseObj[] items;
}
