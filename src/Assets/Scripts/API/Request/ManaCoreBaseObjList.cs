/*
 * Wrapper that holds an array of mana core base objects under items.
 */
using System;

using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class ManaCoreBaseObjList
{
    public ManaCoreBaseObj[] items;
}
