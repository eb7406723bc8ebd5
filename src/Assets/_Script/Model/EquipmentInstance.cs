/*
 * Serializable record pairing an equipment slot name with an alias string.
 */
using System;

[Serializable]
public class EquipmentInstance
{
    public string slot;
    public string @alias;
}
