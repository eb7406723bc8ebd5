/*
 * Team setup with three fixed axie state slots, and its axie, core, meta, config and skill
 * selections stored as strings.
 */
using System;
using UnityEngine;

[Serializable]
public class TeamSetupObj
{
    public string id;

    public string teamName;
    public Axie axie1State;
    public Axie axie2State;
    public Axie axie3State;
    public string axieIds;
    public string primalCoreIds;
    public string metaIds;
    public string manaCoreIds;
    public string configs;
    public string skills;
    public int active;
    public bool isValid;
}
