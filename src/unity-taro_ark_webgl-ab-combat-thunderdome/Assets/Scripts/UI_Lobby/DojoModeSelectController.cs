/*
 * Shows and hides the dojo mode selection panel. Opening it plays a click, then fills the
 * challenge and dojo point labels from the session wallet's account stats before the panel is
 * activated. CloseDojoModeSelect plays a click and hides the panel, while HideDojoModeSelect hides
 * it without sound.
 */
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DojoModeSelectController : MonoBehaviour
{
    // -----------------------------------------------------------
    // Fields
    // -----------------------------------------------------------
    public GameObject dojoModeSelectPanel;

    public TextMeshProUGUI challengeLimitText;
    public TextMeshProUGUI dojoPointText;

    public AxieTransitionController transitionController;

    public void PopulateDojoInfo()
    {
        AccountStatObj userStat = AxieSessionHelper.GetAccountWallet()
            .AccountStat;

        int availableChallengeCount = userStat.dailyChallengeCount;
        int maxChallengeLimit = AxieFormulaHelper.GetDojoChallengeLimit();

        // Shows the account's dailyChallengeCount against the formula limit: a count of 2 and a
        // limit of 5 render as "2/5".
        challengeLimitText.text = availableChallengeCount.ToString() + "/" + maxChallengeLimit.ToString();

        dojoPointText.text = userStat.dojoPoints.ToString();
    }

    public void DisplayDojoModeSelect()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        PopulateDojoInfo();

        dojoModeSelectPanel.SetActive(true);
    }

    public void CloseDojoModeSelect()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");

        HideDojoModeSelect();
    }

    public void HideDojoModeSelect()
    {
        dojoModeSelectPanel.SetActive(false);
    }
}
