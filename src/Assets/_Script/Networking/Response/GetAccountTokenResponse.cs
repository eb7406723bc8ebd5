/*
 * Serializable response combining wallet data, a token string, a session and an event holder.
 */
using System;

[Serializable]
public class GetAccountTokenResponse
{
    public string resultCode;
    public string resultMessage;
    public AccountWalletObj data;
    public string token;
    public Session session;
    public EventHolder eventHolder;
}
