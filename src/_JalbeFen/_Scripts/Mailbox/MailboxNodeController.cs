/*
 * Renders one mailbox entry and forwards its claim and remove actions. SetAccountMail stores the
 * owning controller and the mail, fills the subject and body, then picks the expiry label and the
 * claim or remove button from the mail's collected, active and expiry fields. It finishes by
 * calling SetRewardDisplay, which shows the gem, shard and item rewards and dims them once
 * collected. CollectMail and RemoveMail are button handlers that pass the stored mail to the
 * controller, so SetAccountMail must run before either is used.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

public class MailboxNodeController : MonoBehaviour
{
    /// <summary>
    /// Both alphas go onto a CanvasGroup on each reward root, so collected rewards stay visible at
    /// a quarter opacity.
    /// </summary>
    private const float RewardNormalAlpha = 1f;
    private const float RewardCollectedAlpha = 0.25f;

    public MailboxController mailboxController;
    public Image mailImage;
    public Sprite defaultMailSprite;
    public TextMeshProUGUI subjectText;
    public TextMeshProUGUI bodyText;
    public TextMeshProUGUI expiryText;
    public GameObject expiryRoot;
    public GameObject rewardGemRoot;
    public GameObject rewardShardRoot;
    public GameObject rewardItemRoot;
    public Image rewardItemImage;
    public TextMeshProUGUI rewardGemAmountText;
    public TextMeshProUGUI rewardShardAmountText;
    public TextMeshProUGUI rewardItemAmountText;
    public GameObject claimButtonRoot;
    public GameObject removeButtonRoot;
    
    //Reference
    public AccountMailObj accountMailRef;
    
    /// <summary>
    /// Reads accountMailObj.subject with no null check, so the mail must be non-null. Calling it
    /// again on the same node refreshes every label and button.
    /// </summary>
    public void SetAccountMail(MailboxController mailboxController, AccountMailObj accountMailObj)
    {
        this.mailboxController = mailboxController;
        accountMailRef = accountMailObj;

        mailImage.sprite = defaultMailSprite;
        subjectText.text = accountMailRef.subject;
        bodyText.text = GetBodyText(accountMailRef);

        // Expiry is checked against the current Unix timestamp, while the remaining time comes
        // from subtracting DateTime.Now from the converted expiry date.
        long currentDateUnix = DateUtil.GetCurrentUnixTimestamp();
        DateTime currentDate = DateTime.Now;
        DateTime expiryDate = DateUtil.UnixTimeStampToDateTime(accountMailRef.expiryDate);

        // An uncollected mail is claimable only when its expiry is strictly later than now and
        // active is 1. Otherwise it reads "Expired", which includes mail that is still in date but
        // inactive.
        if (accountMailRef.collected == 0)
        {
            if (accountMailRef.expiryDate > currentDateUnix && accountMailObj.active == 1)
            {
                string remainingDateString = DateUtil.GetDuration(expiryDate - currentDate);
                string expireInText = "Expires in " + remainingDateString;
                expiryText.text = expireInText;

                claimButtonRoot.SetActive(true);
                removeButtonRoot.SetActive(false);
            }
            else
            {
                claimButtonRoot.SetActive(false);
                removeButtonRoot.SetActive(false);
                expiryText.text = "Expired";
            }

            expiryRoot.SetActive(true);
        }
        else
        {
            // Collected mail hides the expiry row and the claim button, and offers removal only
            // while active is 1.
            expiryRoot.SetActive(false);
            claimButtonRoot.SetActive(false);

            if (accountMailRef.active == 1)
            {
                removeButtonRoot.SetActive(true);
            }
            else
            {
                removeButtonRoot.SetActive(false);
            }
        }

        SetRewardDisplay(accountMailRef.collected != 0);
    }

    private void SetRewardDisplay(bool isCollected)
    {
        // The collected flag changes only the opacity. Whether each reward shows depends on its
        // own amount.
        float rewardAlpha = isCollected ? RewardCollectedAlpha : RewardNormalAlpha;

        SetRewardRootAlpha(rewardGemRoot, rewardAlpha);
        SetRewardRootAlpha(rewardShardRoot, rewardAlpha);
        SetRewardRootAlpha(rewardItemRoot, rewardAlpha);

        if (accountMailRef.rewardGem > 0)
        {
            rewardGemAmountText.text = accountMailRef.rewardGem.ToString();
            rewardGemRoot.SetActive(true);
        }
        else
        {
            rewardGemRoot.SetActive(false);
        }

        if (accountMailRef.rewardShard > 0)
        {
            rewardShardAmountText.text = accountMailRef.rewardShard.ToString();
            rewardShardRoot.SetActive(true);
        }
        else
        {
            rewardShardRoot.SetActive(false);
        }

        AccountMailRewardItemObj[] rewardItems = accountMailRef.GetRewardItems();
        AccountMailRewardItemObj previewItem = null;
        ItemBaseObj previewItemBase = null;

        // Uses the first entry that is non-null, has a non-empty display name and resolves to an
        // item base. Later entries never supply the icon or the quantity.
        for (int i = 0; i < rewardItems.Length; i++)
        {
            AccountMailRewardItemObj rewardItem = rewardItems[i];
            if (rewardItem == null)
            {
                continue;
            }

            string displayName = rewardItem.GetDisplayName();
            if (string.IsNullOrEmpty(displayName))
            {
                continue;
            }

            ItemBaseObj itemBase = AxieDatabaseHelper.GetItemBaseByName(displayName);
            if (itemBase != null)
            {
                previewItem = rewardItem;
                previewItemBase = itemBase;
                break;
            }
        }

        if (previewItem != null && previewItemBase != null)
        {
            rewardItemImage.sprite = ResourceHelper.LoadItemSprite(previewItemBase.imageUrl);

            string rewardItemAmountText = previewItem.GetQuantity().ToString();
            // The extra count uses the full array length, so skipped null or unresolved entries
            // are counted too. For example, three entries where the first has quantity 5 display
            // "5 +2".
            if (rewardItems.Length > 1)
            {
                rewardItemAmountText += " +" + (rewardItems.Length - 1);
            }

            this.rewardItemAmountText.text = rewardItemAmountText;
            rewardItemRoot.SetActive(true);
        }
        else
        {
            rewardItemRoot.SetActive(false);
        }
    }

    private string GetBodyText(AccountMailObj accountMail)
    {
        // A null mail gives an empty body. When a sender is present it gets its own "From:" line
        // above the body.
        if (accountMail == null)
        {
            return "";
        }

        if (!string.IsNullOrEmpty(accountMail.sender))
        {
            return "From: " + accountMail.sender + "\n" + accountMail.body;
        }

        return accountMail.body;
    }

    private void SetRewardRootAlpha(GameObject rewardRoot, float alpha)
    {
        if (rewardRoot == null)
        {
            return;
        }

        // A root without a CanvasGroup gets one added here. Later refreshes reuse it.
        CanvasGroup rewardGroup = rewardRoot.GetComponent<CanvasGroup>();
        if (rewardGroup == null)
        {
            rewardGroup = rewardRoot.AddComponent<CanvasGroup>();
        }
        rewardGroup.alpha = alpha;
    }

    public void CollectMail()
    {
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("ButtonClick");

        // With no controller set, the click only plays the sound.
        if (mailboxController != null) {
            mailboxController.CollectMail(accountMailRef, LobbyBusyButtonUtility.Prepare(claimButtonRoot, "Claiming..."));
        }
    }
    
    public void RemoveMail()
    {
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("ButtonClick");

        if (mailboxController != null) {
            mailboxController.RemoveMail(accountMailRef, LobbyBusyButtonUtility.Prepare(removeButtonRoot, "Removing..."));
        }
    }
}
