/*
 * Pages through a list of news entries and tracks which ones the player has read by storing the
 * highest viewed sequence number in the session. InitiateNewsUIList loads a list and shows either
 * the first entry or an empty state. NextNews and PrevNews move the index, and viewing an entry or
 * opening the panel advances the stored sequence, which also refreshes the lobby's news button.
 * HasUnreadNews compares the entries against that stored sequence.
 */
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class NoticeBoardController : MonoBehaviour
{
    public AxieLobbyController lobbyController; 
    public GameObject        noticeBoardPanel;
    public TextMeshProUGUI   dateText;
    public TextMeshProUGUI   newsDescText;
    public TextMeshProUGUI   newsCountText;
    public GameObject        linkButton;
    public Button            prevButton;
    public Button            nextButton;
    public GameObject        newsPanel;
    public GameObject        noNewsPanel;
    
    public List<NewsEntryObj> newsEntries;
    public int                newsIndex;
    public NewsEntryObj       newsEntry;

    /// <summary>
    /// True when any entry's sequence is above the stored sequence; a null list gives false.
    /// </summary>
    public bool HasUnreadNews()
    {
        if (newsEntries != null) {
            var newsSequence = AxieSessionHelper.GetNewsSequence();
            foreach (var news in newsEntries) {
                if (news.sequence > newsSequence)
                    return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// Always resets to the first entry but does not mark it read; that happens in
    /// DisplayNoticeBoardPanel or when paging.
    /// </summary>
    public void InitiateNewsUIList(List<NewsEntryObj> newsEntries)
    {
        this.newsEntries = newsEntries;
        if (newsEntries.Count > 0) {
            PopulateNewsUI(0);    
        }
        else {
            PopulateNoNews();
        }
    }

    public void OpenLink()
    {
        // Acts on newsIndex and skips opening when the link is null or empty.
        var newsEntryObj = newsEntries[newsIndex];
        if (newsEntryObj != null && newsEntryObj.linkUrl != null && newsEntryObj.linkUrl != "")
        {
            Application.OpenURL(newsEntryObj.linkUrl);
        }
    }

    public void PopulateNoNews()
    {
        noNewsPanel.SetActive(true);
        newsPanel.SetActive(false);
        linkButton.SetActive(false);
        nextButton.gameObject.SetActive(false);
        prevButton.gameObject.SetActive(false);
        newsCountText.text = "";
    }

    public void PopulateNewsUI(int index)
    {
        // Set first so that OpenLink and SetNewsSequenceToCurrNews act on this entry.
        newsIndex               = index;
        var entry               = newsEntries[index];

        dateText.text           = "Date: " + entry.date;
        newsDescText.text       = entry.newsDesc;

        var newsListLength = newsEntries.Count;
        // Next is disabled on the last entry and prev on the first, so a single entry disables
        // both. With 3 entries at index 2, next is off, prev is on and the count reads [3/3].
        if (index >= (newsListLength - 1))
        {
            nextButton.interactable   = false;
        }
        else
        {
            nextButton.interactable   = true;
        }
        
        if (index == 0) 
        {
            prevButton.interactable   = false;
        }
        else
        {
            prevButton.interactable   = true;
        }

        nextButton.gameObject.SetActive(true); // setting these here, because switching left/right arrows when only one entry causes weird behavior
        prevButton.gameObject.SetActive(true);
        noNewsPanel.SetActive(false);
        newsPanel.SetActive(true);

        // Update count text ([current/total])
        newsCountText.text = "[" + (newsIndex + 1) + "/" + newsEntries.Count + "]";

        if ((entry != null) && (entry.linkUrl != null) && (entry.linkUrl != "")) {
            linkButton.SetActive(true);
        }
        else
            linkButton.SetActive(false);
    }

    /// <summary>
    /// The stored sequence only moves forward: viewing an older entry after a newer one leaves it
    /// unchanged, and the lobby alarm is refreshed only when it rises. An out-of-range index does
    /// nothing.
    /// </summary>
    public void SetNewsSequenceToCurrNews()
    {
        if (newsEntries == null || newsIndex < 0 || newsIndex >= newsEntries.Count)
            return;
        var currentSequence = AxieSessionHelper.GetNewsSequence();
        if (newsEntries[newsIndex].sequence > currentSequence) {
            AxieSessionHelper.SetNewsSequence(newsEntries[newsIndex].sequence);
            lobbyController.RefreshNewsButtonAndAlarm();
        }
    }

    public void DisplayNoticeBoardPanel()
    {
        // Opening the panel counts as reading the entry currently shown.
        noticeBoardPanel.SetActive(true);
        SetNewsSequenceToCurrNews();
    }

    public void CloseNoticeBoardPanel()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        HideNoticeBoardPanel();
    }
        
    public void HideNoticeBoardPanel()
    {
        noticeBoardPanel.SetActive(false);
    }

    public void NextNews()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        // Shows the following entry and marks it read.
        var nextIndex = newsIndex + 1;
        if (newsEntries[nextIndex] != null) {
            PopulateNewsUI(nextIndex);
            SetNewsSequenceToCurrNews();
        }
    }

    public void PrevNews()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        // Shows the preceding entry; the stored sequence will not drop.
        var prevIndex = newsIndex - 1;
        if (newsEntries[prevIndex] != null) {
            PopulateNewsUI(prevIndex);
            SetNewsSequenceToCurrNews();
        }
        
    }

}
