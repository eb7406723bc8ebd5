// Names of the formula factors (listSettings -> listFormulaFactors) read by AxieFormulaHelper.SetFormula.
public static class FormulaFactorConstants
{
	/// <summary>
	/// Every value repeats its constant's name exactly. As const strings, C# copies them into each
	/// place that uses them, so a changed value only reaches code that is compiled again.
	/// </summary>
	public const string BOSS_MODIFIER = "BOSS_MODIFIER";
	public const string DOJO_EARNING_RATE = "DOJO_EARNING_RATE";
	public const string DOJO_CHALLENGE_LIMIT = "DOJO_CHALLENGE_LIMIT";
	public const string ARENA_CHALLENGE_LIMIT = "ARENA_CHALLENGE_LIMIT";
	public const string AXP_CAP = "AXP_CAP";
	public const string AXP_PER_BATTLE = "AXP_PER_BATTLE";
	public const string BOOST_AXP_ATIA = "BOOST_AXP_ATIA";
	public const string MAX_SKILL_LEVEL = "MAX_SKILL_LEVEL";
	public const string SPEED_SCOUT_GEM_COST = "SPEED_SCOUT_GEM_COST";
	public const string CAMP_EXPLORE_GEM_COST = "CAMP_EXPLORE_GEM_COST";
	public const string SEASON_PASS_TYPE = "SEASON_PASS_TYPE";
	public const string SEASON_SCROLL_TYPE = "SEASON_SCROLL_TYPE";
	public const string EVENT_TYPE = "EVENT_TYPE";
	public const string AIRDROP_ITEM_TYPE = "AIRDROP_ITEM_TYPE";
	/// <summary>
	/// The bonus settings come in ENABLED and FACTOR pairs, one pair for XP and one for shards, and
	/// each member of a pair is its own key.
	/// </summary>
	public const string XP_BONUS_ENABLED = "XP_BONUS_ENABLED";
	public const string XP_BONUS_FACTOR = "XP_BONUS_FACTOR";
	public const string SHARD_BONUS_ENABLED = "SHARD_BONUS_ENABLED";
	public const string SHARD_BONUS_FACTOR = "SHARD_BONUS_FACTOR";
}
