/*
 * Shows one day of a daily-login reward track and lets the player claim it. SetQuest fills the
 * reward icon and count from the quest, then sets one of three states: claimed, claimable or
 * locked. The button's ClaimQuest hands the stored quest back to the owning controller.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;
using DarkTonic.MasterAudio;

public class DailyLoginNodeController : MonoBehaviour
{
  
    public DailyLoginController dailyLoginController;

    public Image itemImage;

    public TextMeshProUGUI dailyLoginText;
    public TextMeshProUGUI rewardQuantity;

    public GameObject focusRoot;
    public GameObject claimedRoot;

    public Button rootButton;


    //INITIALIZED
    public QuestBaseObj questRef;
    public ItemBaseObj itemBaseRef;

    /// <summary>
    /// Must run before ClaimQuest, which relies on the controller and quest stored here.
    /// </summary>
    public void SetQuest(DailyLoginController dailyLoginController, QuestBaseObj questRef, int sequenceClaimed, int dailyLoginStreak)
    {
        this.dailyLoginController = dailyLoginController;

        this.questRef = questRef;

        int required = questRef.required;
        int sequence = questRef.sequence;

        dailyLoginText.text = "Day " + required.ToString();

        // A shard reward wins over an item reward; if neither applies, or the item name is not
        // found, the sprite and quantity text keep their previous values.
        if (questRef.rewardShard > 0)
        {
            itemImage.sprite = ResourceHelper.LoadItemSprite("Shard");

            rewardQuantity.text = questRef.rewardShard.ToString();
        }
        else if (questRef.rewardItemName != null && questRef.rewardItemName != "")
        {
            string itemName = questRef.rewardItemName;

            itemBaseRef = AxieDatabaseHelper.GetItemBaseByName(itemName);

            if (itemBaseRef != null)
            {
                itemImage.sprite = ResourceHelper.LoadItemSprite(itemBaseRef.imageUrl);

                rewardQuantity.text = questRef.rewardItemQuantity.ToString();
            }
        }

        // Only the next unclaimed sequence can be claimed: with sequenceClaimed 2 and sequence 3,
        // sequenceNeedClaim is 3, so a streak of at least required opens the button, while
        // sequence 4 stays locked.
        int sequenceNeedClaim = sequenceClaimed + 1;

        if (sequenceClaimed >= sequence)
        {
            focusRoot.SetActive(false);
            claimedRoot.SetActive(true);
            rootButton.interactable = false;
        }
        else
        {
            claimedRoot.SetActive(false);

            if (dailyLoginStreak >= required)
            {
                if (sequenceNeedClaim == sequence)
                {
                    //CAN CLAIM
                    focusRoot.SetActive(true);
                    rootButton.interactable = true;
                }
                else
                {
                    focusRoot.SetActive(false);
                    rootButton.interactable = false;
                }
            }
            else
            {
                focusRoot.SetActive(false);
                rootButton.interactable = false;
            }
        }
    }

    public void ClaimQuest()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        if (dailyLoginController != null)
        {
            // The button's object, or this node's object when rootButton is unset, goes to
            // LobbyBusyButtonUtility.Prepare with the text "Claiming...".
            dailyLoginController.ClaimQuest(questRef, LobbyBusyButtonUtility.Prepare(rootButton != null ? rootButton.gameObject : gameObject, "Claiming...", null));
        }
    }
}
