/*
 * Holds the widgets for one raid row in the lobby list. Clear resets every field to a blank,
 * hidden state before the row is reused or left unused.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[DisallowMultipleComponent]
public class BossRaidNodeView : MonoBehaviour
{
    public Button rootButton;
    public Button viewButton;
    public Button claimButton;
    public TMP_Text claimButtonText;
    public Image bossImage;
    public TMP_Text bossNameText;
    public Image hpFillImage;
    public TMP_Text hpText;
    public Image ownerProfileImage;
    public TMP_Text ownerNameText;
    public TMP_Text timerText;
    public TMP_Text participantCountText;

    /// <summary>
    /// Removes the click listeners so handlers bound for a previous raid cannot fire. It also hides
    /// the images, the claim button and the row itself.
    /// </summary>
    public void Clear()
    {
        if (bossImage != null)
        {
            bossImage.sprite = null;
            bossImage.gameObject.SetActive(false);
        }
        if (ownerProfileImage != null)
        {
            ownerProfileImage.sprite = null;
            ownerProfileImage.gameObject.SetActive(false);
        }
        SetText(bossNameText, string.Empty);
        SetText(hpText, string.Empty);
        SetText(ownerNameText, string.Empty);
        SetText(timerText, string.Empty);
        SetText(participantCountText, string.Empty);
        if (hpFillImage != null) hpFillImage.fillAmount = 0f;
        if (rootButton != null) rootButton.onClick.RemoveAllListeners();
        // Skipped when the view button is the same object as the root button, which was already
        // cleared just above.
        if (viewButton != null && viewButton != rootButton) viewButton.onClick.RemoveAllListeners();
        if (claimButton != null)
        {
            claimButton.onClick.RemoveAllListeners();
            claimButton.gameObject.SetActive(false);
        }
        // Restores the default label even though the claim button stays hidden until it is set up
        // again.
        SetText(claimButtonText, "CLAIM");
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Does nothing for an unassigned target and writes an empty string in place of null.
    /// </summary>
    private static void SetText(TMP_Text target, string value)
    {
        if (target != null)
        {
            target.text = value ?? string.Empty;
        }
    }
}
