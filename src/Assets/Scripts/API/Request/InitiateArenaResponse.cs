/*
 * Reply to an arena start: a result code and message, then the battle session, both team players'
 * profiles, the available modes and a transaction id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class InitiateArenaResponse
{
    public string resultCode;
    public string resultMessage;
    public InitiateArenaResponseData data;
}

[Serializable]
public class InitiateArenaResponseData
{
    public BattleSessionObj battleSession;
    public ArenaProfileObj offTeamPlayer;
    public ArenaProfileObj defTeamPlayer;
    public List<ModeBaseObj> modes;
    public string transactionId;
}
