/// <summary>
/// Serializable per-account profile of points and tiers for several modes, with the account wallet
/// and two team setups nested inside.
/// </summary>
[System.Serializable]
public class ArenaProfileObj
{
	public string id;
	public int arenaPoints;
	public int tier;
	public int dojoPoints;
	public int dojoTier;
	public int hunterPoints;
    public int hunterTier;
    public long lastHunterPointGainDate;
	public int valorPoints;
	public int valorTier;
	public int wildHuntStage;
    public int wildHuntTier;
    public int explorePoints;
    public int exploreTier;
	public AccountWalletMiniObj AccountWallet;
	/// <summary>
	/// The team objects and the id strings below are separate fields; nothing here keeps them
	/// matching, so setting one does not update the other.
	/// </summary>
	public TeamSetupObj offTeam;
	public TeamSetupObj defTeam;
	public string arenaProfileOffTeamId;
	public string arenaProfileDefTeamId;
}
