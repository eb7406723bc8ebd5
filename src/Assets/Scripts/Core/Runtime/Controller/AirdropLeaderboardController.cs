using System;

// The airdrop board (GET_AIRDROP_LEADERBOARD) returns the same valor-ranked nodes as the valor board,
// so its panel works like ValorLeaderboardController with its own root, content and node prefab.
public class AirdropLeaderboardController : ValorLeaderboardController
{
    // The board ranks the airdrop item held: off the board, the player's own row shows their quantity of it, not their valor.
    public new void LoadLeaderboard(ValorLeaderboardNodeObj[] leaderboardNodeList)
    {
        base.LoadLeaderboard(leaderboardNodeList);

        AccountWalletObj selfAccount = AxieSessionHelper.GetAccountWallet();
        if (leaderboardNodeList == null || !Array.Exists(leaderboardNodeList, node => node != null && node.id.Equals(selfAccount.id)))
        {
            ItemBaseObj airdropItemBase = AxieDatabaseHelper.GetItemBaseByType(AxieFormulaHelper.GetAirdropItemType());
            ValorLeaderboardNodeObj leaderboardNodeObj = new ValorLeaderboardNodeObj();
            leaderboardNodeObj.nickname = selfAccount.nickname;
            leaderboardNodeObj.rank = 0;
            leaderboardNodeObj.valorPoints = airdropItemBase != null ? AxieSessionHelper.GetAccountItemQuantityByItemBaseId(airdropItemBase.id) : 0;
            selfNode.SetNode(leaderboardNodeObj);
        }
    }
}
