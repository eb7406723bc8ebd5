/*
 * Shows a scrollable popup with one row per non-null accessory base from the database, each row a
 * clone of a template node showing the name, image and stat lines. DisplayAccessoriesIndex fills
 * any inspector references left empty from the hierarchy, binds the close button once, destroys
 * the previous rows and clones fresh ones, then shows the popup and scrolls to the top. Rows are
 * filled by finding named descendants (AccessoryName, AccessoryImage, StatImage, StatName,
 * StatValue) with a depth-first search. The template stays inactive, and its clones are tracked in
 * spawnedNodes so the next refresh can destroy them.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AccessoriesIndexPopupController : MonoBehaviour
{
    /// <summary>
    /// Name given to each clone, and the name searched for when no template is assigned.
    /// </summary>
    private const string TemplateName = "AccessoryNode";

    public GameObject popupRoot;
    public TextMeshProUGUI titleText;
    public ScrollRect scrollRect;
    public Transform contentRoot;
    public GameObject accessoryNodeTemplate;

    public string popupTitle = "Accessories Index";
    public string emptyDataText = "No accessory data available.";

    /// <summary>
    /// Clones made by the last refresh; ClearSpawnedNodes destroys them and empties this list
    /// before a new list is built.
    /// </summary>
    private readonly List<GameObject> spawnedNodes = new List<GameObject>();
    /// <summary>
    /// Stops BindListeners from adding the close listener a second time, since both Awake and
    /// DisplayAccessoriesIndex call it.
    /// </summary>
    private bool listenersBound;

    private void Awake()
    {
        EnsureReferences();
        BindListeners();
    }

    public void DisplayAccessoriesIndex()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        // Repeated here because Awake has not run yet on an object that has never been active.
        EnsureReferences();
        BindListeners();
        RefreshAccessoryList();
        LobbyUiTransitionUtility.Show(popupRoot);
        // Runs after the rows are built and the popup is shown, so the forced layout pass includes
        // the new rows before the scroll moves to the top.
        ResetScrollPosition();
    }

    public void ClosePopup()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        HidePopup();
    }

    public void HidePopup()
    {
        EnsureReferences();
        LobbyUiTransitionUtility.Hide(popupRoot);
    }

    private void RefreshAccessoryList()
    {
        ClearSpawnedNodes();

        if (titleText != null)
            titleText.text = popupTitle;

        List<AccessoryBaseObj> accessoryBaseList = AxieDatabaseHelper.GetAccessoryBaseList();
        int nodeCount = 0;
        if (accessoryBaseList != null)
        {
            for (int i = 0; i < accessoryBaseList.Count; i++)
            {
                if (accessoryBaseList[i] == null)
                    continue;

                CreateAccessoryNode(accessoryBaseList[i]);
                nodeCount++;
            }
        }

        // With no accessory to draw (a null or empty list, or only null entries), a single row
        // shows emptyDataText instead.
        if (nodeCount <= 0)
            CreateEmptyNode(emptyDataText);
    }

    private void CreateAccessoryNode(AccessoryBaseObj accessoryBase)
    {
        GameObject node = CreateNode();
        if (node == null)
            return;

        List<string> statNames = new List<string>();
        List<string> statValues = new List<string>();
        // The first stat found picks the icon: energy reduction beats stamina, and stamina beats
        // health.
        string statType = "";

        // Example: reduceEnergy 1 and addHealth 2 give the names "Energy Reduction\nHeart
        // Increase", the values "-1\n+2" and the EnergyReduction icon.
        if (accessoryBase.reduceEnergy > 0)
        {
            statType = "EnergyReduction";
            statNames.Add("Energy Reduction");
            statValues.Add("-" + accessoryBase.reduceEnergy.ToString());
        }

        if (accessoryBase.addStamina > 0)
        {
            if (String.IsNullOrEmpty(statType))
                statType = "AddStamina";

            statNames.Add("Stamina Increase");
            statValues.Add("+" + accessoryBase.addStamina.ToString());
        }

        if (accessoryBase.addHealth > 0)
        {
            if (String.IsNullOrEmpty(statType))
                statType = "AddHealth";

            statNames.Add("Heart Increase");
            statValues.Add("+" + accessoryBase.addHealth.ToString());
        }

        SetNodeText(node, "AccessoryName", accessoryBase.name);
        SetNodeImage(node, "AccessoryImage", ResourceHelper.LoadAccessorySprite(accessoryBase.key));
        // With no stat, statType is still empty, so the icon is cleared instead of loaded.
        SetNodeImage(node, "StatImage", statNames.Count > 0 ? ResourceHelper.LoadStatSprite(statType) : null);
        SetNodeText(node, "StatName", String.Join("\n", statNames.ToArray()));
        SetNodeText(node, "StatValue", String.Join("\n", statValues.ToArray()));

        node.SetActive(true);
        spawnedNodes.Add(node);
    }

    private void CreateEmptyNode(string message)
    {
        GameObject node = CreateNode();
        if (node == null)
            return;

        SetNodeText(node, "AccessoryName", message);
        SetNodeImage(node, "AccessoryImage", null);
        SetNodeImage(node, "StatImage", null);
        SetNodeText(node, "StatName", "");
        SetNodeText(node, "StatValue", "");

        node.SetActive(true);
        spawnedNodes.Add(node);
    }

    private GameObject CreateNode()
    {
        // Without a template or a parent, no clone is made and the callers skip the row.
        if (accessoryNodeTemplate == null || contentRoot == null)
            return null;

        GameObject node = Instantiate(accessoryNodeTemplate, contentRoot);
        node.name = TemplateName;
        return node;
    }

    private void ClearSpawnedNodes()
    {
        for (int i = 0; i < spawnedNodes.Count; i++)
        {
            if (spawnedNodes[i] != null)
                Destroy(spawnedNodes[i]);
        }

        spawnedNodes.Clear();

        // The template may sit under the content root, so it is kept inactive to keep it from
        // showing as an extra row.
        if (accessoryNodeTemplate != null)
            accessoryNodeTemplate.SetActive(false);
    }

    private void SetNodeText(GameObject node, string childName, string value)
    {
        Transform target = FindChild(node.transform, childName);
        if (target == null)
            return;

        TextMeshProUGUI text = target.GetComponent<TextMeshProUGUI>();
        if (text != null)
            text.text = value;
    }

    private void SetNodeImage(GameObject node, string childName, Sprite sprite)
    {
        Transform target = FindChild(node.transform, childName);
        if (target == null)
            return;

        Image image = target.GetComponent<Image>();
        if (image != null)
        {
            image.sprite = sprite;
            // A null sprite disables the Image so it is not drawn without a sprite.
            image.enabled = sprite != null;
        }
    }

    private void ResetScrollPosition()
    {
        if (scrollRect == null)
            return;

        // Forces layout now so the content size includes the new rows before the normalized
        // position is set; 1 is the top.
        Canvas.ForceUpdateCanvases();
        if (scrollRect.content != null)
            LayoutRebuilder.ForceRebuildLayoutImmediate(scrollRect.content);

        scrollRect.verticalNormalizedPosition = 1f;
    }

    private void EnsureReferences()
    {
        // If no root is assigned, this object is the one shown and hidden.
        if (popupRoot == null)
            popupRoot = gameObject;

        if (titleText == null)
        {
            Transform title = FindChild(transform, "Text_Title");
            titleText = title != null ? title.GetComponent<TextMeshProUGUI>() : null;
        }

        if (scrollRect == null)
            scrollRect = GetComponentInChildren<ScrollRect>(true);

        // Uses the scroll view's content if there is one, otherwise a descendant named Content.
        if (contentRoot == null)
            contentRoot = scrollRect != null && scrollRect.content != null ? scrollRect.content : FindChild(transform, "Content");

        // With no template assigned, a descendant named AccessoryNode is used, otherwise the
        // content root's first child.
        if (accessoryNodeTemplate == null && contentRoot != null && contentRoot.childCount > 0)
        {
            Transform template = FindChild(contentRoot, TemplateName);
            accessoryNodeTemplate = template != null ? template.gameObject : contentRoot.GetChild(0).gameObject;
        }

        if (accessoryNodeTemplate != null)
            accessoryNodeTemplate.SetActive(false);
    }

    private void BindListeners()
    {
        if (listenersBound)
            return;

        Transform closeTransform = FindChild(transform, "Button_Close");
        Button closeButton = closeTransform != null ? closeTransform.GetComponent<Button>() : null;
        if (closeButton != null)
            closeButton.onClick.AddListener(ClosePopup);

        listenersBound = true;
    }

    /// <summary>
    /// Depth-first search that also checks root itself and returns the first match in child order,
    /// or null.
    /// </summary>
    private Transform FindChild(Transform root, string childName)
    {
        if (root == null)
            return null;

        if (root.name == childName)
            return root;

        for (int i = 0; i < root.childCount; i++)
        {
            Transform found = FindChild(root.GetChild(i), childName);
            if (found != null)
                return found;
        }

        return null;
    }
}
