/*
 * Serializable list of battle event strings, appended to in call order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BattleEventLog
{
    public List<string> data = new List<string>();

    public void Add(string battleEvent)
    {
        data.Add(battleEvent);
    }
}
