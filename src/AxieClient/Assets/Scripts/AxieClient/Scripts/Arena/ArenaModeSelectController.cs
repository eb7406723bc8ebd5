/*
 * Drives the arena mode select panel. It shows today's challenge count against the limit and the
 * player's arena points. The ranked battle button is enabled only while an AuthBadge is held and
 * the default team is valid. The panel also manages an auto-retry count stored in the session:
 * every change goes through RefreshAutoRetry, which caps it at the smaller of the remaining daily
 * challenges and the badge count, stores it and redraws the controls.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DarkTonic.MasterAudio;

public class ArenaModeSelectController : MonoBehaviour {
    public AxieLobbyController axieLobbyController;

    public GameObject arenaModeSelectPanel;
    public TextMeshProUGUI arenaLimitText;
    public TextMeshProUGUI arenaPointText;
    public AxieTransitionController transitionController;
    public CanvasGroup rankedBattleButtonGroup;

    public GameObject autoRetryButtonGroup;
    public TextMeshProUGUI autoText;
    public GameObject autoRetryAddButton;
    public GameObject autoRetryMinusButton;
    public Color autoOffColor;
    public Color autoOnColor;

    public void AddAutoRetry ()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        int challengeLimit = AxieFormulaHelper.GetArenaChallengeLimit();
        int dailyArenaCount = AxieSessionHelper.GetAccountWallet().AccountStat.dailyArenaCount;
        int actualChallengeLimit = challengeLimit - dailyArenaCount;
        int itemCount = AxieSessionHelper.GetAccountItemQuantityByType(ItemBaseType.AuthBadge);
        int maxAllowed = Mathf.Min(actualChallengeLimit, itemCount);
        int currentAutoRetry = AxieSessionHelper.GetAutoRetry();
        // Steps grow with the count: +1 below 15, +5 from 15 to 49, and +10 from 50 up. For
        // example, with a limit of 20, 12 challenges used and 30 badges, maxAllowed is 8, so
        // adding 5 to 15 still ends at 8.
        if (currentAutoRetry >= 50)
        {
            currentAutoRetry += 10;
        } else if (currentAutoRetry >= 15 && currentAutoRetry < 50)
        {
            currentAutoRetry += 5;
        } else
        {
            currentAutoRetry += 1;
        }
        currentAutoRetry = Mathf.Clamp(currentAutoRetry, 0, maxAllowed);
        RefreshAutoRetry(currentAutoRetry);
    }

    public void MinusAutoRetry()
    {
        const int AUTO_RETRY_LIMIT = 100;
        MasterAudio.PlaySoundAndForget("ButtonClick");
        int currentAutoRetry = AxieSessionHelper.GetAutoRetry();
        // Step sizes mirror AddAutoRetry, so 60 steps down to 50, then 45. A count of 2 drops
        // straight to 0, so 1 is reached only by adding from 0.
        if (currentAutoRetry > 50)
        {
            currentAutoRetry -= 10;
        }
        else if (currentAutoRetry > 15 && currentAutoRetry <= 50)
        {
            currentAutoRetry -= 5;
        }
        else if (currentAutoRetry == 2)
        {
            currentAutoRetry = 0;
        }
        else
        {
            currentAutoRetry -= 1;
        }
        // Only the fixed cap of 100 applies here. The badge and daily limits are applied inside
        // RefreshAutoRetry.
        currentAutoRetry = Mathf.Clamp(currentAutoRetry, 0, AUTO_RETRY_LIMIT);
        RefreshAutoRetry(currentAutoRetry);
    }

    public void ToggleAutoRetry ()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        int currentAutoRetry = AxieSessionHelper.GetAutoRetry();
        // Turning the feature on starts from 0 and asks for 10, so the result is 10 unless fewer
        // challenges or badges remain.
        if (currentAutoRetry > 0)
        {
            currentAutoRetry = 0;
        } else
        {
            int challengeLimit = AxieFormulaHelper.GetArenaChallengeLimit();
            int dailyArenaCount = AxieSessionHelper.GetAccountWallet().AccountStat.dailyArenaCount;
            int actualChallengeLimit = challengeLimit - dailyArenaCount;
            int itemCount = AxieSessionHelper.GetAccountItemQuantityByType(ItemBaseType.AuthBadge);
            int maxAllowed = Mathf.Min(actualChallengeLimit, itemCount);
            currentAutoRetry = Mathf.Clamp(currentAutoRetry + 10, 0, maxAllowed);
        }
        RefreshAutoRetry(currentAutoRetry);
    }

    public void RefreshAutoRetry(int autoRetryCount)
    {
        AccountStatObj accountStat = AxieSessionHelper.GetAccountWallet().AccountStat;
        int itemCount = AxieSessionHelper.GetAccountItemQuantityByType(ItemBaseType.AuthBadge);
        bool hasResource = itemCount > 0;
        bool isAutoRetryEnabled = accountStat.autoBattlePremiumEnabled > 0;
        bool isAutoRetry = hasResource && autoRetryCount > 0;
        int challengeLimit = AxieFormulaHelper.GetArenaChallengeLimit();
        int dailyArenaCount = AxieSessionHelper.GetAccountWallet().AccountStat.dailyArenaCount;
        int actualChallengeLimit = challengeLimit - dailyArenaCount;
        bool belowLimit = actualChallengeLimit > 0;
        int maxAllowed = Mathf.Min(actualChallengeLimit, itemCount);
        // The clamped value is what gets saved, so a count passed in from Add, Minus or Toggle is
        // cut down first. For example, a stored 10 with 3 badges and at least 3 challenges left
        // becomes 3.
        autoRetryCount = Mathf.Clamp(autoRetryCount, 0, maxAllowed);
        AxieSessionHelper.SetAutoRetry(autoRetryCount);
        UpdateAutoRetry(hasResource, belowLimit, isAutoRetryEnabled, isAutoRetry, autoRetryCount);
    }

    public void ConsumeAutoRetry()
    {
        int currentAutoRetry = AxieSessionHelper.GetAutoRetry();
        if (currentAutoRetry > 0)
        {
            // The count never drops below 0. It is written back without re-clamping or redrawing,
            // so the panel shows the new count only the next time RefreshAutoRetry runs.
            currentAutoRetry--;
        }
        AxieSessionHelper.SetAutoRetry(currentAutoRetry);
    }

    public void UpdateAutoRetry(bool hasResource, bool belowLimit, bool isAutoRetryEnabled, bool isAutoRetry, int autoRetryCount)
    {
        // The group is visible only when the account flag is on, a badge is held and challenges
        // remain. Within it, the count and step buttons appear only for a positive count;
        // otherwise "Off" shows with no step buttons.
        if (isAutoRetryEnabled)
        {
            if (hasResource && belowLimit)
            {
                if (isAutoRetry)
                {
                    autoText.text = autoRetryCount.ToString();
                    autoText.color = autoOnColor;
                    autoRetryMinusButton.SetActive(true);
                    autoRetryAddButton.SetActive(true);
                }
                else
                {
                    autoText.text = "Off";
                    autoText.color = autoOffColor;
                    autoRetryMinusButton.SetActive(false);
                    autoRetryAddButton.SetActive(false);
                }
                autoRetryButtonGroup.SetActive(true);
            }
            else
            {
                autoRetryButtonGroup.SetActive(false);
            }
        }
        else
        {
            autoRetryButtonGroup.SetActive(false);
        }
    }

   public void PopulateArenaInfo() {
        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        AccountStatObj accountStat = accountWallet.AccountStat;
        // Players who have no arena profile are shown 1000 points.
        const int DEFAULT_ARENA_POINTS = 1000;
        arenaLimitText.text = accountStat.dailyArenaCount.ToString() + "/" + AxieFormulaHelper.GetArenaChallengeLimit().ToString();
        int arenaPoints = DEFAULT_ARENA_POINTS;
        if (accountWallet.ArenaProfile != null)
        {
            arenaPoints = AxieSessionHelper.GetAccountWallet().ArenaProfile.arenaPoints;
        }
        arenaPointText.text = arenaPoints.ToString();
        // Both conditions are needed for the ranked button to respond. Otherwise it is dimmed to
        // 0.8 alpha and made non-interactable.
        if (AxieSessionHelper.GetAccountItemQuantityByType(ItemBaseType.AuthBadge) > 0)
        {
            if (AxieSessionHelper.GetDefaultTeam().isValid)
            {
                rankedBattleButtonGroup.interactable = true;
                rankedBattleButtonGroup.alpha = 1f;
            } else
            {
                rankedBattleButtonGroup.interactable = false;
                rankedBattleButtonGroup.alpha = 0.8f;
            }
        } else
        {
            rankedBattleButtonGroup.interactable = false;
            rankedBattleButtonGroup.alpha = 0.8f;
        }
        int currentAutoRetry = AxieSessionHelper.GetAutoRetry();
        RefreshAutoRetry(currentAutoRetry);
    }

    public void DisplayArenaModeSelect()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        PopulateArenaInfo();
        arenaModeSelectPanel.SetActive(true);
    }
    public void CloseArenaModeSelect()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        HideArenaModeSelect();
    }
    public void HideArenaModeSelect()
    {
        arenaModeSelectPanel.SetActive(false);
    }

    public void InitiateBattle ()
    {
        // One retry is spent before the battle request is made, so the stored count already
        // reflects this attempt when the lobby controller takes over.
        ConsumeAutoRetry();
        axieLobbyController.InitiateArena(LobbyBusyButtonUtility.Prepare(rankedBattleButtonGroup));
    }
}
