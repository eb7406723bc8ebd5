// The airdrop board (GET_AIRDROP_LEADERBOARD) returns the same valor-ranked nodes as the valor board,
// so its panel works like ValorLeaderboardController with its own root, content and node prefab.
public class AirdropLeaderboardController : ValorLeaderboardController
{
}
