/*
 * Fills one quest entry in a list from a QuestBaseObj and the player's progress, then drives its
 * claim button. SetQuest writes the icon, title and description and turns on a reward block for
 * each positive currency amount, and for a profile icon or item that the database lookup finds. It
 * then picks the frame, slider and claim button by comparing progress with the required count.
 * Last, it caches button and frame references once and resets the busy look through SetClaimBusy,
 * which callers can also use while a claim is pending. ClaimQuest hands the stored quest back to
 * the QuestController.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class QuestNodeController : MonoBehaviour
{
    public QuestController questController;

    public Sprite claimableFrame;
    public Sprite unclaimableFrame;

    public Image rootImage;

    public Image questImage;
    public TextMeshProUGUI questTitleText;
    public TextMeshProUGUI questDescText;

    public GameObject rewardShardRoot;
    public Image rewardShardImage;
    public TextMeshProUGUI rewardShardCount;

    public GameObject rewardGemRoot;
    public Image rewardGemImage;
    public TextMeshProUGUI rewardGemCount;

    public GameObject rewardSeasonPointRoot;
    public Image rewardSeasonPointImage;
    public TextMeshProUGUI rewardSeasonPointCount;

    public GameObject rewardValorRoot;
    public Image rewardValorImage;
    public TextMeshProUGUI rewardValorCount;

    public GameObject rewardProfileIconRoot;
    public Image rewardProfileIconImage;

    public GameObject rewardItemRoot;
    public Image rewardItemImage;
    public TextMeshProUGUI rewardItemCount;

    public Slider progressSlider;
    public TextMeshProUGUI progressText;

    public GameObject claimButtonRoot;

    public GameObject progressRoot;

    /// <summary>
    /// Set by SetQuest; ClaimQuest sends questRef to the controller, and the two lookups below keep
    /// what the database returned for the reward blocks.
    /// </summary>
    public QuestBaseObj questRef;
    public ItemBaseObj itemBaseRef;
    public ProfileIconBaseObj profileIconBaseRef;

    private Button claimButton;
    private TextMeshProUGUI claimButtonText;
    /// <summary>
    /// Stays Vector3.one until CacheClaimButtonRefs reads the real scale.
    /// </summary>
    private Vector3 claimButtonDefaultScale = Vector3.one;
    private string claimButtonDefaultText;
    private bool claimButtonRefsCached;
    /// <summary>
    /// Captured once from rootImage so SetClaimBusy can restore it after tinting; the flag below
    /// stays false when rootImage is unassigned, and then no tint is applied.
    /// </summary>
    private Color rootImageDefaultColor = Color.white;
    private bool rootImageDefaultColorCached;

    /// <summary>
    /// Runs its body only once per component, so the defaults it records are whatever the button
    /// and frame looked like on the first call.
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
                // Falls back to a Button anywhere under the root, including inactive children,
                // when the root itself has none.
                claimButton = claimButtonRoot.GetComponentInChildren<Button>(true);
            }

            claimButtonText = claimButtonRoot.GetComponentInChildren<TextMeshProUGUI>(true);
            claimButtonDefaultScale = claimButtonRoot.transform.localScale;

            if (claimButtonText != null)
            {
                claimButtonDefaultText = claimButtonText.text;
            }
        }

        if (rootImage != null)
        {
            rootImageDefaultColor = rootImage.color;
            rootImageDefaultColorCached = true;
        }

        claimButtonRefsCached = true;
    }

    public void SetQuest(QuestController questController, QuestBaseObj questRef, int progress)
    {
        this.questController = questController;
        this.questRef = questRef;

        string questType = questRef.type;
        int required = questRef.required;

        questImage.sprite = ResourceHelper.LoadQuestsSprite(questType);
        questTitleText.text = questRef.title;
        questDescText.text = questRef.description;

        // Shard
        if (questRef.rewardShard > 0)
        {
            rewardShardImage.sprite = ResourceHelper.LoadItemSprite("Shard");
            rewardShardCount.text = questRef.rewardShard.ToString();
            rewardShardRoot.SetActive(true);
        }

        // Gem
        if (questRef.rewardGem > 0)
        {
            rewardGemImage.sprite = ResourceHelper.LoadItemSprite("Gem");
            rewardGemCount.text = questRef.rewardGem.ToString();
            rewardGemRoot.SetActive(true);
        }

        // SeasonPoint
        if (questRef.rewardSeasonPoint > 0)
        {
            rewardSeasonPointImage.sprite = ResourceHelper.LoadItemSprite("SeasonPoint");
            rewardSeasonPointCount.text = questRef.rewardSeasonPoint.ToString();
            rewardSeasonPointRoot.SetActive(true);
        }

        // Valor
        if (questRef.rewardValor > 0)
        {
            rewardValorImage.sprite = ResourceHelper.LoadItemSprite("Valor");
            rewardValorCount.text = questRef.rewardValor.ToString();
            rewardValorRoot.SetActive(true);
        }

        // ProfileIcon
        if (questRef.rewardProfileIconId != null && questRef.rewardProfileIconId != "")
        {
            string iconId = questRef.rewardProfileIconId;
            // The icon is shown only if the id resolves in the database; an unknown id leaves the
            // block untouched.
            profileIconBaseRef = AxieDatabaseHelper.GetProfileIconById(iconId);

            if (profileIconBaseRef != null)
            {
                rewardProfileIconImage.sprite = ResourceHelper.LoadProfileIconSprite(iconId);
                rewardProfileIconRoot.SetActive(true);
            }
        }

        // Item
        if (questRef.rewardItemName != null && questRef.rewardItemName != "")
        {
            string itemName = questRef.rewardItemName;
            // The item sprite comes from the item's imageUrl, not its name, so the lookup must
            // succeed before anything is shown.
            itemBaseRef = AxieDatabaseHelper.GetItemBaseByName(itemName);

            if (itemBaseRef != null)
            {
                rewardItemImage.sprite = ResourceHelper.LoadItemSprite(itemBaseRef.imageUrl);
                rewardItemCount.text = questRef.rewardItemQuantity.ToString();
                rewardItemRoot.SetActive(true);
            }
        }

        // Progress past the target is clamped for display; for example progress 7 with required 5
        // shows a full slider and "5/5", while progress 3 shows "3/5" and hides the claim button.
        if (progress >= required)
        {
            rootImage.sprite = claimableFrame;

            progressSlider.minValue = 0;
            progressSlider.maxValue = required;
            progressSlider.value = required;

            progressText.text = required.ToString() + "/" + required.ToString();

            claimButtonRoot.SetActive(true);
            progressRoot.SetActive(true);
        }
        else
        {
            rootImage.sprite = unclaimableFrame;

            progressSlider.minValue = 0;
            progressSlider.maxValue = required;
            progressSlider.value = progress;

            progressText.text = progress.ToString() + "/" + required.ToString();

            claimButtonRoot.SetActive(false);
            progressRoot.SetActive(true);
        }

        // Called after the frame and button state are set, so a fresh entry always starts in the
        // non-busy look.
        CacheClaimButtonRefs();
        SetClaimBusy(false);
    }

    public void SetClaimBusy(bool busy)
    {
        CacheClaimButtonRefs();

        // Without a claim root, the code falls back to toggling the cached Button's interactable
        // flag.
        var claimTarget = claimButtonRoot != null
            ? LobbyBusyButtonUtility.Prepare(
                claimButtonRoot,
                "...",
                claimButtonText
            )
            : null;

        if (claimTarget != null)
        {
            // The idle look is captured only when entering busy from idle, so a repeated busy call
            // does not record the busy appearance as the idle one.
            if (busy && !claimTarget.isBusy)
            {
                claimTarget.CaptureCurrentIdleState(true, true, true);
            }

            claimTarget.SetBusy(busy);
        }
        else if (claimButton != null)
        {
            claimButton.interactable = !busy;
        }

        if (rootImage != null && rootImageDefaultColorCached)
        {
            // Busy keeps the frame's colour but sets alpha to 0.92, so white (1,1,1,1) becomes
            // (1,1,1,0.92); not busy restores the cached colour exactly.
            rootImage.color = busy
                ? new Color(rootImageDefaultColor.r, rootImageDefaultColor.g, rootImageDefaultColor.b, 0.92f)
                : rootImageDefaultColor;
        }
    }
    
    /// <summary>
    /// The click sound plays even when no controller is set, in which case nothing is claimed.
    /// </summary>
    public void ClaimQuest() {
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("ButtonClick");

        if (questController != null)
        {
            questController.ClaimQuest(questRef);
        }
    }
}
