/*
 * Reply to ending a challenge: the result code and message, plus data holding the battle session,
 * the gym and axp info.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class EndChallengeResponse
{
    public string resultCode;
    public string resultMessage;
    public EndChallengeResponseData data;
}

[Serializable]
public class EndChallengeResponseData
{
    public BattleSessionObj battleSession;
    public GymObj gym;
    public List <AxpInfoObj> axpInfo;
}
