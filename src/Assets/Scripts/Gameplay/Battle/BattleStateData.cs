/*
 * Serializable snapshot of one battle's status, current player, both players, turn count, damage
 * modifier and event log.
 */
using System;

using Random = UnityEngine.Random;

[Serializable]
public class BattleStateData
{
    public BattleStatus status;
    public int currPlayerIndex;

    public PlayerStateData player1;
    public PlayerStateData player2;

    public int turnCount;
    public float damageModifier;

    public BattleEventLog battleEventLog;

    public string type;
}
