/*
 * Builds a top-50 leaderboard list from an array of entries and fills a separate row for the local
 * player. Loading first clears earlier rows and then instantiates one prefab row per entry ranked
 * 1..50. Every entry, even one outside the top 50, is compared with the session wallet's account
 * id to find the local player's data. When none matches, an unranked entry is made from the
 * wallet. SetLoading hides the list and self row while busy, and loading shows them again and
 * scrolls to the top. spawnedNodes holds only rows this controller created, so ClearNodes can
 * destroy exactly those.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class HunterLeaderboardController : MonoBehaviour
{
    public GameObject leaderboardRoot;
    public GameObject leaderboardContentRoot;
    public ScrollRect scrollRect;
    public InlineBusyTarget panelBusyTarget;
    /// <summary>
    /// Entries ranked outside 1..TopListSize get no list row but can still fill the local player's
    /// row.
    /// </summary>
    private const int TopListSize = 50;

    [Header("Local Player Node")]
    public HunterLeaderboardNodeController selfNode;

    [Header("Leaderboard Nodes")]
    public List<HunterLeaderboardNodeController> spawnedNodes;
    public GameObject hunterLeaderboardNodePrefab;

    public void DisplayLeaderboard()
    {
        if (leaderboardRoot != null)
        {
            LobbyUiTransitionUtility.Show(leaderboardRoot);
        }
    }

    public void SetLoading(bool loading)
    {
        if (loading)
        {
            // Content is hidden only when loading starts; turning loading off does not reveal it,
            // LoadLeaderboard does.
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
        if (leaderboardRoot != null)
        {
            LobbyUiTransitionUtility.Hide(leaderboardRoot);
        }
    }

    public void LoadLeaderboard(HunterLeaderboardNodeObj[] leaderboardNodeList)
    {
        // Earlier rows are destroyed before the list is replaced, so repeated loads don't stack
        // rows.
        ClearNodes();
        spawnedNodes = new List<HunterLeaderboardNodeController>();
        // Without a session helper or wallet, the id is null, no entry matches, and the self row
        // falls back to empty name and zero points.
        AccountWalletObj accountWallet = AxieSessionHelper.instance != null ? AxieSessionHelper.GetAccountWallet() : null;
        string localAccountId = accountWallet != null ? accountWallet.id : null;
        HunterLeaderboardNodeObj localNode = null;

        if (leaderboardNodeList != null)
        {
            for (int i = 0; i < leaderboardNodeList.Length; i++)
            {
                HunterLeaderboardNodeObj node = leaderboardNodeList[i];
                if (node == null)
                {
                    continue;
                }

                // The match is checked before the rank filter, so a player ranked 120 still sees
                // their real rank and points; if the id appears twice, the last match wins.
                if (!string.IsNullOrEmpty(localAccountId) && string.Equals(node.id, localAccountId))
                {
                    localNode = node;
                }

                if (node.rank < 1 || node.rank > TopListSize)
                {
                    continue;
                }
                // A missing prefab or container skips only row creation; local-player matching
                // continues.
                if (hunterLeaderboardNodePrefab == null || leaderboardContentRoot == null)
                {
                    continue;
                }

                GameObject nodeObject = Instantiate(hunterLeaderboardNodePrefab, leaderboardContentRoot.transform);
                HunterLeaderboardNodeController nodeController = nodeObject.GetComponent<HunterLeaderboardNodeController>();
                // A prefab instance without the row component is discarded rather than tracked.
                if (nodeController == null)
                {
                    Destroy(nodeObject);
                    continue;
                }

                nodeController.SetNode(node);
                spawnedNodes.Add(nodeController);
            }
        }

        if (localNode == null)
        {
            // Rank 0 makes the row show "?", and points come from AccountStat when present, else
            // 0.
            localNode = new HunterLeaderboardNodeObj
            {
                id = localAccountId,
                nickname = accountWallet != null ? accountWallet.nickname : string.Empty,
                profileAxieId = accountWallet != null ? accountWallet.profileAxieId : null,
                profileCachedAxie = accountWallet != null ? accountWallet.profileCachedAxie : null,
                rank = 0,
                hunterPoints = accountWallet != null && accountWallet.AccountStat != null ? accountWallet.AccountStat.hunterPoints : 0
            };
        }

        if (selfNode != null)
        {
            selfNode.SetNode(localNode);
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
        if (spawnedNodes == null)
        {
            return;
        }

        foreach (HunterLeaderboardNodeController nodeController in spawnedNodes)
        {
            if (nodeController != null)
            {
                Destroy(nodeController.gameObject);
            }
        }

        spawnedNodes.Clear();
    }

    public void ForceScrollRectMin()
    {
        if (scrollRect == null || scrollRect.content == null)
        {
            return;
        }

        // The canvas and layout are rebuilt first so the content size includes the new rows; a
        // normalized position of 1 is the top of the list.
        Canvas.ForceUpdateCanvases();
        LayoutRebuilder.ForceRebuildLayoutImmediate(scrollRect.content);
        scrollRect.verticalNormalizedPosition = 1f;
    }
}
