/*
 * Shows one part as a selectable skill node, with its image, name, a row of gems filled to its
 * evolution level, and a frame and opacity that mark whether it is selected.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SpiritForgeSkillNodeController : MonoBehaviour
{
    public SpiritForgeController spiritForgeController;

    public CanvasGroup rootGroup;

    public Image partImage;

    public List<Image> gemImages;

    public GameObject selectedFrame;

    public TextMeshProUGUI partNameText;

    public PartBase partBaseRef;

    public void SetSkill(SpiritForgeController spiritForgeController, PartBase partBaseRef, int evoLevel, bool selected)
    {
        // A null part leaves the node exactly as it was, and the controller passed in is not
        // stored either.
        if(partBaseRef != null)
        {
            this.spiritForgeController = spiritForgeController;

            this.partBaseRef = partBaseRef;
            partImage.sprite = partBaseRef.image;
            partNameText.text = partBaseRef.partName;

            Sprite emptyGemSprite = AxieDatabaseHelper.GetPartGemSprite(AxieClass.None);
            Sprite partGemSprite = AxieDatabaseHelper.GetPartGemSprite(partBaseRef.partClass);

            for (int i = 0; i < gemImages.Count; i++)
            {
                // For example, evoLevel 2 with three gem images gives two class gems and one empty
                // gem; zero or less leaves all gems empty.
                if (evoLevel > i)
                {
                    gemImages[i].sprite = partGemSprite;
                }
                else
                {
                    gemImages[i].sprite = emptyGemSprite;
                }
            }

            selectedFrame.SetActive(selected);

            // Unselected nodes stay visible but are drawn at half opacity.
            if (selected)
            {
                rootGroup.alpha = 1f;
            }
            else
            {
                rootGroup.alpha = 0.5f;
            }
        }
    }
}
