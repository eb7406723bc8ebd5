/*
 * Drives the valor leaderboard panel: it shows and hides the panel root through
 * LobbyUiTransitionUtility, toggles a busy indicator while data loads, and builds one row per
 * leaderboard entry from a prefab. LoadLeaderboard first destroys the rows from the previous load.
 * It then fills the pinned self row from the matching entry, or from the account's own stats when
 * no entry matches, and picks the reward figure for the header. Finally it reveals the content and
 * scrolls to the top. SetLoading(true) hides the content, and only LoadLeaderboard makes it
 * visible again.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ValorLeaderboardController : MonoBehaviour
{
    [SerializeField] public GameObject leaderboardRoot;
    [SerializeField] public GameObject leaderboardContentRoot;
    [SerializeField] public ScrollRect scrollRect;
    [SerializeField] public InlineBusyTarget panelBusyTarget;
    [SerializeField] public TextMeshProUGUI totalRewardText;
    [SerializeField] public ValorLeaderboardNodeController selfNode;
    /// <summary>
    /// Rows created by the latest LoadLeaderboard. ClearNodes sets this to null, so clearing twice
    /// does nothing.
    /// </summary>
    public List<ValorLeaderboardNodeController> spawnedNodes;
    [SerializeField] public GameObject valorLeaderboardNodePrefab;

    public void DisplayLeaderboard()
    {
        LobbyUiTransitionUtility.Show(leaderboardRoot);
    }

    /// <summary>
    /// Passing true hides the rows and the self row. Passing false only clears the busy state and
    /// leaves the content hidden.
    /// </summary>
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
        // Clears the busy state so the indicator is not still on when the panel is shown again.
        SetLoading(false);
        LobbyUiTransitionUtility.Hide(leaderboardRoot);
    }

    public void LoadLeaderboard(ValorLeaderboardNodeObj[] leaderboardNodeList)
    {
        // Old rows are removed first so a reload does not add to the previous rows.
        ClearNodes();
        spawnedNodes = new List<ValorLeaderboardNodeController>();

        AccountWalletObj selfAccount = AxieSessionHelper.GetAccountWallet();
        bool selfAccountFound = false;
        float totalReward = 0.0f;

        if (leaderboardNodeList != null)
        {
            for (int i = 0; i < leaderboardNodeList.Length; i++)
            {
                ValorLeaderboardNodeObj node = leaderboardNodeList[i];
                // A null entry gets no row and cannot match the player.
                if (node == null)
                {
                    continue;
                }

                ValorLeaderboardNodeController newLeaderboardNode = Instantiate(valorLeaderboardNodePrefab, leaderboardContentRoot.transform.position, leaderboardContentRoot.transform.rotation, leaderboardContentRoot.transform).GetComponent<ValorLeaderboardNodeController>();
                newLeaderboardNode.SetNode(node);

                // The player's entry also fills the pinned self row. If several entries share the
                // id, the last one wins.
                if (node.id.Equals(selfAccount.id))
                {
                    selfNode.SetNode(node);
                    selfAccountFound = true;
                }

                spawnedNodes.Add(newLeaderboardNode);

                // Only the first positive totalReward is kept. For entries with 0, 50 and 80, the
                // header shows 50.
                if (node.totalReward > 0.0f && totalReward <= 0.0f)
                {
                    totalReward = node.totalReward;
                }
            }
        }

        // When the player is not in the list, the self row gets rank 0, which SetNode shows as
        // "?". Its valor comes from the season stat, or 0 when there are no stats.
        if (!selfAccountFound)
        {
            ValorLeaderboardNodeObj leaderboardNodeObj = new ValorLeaderboardNodeObj();
            leaderboardNodeObj.nickname = selfAccount.nickname;
            leaderboardNodeObj.rank = 0;
            leaderboardNodeObj.valorPoints = selfAccount.AccountStat != null ? selfAccount.AccountStat.seasonValor : 0;
            selfNode.SetNode(leaderboardNodeObj);
        }

        // With no positive reward, the text keeps whatever it showed before.
        if (totalReward > 0.0f)
        {
            totalRewardText.text = totalReward.ToString();
        }

        SetLeaderboardContentVisible(true);
        // Runs after the content is active so the layout rebuild measures the new rows.
        ForceScrollRectMin();
    }

    void SetLeaderboardContentVisible(bool visible)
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
            foreach (var node in spawnedNodes)
            {
                // DestroyImmediate removes the rows within this call, so the layout rebuilt later
                // in LoadLeaderboard counts only the new rows.
                DestroyImmediate(node.gameObject);
            }
            spawnedNodes = null;
        }
    }

    /// <summary>
    /// Flushes pending canvas updates and rebuilds the content layout so the scroll range matches
    /// the new rows. A vertical normalized position of 1 is the top of a Unity ScrollRect.
    /// </summary>
    public void ForceScrollRectMin()
    {
        Canvas.ForceUpdateCanvases();
        LayoutRebuilder.ForceRebuildLayoutImmediate(scrollRect.content);
        scrollRect.verticalNormalizedPosition = 1.0f;
    }
}
