/*
 * Writes one leaderboard entry into a row's texts and icon, using fallbacks for a null entry or
 * empty fields; every UI reference is optional.
 */
using SkyMavis.AxieMixer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HunterLeaderboardNodeController : MonoBehaviour
{
    public TextMeshProUGUI nicknameText;
    public TextMeshProUGUI rankText;
    public TextMeshProUGUI hunterPointsText;
    public Image profileIconImage;
    public AxieMixerController profileAxieMixer;
    public Axie tempAxie;

    public void SetNode(HunterLeaderboardNodeObj node)
    {
        if (nicknameText != null)
        {
            nicknameText.text = node != null ? (node.nickname ?? string.Empty) : string.Empty;
        }

        if (rankText != null)
        {
            // A rank of 0 or below, as in the unranked local entry, displays "?".
            rankText.text = node != null && node.rank > 0 ? node.rank.ToString() : "?";
        }

        if (hunterPointsText != null)
        {
            // "N0" adds group separators and no decimals in the current culture, e.g. 12345
            // becomes "12,345" under en-US.
            hunterPointsText.text = node != null ? node.hunterPoints.ToString("N0") : "0";
        }

        if (profileIconImage != null)
        {
            profileIconImage.sprite = node != null && !string.IsNullOrEmpty(node.profileIconId)
                ? ResourceHelper.LoadProfileIconSprite(node.profileIconId)
                : null;
            // The image is disabled when no sprite loads, so no blank block is drawn.
            profileIconImage.enabled = profileIconImage.sprite != null;
        }
    }
}
