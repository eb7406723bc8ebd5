/*
 * Serializable battle summary filled by BattleState.ConvertToStateData: players, turn order as
 * axie ids, gem data, turn logs and winner index.
 */
using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;

[Serializable]
public class BattleStateHeader
{
    public string type;
    public int winnerPlayerIndex;
    public string[] turnSequence;
    public PlayerStateHeader player1;
    public PlayerStateHeader player2;
    public int[] gemStats;
    public int[] gemProbability;
    public List<TurnStateLog> turns;
}
