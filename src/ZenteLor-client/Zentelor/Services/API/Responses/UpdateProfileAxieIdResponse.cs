/*
 * Serializable response that holds a result code and message as strings.
 */
using System;

[Serializable]
public class UpdateProfileAxieIdResponse
{
    public string resultCode;
    public string resultMessage;
}
