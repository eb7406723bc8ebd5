/*
 * Serializable monster record with level, type and turns. Parts and config are kept as plain
 * strings, next to ids for its primal and mana core effects.
 */
using System;

[Serializable]
public class MonsterObj
{
    public string id;
    public string name;
    public int level;
    public string parts;
    public string type;
    public string primalEffectBaseId;
    public string manaCoreEffectBaseId;
    public string config;
    public int turns;
}
