/*
 * Serializable wrapper nesting a monster list under a listMonsters field.
 */
using System;

[Serializable]
public class MonsterObjListWrapper
{
    public MonsterObjList listMonsters;
}
