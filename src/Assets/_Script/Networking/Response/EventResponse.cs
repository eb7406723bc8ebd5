/*
 * Minimal reply shape that holds only a code string.
 */
using System;
[Serializable]
public class EventResponse
{
    public string code;
}
