/*
 * Runs the arena leaderboard panel: a scroll list of ranked players plus a pinned row for the
 * signed-in account. While loading, the list and the pinned row are hidden and the busy indicator
 * shows. LoadLeaderboard rebuilds the rows and fills the pinned row from the player's own entry or
 * from a placeholder. It then shows both and scrolls the list to the top.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

public class ArenaLeaderboardController : MonoBehaviour
{

    public GameObject leaderboardRoot;
    public GameObject leaderboardContentRoot;
    public ScrollRect scrollRect;
    public InlineBusyTarget panelBusyTarget;
    public ArenaLeaderboardNodeController selfNode;
    public List<ArenaLeaderboardNodeController> spawnedNodes;
    public GameObject arenaLeaderboardNodePrefab;
    public void DisplayLeaderboard()
    {
        LobbyUiTransitionUtility.Show(leaderboardRoot);
    }
    public void SetLoading(bool loading)
    {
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
        // Passing false only clears the busy indicator. Content hidden by an earlier
        // SetLoading(true) stays hidden until the next LoadLeaderboard.
        SetLoading(false);
        LobbyUiTransitionUtility.Hide(leaderboardRoot);
    }
    public void LoadLeaderboard(ArenaLeaderboardNodeObj[] leaderboardNodeList)
    {
        ClearNodes();
        spawnedNodes = new List<ArenaLeaderboardNodeController>();
        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        bool isSelfNodeAdded = false;
        if (leaderboardNodeList != null)
        {
            for (int i = 0; i < leaderboardNodeList.Length; i++)
            {
                ArenaLeaderboardNodeObj currentNode = leaderboardNodeList[i];
                if (currentNode != null)
                {
                    GameObject scNode = Instantiate(arenaLeaderboardNodePrefab, leaderboardContentRoot.transform.position, leaderboardContentRoot.transform.rotation, leaderboardContentRoot.transform);
                    ArenaLeaderboardNodeController controller = scNode.GetComponent<ArenaLeaderboardNodeController>();
                    controller.SetNode(currentNode);
                    // Entries are matched by account id. The spawned row is still added, so the
                    // player appears both in the list and in the pinned row.
                    if (currentNode.id.Equals(accountWallet.id))
                    {
                        selfNode.SetNode(currentNode);
                        isSelfNodeAdded = true;
                    }
                    spawnedNodes.Add(controller);
                }
            }
        }
        // When the player is not among the returned entries, including when the array is null, the
        // pinned row shows their nickname with rank 0 and 0 points. SetNode renders rank 0 as "?".
        if (!isSelfNodeAdded)
        {
            ArenaLeaderboardNodeObj currentNode = new ArenaLeaderboardNodeObj();
            currentNode.nickname = accountWallet.nickname;
            currentNode.profileAxieId = accountWallet.profileAxieId;
            currentNode.profileCachedAxie = accountWallet.profileCachedAxie;
            currentNode.rank = 0;
            currentNode.arenaPoints = 0;
            selfNode.SetNode(currentNode);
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
            foreach (ArenaLeaderboardNodeController node in spawnedNodes)
            {
                DestroyImmediate(node.gameObject);
            }
            spawnedNodes = null;
        }
    }
    public void ForceScrollRectMin()
    {
        Canvas.ForceUpdateCanvases();
        LayoutRebuilder.ForceRebuildLayoutImmediate(scrollRect.content);
        // A vertical normalized position of 1 is the top, so the list opens at the first rank.
        scrollRect.verticalNormalizedPosition = 1f;
    }
}
