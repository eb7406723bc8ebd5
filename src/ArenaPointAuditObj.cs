/// <summary>
/// Same fields as the mini audit entry plus a nested battle session; the two classes share no base
/// type, so a field added to one must be added to the other by hand.
/// </summary>
[System.Serializable]
public class ArenaPointAuditObj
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

	public string arenaPointAuditAccountWalletId;
	public BattleSessionMiniObj BattleSession;
}
