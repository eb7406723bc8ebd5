/*
 * Serializable response with a result code, a message, a code and its long expiry.
 */
using System;

[Serializable]
public class WebHandoffResponseObj {
    public string resultCode;
    public string resultMessage;
    public string code;
    public long expiresAt;
}
