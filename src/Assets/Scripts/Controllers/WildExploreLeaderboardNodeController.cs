/*
 * Fills one explore leaderboard row from an entry: nickname, rank, explore points and, when one is
 * given, a profile icon.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WildExploreLeaderboardNodeController : MonoBehaviour
{
    public TextMeshProUGUI nicknameText;
    public TextMeshProUGUI rankText;
    public TextMeshProUGUI explorePointsText;

    public Image profileIconImage;

    public AxieMixerController profileAxieMixer;
    public Axie tempAxie;

    public void SetNode(WildExploreLeaderboardNodeObj node)
    {
        nicknameText.text = node.nickname;
        // A rank of 0 or below, as in the placeholder for an unranked player, shows "?".
        if (node.rank > 0)
        {
            rankText.text = node.rank.ToString();
        }
        else
        {
            rankText.text = "?";
        }
        explorePointsText.text = node.explorePoints.ToString();

        // A null or empty icon id leaves the current sprite in place.
        if (node.profileIconId != null && !node.profileIconId.Equals(""))
        {
            profileIconImage.sprite = ResourceHelper.LoadProfileIconSprite(node.profileIconId);
        }
    }
}
