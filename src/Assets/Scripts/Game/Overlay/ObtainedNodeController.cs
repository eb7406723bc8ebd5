/*
 * Fills one node of the scrolling reward row. SetItem resolves an account item to its item base,
 * using either the attached one or a lookup by id, and hides the node with an error log when
 * either is missing. The counter setters such as SetGemObtained set only a sprite by fixed key and
 * the count text, leaving the name and rank frame as the prefab has them. SetProgressionReward
 * looks the reward key up as an item name and falls back to the raw key.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ObtainedNodeController : MonoBehaviour
{

    public Image itemRankFrame;
    public Image itemImage;
    public TextMeshProUGUI itemQuantityText;
    public TextMeshProUGUI itemNameText;

    /// <summary>
    /// Kept from the last SetItem or a matched SetProgressionReward; the counter setters leave them
    /// unchanged.
    /// </summary>
    public AccountItemObj accountItemRef;
    public ItemBaseObj itemBaseRef;

    public void SetItem(AccountItemObj accountItemRef)
    {
        if (accountItemRef == null)
        {
            Debug.LogError("Obtained item response is missing the account item.");
            // The hidden node is still returned to the caller, which adds it to its list, so
            // RemoveAllNodes destroys it later like any other.
            gameObject.SetActive(false);
            return;
        }

        this.accountItemRef = accountItemRef;
        // Normalization runs before GetItemBaseId is read, both for the lookup and for the error
        // message below.
        accountItemRef.NormalizeItemBaseId();
        itemBaseRef = accountItemRef.ItemBase != null
            ? accountItemRef.ItemBase
            : AxieDatabaseHelper.GetItemBaseById(accountItemRef.GetItemBaseId());

        if (itemBaseRef == null)
        {
            Debug.LogError("Obtained item response contains an unknown itemBaseId: " + accountItemRef.GetItemBaseId());
            gameObject.SetActive(false);
            return;
        }

        // Primal cores and meta crystals show no count; every other type shows its quantity, so 3
        // displays "3".
        if (itemBaseRef.type.Equals(ItemBaseType.PrimalCore.ToString()) || itemBaseRef.type.Equals(ItemBaseType.MetaCrystal.ToString()))
        {
            itemQuantityText.text = "";
        }
        else
        {
            itemQuantityText.text = accountItemRef.quantity.ToString();
        }

        itemNameText.text = itemBaseRef.name;
        itemRankFrame.sprite = AxieDatabaseHelper.GetItemRankSprite(itemBaseRef.rank);
        itemImage.sprite = ResourceHelper.LoadItemSprite(itemBaseRef.imageUrl);
    }

    public void SetGemObtained(int quantity)
    {
        itemImage.sprite = ResourceHelper.LoadItemSprite("Gem");
        itemQuantityText.text = quantity.ToString();
    }

    public void SetShardObtained(int quantity)
    {

        itemImage.sprite = ResourceHelper.LoadItemSprite("Shard");
        itemQuantityText.text = quantity.ToString();
    }

    public void SetSeasonPointObtained(int quantity)
    {

        itemImage.sprite = ResourceHelper.LoadItemSprite("SeasonPoint");
        itemQuantityText.text = quantity.ToString();
    }

    public void SetValorObtained(int quantity)
    {

        itemImage.sprite = ResourceHelper.LoadItemSprite("Valor");
        itemQuantityText.text = quantity.ToString();
    }

    public void SetDojoPointObtained(int quantity)
    {

        itemImage.sprite = ResourceHelper.LoadItemSprite("DojoPoint");
        itemQuantityText.text = quantity.ToString();
    }

    public void SetAxpObtained(int quantity)
    {
        itemImage.sprite = ResourceHelper.LoadItemSprite("AXP");
        itemQuantityText.text = quantity.ToString();
    }

    public void SetExplorePointObtained(int quantity)
    {

        itemImage.sprite = ResourceHelper.LoadItemSprite("ExplorePoint");
        itemQuantityText.text = quantity.ToString();
    }

    public void SetIconObtained(ProfileIconBaseObj profileIconBase)
    {
        itemImage.sprite = ResourceHelper.LoadProfileIconSprite(profileIconBase.profileIconId);
        itemQuantityText.text = profileIconBase.name;
    }
    public void SetEnergyObtained(int quantity)
    {
        itemImage.sprite = ResourceHelper.LoadItemSprite("Energy");
        itemQuantityText.text = quantity.ToString();
    }

    public void SetHunterPointObtained(int quantity)
    {
        itemImage.sprite = ResourceHelper.LoadItemSprite("HunterPoint");
        itemQuantityText.text = quantity.ToString();
    }

    public void SetProgressionReward(ProgressionRewardBundleObj reward)
    {
        // A null reward leaves the node exactly as the prefab created it.
        if (reward == null)
        {
            return;
        }

        // A matching item base supplies the name, rank frame and sprite. Otherwise the raw key
        // becomes the name, the sprite comes from GetSpriteKey, and the rank frame keeps the
        // prefab's sprite.
        ItemBaseObj itemBase = AxieDatabaseHelper.GetItemBaseByName(reward.key);
        if (itemBase != null)
        {
            itemBaseRef = itemBase;
            itemNameText.text = itemBase.name;
            itemRankFrame.sprite = AxieDatabaseHelper.GetItemRankSprite(itemBase.rank);
            itemImage.sprite = ResourceHelper.LoadItemSprite(itemBase.imageUrl);
        }
        else
        {
            itemNameText.text = reward.key;
            itemImage.sprite = ResourceHelper.LoadItemSprite(reward.GetSpriteKey());
        }

        itemQuantityText.text = reward.quantity.ToString();
    }
}
