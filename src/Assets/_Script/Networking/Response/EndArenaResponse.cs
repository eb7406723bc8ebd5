/*
 * Reply to ending an arena match: resultCode and resultMessage, plus data holding the battle
 * session, the offTeam and defTeam arena point results, and axp info.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class EndArenaResponse
{
    public string resultCode;
    public string resultMessage;
    public EndArenaResponseData data;
}

[Serializable]
public class EndArenaResponseData
{
    public BattleSessionObj battleSession;
    public ArenaPointAuditObj offTeamArenaResult;
    public ArenaPointAuditObj defTeamArenaResult;
    public List<AxpInfoObj> axpInfo;
}
