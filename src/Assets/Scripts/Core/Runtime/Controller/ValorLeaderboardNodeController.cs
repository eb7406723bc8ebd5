/*
 * Fills one leaderboard row from a ValorLeaderboardNodeObj: nickname, rank, valor and reward text,
 * an optional profile icon, and item and gem reward blocks that appear only when their amounts are
 * positive.
 */
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ValorLeaderboardNodeController : MonoBehaviour
{
    [SerializeField] public TextMeshProUGUI nicknameText;
    [SerializeField] public TextMeshProUGUI rankText;
    [SerializeField] public TextMeshProUGUI valorText;
    [SerializeField] public TextMeshProUGUI rewardText;
    [SerializeField] public Image profileIconImage;
    [SerializeField] public Image itemImage;
    [SerializeField] public TextMeshProUGUI itemQuantityText;
    [SerializeField] public TextMeshProUGUI gemRewardText;
    [SerializeField] public GameObject itemRewardRoot;
    [SerializeField] public GameObject gemRewardRoot;

    public void SetNode(ValorLeaderboardNodeObj node)
    {
        nicknameText.text = node.nickname;

        // A rank of zero or less shows "?". LoadLeaderboard builds the player's own entry with
        // rank 0 when the player is not in the list.
        if (node.rank > 0)
        {
            rankText.text = node.rank.ToString();
        }
        else
        {
            rankText.text = "?";
        }

        valorText.text = node.valorPoints.ToString();
        rewardText.text = node.reward.ToString();

        // A null or empty icon id leaves the current sprite in place, which is the prefab's or one
        // from an earlier SetNode.
        if (node.profileIconId != null && !node.profileIconId.Equals(""))
        {
            profileIconImage.sprite = ResourceHelper.LoadProfileIconSprite(node.profileIconId);
        }

        // The sprite is resolved from the item key to its item base and then its type. This lookup
        // only runs when the quantity is positive.
        if (node.itemQuantity > 0)
        {
            itemImage.sprite = ResourceHelper.LoadItemSprite(AxieDatabaseHelper.GetItemBaseByName(node.itemKey).type);
            itemQuantityText.text = node.itemQuantity.ToString();
            itemRewardRoot.SetActive(true);
        }
        else
        {
            itemRewardRoot.SetActive(false);
        }

        // Both branches set visibility, so a row filled again never keeps a stale gem block.
        if (node.gemReward > 0)
        {
            gemRewardText.text = node.gemReward.ToString();
            gemRewardRoot.SetActive(true);
        }
        else
        {
            gemRewardRoot.SetActive(false);
        }
    }
}
