/*
 * Holds the rank, name, damage, avatar and MVP marker of one raid ranking row; Clear blanks each
 * assigned part, skipping unassigned ones, and then deactivates the whole row.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[DisallowMultipleComponent]
public class RaidRankNodeView : MonoBehaviour
{
    public TMP_Text rankText;
    public Image profileImage;
    public TMP_Text displayNameText;
    public TMP_Text damageText;
    public GameObject mvpRoot;

    public void Clear()
    {
        if (rankText != null)
        {
            rankText.text = string.Empty;
        }

        if (displayNameText != null)
        {
            displayNameText.text = string.Empty;
        }

        if (damageText != null)
        {
            damageText.text = string.Empty;
        }

        if (mvpRoot != null)
        {
            mvpRoot.SetActive(false);
        }

        if (profileImage != null)
        {
            // The sprite is dropped as well as hidden, so a reused row shows no old avatar until a
            // new one is set.
            profileImage.sprite = null;
            profileImage.gameObject.SetActive(false);
        }

        gameObject.SetActive(false);
    }
}
