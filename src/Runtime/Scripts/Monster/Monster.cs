using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Static template for monster in dynamic dungeon
/// </summary>
public class Monster : ScriptableObject
{
    public string id;
    public string monsterUniqueId;
    public string type;
    public string monsterName;
    public string image;
    public int level;
    public List < MonsterPart > parts;
}

/// <summary>
/// Data structure to store the part information of a Monster
/// </summary>
[Serializable]
public class MonsterPart{

    public string id;
    public string name;
    public string type;
    public int level;

}
