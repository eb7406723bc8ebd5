/*
 * Fills one hunt leaderboard row from an entry: nickname, rank, latest cleared stage and, when one
 * is given, a profile icon.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WildHuntLeaderboardNodeController : MonoBehaviour
{
    public TextMeshProUGUI nicknameText;
	public TextMeshProUGUI rankText;
	public TextMeshProUGUI latestStageText;

	public Image profileIconImage;

	public AxieMixerController profileAxieMixer;

	public Axie tempAxie;

	public void SetNode(LeaderboardNodeObj node)
	{
        nicknameText.text = node.nickname;
        // Ranks of 0 or below show "?".
        if (node.rank > 0)
        {
			rankText.text = node.rank.ToString();
		}
        else
        {
			rankText.text = "?";
		}
		latestStageText.text = "Stage " + node.latestStageCleared.ToString();

		// Without an icon id, the sprite already on the image stays.
		if (node.profileIconId != null && !node.profileIconId.Equals(""))
		{
			profileIconImage.sprite = ResourceHelper.LoadProfileIconSprite(node.profileIconId);
		}
	}
}
