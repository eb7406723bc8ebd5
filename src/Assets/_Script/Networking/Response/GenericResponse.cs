/*
 * Bare reply shape with only resultCode and resultMessage; the other replies repeat these fields
 * instead of inheriting them.
 */
using System;

[Serializable]
public class GenericResponse
{
    public string resultCode;
    public string resultMessage;
}
