/*
 * Login reply holding a result code, a message and the account wallet.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class LoginResponse
{
    public string resultCode;
    public string resultMessage;
    public AccountWalletObj data;
}
