/*
 * Request body for setting a dojo master: the constructor fills the wallet, battle session and
 * axie ids, which are wrapped under a data field.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class SetDojoMasterRequest
{
    public SetDojoMasterRequestData data;
}

[Serializable]
public class SetDojoMasterRequestData
{
    public string accountWalletId;
    public string battleSessionId;
    public string axieId;
    public SetDojoMasterRequestData(string accountWalletId, string battleSessionId, string axieId)
    {
        this.accountWalletId = accountWalletId;
        this.battleSessionId = battleSessionId;
        this.axieId = axieId;
    }
}
