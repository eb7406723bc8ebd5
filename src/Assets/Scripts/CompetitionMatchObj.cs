/*
 * Pairs two teams as one serializable match record, whose winner the constructor sets to -1.
 */
using System;

[Serializable]
public class CompetitionMatchObj {
    public TeamObj player1;
    public TeamObj player2;
    public int winner;

    public CompetitionMatchObj(TeamObj team1, TeamObj team2) {
        player1 = team1;
        player2 = team2;
        winner = -1;
    }
}
