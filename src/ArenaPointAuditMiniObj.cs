/// <summary>
/// Serializable audit entry for one point change, with tier and point pairs and a long timestamp.
/// </summary>
[System.Serializable]
public class ArenaPointAuditMiniObj
{
	public string id;
	public string action;
	public string type;
	public string relatedId;
	public long timestamp;

	public int fromTier;
	public int toTier;
	public int fromPoint;
	public int toPoint;

	/// <summary>
	/// Links the entry to its wallet by id string only.
	/// </summary>
	public string arenaPointAuditAccountWalletId;
}
