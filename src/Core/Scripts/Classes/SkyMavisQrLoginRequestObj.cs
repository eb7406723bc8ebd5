/*
 * Request body carrying a single access token for a QR code login.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class SkyMavisQrLoginRequestObj
{
    public string accessToken;

    public SkyMavisQrLoginRequestObj(string accessToken)
    {
        this.accessToken = accessToken;
    }
}
