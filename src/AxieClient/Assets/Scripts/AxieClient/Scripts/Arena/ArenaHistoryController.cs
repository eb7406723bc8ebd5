/*
 * Shows and hides the arena history panel and fills its scroll list with one row per point-audit
 * record. LoadArenaHistory first destroys the rows from any earlier load. It then instantiates the
 * row prefab under the content root for each non-null record and hands the record to that row's
 * SetNode. The rows are kept in spawnedNodes so the next load or ClearNodes can destroy them, and
 * once the list is filled the view is scrolled to its bottom.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

public class ArenaHistoryController : MonoBehaviour {

    public GameObject arenaHistoryPanel;
    public GameObject arenaHistoryContentRoot;
    public ScrollRect scrollRect;
    public InlineBusyTarget panelBusyTarget;
    public List<ArenaHistoryNodeController> spawnedNodes;
    public GameObject arenaHistoryNodePrefab;
    public void DisplayArenaHistory()
    {
        LobbyUiTransitionUtility.Show(arenaHistoryPanel);
    }
    public void SetLoading(bool loading)
    {
        if (panelBusyTarget != null)
        {
            panelBusyTarget.SetBusy(loading);
        }
    }

    public void HideArenaHistory ()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        SetLoading(false);
        LobbyUiTransitionUtility.Hide(arenaHistoryPanel);
    }
    public void LoadArenaHistory (List<ArenaPointAuditObj> arenaPointAuditList)
    {
        // ClearNodes leaves spawnedNodes null, so a fresh list must be created before any Add.
        ClearNodes();
        spawnedNodes = new List<ArenaHistoryNodeController>();
        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        for (int i = 0; i < arenaPointAuditList.Count; i++)
        {
            ArenaPointAuditObj currentNode = arenaPointAuditList[i];
            if (currentNode != null)
            {
                GameObject scNode = Instantiate(arenaHistoryNodePrefab, arenaHistoryContentRoot.transform.position, arenaHistoryContentRoot.transform.rotation, arenaHistoryContentRoot.transform);
                ArenaHistoryNodeController controller = scNode.GetComponent<ArenaHistoryNodeController>();
                controller.SetNode(currentNode);
                spawnedNodes.Add(controller);
            }
        }
        ForceScrollRectMin();
    }

    public void ClearNodes ()
    {
        if (spawnedNodes != null)
        {
            foreach (ArenaHistoryNodeController node in spawnedNodes)
            {
                DestroyImmediate(node.gameObject);
            }
            spawnedNodes = null;
        }
    }
    public void ForceScrollRectMin ()
    {
        // The canvas and layout are updated before the position is set so that the position
        // applies to the new content height. A vertical normalized position of 0 is the bottom of
        // the list.
        Canvas.ForceUpdateCanvases();
        scrollRect.content.GetComponent<VerticalLayoutGroup>().CalculateLayoutInputHorizontal();
        scrollRect.content.GetComponent<ContentSizeFitter>().SetLayoutVertical();
        scrollRect.verticalNormalizedPosition = 0f;
    }
}
