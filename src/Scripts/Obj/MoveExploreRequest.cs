/*
 * Serializable request body that nests a move's wallet id, explore session id and x and y position
 * under a data field.
 */
using System;

[Serializable]
public class MoveExploreRequest
{
    public MoveExploreRequestData data;
}

[Serializable]
public class MoveExploreRequestData
{
    public string accountWalletId;
    public string exploreSessionId;
    public int xPos;
    public int yPos;

    /// <summary>
    /// Sets all four fields in one call.
    /// </summary>
    public MoveExploreRequestData(string accountWalletId, string exploreSessionId, int xPos, int yPos)
    {
        this.accountWalletId = accountWalletId;
        this.exploreSessionId = exploreSessionId;
        this.xPos = xPos;
        this.yPos = yPos;
    }
}
