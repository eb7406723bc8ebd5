/*
 * Fills one leaderboard row's name, rank and points text, and its profile icon, from a node
 * object.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DojoChallengeLeaderboardNodeController : MonoBehaviour
{
    public TextMeshProUGUI nicknameText;
    public TextMeshProUGUI rankText;
    public TextMeshProUGUI dojoPointsText;
    public Image profileIconImage;
    public AxieMixerController profileAxieMixer;
    public Axie tempAxie;

    public void SetNode(DojoLeaderboardNodeObj node) {
        nicknameText.text = node.nickname;
        // A rank of 0 or less, as in the placeholder self row, shows "?".
        if(node.rank > 0) {
            rankText.text = node.rank.ToString();
        } else {
            rankText.text = "?";
        }
        dojoPointsText.text = node.dojoPoints.ToString();

        // A null or empty icon id leaves the row's current sprite in place.
        if(node.profileIconId != null && !node.profileIconId.Equals("")) {
            profileIconImage.sprite = ResourceHelper.LoadProfileIconSprite(node.profileIconId);
        }
    }
}
