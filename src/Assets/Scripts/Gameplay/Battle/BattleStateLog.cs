/*
 * Serializable list of BattleStateData snapshots, appended in call order.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class BattleStateLog
{
    public List<BattleStateData> data = new List<BattleStateData>();

    public void Add(BattleStateData battleStateData)
    {
        data.Add(battleStateData);
    }
}
