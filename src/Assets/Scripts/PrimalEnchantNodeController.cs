/*
 * Fills a UI node's image and text fields from a primal enchant object and keeps a reference to
 * the object it shows.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PrimalEnchantNodeController : MonoBehaviour
{
    public Image enchantTypeImage;
    public TextMeshProUGUI enchantTypeName;
    public TextMeshProUGUI enchantTypeDesc;
    public TextMeshProUGUI enchantRate;
    public PrimalEnchantBaseObj primalEnchantRef;

    public void SetPrimalEnchant(PrimalEnchantBaseObj primalEnchantRef) {
        if (primalEnchantRef != null) {
            this.primalEnchantRef = primalEnchantRef;
            enchantTypeImage.sprite = ResourceHelper.LoadEnchantSprite(primalEnchantRef.type.ToString());
            // Enum.Parse throws if the type string matches no PrimalEnchantType member.
            var enchantType = (PrimalEnchantType)System.Enum.Parse(typeof(PrimalEnchantType), primalEnchantRef.type);
            enchantTypeName.text = SkillDescHelper.GetEnchantTypeTrigger(enchantType, primalEnchantRef.factor);
            enchantTypeDesc.text = SkillDescHelper.GetEnchantTypeDesc(enchantType, primalEnchantRef.factor);
            // The 0% format multiplies by 100 and shows no decimals, so a rate of 0.25 shows as
            // "25%".
            enchantRate.text = string.Format("{0:0%}", primalEnchantRef.rate);
        } else {
            // Only the reference is cleared; the image and texts keep what they last showed.
            this.primalEnchantRef = null;
        }
    }
}
