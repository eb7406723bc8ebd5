/*
 * Reply to ending a battle: the result code and message, plus data holding the battle session and
 * a list of axie extended data.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class EndBattleResponse
{
    public string resultCode;
    public string resultMessage;
    public EndBattleResponseData data;
}

[Serializable]
public class EndBattleResponseData{
    public BattleSessionObj battleSession;
    public List <AxieExtDataObj> axieExtDataList;
}
