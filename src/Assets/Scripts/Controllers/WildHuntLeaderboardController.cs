/*
 * Fills a scrolling leaderboard from an array of entries. LoadLeaderboard destroys the earlier
 * rows and spawns one prefab row per non-null entry under the content root. It also fills a pinned
 * self row, either from the entry whose id matches the signed-in wallet or from a rank-0 entry
 * built from wallet data. SetLoading hides the content while busy and LoadLeaderboard reveals it,
 * so callers set loading before fetching and pass the results afterwards.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;

public class WildHuntLeaderboardController : MonoBehaviour
{
	public GameObject leaderboardRoot;
    public GameObject leaderboardContentRoot;
    public ScrollRect scrollRect;
    public InlineBusyTarget panelBusyTarget;

    public WildHuntLeaderboardNodeController selfNode;
    /// <summary>
    /// Shared between LoadLeaderboard and ClearNodes; null after a clear until the next load.
    /// </summary>
    public List<WildHuntLeaderboardNodeController> spawnedNodes;

    public GameObject leaderboardNodePrefab;

    public void DisplayLeaderboard()
    {
        LobbyUiTransitionUtility.Show(leaderboardRoot);
    }

    public void SetLoading(bool loading)
    {
        // Content is hidden only when loading starts; ending loading leaves visibility as is,
        // because LoadLeaderboard reveals the content itself.
        if (loading)
        {
            SetLeaderboardContentVisible(false);
        }

        if (panelBusyTarget != null)
        {
            panelBusyTarget.SetBusy(loading);
        }
    }

	public void HideLeaderboard()
	{
        MasterAudio.PlaySoundAndForget("ButtonClick");

        SetLoading(false);
        LobbyUiTransitionUtility.Hide(leaderboardRoot);
    }

    public void LoadLeaderboard(LeaderboardNodeObj[] leaderboardNodeList)
    {
        ClearNodes();
        // ClearNodes leaves the list null, so a new list is needed before rows are added.
        spawnedNodes = new List<WildHuntLeaderboardNodeController>();

        AccountWalletObj accountWalletObj = AxieSessionHelper.GetAccountWallet();
        bool selfNodeSet = false;
        if (leaderboardNodeList != null)
        {
            for (int i = 0; i < leaderboardNodeList.Length; i++)
            {
                LeaderboardNodeObj node = leaderboardNodeList[i];
                if (node != null)
                {
                    GameObject leaderboardNode = Instantiate(leaderboardNodePrefab, leaderboardContentRoot.transform.position, leaderboardContentRoot.transform.rotation, leaderboardContentRoot.transform);

                    WildHuntLeaderboardNodeController spawnedNode = leaderboardNode.GetComponent<WildHuntLeaderboardNodeController>();
                    spawnedNode.SetNode(node);

                    // The matching entry fills the self row and still gets its own row in the
                    // list; if several entries match, the last one wins.
                    if (node.id.Equals(accountWalletObj.id))
                    {
                        selfNode.SetNode(node);
                        selfNodeSet = true;
                    }

                    spawnedNodes.Add(spawnedNode);
                }
            }
        }

        // When the player is not in the list, rank 0 marks them as unranked and their stage comes
        // from the wallet's account stats.
        if (!selfNodeSet)
        {
            LeaderboardNodeObj node = new LeaderboardNodeObj();
            node.nickname = accountWalletObj.nickname;
            node.profileAxieId = accountWalletObj.profileAxieId;
            node.profileCachedAxie = accountWalletObj.profileCachedAxie;
            node.rank = 0;
            node.latestStageCleared = accountWalletObj.AccountStat.latestStageCleared;
            selfNode.SetNode(node);
        }

        SetLeaderboardContentVisible(true);
        ForceScrollRectMin();
    }

    private void SetLeaderboardContentVisible(bool visible)
    {
        if (leaderboardContentRoot != null)
        {
            leaderboardContentRoot.SetActive(visible);
        }

        if (selfNode != null)
        {
            selfNode.gameObject.SetActive(visible);
        }
    }

    public void ClearNodes()
    {
        if (spawnedNodes != null)
        {
            foreach (WildHuntLeaderboardNodeController node in spawnedNodes)
            {
                DestroyImmediate(node.gameObject);
            }

            // Nulling the list makes a repeated ClearNodes call do nothing.
            spawnedNodes = null;
        }
    }

    public void ForceScrollRectMin()
    {
        // Canvases and layout are rebuilt first so the content size includes the new rows; a
        // normalized vertical position of 1 is the top of the scroll view.
        Canvas.ForceUpdateCanvases();
        LayoutRebuilder.ForceRebuildLayoutImmediate(scrollRect.content);
        scrollRect.verticalNormalizedPosition = 1;
    }
}
