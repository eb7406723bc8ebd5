/*
 * Reply to a battle start: a result code and message, the created battle session, its stage and a
 * transaction id.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class InitiateBattleResponse
{
    public string resultCode;
    public string resultMessage;
    public InitiateBattleResponseData data;
}

[Serializable]
public class InitiateBattleResponseData
{
    public BattleSessionObj battleSession;
    public AxieStageBaseObj stage;
    public string transactionId;
}
