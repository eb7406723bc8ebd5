/*
 * Serializable server reply that adds the account's PvP info object to the generic response
 * fields.
 */
using System;

[Serializable]
public class GetAccountPvpInfoResponse : GenericResponse
{
    public AccountPvpInfoObj accountPvpInfo;
}
