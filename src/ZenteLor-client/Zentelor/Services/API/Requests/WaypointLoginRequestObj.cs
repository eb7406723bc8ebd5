/*
 * Serializable request body carrying one ID token, set once through the constructor.
 */
using System;

[Serializable]
public class WaypointLoginRequestObj {
	public string idToken;

    public WaypointLoginRequestObj(string idToken)
    {
        this.idToken = idToken;
    }
}
