/*
 * Wraps a mana core's effect definitions as an items array.
 */
using System;

using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class ManaCoreEffectBaseObjList
{
    public ManaCoreEffectBaseObj[] items;
}
