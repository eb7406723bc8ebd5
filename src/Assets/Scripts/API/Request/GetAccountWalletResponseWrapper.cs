/*
 * Holds a result code and message alongside the account wallet response payload.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class GetAccountWalletResponseWrapper
{
    public string resultCode;
    public string resultMessage;
    public GetAccountWalletResponse response;


}
