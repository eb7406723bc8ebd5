/*
 * Serializable group of references for one reward slot, shown or hidden by toggling its root
 * object.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[Serializable]
public class BossRaidRewardSlotView
{
    public GameObject root;
    public Image frameImage;
    public Image iconImage;
    public TMP_Text quantityText;

    public void SetVisible(bool visible)
    {
        if (root != null) root.SetActive(visible);
    }
}
