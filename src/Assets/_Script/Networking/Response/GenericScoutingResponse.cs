/*
 * Reply whose data field is the scout session itself, with no extra wrapper.
 */
using System;

[Serializable]
public class GenericScoutingResponse
{
    public string resultCode;
    public string resultMessage;
    public ScoutSessionObj data;
}
