/*
 * Shows one loot entry on the land-explore map as an icon and a quantity label, and keeps that
 * label current as more of the same loot is added. SetLoot must run before AddLoot because it
 * stores the loot object that AddLoot changes. Both methods format the quantity by item name.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LandExploreLootNodeController : MonoBehaviour {
    public LandExploreMapController landExploreMapController;

    public Image lootImage;
    public TextMeshProUGUI lootQuantityText;
    
    public ExploreLootObj exploreLootRef;

    public void SetLoot(LandExploreMapController landExploreMapController, ExploreLootObj exploreLootRef) {
        this.landExploreMapController = landExploreMapController;
        this.exploreLootRef = exploreLootRef;
        
        var nodeItemName = exploreLootRef.itemName;

        if (nodeItemName.Equals("Shard")) {
            lootImage.sprite = ResourceHelper.LoadItemSprite(nodeItemName);
            // Integer division truncates, so 2500 shards shows "2K" and anything under 1000 shows
            // "0K".
            var quantity = exploreLootRef.quantity / 1000;
            lootQuantityText.text = quantity.ToString() + "K";
        }
        else if (nodeItemName.Equals("Gem") || nodeItemName.Equals("AXP")) {
            lootImage.sprite = ResourceHelper.LoadItemSprite(nodeItemName);
            lootQuantityText.text = exploreLootRef.quantity.ToString();
        }
        else {
            // Other items are looked up by name, so their sprite comes from the item's image path
            // rather than from the name.
            var item = AxieDatabaseHelper.GetItemBaseByName(nodeItemName);
            lootImage.sprite = ResourceHelper.LoadItemSprite(item.imageUrl);
            lootQuantityText.text = "x" + exploreLootRef.quantity.ToString();
        }
    }

    public void AddLoot(int quantity) {
        var nodeItemName = exploreLootRef.itemName;

        // Adds to the stored loot's quantity, then redraws the label with the same per-item
        // formats that SetLoot uses.
        exploreLootRef.quantity += quantity;

        if (nodeItemName.Equals("Shard")) {
            var quantityToShow = exploreLootRef.quantity / 1000;
            lootQuantityText.text = quantityToShow.ToString() + "K";
        }
        else if (nodeItemName.Equals("Gem") || nodeItemName.Equals("AXP")) {
            lootQuantityText.text = exploreLootRef.quantity.ToString();
        }
        else {
            lootQuantityText.text = "x" + exploreLootRef.quantity.ToString();
        }
    }
}
