/*
 * Holds a result code, message and list of gym owner sessions. GetGymOwnerSessionList copies the
 * list through GetRawGymOwnerSessionList, passes the copy to AxieDatabaseHelper.FetchDatabase and
 * returns that same copy.
 */
using System.Collections.Generic;
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Networking;

[System.Serializable]
public class GetGymOwnerSessionsResponse
{
    public string resultCode;
    public string resultMessage;
    public List<GymOwnerSessionObj> data;

    public List<GymOwnerSessionObj> GetGymOwnerSessionList()
    {
        var gymOwnerSessions = GetRawGymOwnerSessionList();

        AxieDatabaseHelper.FetchDatabase(gymOwnerSessions);

        return gymOwnerSessions;
    }

    /// <summary>
    /// A null data list makes the loop throw, while an empty one yields an empty list.
    /// </summary>
    public List<GymOwnerSessionObj> GetRawGymOwnerSessionList()
    {
        List<GymOwnerSessionObj> gymOwnerSessions = new List<GymOwnerSessionObj>();

        foreach (var gymOwnerSession in this.data)
        {
            gymOwnerSessions.Add(gymOwnerSession);
        }

        return gymOwnerSessions;
    }
}
