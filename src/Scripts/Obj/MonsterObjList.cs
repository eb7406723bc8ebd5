/*
 * Serializable wrapper holding an array of monster records under one items field.
 */
using System;

[Serializable]
public class MonsterObjList
{
    public MonsterObj[] items;
}
