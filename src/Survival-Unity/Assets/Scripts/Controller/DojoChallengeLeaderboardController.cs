/*
 * Builds and shows the Dojo leaderboard panel. LoadLeaderboard destroys the previous rows and
 * creates one prefab row under the content root for each non-null entry. It also fills a separate
 * self row with the current account's entry, or with a zero-point placeholder when the account is
 * not in the list. SetLoading hides the content while data is pending, and LoadLeaderboard shows
 * it again and scrolls to the top. spawnedNodes is the state shared between LoadLeaderboard and
 * ClearNodes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

public class DojoChallengeLeaderboardController : MonoBehaviour
{
    public GameObject leaderboardRoot;
    public GameObject leaderboardContentRoot;
    public ScrollRect scrollRect;
    public InlineBusyTarget panelBusyTarget;

    public DojoChallengeLeaderboardNodeController selfNode;
    /// <summary>
    /// Rows created by the last LoadLeaderboard call; ClearNodes sets it to null after destroying
    /// them.
    /// </summary>
    public List<DojoChallengeLeaderboardNodeController> spawnedNodes;

    public GameObject dojoLeaderboardNodePrefab;

    public void DisplayLeaderboard() {
        LobbyUiTransitionUtility.Show(leaderboardRoot);
    }

    public void SetLoading(bool loading) {
        // Passing false only clears the busy state, so the content stays hidden until
        // LoadLeaderboard shows it.
        if (loading) {
            SetLeaderboardContentVisible(false);
        }
        if (panelBusyTarget != null) {
            panelBusyTarget.SetBusy(loading);
        }
    }

    public void HideLeaderboard() {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        SetLoading(false);
        LobbyUiTransitionUtility.Hide(leaderboardRoot);
    }

    public void LoadLeaderboard(DojoLeaderboardNodeObj[] leaderboardNodeList) {
        ClearNodes();
        spawnedNodes = new List<DojoChallengeLeaderboardNodeController>();

        AccountWalletObj accountWalletObj = AxieSessionHelper.GetAccountWallet();
        bool selfNodeIncluded = false;

        if (leaderboardNodeList != null) {
            for(int i = 0; i < leaderboardNodeList.Length; i++) {
                DojoLeaderboardNodeObj nodeObj = leaderboardNodeList[i];

                if (nodeObj != null) {
                    GameObject node = Instantiate(dojoLeaderboardNodePrefab, leaderboardContentRoot.transform.position, leaderboardContentRoot.transform.rotation, leaderboardContentRoot.transform);
                    DojoChallengeLeaderboardNodeController nodeController = node.GetComponent<DojoChallengeLeaderboardNodeController>();
                    nodeController.SetNode(nodeObj);

                    // If the account's id appears more than once, the self row ends up showing the
                    // last match.
                    if(nodeObj.id.Equals(accountWalletObj.id)) {
                        selfNode.SetNode(nodeObj);
                        selfNodeIncluded = true;
                    }

                    spawnedNodes.Add(nodeController);
                }
            }
        }

        // The placeholder has rank 0, which the row displays as "?".
        if(!selfNodeIncluded) {
            DojoLeaderboardNodeObj tempNodeObj = new DojoLeaderboardNodeObj();
            tempNodeObj.nickname = accountWalletObj.nickname;
            tempNodeObj.profileAxieId = accountWalletObj.profileAxieId;
            tempNodeObj.profileCachedAxie = accountWalletObj.profileCachedAxie;
            tempNodeObj.rank = 0;
            tempNodeObj.dojoPoints = 0;
            selfNode.SetNode(tempNodeObj);
        }

        SetLeaderboardContentVisible(true);
        ForceScrollRectMin();
    }

    void SetLeaderboardContentVisible(bool visible) {
        if (leaderboardContentRoot != null) {
            leaderboardContentRoot.SetActive(visible);
        }
        if (selfNode != null) {
            selfNode.gameObject.SetActive(visible);
        }
    }

    public void ClearNodes() {
        if(spawnedNodes != null) {
            foreach(DojoChallengeLeaderboardNodeController tempNodeController in spawnedNodes) {
                // DestroyImmediate removes the old rows at once, so the layout rebuild in
                // ForceScrollRectMin does not count them.
                DestroyImmediate(tempNodeController.gameObject);
            }

            spawnedNodes = null;
        }
    }

    public void ForceScrollRectMin() {
        // The canvas update and layout rebuild make the content size current before the scroll
        // position is set.
        Canvas.ForceUpdateCanvases();
        LayoutRebuilder.ForceRebuildLayoutImmediate(scrollRect.content);
        // A vertical normalized position of 1 is the top of the list.
        scrollRect.verticalNormalizedPosition = 1;
    }
}
