/*
 * Serializable record of a user's ids, names and ronin address.
 */
using System;

[Serializable]
public class UserProperties
{
  public string shortId;
  public string accountWalletId;
  public string username;
  public string nickname;
  public string roninAddress;
}
