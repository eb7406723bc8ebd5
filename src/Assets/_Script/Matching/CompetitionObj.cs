/*
 * Runs a knockout tournament in which each pairing plays up to five matches, and the first team to
 * three wins advances. InitiateTeams allocates the per-round lists and win maps.
 * InitializeFirstRound shuffles the teams and schedules round 0, after which callers alternate
 * GetCurrentMatch and UpdateMatchResult. UpdateMatchResult records each winner, appends a team
 * that reaches three wins to the next round's list, skips the rest of that pairing's matches and
 * calls CheckNextRound. CheckNextRound builds the next round once matchIndex passes the end of the
 * current list. In the final, three wins set championTeam and the exhausted list sets end.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CompetitionObj
{
    /// <summary>
    /// Teams as passed to InitiateTeams. InitializeFirstRound shuffles a separate copy, so this
    /// list keeps its original order.
    /// </summary>
    public List<TeamObj> teamList;

    // First round
    public Dictionary<TeamObj, int> firstRoundWinsMap;

    // Second round
    public Dictionary<TeamObj, int> secondRoundWinsMap;

    // Third round
    public Dictionary<TeamObj, int> thirdRoundWinsMap;

    // Final round
    public Dictionary<TeamObj, int> finalRoundWinsMap;

    // All teams of the first round in random order
    public List<TeamObj> firstRoundTeamList;

    // Advanced from first round to second round
    public List<TeamObj> secondRoundTeamList;

    // Advanced from second round to third round
    public List<TeamObj> thirdRoundTeamList;

    // Advanced from third round to the final
    public List<TeamObj> finalRoundTeamList;

    /// <summary>
    /// Set by UpdateMatchResult when a final-round team reaches three wins, and left unset until
    /// then.
    /// </summary>
    public TeamObj championTeam;
    /// <summary>
    /// Each round's match list holds five entries per pairing, ordered home, away, home, away,
    /// home. A pairing therefore occupies a contiguous block of five indices.
    /// </summary>
    public List<CompetitionMatchObj> firstRoundMatchList;
    public List<CompetitionMatchObj> secondRoundMatchList;
    public List<CompetitionMatchObj> thirdRoundMatchList;
    public List<CompetitionMatchObj> finalRoundMatchList;

    /// <summary>
    /// 0, 1 and 2 are the first three rounds and 3 is the final. GetCurrentMatch and CheckNextRound
    /// treat any other value as the final.
    /// </summary>
    public int round;
    /// <summary>
    /// Position in the current round's match list. Each Initialize method resets it to 0, and
    /// UpdateMatchResult advances it past the played match and any skipped ones.
    /// </summary>
    public int matchIndex;
    /// <summary>
    /// Set by CheckNextRound once the final's list is used up; GetCurrentMatch returns null from
    /// then on.
    /// </summary>
    public bool end;

    /// <summary>
    /// Must run before InitializeFirstRound. It replaces every list and map with an empty one, so
    /// calling it mid-tournament discards all rounds and results.
    /// </summary>
    public void InitiateTeams(List<TeamObj> teamList) {
        this.teamList = teamList;
        firstRoundTeamList = new List<TeamObj>();
        secondRoundTeamList = new List<TeamObj>();
        thirdRoundTeamList = new List<TeamObj>();
        finalRoundTeamList = new List<TeamObj>();

        firstRoundMatchList = new List<CompetitionMatchObj>();
        secondRoundMatchList = new List<CompetitionMatchObj>();
        thirdRoundMatchList = new List<CompetitionMatchObj>();
        finalRoundMatchList = new List<CompetitionMatchObj>();

        firstRoundWinsMap = new Dictionary<TeamObj, int>();
        secondRoundWinsMap = new Dictionary<TeamObj, int>();
        thirdRoundWinsMap = new Dictionary<TeamObj, int>();
        finalRoundWinsMap = new Dictionary<TeamObj, int>();
    }

    public void InitializeFirstRound() {
        round = 0;
        matchIndex = 0;

        // To create random matches, first copy all teams to temp list, and pick one random and remove it from temp list, eventually all teams are removed from the temp list
        var tempList = new List<TeamObj>();
        tempList.AddRange(teamList);

        for (int i = 0; i < teamList.Count; i++) {
            if (tempList.Count > 1) {
                // The upper bound of Range(int, int) is exclusive, so any remaining index can be
                // picked and the removal below keeps each team from being drawn twice.
                int random = UnityEngine.Random.Range(0, tempList.Count);
                firstRoundTeamList.Add(tempList[random]);
                tempList.RemoveAt(random);
            }
            else {
                // If only 1 team in the list, just add it without random
                firstRoundTeamList.Add(tempList[0]);
            }
        }

        // Teams at shuffled positions 0 and 1 form the first pairing, 2 and 3 the second, and so
        // on; 16 teams yield 8 pairings and 40 matches.
        for (int i = 0; i < firstRoundTeamList.Count; i += 2) {
            var player1 = firstRoundTeamList[i];
            var player2 = firstRoundTeamList[i + 1];
            firstRoundMatchList.Add(new CompetitionMatchObj(player1, player2));
            firstRoundMatchList.Add(new CompetitionMatchObj(player2, player1));
            firstRoundMatchList.Add(new CompetitionMatchObj(player1, player2));
            firstRoundMatchList.Add(new CompetitionMatchObj(player2, player1));
            firstRoundMatchList.Add(new CompetitionMatchObj(player1, player2));

            // Dictionary.Add throws if the team is already a key, so a team listed twice in
            // teamList stops the setup here.
            firstRoundWinsMap.Add(player1, 0);
            firstRoundWinsMap.Add(player2, 0);
        }
    }


    /// <summary>
    /// Called from CheckNextRound. Winners are paired in the order they were appended, so the
    /// winners of first-round pairings 0 and 1 meet, then those of 2 and 3.
    /// </summary>
    public void InitializeSecondRound() {
        round = 1;
        matchIndex = 0;

        for (int i = 0; i < secondRoundTeamList.Count; i += 2) {
            var player1 = secondRoundTeamList[i];
            var player2 = secondRoundTeamList[i + 1];
            secondRoundMatchList.Add(new CompetitionMatchObj(player1, player2));
            secondRoundMatchList.Add(new CompetitionMatchObj(player2, player1));
            secondRoundMatchList.Add(new CompetitionMatchObj(player1, player2));
            secondRoundMatchList.Add(new CompetitionMatchObj(player2, player1));
            secondRoundMatchList.Add(new CompetitionMatchObj(player1, player2));

            secondRoundWinsMap.Add(player1, 0);
            secondRoundWinsMap.Add(player2, 0);
        }

    }

    /// <summary>
    /// Same scheme as the second round, over thirdRoundTeamList. With 16 starting teams this is 4
    /// teams, 2 pairings and 10 matches.
    /// </summary>
    public void InitializeThirdRound() {
        round = 2;
        matchIndex = 0;

        for (int i = 0; i < thirdRoundTeamList.Count; i += 2) {
            var player1 = thirdRoundTeamList[i];
            var player2 = thirdRoundTeamList[i + 1];
            thirdRoundMatchList.Add(new CompetitionMatchObj(player1, player2));
            thirdRoundMatchList.Add(new CompetitionMatchObj(player2, player1));
            thirdRoundMatchList.Add(new CompetitionMatchObj(player1, player2));
            thirdRoundMatchList.Add(new CompetitionMatchObj(player2, player1));
            thirdRoundMatchList.Add(new CompetitionMatchObj(player1, player2));

            thirdRoundWinsMap.Add(player1, 0);
            thirdRoundWinsMap.Add(player2, 0);
        }

    }

    /// <summary>
    /// Builds the final from finalRoundTeamList. With 16 starting teams that is 2 teams and 5
    /// matches.
    /// </summary>
    public void InitializeFinalRound() {
        round = 3;
        matchIndex = 0;

        for (int i = 0; i < finalRoundTeamList.Count; i += 2) {
            var player1 = finalRoundTeamList[i];
            var player2 = finalRoundTeamList[i + 1];
            finalRoundMatchList.Add(new CompetitionMatchObj(player1, player2));
            finalRoundMatchList.Add(new CompetitionMatchObj(player2, player1));
            finalRoundMatchList.Add(new CompetitionMatchObj(player1, player2));
            finalRoundMatchList.Add(new CompetitionMatchObj(player2, player1));
            finalRoundMatchList.Add(new CompetitionMatchObj(player1, player2));

            finalRoundWinsMap.Add(player1, 0);
            finalRoundWinsMap.Add(player2, 0);
        }

    }

    /// <summary>
    /// Picks the list by round and indexes it with matchIndex. It returns null when that round's
    /// list is empty or, in the final, once end is set.
    /// </summary>
    public CompetitionMatchObj GetCurrentMatch() {
        if (round == 0) {
            if (firstRoundMatchList.Count > 0) {
                return firstRoundMatchList[matchIndex];
            }
        }
        else if (round == 1) {
            if (secondRoundMatchList.Count > 0) {
                return secondRoundMatchList[matchIndex];
            }
        }
        else if (round == 2) {
            if (thirdRoundMatchList.Count > 0) {
                return thirdRoundMatchList[matchIndex];
            }
        }
        else {
            // After the final, CheckNextRound leaves matchIndex at or past the list count, so the
            // end check keeps this line from indexing past the list.
            if (finalRoundMatchList.Count > 0 && !end) {
                return finalRoundMatchList[matchIndex];
            }

        }

        return null;
    }

    /// <summary>
    /// A winner of 0 credits the match's player1, and any other value credits player2. Home and
    /// away alternate within a pairing, so the credited team depends on the individual match, not
    /// the pairing.
    /// </summary>
    public void UpdateMatchResult(int winner) {
        var match = GetCurrentMatch();
        match.winner = winner;

        var winTeam = (winner == 0) ? match.player1 : match.player2;
        if (round == 0) {
            if (firstRoundWinsMap.ContainsKey(winTeam)) {
                var winnerSets = firstRoundWinsMap[winTeam];
                winnerSets++;
                firstRoundWinsMap[winTeam] = winnerSets;

                // Advance when winning 3 matches
                if (winnerSets >= 3) {
                    secondRoundTeamList.Add(winTeam);

                    // Trace: a team that wins the pairing's first three matches, reaching three
                    // wins at offset 2, still has offsets 3 and 4 scheduled. Both checks below see
                    // it playing and add one each, then the final increment lands on the next
                    // pairing's first match. If the third win comes at offset 3, only this check
                    // fires, and the second check looks at the next pairing, which does not
                    // contain this team.
                    int indexCheck = matchIndex + 1;
                    // Skip next matches in which the winTeam is playing
                    if (indexCheck < firstRoundMatchList.Count) {
                        var nextMatch = firstRoundMatchList[indexCheck];
                        if (nextMatch.player1.Equals(winTeam) || nextMatch.player2.Equals(winTeam)) {
                            matchIndex++;
                        }
                    }


                    // The check repeats against the updated index because a 3-0 result leaves two
                    // matches to skip.
                    indexCheck = matchIndex + 1;
                    // Skip next matches in which the winTeam is playing if still in the list
                    if (indexCheck < firstRoundMatchList.Count) {
                        var nextMatch = firstRoundMatchList[indexCheck];
                        if (nextMatch.player1.Equals(winTeam) || nextMatch.player2.Equals(winTeam)) {
                            matchIndex++;
                        }
                    }

                }
            }

            // Moves past the match just played, whether or not any matches were skipped above.
            matchIndex++;
        }
        else if (round == 1) {
            // Same bookkeeping as round 0, advancing winners into thirdRoundTeamList.
            if (secondRoundWinsMap.ContainsKey(winTeam)) {
                var winnerSets = secondRoundWinsMap[winTeam];
                winnerSets++;
                secondRoundWinsMap[winTeam] = winnerSets;

                // Advance when winning 3 matches
                if (winnerSets >= 3) {
                    thirdRoundTeamList.Add(winTeam);

                    int indexCheck = matchIndex + 1;
                    // Skip next matches in which the winTeam is playing
                    if (indexCheck < secondRoundMatchList.Count) {
                        var nextMatch = secondRoundMatchList[indexCheck];
                        if (nextMatch.player1.Equals(winTeam) || nextMatch.player2.Equals(winTeam)) {
                            matchIndex++;
                        }
                    }


                    indexCheck = matchIndex + 1;
                    // Skip next matches in which the winTeam is playing if still in the list
                    if (indexCheck < secondRoundMatchList.Count) {
                        var nextMatch = secondRoundMatchList[indexCheck];
                        if (nextMatch.player1.Equals(winTeam) || nextMatch.player2.Equals(winTeam)) {
                            matchIndex++;
                        }
                    }

                }
            }

            matchIndex++;
        }
        else if (round == 2) {
            // Same bookkeeping as round 0, advancing winners into finalRoundTeamList.
            if (thirdRoundWinsMap.ContainsKey(winTeam)) {
                var winnerSets = thirdRoundWinsMap[winTeam];
                winnerSets++;
                thirdRoundWinsMap[winTeam] = winnerSets;

                // Advance when winning 3 matches
                if (winnerSets >= 3) {
                    finalRoundTeamList.Add(winTeam);

                    int indexCheck = matchIndex + 1;
                    // Skip next matches in which the winTeam is playing
                    if (indexCheck < thirdRoundMatchList.Count) {
                        var nextMatch = thirdRoundMatchList[indexCheck];
                        if (nextMatch.player1.Equals(winTeam) || nextMatch.player2.Equals(winTeam)) {
                            matchIndex++;
                        }
                    }


                    indexCheck = matchIndex + 1;
                    // Skip next matches in which the winTeam is playing if still in the list
                    if (indexCheck < thirdRoundMatchList.Count) {
                        var nextMatch = thirdRoundMatchList[indexCheck];
                        if (nextMatch.player1.Equals(winTeam) || nextMatch.player2.Equals(winTeam)) {
                            matchIndex++;
                        }
                    }

                }
            }

            matchIndex++;
        }
        else if (round == 3) {
            // A third win here sets championTeam instead of advancing the team. The skips plus the
            // increment then bring matchIndex to 5 whether the score ends 3-0, 3-1 or 3-2, so
            // CheckNextRound sets end.
            if (finalRoundWinsMap.ContainsKey(winTeam)) {
                var winnerSets = finalRoundWinsMap[winTeam];
                winnerSets++;
                finalRoundWinsMap[winTeam] = winnerSets;

                // Win the competition when winning 3 matches
                if (winnerSets >= 3) {
                    championTeam = winTeam;

                    int indexCheck = matchIndex + 1;
                    // Skip next matches in which the winTeam is playing
                    if (indexCheck < finalRoundMatchList.Count) {
                        var nextMatch = finalRoundMatchList[indexCheck];
                        if (nextMatch.player1.Equals(winTeam) || nextMatch.player2.Equals(winTeam)) {
                            matchIndex++;
                        }
                    }


                    indexCheck = matchIndex + 1;
                    // Skip next matches in which the winTeam is playing if still in the list
                    if (indexCheck < finalRoundMatchList.Count) {
                        var nextMatch = finalRoundMatchList[indexCheck];
                        if (nextMatch.player1.Equals(winTeam) || nextMatch.player2.Equals(winTeam)) {
                            matchIndex++;
                        }
                    }

                }
            }

            matchIndex++;
        }

        // Runs after every result, so the next round is built as soon as the last match of this
        // one is consumed.
        CheckNextRound();
    }

    /// <summary>
    /// Only compares matchIndex with the current list's count. The Initialize methods it calls set
    /// round and reset matchIndex, so the next GetCurrentMatch reads the new round from index 0.
    /// </summary>
    public void CheckNextRound() {
        if (round == 0) {
            if (matchIndex >= firstRoundMatchList.Count) {
                InitializeSecondRound();
            }
        }
        else if (round == 1) {
            if (matchIndex >= secondRoundMatchList.Count) {
                InitializeThirdRound();
            }
        }
        else if (round == 2) {
            if (matchIndex >= thirdRoundMatchList.Count) {
                InitializeFinalRound();
            }
        }
        else {
            if (matchIndex >= finalRoundMatchList.Count) {
                end = true;
            }

        }
    }


}
