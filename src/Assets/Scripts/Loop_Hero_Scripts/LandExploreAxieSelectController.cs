/*
 * Runs a panel where the player steps through a list of axies, views each one's explore energy,
 * stamina and health with accessory bonuses, and picks one to send exploring. InitiateAxieUIList
 * stores the list and the shared AxieState, fills the view for the starting index and shows the
 * panel. NextChar and PrevChar move axieIndex around the list and refill the view. PopulateAxieUI
 * writes the shown axie into axieState and recalculates its stats before any text is built from
 * them. SelectAxie hands axieIndex back to landExploreController and hides the panel.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LandExploreAxieSelectController : MonoBehaviour
{
    public LandExploreController landExploreController;
    public GameObject landExploreAxieSelectPanel;
    public AxieMixerController axieMixer;
    public TextMeshProUGUI exploreEnergyText;
    public TextMeshProUGUI staminaText;
    public TextMeshProUGUI healthText;
    public TextMeshProUGUI axieName;
    public CanvasGroup selectCanvasGroup;
    public GameObject noAccessoriesText;
    public List<GameObject> accessoryRoots;
    public List<TextMeshProUGUI> accessoryNames;
    public List<TextMeshProUGUI> accessoryStatNames;
    public List<TextMeshProUGUI> accessoryStatValues;
    public List<Image> accessoryImages;
    public List<Image> accessoryStatImages;

    public List<Axie> axies;
    /// <summary>
    /// Index into axies of the axie currently shown. SelectAxie and the next and previous buttons
    /// rely on it matching the last PopulateAxieUI call.
    /// </summary>
    public int axieIndex;
    /// <summary>
    /// Shared state object set by InitiateAxieUIList. Every PopulateAxieUI call overwrites it with
    /// the shown axie and that axie's computed explore stats.
    /// </summary>
    public AxieState axieState;

    public void InitiateAxieUIList(List<Axie> axies, int defaultIndex, AxieState axieState)
    {
        this.axieState = axieState;
        this.axies = axies;

        PopulateAxieUI(defaultIndex);
        DisplayLandExploreAxieSelectPanel();
    }

    /// <summary>
    /// LandExploreSessionUtility decides idleness from the controller's session list and the list
    /// from AxieSessionHelper; this method only passes them on.
    /// </summary>
    public bool IsCurrentAxieIdle(string axieId)
    {
        return LandExploreSessionUtility.IsAxieIdleForScouting(
            axieId,
            landExploreController.sessionList,
            AxieSessionHelper.GetAxieList());
    }

    /// <summary>
    /// The index must lie inside axies, and the entry there must be non-null, because axie.axieBase
    /// is read without a check.
    /// </summary>
    public void PopulateAxieUI(int index)
    {
        this.axieIndex = index;
        Axie axie = axies[index];
        
        axieState.axie = axie;
        AxieBase axieBase = axie.axieBase;
        // This must run before the texts below, which read the initial and delta values computed
        // here.
        axieState.CalculateExploreStats(landExploreController.energyRequired, axieBase.baseStamina, axieBase.baseHeart);

        bool isCurrentAxieIdle = IsCurrentAxieIdle(axie.id);

        axieMixer.axie = axie;
        axieMixer.InitiateMix();

        axieName.text = axie.name;

        string energyString = axieState.initialExploreEnergyRequired.ToString();
        // A bonus is bracketed only when positive. For example, initial 10 with reduction 2 shows
        // "10(-2)", while a zero delta shows just "10".
        if (axieState.deltaExploreEnergyReduction > 0)
            energyString += "(-" + axieState.deltaExploreEnergyReduction.ToString() + ")";
        exploreEnergyText.text = energyString;

        string staminaString = axieState.initialExploreStamina.ToString();
        if (axieState.deltaExploreStamina > 0)
            staminaString += "(+" + axieState.deltaExploreStamina.ToString() + ")";
        staminaText.text = staminaString;

        string healthString = axieState.initialExploreHealth.ToString();
        if (axieState.deltaExploreHealth > 0)
            healthString += "(+" + axieState.deltaExploreHealth.ToString() + ")";
        healthText.text = healthString;

        // reset ui for accessory
        for (int i = 0; i < accessoryRoots.Count; i++)
        {
            accessoryRoots[i].SetActive(false);
        }

        // repopulate ui for equipment / accessory
        if (axie.equipmentInstances != null && axie.equipmentInstances.Length > 0)
        {
            // Slots are matched to equipment by position, so this assumes no more equipment
            // entries than UI slots. Every slot was hidden above, so slots past the equipment
            // count stay hidden.
            for (int i = 0; i < axie.equipmentInstances.Length; i++)
            {
                // gather data for current accessory
                EquipmentInstance eqp = axie.equipmentInstances[i];
                AccessoryBaseObj accessoryBase = AxieDatabaseHelper.GetAccessoryBaseByKey(eqp.alias);

                // populate accessory name and image
                accessoryNames[i].text = accessoryBase.name;
                accessoryImages[i].sprite = ResourceHelper.LoadAccessorySprite(accessoryBase.key);

                // populate stat buffs corresponding to the accessory
                PopulateAccessoryStatUI(i, accessoryBase);
                accessoryRoots[i].SetActive(true);
            }

            noAccessoriesText.SetActive(false);
        } else
        {
            noAccessoriesText.SetActive(true);
        }

        // Axies that are not idle can still be browsed, but the select group is dimmed to half
        // alpha and made non-interactable.
        if (isCurrentAxieIdle == false)
        {
            selectCanvasGroup.interactable = false;
            selectCanvasGroup.alpha = 0.5f;
        } else
        {
            selectCanvasGroup.interactable = true;
            selectCanvasGroup.alpha = 1f;
        }
    }
    
    /// <summary>
    /// Adds one line for each positive bonus, joined with newlines so names and values line up. The
    /// icon shows only the first positive bonus, checked in the order energy, stamina, heart. For
    /// example, addStamina 3 and addHealth 5 give icon "AddStamina", names "Stamina Increase\nHeart
    /// Increase" and values "+3\n+5".
    /// </summary>
    private void PopulateAccessoryStatUI(int accessoryIndex, AccessoryBaseObj accessoryBase)
    {
        List<string> accessoryStatNamesList = new List<string>();
        List<string> accessoryStatValuesList = new List<string>();

        string statType = "";

        if (accessoryBase.reduceEnergy > 0)
        {
            statType = "EnergyReduction";

            accessoryStatNamesList.Add("Energy Reduction");
            accessoryStatValuesList.Add("-" + accessoryBase.reduceEnergy.ToString());
        }

        if (accessoryBase.addStamina > 0)
        {
            if (String.IsNullOrEmpty(statType))
                statType = "AddStamina";

            accessoryStatNamesList.Add("Stamina Increase");
            accessoryStatValuesList.Add("+" + accessoryBase.addStamina.ToString());
        }

        if (accessoryBase.addHealth > 0)
        {
            if (String.IsNullOrEmpty(statType))
                statType = "AddHealth";

            accessoryStatNamesList.Add("Heart Increase");
            accessoryStatValuesList.Add("+" + accessoryBase.addHealth.ToString());
        }

        if (accessoryStatNamesList.Count > 0)
        {
            accessoryStatImages[accessoryIndex].sprite = ResourceHelper.LoadStatSprite(statType);
            accessoryStatNames[accessoryIndex].text = String.Join("\n", accessoryStatNamesList.ToArray());
            accessoryStatValues[accessoryIndex].text = String.Join("\n", accessoryStatValuesList.ToArray());
        } else
        {
            // With no bonuses the texts are cleared, but the stat icon keeps whatever sprite it
            // had before.
            accessoryStatNames[accessoryIndex].text = "";
            accessoryStatValues[accessoryIndex].text = "";
        }
    }

    public void SelectAxie()
    {
        // Passes the index, not the axie, so the controller resolves it against its own list.
        landExploreController.SelectAxie(axieIndex);
        HideLandExploreAxieSelectPanel();
    }

    /// <summary>
    /// Serves guidance: finds the first non-null idle axie, switches the view to it if needed, and
    /// returns the select group's RectTransform. Returns null if the panel is hidden, no axie is
    /// idle, or the select group is inactive.
    /// </summary>
    public RectTransform GetGuidanceFirstIdleAxieSelectTarget()
    {
        if (landExploreAxieSelectPanel == null ||
            landExploreAxieSelectPanel.activeInHierarchy == false ||
            axies == null)
            return null;

        for (int i = 0; i < axies.Count; i++)
        {
            Axie axie = axies[i];
            if (axie == null)
                continue;

            if (IsCurrentAxieIdle(axie.id))
            {
                if (axieIndex != i)
                    PopulateAxieUI(i);

                if (selectCanvasGroup != null && selectCanvasGroup.gameObject.activeInHierarchy)
                    return selectCanvasGroup.GetComponent<RectTransform>();

                return null;
            }
        }

        return null;
    }

    public void DisplayLandExploreAxieSelectPanel()
    {
        landExploreAxieSelectPanel.SetActive(true);
    }

    public void DisplayWildExploreAccessoryBenefits()
    {
        if (landExploreController != null)
            landExploreController.DisplayWildExploreAccessoryBenefits();
    }

    public void CloseLandExploreAxieSelectPanel()
    {
        // Plays the click sound before hiding. SelectAxie calls HideLandExploreAxieSelectPanel
        // directly, so that path is silent.
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("ButtonClick");
        HideLandExploreAxieSelectPanel();
    }

    public void HideLandExploreAxieSelectPanel()
    {
        landExploreAxieSelectPanel.SetActive(false);
    }

    /// <summary>
    /// Steps forward, wrapping from the end back to 0, and skips at most two consecutive null
    /// entries before refilling the view.
    /// </summary>
    public void NextChar()
    {
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("ButtonClick");

        int index = axieIndex + 1;
        if (index >= axies.Count)
            index = 0;

        if (axies[index] == null)
        {
            index++;
            if (index >= axies.Count)
                index = 0;
        }

        if (axies[index] == null)
        {
            index++;
            if (index >= axies.Count)
                index = 0;
        }

        PopulateAxieUI(index);
    }

    /// <summary>
    /// Mirrors NextChar: steps back, wrapping from 0 to the last index, and skips at most two
    /// consecutive null entries.
    /// </summary>
    public void PrevChar()
    {
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("ButtonClick");

        int index = axieIndex - 1;
        if (index < 0)
            index = axies.Count - 1;

        if (axies[index] == null)
        {
            index--;
            if (index < 0)
                index = axies.Count - 1;
        }

        if (axies[index] == null)
        {
            index--;
            if (index < 0)
                index = axies.Count - 1;
        }

        PopulateAxieUI(index);
    }
}
