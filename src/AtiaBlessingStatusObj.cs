/// <summary>
/// Serializable status of a streak-based blessing, with flags and long timestamps for its last and
/// next dates.
/// </summary>
[System.Serializable]
public class AtiaBlessingStatusObj
{
	public int streak;
	public long lastActivated;
	public bool currentlyActivated;
	public long lastBlessingDate;
	public long nextBlessingDate;
	public bool blessingAvailable;
}
