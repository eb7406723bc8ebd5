/*
 * Serializable accessory data: a key, a name and three integer stat values.
 */
using System;

[Serializable]
public class AccessoryBaseObj
{
    public string key;
    public string name;
    public int reduceEnergy;
    public int addStamina;
    public int addHealth;
}
