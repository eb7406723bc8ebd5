/*
 * Runs the daily login streak panel. It builds one node per DailyLoginStreak quest and shows a
 * badge counting the rewards that can be claimed. It sends claim requests through the lobby
 * controller's inline request guard. A quest can be claimed when its sequence is above the claimed
 * sequence and the current streak meets its requirement. A successful claim applies the granted
 * items, records the claim, refreshes the affected lobby scopes and opens the obtained panel.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using TMPro;
using UnityEngine.Events;
using DarkTonic.MasterAudio;

public class DailyLoginController : MonoBehaviour
{

    /// <summary>
    /// Key that the lobby controller uses to allow only one claim request at a time and to release
    /// it in the response handler.
    /// </summary>
    private const string ClaimQuestRequestKey = "daily-login.claim";

    public GameObject dailyLoginPanel;

    public GameObject dailyLoginNotificationRoot;
    public TextMeshProUGUI dailyLoginNotificationText;

    public AxieLobbyController lobbyController;
    public ObtainedController obtainedController;

    public GameObject dailyLoginListContentRoot;
    public GridLayoutGroup gridLayoutGroup;
    public ContentSizeFitter contentSizeFitter;

    public DailyLoginNodeController[] dailyLoginNodeControllers;
    public GameObject dailyLoginNodePrefab;

    public QuestBaseObj questBaseRef;

    /// <summary>
    /// Rebuilds the panel with forceHidden before showing it, but only when its scope is marked
    /// dirty. This way a stale list is not shown.
    /// </summary>
    public void DisplayDailyLoginPanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if (lobbyController.HasDirtyScope(LobbyUiScope.DailyLogin))
        {
            lobbyController.RefreshUi(LobbyUiScope.DailyLogin, forceHidden: true);
        }
        LobbyUiTransitionUtility.Show(dailyLoginPanel);
    }

    public void CloseDailyLoginPanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        HideDailyLoginPanel();
    }

    public void HideDailyLoginPanel()
    {
        LobbyUiTransitionUtility.Hide(dailyLoginPanel);
    }

    /// <summary>
    /// Clears the old nodes first so that reinitializing does not stack duplicate nodes under the
    /// content root.
    /// </summary>
    public void InitializeDailyLogin()
    {
        RemoveAllNodes();
        InitializeDailyLoginList();
    }

    /// <summary>
    /// Recomputes only the badge, without rebuilding the nodes. For example, with sequenceClaimed
    /// 2, a streak of 4 and quests at sequence/required 1/1 to 5/5, sequences 3 and 4 qualify and
    /// the badge shows 2.
    /// </summary>
    public void RefreshNotificationOnly()
    {
        int numberDailyLoginToClaim = 0;

        string type = QuestBaseType.DailyLoginStreak.ToString();
        AccountWalletObj accountWalletObj = AxieSessionHelper.GetAccountWallet();
        int sequenceClaimed = AxieSessionHelper.GetSequenceClaimByType(type);
        int dailyLoginStreak = QuestHelper.GetCurrentProgress(type, accountWalletObj.AccountStat);

        List<QuestBaseObj> questBaseObjList = AxieDatabaseHelper.GetQuestBaseListByType(type);

        for (int i = 0; i < questBaseObjList.Count; i++)
        {
            QuestBaseObj questBaseObj = questBaseObjList[i];

            if (questBaseObj != null)
            {
                if (sequenceClaimed < questBaseObj.sequence && dailyLoginStreak >= questBaseObj.required)
                {
                    numberDailyLoginToClaim++;
                }
            }
        }

        if (numberDailyLoginToClaim > 0)
        {
            dailyLoginNotificationText.text = numberDailyLoginToClaim.ToString();

            dailyLoginNotificationRoot.SetActive(true);
        }
        else
        {
            dailyLoginNotificationRoot.SetActive(false);
        }
    }

    /// <summary>
    /// Sets the array to null afterwards, so a second call does nothing.
    /// </summary>
    public void RemoveAllNodes()
    {
        if (dailyLoginNodeControllers != null)
        {
            for (int i = 0; i < dailyLoginNodeControllers.Length; i++)
            {
                Destroy(dailyLoginNodeControllers[i].gameObject);
            }

            dailyLoginNodeControllers = null;
        }
    }

    public void InitializeDailyLoginList()
    {
        int numberDailyLoginToClaim = 0;

        string type = QuestBaseType.DailyLoginStreak.ToString();
        AccountWalletObj accountWalletObj = AxieSessionHelper.GetAccountWallet();
        int sequenceClaimed = AxieSessionHelper.GetSequenceClaimByType(type);
        int dailyLoginStreak = QuestHelper.GetCurrentProgress(type, accountWalletObj.AccountStat);

        List<QuestBaseObj> questBaseObjList = AxieDatabaseHelper.GetQuestBaseListByType(type);

        // The array is sized to the quest list, so node i matches quest i. A null quest leaves its
        // slot empty.
        dailyLoginNodeControllers = new DailyLoginNodeController[questBaseObjList.Count];

        for (int i = 0; i < questBaseObjList.Count; i++)
        {
            QuestBaseObj questBaseObj = questBaseObjList[i];

            if (questBaseObj != null)
            {
                // Parented under the content root so the grid layout positions the node.
                GameObject newDailyLoginNode = Instantiate(dailyLoginNodePrefab, dailyLoginListContentRoot.transform.position, dailyLoginListContentRoot.transform.rotation, dailyLoginListContentRoot.transform);

                DailyLoginNodeController dailyLoginNodeController = newDailyLoginNode.GetComponent<DailyLoginNodeController>();

                dailyLoginNodeController.SetQuest(this, questBaseObj, sequenceClaimed, dailyLoginStreak);

                dailyLoginNodeControllers[i] = dailyLoginNodeController;

                if (sequenceClaimed < questBaseObj.sequence && dailyLoginStreak >= questBaseObj.required)
                {
                    numberDailyLoginToClaim++;
                }
            }
        }

        if (numberDailyLoginToClaim > 0)
        {
            dailyLoginNotificationText.text = numberDailyLoginToClaim.ToString();

            dailyLoginNotificationRoot.SetActive(true);
        }
        else
        {
            dailyLoginNotificationRoot.SetActive(false);
        }

        // Forces a layout pass so the grid and content size match the new node count in the same
        // frame.
        ForceReloadGrid();
        ForceContentCalculate();
    }

    /// <summary>
    /// Updates the canvases, then the grid's layout inputs, then the size fitter, so the content
    /// size reflects the current children.
    /// </summary>
    public void ForceReloadGrid()
    {
        Canvas.ForceUpdateCanvases();
        gridLayoutGroup.CalculateLayoutInputHorizontal();
        gridLayoutGroup.CalculateLayoutInputVertical();

        contentSizeFitter.SetLayoutHorizontal();
        contentSizeFitter.SetLayoutVertical();
    }

    /// <summary>
    /// Refuses to start while another claim holds the request key. It stores the quest in
    /// questBaseRef because the response callback takes no arguments and reads it from there.
    /// </summary>
    public void ClaimQuest(QuestBaseObj questBaseObj, InlineBusyTarget busyTarget = null)
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        if (questBaseObj != null)
        {
            if (!lobbyController.TryBeginInlineRequest(ClaimQuestRequestKey, busyTarget))
            {
                return;
            }

            questBaseRef = questBaseObj;
            string accountWalletId = AxieSessionHelper.GetAccountWallet().id;
            string questBaseId = questBaseObj.id;

            APIHelper.ClaimQuest(accountWalletId, questBaseId, CheckClaimQuestResponseAndDisplayObtainedResult);
        }
    }

    /// <summary>
    /// The response is read from the shared APIHelper instance, and resultCode "0" means success.
    /// The request key is released on both paths. On failure the error panel shows the server
    /// message, or an empty string when there was no response.
    /// </summary>
    public void CheckClaimQuestResponseAndDisplayObtainedResult()
    {
        ClaimQuestResponse claimQuestResponse = APIHelper.instance.claimQuestResponse;
        if (claimQuestResponse != null && claimQuestResponse.resultCode.Equals("0"))
        {
            GenericItemResponseData genericItemResponseData = claimQuestResponse.data;
            LobbyMutationHelper.ApplyGenericItemResponse(genericItemResponseData);
            AxieSessionHelper.UpdateAccountQuestClaim(questBaseRef.type);
            lobbyController.RefreshUi(
                LobbyUiScope.Header | LobbyUiScope.DailyLogin | LobbyUiScope.Quests | LobbyUiScope.Items | LobbyUiScope.Shop | LobbyUiScope.Forge | LobbyUiScope.Profile | LobbyUiScope.Season,
                forceHidden: false);
            lobbyController.EndInlineRequest(ClaimQuestRequestKey);
            obtainedController.SetObtainedList(genericItemResponseData);
            obtainedController.DisplayObtainedPanel();
        }
        else
        {
            lobbyController.EndInlineRequest(ClaimQuestRequestKey);
            lobbyController.DisplayErrorPanel(claimQuestResponse != null ? claimQuestResponse.resultMessage : string.Empty);
        }
    }

    /// <summary>
    /// Turns the grid off so the size fitter sizes the content without the grid recalculating. It
    /// then applies the grid's layout to the children and turns the grid back on.
    /// </summary>
    public void ForceContentCalculate()
    {
        gridLayoutGroup.enabled = false;

        Canvas.ForceUpdateCanvases();
        contentSizeFitter.SetLayoutHorizontal();
        contentSizeFitter.SetLayoutVertical();

        gridLayoutGroup.SetLayoutHorizontal();
        gridLayoutGroup.SetLayoutVertical();

        gridLayoutGroup.enabled = true;
    }
}
