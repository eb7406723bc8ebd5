/*
 * Serializable wrapper around an array of accessory base objects.
 */
using System;

[Serializable]
public class AccessoryBaseObjList
{
    public AccessoryBaseObj[] items;
}
