/*
 * Holds a result code and message with a response whose data wraps the account wallet list.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class ListAccountWalletResponseWrapper
{
    public string resultCode;
    public string resultMessage;
    public ListAccountWalletResponse response;
}

[Serializable]
public class ListAccountWalletResponse
{
    public AccountWalletObjListWrapper data;
}
