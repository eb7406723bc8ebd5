/*
 * Account token response extended with handoff status, new-account flag and session id.
 */
using System;

[Serializable]
public class ConsumeWebHandoffResponse : GetAccountTokenResponse
{
    public string status;
    public bool hasNewAccount;
    public string sessionId;
}
