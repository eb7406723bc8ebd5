/*
 * Works out which season to show in the lobby from the database season list and fills the season
 * pass widget with the player's season level and points. The widget has two parallel sets of
 * controls, "On" for an enabled pass and "Off" otherwise. RefreshSeasonInfo fills both sets with
 * the same values and then shows one set and hides the other. The season it picks is cached in
 * currSeasonEntry, which DisplaySeasonInfoImage later reads, so a refresh or a
 * GetCurrentSeasonEntry call has to run first. loadedSeasonPassImageType remembers which skin
 * sprites are already applied, so repeated refreshes do not reload them.
 */
using DarkTonic.MasterAudio;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SeasonInfoController : MonoBehaviour
{
    public AxieLobbyController axieLobbyController;
    public InfoPanelController infoPanelController;

    public GameObject seasonInfoPanel;
    public TextMeshProUGUI seasonNameTextOn;
    public TextMeshProUGUI seasonNameTextOff;
    public GameObject seasonPassOnLevelRoot;
    public GameObject seasonPassOffLevelRoot;
    public TextMeshProUGUI seasonPassOnLevelText;
    public TextMeshProUGUI seasonPassOffLevelText;
    public GameObject seasonPassOnRoot;
    public GameObject seasonPassOffRoot;
    public Slider seasonOnLevelExpSlider;
    public Slider seasonOffLevelExpSlider;
    public TextMeshProUGUI seasonOnExpText;
    public TextMeshProUGUI seasonOffExpText;
    public TextMeshProUGUI seasonTimelineText;

    public SeasonEntryObj currSeasonEntry;
    /// <summary>
    /// Holds the season type whose On/Off sprites are currently applied. It is null until the first
    /// successful load.
    /// </summary>
    private string loadedSeasonPassImageType;

    /// <summary>
    /// Walks the list in stored order and returns the first entry that is either not yet started or
    /// still running; entries that have ended are skipped. An upcoming season listed before a
    /// running one therefore wins. At exactly startTime a season counts as running, and at exactly
    /// endTime it counts as over. If nothing matches, the method returns null and the text stays
    /// empty.
    /// </summary>
    private SeasonEntryObj GetCurrentSeasonEntry(out string timelineTextValue)
    {
        timelineTextValue = string.Empty;
        List<SeasonEntryObj> seasonList = AxieDatabaseHelper.GetSeasonList();
        if (seasonList == null)
        {
            return null;
        }

        for (int i = 0; i < seasonList.Count; i++)
        {
            SeasonEntryObj seasonEntry = seasonList[i];
            if (seasonEntry != null)
            {
                DateTime startTime = DateUtil.UnixTimeStampToDateTime(seasonEntry.startDate);
                DateTime endTime = DateUtil.UnixTimeStampToDateTime(seasonEntry.endDate);
                DateTime currentTime = DateTime.Now;
                if (currentTime < startTime)
                {
                    TimeSpan diff = startTime - currentTime;
                    // For example, a season starting two days from now yields "Starts in "
                    // followed by DateUtil's formatting of that two-day span.
                    timelineTextValue = "Starts in " + DateUtil.GetDuration(diff);
                    return seasonEntry;
                }
                else if (currentTime >= startTime && currentTime < endTime)
                {
                    TimeSpan diff = endTime - currentTime;
                    timelineTextValue = "Ends in " + DateUtil.GetDuration(diff);
                    return seasonEntry;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// The countdown text is discarded, but the cached entry is still updated, so
    /// DisplaySeasonInfoImage works after this call.
    /// </summary>
    public SeasonEntryObj GetCurrentSeasonEntry()
    {
        currSeasonEntry = GetCurrentSeasonEntry(out _);
        return currSeasonEntry;
    }

    private void RefreshSeasonPassImages(SeasonEntryObj seasonEntry)
    {
        if (seasonEntry == null || string.IsNullOrEmpty(seasonEntry.type))
        {
            return;
        }

        // Skipping when the type matches avoids reloading sprites on every refresh, which matters
        // because RefreshSeasonInfo calls this each time.
        if (string.Equals(loadedSeasonPassImageType, seasonEntry.type, StringComparison.Ordinal))
        {
            return;
        }

        Image seasonPassSkinOn = null;
        if (seasonPassOnRoot != null)
        {
            seasonPassSkinOn = seasonPassOnRoot.GetComponent<Image>();
        }
        Image seasonPassSkinOff = null;
        if (seasonPassOffRoot != null)
        {
            seasonPassSkinOff = seasonPassOffRoot.GetComponent<Image>();
        }

        Sprite newOnSprite = ResourceHelper.LoadItemSprite(seasonEntry.type);
        if (seasonPassSkinOn != null && newOnSprite != null)
        {
            seasonPassSkinOn.sprite = newOnSprite;
        }

        // The Off skin is found by adding "Off" to the type name, so type "Gold" loads "Gold" and
        // "GoldOff". A sprite is replaced only when the load returns non-null, otherwise the old
        // one stays.
        Sprite newOffSprite = ResourceHelper.LoadItemSprite(seasonEntry.type + "Off");
        if (seasonPassSkinOff != null && newOffSprite != null)
        {
            seasonPassSkinOff.sprite = newOffSprite;
        }

        // The type is recorded even if neither sprite loaded, so a failed load for this type is
        // not retried on later refreshes.
        loadedSeasonPassImageType = seasonEntry.type;
    }

    public void RefreshSeasonInfo()
    {
        currSeasonEntry = GetCurrentSeasonEntry(out string timelineTextValue);
        // This runs before the null check, so the countdown text is cleared when no season is
        // found.
        seasonTimelineText.text = timelineTextValue;

        if (currSeasonEntry != null)
        {
            AccountStatObj accountStatObj = AxieSessionHelper.GetAccountWallet().AccountStat;
            int seasonLevel = accountStatObj.seasonLevel;
            int seasonPoint = accountStatObj.seasonPoint;
            int seasonExpRequired = AxieDatabaseHelper.GetSeasonExpRequired(seasonLevel);

            // A positive seasonPassEnabled value selects the On controls; zero or negative selects
            // Off.
            bool isPaidEnabled = accountStatObj.seasonPassEnabled > 0;

            RefreshSeasonPassImages(currSeasonEntry);
            seasonNameTextOn.text = currSeasonEntry.seasonName;
            seasonNameTextOff.text = currSeasonEntry.seasonName;
            seasonPassOnLevelText.text = seasonLevel.ToString();
            seasonPassOffLevelText.text = seasonLevel.ToString();
            seasonOnLevelExpSlider.minValue = 0;
            // The slider is scaled to the points needed for the current level. For example, level
            // 3 needing 500 points with 120 earned shows 120 of 500 and the text "120/500".
            seasonOnLevelExpSlider.maxValue = seasonExpRequired;
            seasonOnLevelExpSlider.value = seasonPoint;
            seasonOnExpText.text = seasonPoint.ToString() + "/" + seasonExpRequired.ToString();
            seasonOffLevelExpSlider.minValue = 0;
            seasonOffLevelExpSlider.maxValue = seasonExpRequired;
            seasonOffLevelExpSlider.value = seasonPoint;
            seasonOffExpText.text = seasonPoint.ToString() + "/" + seasonExpRequired.ToString();

            // Because both sets already hold the same values, switching between them only needs
            // these SetActive toggles.
            if (isPaidEnabled)
            {
                seasonPassOnLevelRoot.SetActive(true);
                seasonPassOffLevelRoot.SetActive(false);
                seasonPassOnRoot.SetActive(true);
                seasonPassOffRoot.SetActive(false);
            }
            else
            {
                seasonPassOnLevelRoot.SetActive(false);
                seasonPassOffLevelRoot.SetActive(true);
                seasonPassOnRoot.SetActive(false);
                seasonPassOffRoot.SetActive(true);
            }
            seasonInfoPanel.SetActive(true);
        }
        else
        {
            seasonInfoPanel.SetActive(false);
        }
    }

    public void DisplaySeasonInfoImage()
    {
        // This reads the cached currSeasonEntry, so it depends on a prior refresh having found a
        // season.
        infoPanelController.DisplayInfoPanel(currSeasonEntry.infoImageUrl);
    }

    public void HideSeasonInfo()
    {
        seasonInfoPanel.SetActive(false);
    }
}
