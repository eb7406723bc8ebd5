/*
 * Reply whose data field is the explore session itself, with no extra wrapper.
 */
using System;

[Serializable]
public class GenericExploreResponse
{
    public string resultCode;
    public string resultMessage;
    public ExploreSessionObj data;
}
