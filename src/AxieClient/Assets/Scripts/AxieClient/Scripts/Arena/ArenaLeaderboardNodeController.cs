/*
 * Displays one leaderboard entry: nickname, rank, arena points and, when the entry names one, a
 * profile icon sprite. A rank of 0 or less shows "?", and a null or empty icon id leaves the
 * current sprite in place.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class ArenaLeaderboardNodeController : MonoBehaviour
{
    public TextMeshProUGUI nicknameText;
    public TextMeshProUGUI rankText;
    public TextMeshProUGUI arenaPointsText;
    public AxieMixerController profileAxieMixer;
    public Image profileIconImage;
    public void SetNode(ArenaLeaderboardNodeObj node)
    {
        nicknameText.text = node.nickname;

        if (node.rank > 0)
        {
            rankText.text = node.rank.ToString();
        } else
        {
            rankText.text = "?";
        }

        arenaPointsText.text = node.arenaPoints.ToString();

        if (node.profileIconId != null && !node.profileIconId.Equals(""))
        {
            profileIconImage.sprite = ResourceHelper.LoadProfileIconSprite(node.profileIconId);
        }
    }
}
