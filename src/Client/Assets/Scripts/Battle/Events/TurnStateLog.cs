/*
 * Serializable record of one battle turn: its counters, both players' summary arrays before and
 * after it, and the events in between.
 */
using System.Collections.Generic;

[System.Serializable]
public class TurnStateLog
{
    public int turnCount;
    public int roundCount;
    public int playerTurn;
    public int axieTurn;

    public int[] player1StartSummary;
    public int[] player2StartSummary;

    public List<EventStateLog> events;

    public int[] player1EndSummary;
    public int[] player2EndSummary;
}
