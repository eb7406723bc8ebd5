/*
 * Serializable batch of event holders, each carrying a type, session token, session id and
 * identify event.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class EventHolder
{
    public string type;
    public string sessionToken;
    public string sessionId;
    public IdentifyEvent data;
}

[Serializable]
public class EventRequest
{
    public List<EventHolder> events;
}
