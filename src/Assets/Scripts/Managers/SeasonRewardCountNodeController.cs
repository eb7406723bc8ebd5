/*
 * Displays the number passed to SetCount as this node's text.
 */
using UnityEngine;
using TMPro;

public class SeasonRewardCountNodeController : MonoBehaviour
{
    public TextMeshProUGUI countText;

    public void SetCount(int count)
    {
        countText.text = count.ToString();
    }
}
