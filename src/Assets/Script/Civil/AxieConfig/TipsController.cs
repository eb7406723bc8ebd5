/*
 * Shows a set of tip objects for the first timesToShow refreshes counted under tipsKey in
 * PlayerPrefs, then hides them. A global HIDE_TIPS value of 1 hides them regardless of the count.
 * Each RefreshTips call that shows the tips uses up one showing.
 */
using System.Collections.Generic;
using UnityEngine;

public class TipsController : MonoBehaviour
{
    /// <summary>
    /// When this is null, RefreshTips does nothing and the objects keep their scene state.
    /// </summary>
    public string tipsKey = null;

    public int timesToShow = 10;

    public List<GameObject> tipsObjects;

    // Start is called before the first frame update
    void Start()
    {
        RefreshTips();
    }

    public void RefreshTips()
    {
        if (tipsKey != null)
        {
            bool hideTips = false;

            if (PlayerPrefs.HasKey("HIDE_TIPS"))
            {
                int hideTipsValue = PlayerPrefs.GetInt("HIDE_TIPS");
                if(hideTipsValue == 1)
                {
                    hideTips = true;
                }
            }
            else
            {
                // Creates HIDE_TIPS as 0 on first run, so tips are shown by default.
                PlayerPrefs.SetInt("HIDE_TIPS", 0);
            }

            if (!hideTips)
            {
                int tipsValue = 0;
                if (PlayerPrefs.HasKey(tipsKey))
                {
                    tipsValue = PlayerPrefs.GetInt(tipsKey);
                }

                // Example with timesToShow 10: stored counts 0 to 9 show the tips and store 1 to
                // 10. From a count of 10 the tips are hidden and the counter stops growing. A
                // timesToShow of 0 never shows them.
                if (tipsValue < timesToShow)
                {
                    ShowTips();
                    PlayerPrefs.SetInt(tipsKey, tipsValue + 1);
                }
                else
                {
                    HideTips();
                }
            }
            else
            {
                HideTips();
            }
        }
    }

    public void ShowTips()
    {
        if(tipsObjects != null)
        {
            foreach (GameObject go in tipsObjects)
            {
                go.SetActive(true);
            }
        }
    }

    public void HideTips()
    {
        if (tipsObjects != null)
        {
            foreach (GameObject go in tipsObjects)
            {
                go.SetActive(false);
            }
        }
    }
}
