/*
 * Team data holding the axie ids as one string next to resolved axies and a profile axie;
 * TeamObjHolder wraps it in a ScriptableObject.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TeamObj
{
    public string accountWalletId;
    public string axieIds;

    public AccountWalletObj accountWalletObj;
    public List<Axie> axies;
    public Axie profileAxie;
}

public class TeamObjHolder : ScriptableObject
{
    public TeamObj teamObj;
}
