/*
 * Drives one reward row in the lobby's season reward list. SetQuest fills the reward sprite and
 * count from a quest record, then picks a visual state from the lock flag, the player's progress
 * and the highest claimed sequence: locked, claimed, claimable, done but waiting, or not reached.
 * It then caches the claim button parts, records the resulting alpha as the baseline and clears
 * any busy state. SetClaimBusy shows a busy indicator on the claim button and dims the row while a
 * claim is pending, and ClaimQuest plays a click and hands the quest to the parent controller.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

public class SeasonRewardNodeController : MonoBehaviour
{
    private Button claimButton;
    private TextMeshProUGUI claimButtonText;
    private string claimButtonDefaultText;
    private Vector3 claimButtonDefaultScale = Vector3.one;
    private bool claimButtonRefsCached;
    /// <summary>
    /// Baseline alpha that SetClaimBusy returns to when not busy; it stays 1 until SetQuest has
    /// run.
    /// </summary>
    private float defaultRootAlpha = 1f;
    public SeasonRewardController seasonRewardController;
    public Image rewardItemImage;
    public TextMeshProUGUI rewardItemCount;
    public GameObject claimButtonRoot;
    public GameObject lockRoot;
    public GameObject claimedRoot;
    public CanvasGroup rootGroup;
    public QuestBaseObj questRef;
    public ProfileIconBaseObj profileIconBaseRef;
    public ItemBaseObj itemBaseRef;

    /// <summary>
    /// Looks up the button parts only once. The flag is set even when claimButtonRoot is null, so a
    /// root assigned later is never picked up.
    /// </summary>
    private void CacheClaimButtonRefs()
    {
        if (claimButtonRefsCached)
        {
            return;
        }

        if (claimButtonRoot != null)
        {
            claimButton = claimButtonRoot.GetComponent<Button>();
            if (claimButton == null)
            {
                // Falls back to a child Button, including inactive ones, when the root itself has
                // none.
                claimButton = claimButtonRoot.GetComponentInChildren<Button>(true);
            }

            claimButtonText = claimButtonRoot.GetComponentInChildren<TextMeshProUGUI>(true);
            claimButtonDefaultScale = claimButtonRoot.transform.localScale;
            if (claimButtonText != null)
            {
                claimButtonDefaultText = claimButtonText.text;
            }
        }

        claimButtonRefsCached = true;
    }

    public void SetQuest(SeasonRewardController seasonRewardController, QuestBaseObj questRef, int progress, int sequenceClaimed, bool locked)
    {
        this.seasonRewardController = seasonRewardController;
        this.questRef = questRef;

        string questType = questRef.type;
        int required = questRef.required;
        int sq = questRef.sequence;

        // These reward checks run in order and each match overwrites the sprite and count. A quest
        // with both shards and gems shows gems, and a named item, checked last, wins over
        // everything.
        if (questRef.rewardShard > 0)
        {
            rewardItemImage.sprite = ResourceHelper.LoadItemSprite("Shard");
            rewardItemCount.text = questRef.rewardShard.ToString();
        }

        if (questRef.rewardGem > 0)
        {
            rewardItemImage.sprite = ResourceHelper.LoadItemSprite("Gem");
            rewardItemCount.text = questRef.rewardGem.ToString();
        }

        if (questRef.rewardSeasonPoint > 0)
        {
            rewardItemImage.sprite = ResourceHelper.LoadItemSprite("SeasonPoint");
            rewardItemCount.text = questRef.rewardSeasonPoint.ToString();
        }

        if (questRef.rewardValor > 0)
        {
            rewardItemImage.sprite = ResourceHelper.LoadItemSprite("Valor");
            rewardItemCount.text = questRef.rewardValor.ToString();
        }

        if (questRef.rewardProfileIconId != null && !questRef.rewardProfileIconId.Equals(""))
        {
            string rewardIconId = questRef.rewardProfileIconId;
            profileIconBaseRef = AxieDatabaseHelper.GetProfileIconById(rewardIconId);
            if (profileIconBaseRef != null)
            {
                rewardItemImage.sprite = ResourceHelper.LoadProfileIconSprite(rewardIconId);
                // Profile icon rewards show the literal word "Icon" instead of a number.
                rewardItemCount.text = "Icon";
            }
        }

        if (questRef.rewardItemName != null && !questRef.rewardItemName.Equals(""))
        {
            string rewardItemName = questRef.rewardItemName;
            itemBaseRef = AxieDatabaseHelper.GetItemBaseByName(rewardItemName);
            if (itemBaseRef != null)
            {
                rewardItemImage.sprite = ResourceHelper.LoadItemSprite(itemBaseRef.imageUrl);
                rewardItemCount.text = questRef.rewardItemQuantity.ToString();
            }
        }

        if (locked)
        {
            lockRoot.SetActive(true);
            claimedRoot.SetActive(false);
            claimButtonRoot.SetActive(false);
            rootGroup.alpha = 0.5f;
            rootGroup.interactable = false;
        }
        else
        {
            int nextSequence = sequenceClaimed + 1;

            // Example with sq = 3: a sequenceClaimed of 3 or more means claimed. A sequenceClaimed
            // of 2 with progress met gives nextSequence 3, so the claim button shows. A
            // sequenceClaimed of 1 with progress met shows the row at full alpha with no button,
            // because earlier rewards must be claimed first.
            if (sequenceClaimed >= sq)
            {
                lockRoot.SetActive(false);
                claimedRoot.SetActive(true);
                claimButtonRoot.SetActive(false);
                rootGroup.alpha = 1f;
                rootGroup.interactable = true;
            }
            else
            {
                claimedRoot.SetActive(false);

                if (progress >= required)
                {
                    if (nextSequence == sq)
                    {
                        lockRoot.SetActive(false);
                        claimedRoot.SetActive(false);
                        claimButtonRoot.SetActive(true);
                        rootGroup.alpha = 1f;
                        rootGroup.interactable = true;
                    }
                    else
                    {
                        lockRoot.SetActive(false);
                        claimedRoot.SetActive(false);
                        claimButtonRoot.SetActive(false);
                        rootGroup.alpha = 1f;
                        rootGroup.interactable = true;
                    }
                }
                else
                {
                    // Progress below the required amount leaves the row dimmed and not
                    // interactable.
                    lockRoot.SetActive(false);
                    claimedRoot.SetActive(false);
                    claimButtonRoot.SetActive(false);
                    rootGroup.alpha = 0.5f;
                    rootGroup.interactable = false;
                }
            }
        }

        CacheClaimButtonRefs();
        // The baseline is taken after the state is chosen, so ending a busy state restores 0.5 or
        // 1 to match that state.
        defaultRootAlpha = rootGroup != null ? rootGroup.alpha : 1f;
        SetClaimBusy(false);
    }

    public void SetClaimBusy(bool busy)
    {
        CacheClaimButtonRefs();

        // The busy target is prepared on each call with "..." as its busy text. If no target
        // results, the cached button's interactable flag is toggled directly instead.
        InlineBusyTarget claimBusyTarget = claimButtonRoot != null
            ? LobbyBusyButtonUtility.Prepare(claimButtonRoot, "...", claimButtonText)
            : null;

        if (claimBusyTarget != null)
        {
            // The idle look is captured only on the change into busy, so a repeated busy call does
            // not save the busy look as idle.
            if (busy && !claimBusyTarget.isBusy)
            {
                claimBusyTarget.CaptureCurrentIdleState(true, true, true);
            }

            claimBusyTarget.SetBusy(busy);
        }
        else if (claimButton != null)
        {
            claimButton.interactable = !busy;
        }

        if (rootGroup != null)
        {
            // While busy, alpha drops to at most 0.92. A row already at 0.5 stays at 0.5.
            rootGroup.alpha = busy ? Mathf.Min(defaultRootAlpha, 0.92f) : defaultRootAlpha;
        }
    }

    public void ClaimQuest()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        // If SetQuest has never run, the controller is null and only the click sound plays.
        if (seasonRewardController != null)
        {
            seasonRewardController.ClaimQuest(questRef);
        }
    }
}
