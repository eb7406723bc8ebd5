/*
 * Serializable payload nesting a battle end report under data: wallet and battle session ids, an
 * integer result and a battle data string.
 */
using System;

[Serializable]
public class EndBattleRequest
{
    public EndBattleRequestData data;
}

[Serializable]
public class EndBattleRequestData{
    public string accountWalletId;
    public string battleSessionId;
    public string battleData;
    public int result;

    /// <summary>
    /// The parameter order puts result before battleData.
    /// </summary>
    public EndBattleRequestData (string accountWalletId, string battleSessionId, int result, string battleData)
    {
        this.accountWalletId = accountWalletId;
        this.battleSessionId = battleSessionId;
        this.result = result;
        this.battleData = battleData;
    }
}
