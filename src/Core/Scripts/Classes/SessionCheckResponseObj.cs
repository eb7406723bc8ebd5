/*
 * Request and reply for a session check. The reply reads authState and resultCode through three
 * separate predicates.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class SessionCheckRequestObj
{
    public string accountTokenId;

    public SessionCheckRequestObj(string accountTokenId)
    {
        this.accountTokenId = accountTokenId;
    }
}

[Serializable]
public class SessionCheckResponseObj
{
    public string resultCode;

    public string resultMessage;

    public string authState;

    public long graceUntil;

    public Session session;

    /// <summary>
    /// An ACTIVE state in any letter case, or a resultCode of exactly "0", counts as active. The
    /// predicates don't exclude each other: resultCode "0" with authState EXPIRED makes both
    /// IsActive and RequiresLogin true, so the order in which callers test them matters.
    /// </summary>
    public bool IsActive()
    {
        return string.Equals(authState, "ACTIVE", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(resultCode, "0", StringComparison.Ordinal);
    }

    public bool RequiresReauth()
    {
        return string.Equals(authState, "REAUTH_REQUIRED", StringComparison.OrdinalIgnoreCase);
    }

    public bool RequiresLogin()
    {
        return string.Equals(authState, "LOGIN_REQUIRED", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(authState, "EXPIRED", StringComparison.OrdinalIgnoreCase);
    }
}
