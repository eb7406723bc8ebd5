/*
 * Drives one land-exploration slot in the Unity UI. It shows a scout session's axie, explore
 * stats, land image, countdown, and which action buttons are visible or usable. SetSession sorts a
 * session into one of these states: empty, scouting in progress, scouting finished with the land
 * known or unknown, or explored. A null session goes through SetEmptySession. While isScouting is
 * set, Update ticks RefreshDuration, which swaps speed scout for reveal once the completion time
 * passes. The button handlers mark their button busy and pass the action, usually along with this
 * node, to landExploreController, which is shared with every state method.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using Newtonsoft.Json.Linq;

public class LandExploreNodeController : MonoBehaviour
{
    public LandExploreController landExploreController;
    public GameObject landMask;
	public Image landImage;
    /// <summary>
    /// Paired with landImage.sprite so SetLandImage can skip reassigning an identical sprite and
    /// key. ClearLandImage resets it to empty.
    /// </summary>
    public string currentLandImageKey = string.Empty;
    public GameObject timerRoot;
    public GameObject statusRoot;
    public GameObject dropRateInfoButton;
    public GameObject mapStatsRoot;
    public TextMeshProUGUI statusText;

    public TextMeshProUGUI timerText;
    public TextMeshProUGUI timerStatusText;

    public TextMeshProUGUI mapSizeStatText;
    public TextMeshProUGUI healthText;
    public TextMeshProUGUI staminaText;
    public TextMeshProUGUI scoutEnergyRequiredText;
    public TextMeshProUGUI energyRequiredText;
    public TextMeshProUGUI honorPlatesRequiredText;
    public TextMeshProUGUI speedScoutGemCostText;
    public TextMeshProUGUI missingAxieText;

    public AxieMixerController axieMixer;
    public GameObject axieMixerRoot;
    public GameObject placeholderAxieRoot;
    public GameObject missingAxieRoot;

    public GameObject selectButton;
    public GameObject revealButton;
    public GameObject reloadButton;
    public GameObject cancelButton;
    public GameObject scoutButton;
    public GameObject rescoutButton;
    public GameObject speedScoutButton;
    public GameObject exploreButton;
    public GameObject exploreHonorPlatesButton;
    public GameObject continueButton;

    /// <summary>
    /// These CanvasGroups dim a button to alpha 0.8 and block input when resources are short, while
    /// the matching GameObjects control whether the button shows at all.
    /// </summary>
    public CanvasGroup scoutButtonCanvasGroup;
    public CanvasGroup rescoutButtonCanvasGroup;
    public CanvasGroup exploreButtonCanvasGroup;
    public CanvasGroup exploreHonorPlatesButtonCanvasGroup;
    

    /// <summary>
    /// Assigned by SetSession and read by RefreshDuration and DisplayDropRateInfo. RefreshDuration
    /// dereferences it directly, so isScouting must only become true after a non-null session is
    /// stored.
    /// </summary>
    public ScoutSessionObj sessionRef;
    /// <summary>
    /// Never created here, so it must already be assigned. Its axie and the final explore stats it
    /// computes feed the stat texts.
    /// </summary>
    public AxieState selectedAxieRef;

    /// <summary>
    /// Gates Update's countdown. Only the in-progress branch of SetSession sets it, and
    /// RefreshDuration clears it when time runs out.
    /// </summary>
    public bool isScouting = false;
    public bool isEmpty = false;

	/// <summary>
	/// Hold the components of the remaining time from the last RefreshDuration tick. TimeSpan.Hours
	/// excludes whole days, so 1 day 2 h 5 min remaining stores hours = 2 and minutes = 5.
	/// </summary>
	public int hours = 0;
	public int minutes = 0;
	public int seconds = 0;

    /// <summary>
    /// Runs every frame, but only refreshes while this slot is scouting and the controller has not
    /// set stopRefreshing.
    /// </summary>
    void Update()
    {
        if(isScouting && !landExploreController.stopRefreshing)
        {
            RefreshDuration();
        }
    }

    /// <summary>
    /// Converts the session's Unix completeDate to a DateTime and compares it with the local clock.
    /// For example, a completion 90 s ahead gives remainingTime 00:01:30, so hours = 0, minutes = 1
    /// and seconds = 30, and the text comes from DateUtil.GetDuration.
    /// </summary>
    public void RefreshDuration()
    {
	    DateTime currentTime = DateTime.Now;

	    long completedTime = sessionRef.completeDate;

        DateTime dateTime = DateUtil.UnixTimeStampToDateTime(completedTime);

		if (dateTime >= currentTime)
		{
			TimeSpan remainingTime = dateTime.Subtract(currentTime);
            hours = remainingTime.Hours;
            minutes = remainingTime.Minutes;
            seconds = remainingTime.Seconds;
            string value = DateUtil.GetDuration(remainingTime);
            timerText.text = value;
        }
        else
        {
            // Once the completion time has passed, the timer is blanked and scouting stops.
            // Because isScouting becomes false, Update does not run this branch again, so the
            // button swap and the controller's mass-button refresh happen once.
            timerText.text = "";
            isScouting = false;
            speedScoutButton.SetActive(false);
            revealButton.SetActive(true);
            landExploreController.RefreshMassButtons();
        }
    }

    public void RefreshLandExplore()
    {
        // Hands a full reinitialisation of the land-explore view back to the controller, passing
        // true.
        landExploreController.InitializeLandExplore(true);
    }

	/// <summary>
	/// Puts the slot into its "Send Axie to Scout" state, where only the select button is shown.
	/// Clearing selectedAxieRef.axie detaches any previously shown axie from the shared stats
	/// object.
	/// </summary>
	public void SetEmptySession(LandExploreController landExploreController)
    {
        isEmpty = true;
        selectedAxieRef.axie = null;
        ClearLandImage();
        SetDropRateInfoButtonVisible(false);
        statusRoot.SetActive(true);
        statusText.text = "Send Axie to Scout";
        mapStatsRoot.SetActive(false);
        this.landExploreController = landExploreController;
        placeholderAxieRoot.SetActive(true);

        selectButton.SetActive(true);
        revealButton.SetActive(false);
        reloadButton.SetActive(false);
        cancelButton.SetActive(false);

        scoutButton.SetActive(false);
        rescoutButton.SetActive(false);
        speedScoutButton.SetActive(false);
        exploreButton.SetActive(false);
        exploreHonorPlatesButton.SetActive(false);
        continueButton.SetActive(false);
    }

    /// <summary>
    /// Previews a chosen axie before scouting. It plays the idle animation, shows the stats already
    /// held in selectedAxieRef without recomputing them, and leaves the map size unknown. It reads
    /// landExploreController, so SetEmptySession or SetSession must have stored a controller first.
    /// </summary>
    public void SetSessionAxie(Axie axie)
    {
        selectedAxieRef.axie = axie;
        ClearLandImage();
        SetDropRateInfoButtonVisible(false);
        axieMixer.axie = axie;
        axieMixer.defaultAnimation = "action/idle/normal";
        axieMixer.InitiateMix();
        axieMixerRoot.SetActive(true);

        mapSizeStatText.text = "?";
        staminaText.text = selectedAxieRef.finalExploreStamina.ToString();
		healthText.text = selectedAxieRef.finalExploreHealth.ToString();

        mapStatsRoot.SetActive(true);
        placeholderAxieRoot.SetActive(false);

        selectButton.SetActive(true);
        revealButton.SetActive(false);
        reloadButton.SetActive(false);
        cancelButton.SetActive(false);

        scoutButton.SetActive(true);
        rescoutButton.SetActive(false);
        speedScoutButton.SetActive(false);
        exploreButton.SetActive(false);
        exploreHonorPlatesButton.SetActive(false);
        continueButton.SetActive(false);

        scoutEnergyRequiredText.text = landExploreController.scoutEnergyRequired.ToString();

        // Scout and rescout are usable only with enough energy. For example, 10 available against
        // 12 required leaves both dimmed to 0.8 and non-interactive.
        if (AxieSessionHelper.GetAvailableEnergy() >= landExploreController.scoutEnergyRequired)
        {
            scoutButtonCanvasGroup.interactable = true;
            scoutButtonCanvasGroup.alpha = 1.0f;
            rescoutButtonCanvasGroup.interactable = true;
            rescoutButtonCanvasGroup.alpha = 1.0f;
        }
        else
        {
            scoutButtonCanvasGroup.interactable = false;
            scoutButtonCanvasGroup.alpha = 0.8f;
            rescoutButtonCanvasGroup.interactable = false;
            rescoutButtonCanvasGroup.alpha = 0.8f;
        }
    }

    /// <summary>
    /// Configures every widget from a session and returns true only when the session's axie is
    /// found in the account. A null session falls back to the empty state and returns false. The
    /// branch is chosen by whether the session is explored and whether completeDate is still in the
    /// future.
    /// </summary>
    public bool SetSession(LandExploreController landExploreController, ScoutSessionObj sessionRef)
    {
        if(sessionRef==null)
        {
            SetEmptySession(landExploreController);
            return false;
        }
		
        this.landExploreController = landExploreController;
        this.sessionRef = sessionRef;
        SetDropRateInfoButtonVisible(false);

        revealButton.SetActive(false);
        string scoutAxieId = sessionRef.scoutAxieId;
        // A null result means the scout axie is not among the account's axies. Each branch then
        // shows the "Missing Axie" placeholder with reload and cancel instead of stats.
        Axie axie = AxieSessionHelper.GetAxieById(scoutAxieId);
        axieMixer.axie = axie;

        // An explored value of 0 means no exploration has started yet. The completion time then
        // decides whether scouting is still running or finished.
        if (sessionRef.explored == 0)
        {
            DateTime currentTime = DateTime.Now;
            DateTime dateTime = DateUtil.UnixTimeStampToDateTime(sessionRef.completeDate);
            if (dateTime >= currentTime)
            {
                // Starts Update's per-frame countdown for this slot.
                isScouting = true;

                List<string> accessoryIds = sessionRef.GetAccessoryList();
                
                if(axie==null)
                {
                    staminaText.text = "?";
                    healthText.text = "?";

                    placeholderAxieRoot.SetActive(true);
                    missingAxieRoot.SetActive(true);

                    missingAxieText.text = "Missing Axie\n#"+scoutAxieId;

                    speedScoutButton.SetActive(false);

                    reloadButton.SetActive(true);
                    cancelButton.SetActive(true);
                }
                else
                {
                    selectedAxieRef.axie = axie;
                    AxieBase axieBase = axie.axieBase;

                    // Explore stats are recomputed from the axie's base stamina and heart, the
                    // controller's energyRequired and the session accessories before the stat
                    // texts are filled.
                    selectedAxieRef.CalculateExploreStats(landExploreController.energyRequired, axieBase.baseStamina, axieBase.baseHeart, accessoryIds);

                    staminaText.text = selectedAxieRef.finalExploreStamina.ToString();
					healthText.text = selectedAxieRef.finalExploreHealth.ToString();

					axieMixer.defaultAnimation = "action/run";
	                axieMixer.InitiateMix();
                    axieMixerRoot.SetActive(true);

	                placeholderAxieRoot.SetActive (false);
	                missingAxieRoot.SetActive(false);

                    speedScoutButton.SetActive(true);

                    reloadButton.SetActive(false);
                    cancelButton.SetActive(false);
	            }

                ClearLandImage();
                statusRoot.SetActive(false);

                mapSizeStatText.text = "?";
                mapStatsRoot.SetActive(true);

	            // Called right away so the timer text is filled before the first Update frame. It
	            // relies on sessionRef having been stored above.
	            RefreshDuration();
	            timerStatusText.text = "Scouting...";
                timerRoot.SetActive (true);

                speedScoutGemCostText.text = AxieFormulaHelper.GetSpeedScoutGemCost().ToString();

                selectButton.SetActive(false);
                scoutButton.SetActive(false);
                rescoutButton.SetActive(false);
                exploreButton.SetActive(false);
                exploreHonorPlatesButton.SetActive(false);
                continueButton.SetActive(false);
            }
            else
            {
                // Scouting has finished but the land has not been explored yet.
                List<string> accessoryIds = sessionRef.GetAccessoryList();

                if (axie == null)
                {
                    staminaText.text = "?";
                    healthText.text = "?";

                    placeholderAxieRoot.SetActive(true);
                    missingAxieRoot.SetActive(true);

                    missingAxieText.text = "Missing Axie\n#" + scoutAxieId;

                    reloadButton.SetActive(true);
                    cancelButton.SetActive(true);

                    rescoutButton.SetActive(false);
                    exploreButton.SetActive(false);
                    exploreHonorPlatesButton.SetActive(false);
                }
                else
                {
                    selectedAxieRef.axie = axie;
                    AxieBase axieBase = axie.axieBase;

                    selectedAxieRef.CalculateExploreStats(landExploreController.energyRequired, axieBase.baseStamina, axieBase.baseHeart, accessoryIds);

                    staminaText.text = selectedAxieRef.finalExploreStamina.ToString();
					healthText.text = selectedAxieRef.finalExploreHealth.ToString();

	                axieMixer.defaultAnimation = "action/idle/normal";
	                axieMixer.InitiateMix ();
                    axieMixerRoot.SetActive(true);

                    placeholderAxieRoot.SetActive (false);
	                missingAxieRoot.SetActive(false);

                    reloadButton.SetActive(false);
                    cancelButton.SetActive(false);

                    rescoutButton.SetActive(true);
                    exploreButton.SetActive(true);
                    exploreHonorPlatesButton.SetActive(true);

                    energyRequiredText.text = selectedAxieRef.finalExploreEnergyRequired.ToString();
                    // The honor-plate cost shows the same finalExploreEnergyRequired value as the
                    // energy cost, so either payment needs the same amount.
                    honorPlatesRequiredText.text = selectedAxieRef.finalExploreEnergyRequired.ToString();

                    // Both explore buttons need a remaining explore count above zero. Each also
                    // needs enough of its own resource, with AuthBadge item quantity standing for
                    // honor plates. For example, count 1, energy 20, badges 30 and a requirement
                    // of 25 leaves the energy button dimmed and the honor-plates button usable.
                    if (AxieSessionHelper.GetAvailableExploreCount() > 0)
                    {
                        if (AxieSessionHelper.GetAvailableEnergy() >= selectedAxieRef.finalExploreEnergyRequired)
                        {
                            exploreButtonCanvasGroup.interactable = true;
                            exploreButtonCanvasGroup.alpha = 1.0f;
                        }
                        else
                        {
                            exploreButtonCanvasGroup.interactable = false;
                            exploreButtonCanvasGroup.alpha = 0.8f;
                        }

                        if (AxieSessionHelper.GetAccountItemQuantityByType(ItemBaseType.AuthBadge) >= selectedAxieRef.finalExploreEnergyRequired)
                        {
                            exploreHonorPlatesButtonCanvasGroup.interactable = true;
                            exploreHonorPlatesButtonCanvasGroup.alpha = 1.0f;
                        }
                        else
                        {
                            exploreHonorPlatesButtonCanvasGroup.interactable = false;
                            exploreHonorPlatesButtonCanvasGroup.alpha = 0.8f;
                        }
                    }
                    else
                    {
                        exploreButtonCanvasGroup.interactable = false;
                        exploreButtonCanvasGroup.alpha = 0.8f;
                        exploreHonorPlatesButtonCanvasGroup.interactable = false;
                        exploreHonorPlatesButtonCanvasGroup.alpha = 0.8f;
                    }
                }

                isScouting = false;
                var hasResolvedLandKey = HasResolvedLandKey(sessionRef);
                // The land base is looked up only when the key passes HasResolvedLandKey.
                // Otherwise resolvedLand stays null and the unknown-land branch runs.
                var resolvedLand = hasResolvedLandKey ? AxieDatabaseHelper.GetLandBaseByKey(sessionRef.landKeys) : null;

                // The land is known, so its sprite, name and grid size are shown. For example,
                // xCount 8 and yCount 6 display "8x6". The rescout and explore buttons keep the
                // visibility chosen in the axie branch above.
                if (resolvedLand != null)
                {
                    SetLandImage(ResourceHelper.LoadLandSprite(resolvedLand.imageUrl), resolvedLand.imageUrl);
                    SetDropRateInfoButtonVisible(true);

                    statusRoot.SetActive(true);
                    timerRoot.SetActive(false);

                    statusText.text = resolvedLand.name;

                    mapSizeStatText.text = resolvedLand.xCount.ToString() + "x" + resolvedLand.yCount.ToString();
                    mapStatsRoot.SetActive(true);

                    selectButton.SetActive(false);
                    scoutButton.SetActive(false);
                    speedScoutButton.SetActive(false);
                    continueButton.SetActive(false);
                }
                else
                {
                    // The land is not known. A blank or "null" key leaves only the reveal button.
                    // A key that is present but missing from the database shows speed scout with a
                    // "?? Minutes" placeholder timer. The rescout and explore buttons set above
                    // are hidden again here.
                    ClearLandImage();
                    statusRoot.SetActive(false);
                    mapStatsRoot.SetActive(false);

                    this.landExploreController = landExploreController;

                    if (axie != null)
                    {
                        selectedAxieRef.axie = axie;
                        AxieBase axieBase = axie.axieBase;
                        selectedAxieRef.CalculateExploreStats(landExploreController.energyRequired, axieBase.baseStamina, axieBase.baseHeart, accessoryIds);

                        staminaText.text = selectedAxieRef.finalExploreStamina.ToString();
                        healthText.text = selectedAxieRef.finalExploreHealth.ToString();
                    }

                    mapSizeStatText.text = "?";

                    mapStatsRoot.SetActive(true);

                    if (axie != null)
                    {
                        axieMixer.defaultAnimation = "action/run";
                        axieMixer.InitiateMix();
                    }

                    scoutButton.SetActive(false);
                    rescoutButton.SetActive(false);
                    speedScoutButton.SetActive(false);
                    exploreButton.SetActive(false);
                    exploreHonorPlatesButton.SetActive(false);
                    continueButton.SetActive(false);

                    selectButton.SetActive(false);
                    scoutButton.SetActive(false);
                    speedScoutGemCostText.text = AxieFormulaHelper.GetSpeedScoutGemCost().ToString();
                    // At this point hasResolvedLandKey being true can only mean the key exists but
                    // did not match a land base.
                    speedScoutButton.SetActive(hasResolvedLandKey);

                    revealButton.SetActive(!hasResolvedLandKey);
                    continueButton.SetActive(false);
                    timerStatusText.text = "Scouting...";
                    timerText.text = hasResolvedLandKey ? "?? Minutes" : "";
                    timerRoot.SetActive(hasResolvedLandKey);

                    // Keeping isScouting false stops Update from overwriting the placeholder timer
                    // text with a real countdown.
                    isScouting = false;
                }
            }
        }
        else
        {
            // Branch for a session that has already been explored, where the continue button takes
            // over from the other actions.
            List<string> accessoryIds = sessionRef.GetAccessoryList();
            if (axie == null)
            {
                staminaText.text = "?";
                healthText.text = "?";

                placeholderAxieRoot.SetActive(true);
                missingAxieRoot.SetActive(true);

                missingAxieText.text = "Missing Axie\n#" + scoutAxieId;

                reloadButton.SetActive(true);
                cancelButton.SetActive(true);

                continueButton.SetActive(false);
            }
            else
            {
                selectedAxieRef.axie = axie;
                AxieBase axieBase = axie.axieBase;
                selectedAxieRef.CalculateExploreStats(landExploreController.energyRequired, axieBase.baseStamina, axieBase.baseHeart, accessoryIds);

                // Stamina and health come from the explore session's cachedData rather than the
                // stats just computed, so exploreSession must be present whenever the axie is
                // found.
                staminaText.text = sessionRef.exploreSession.cachedData.stamina.ToString();
                healthText.text = sessionRef.exploreSession.cachedData.health.ToString();

                axieMixer.defaultAnimation = "action/idle/normal";
                axieMixer.InitiateMix();
                axieMixerRoot.SetActive(true);

                placeholderAxieRoot.SetActive(false);
                missingAxieRoot.SetActive(false);

                reloadButton.SetActive(false);
                cancelButton.SetActive(false);

                continueButton.SetActive(true);
            }

            isScouting = false;

            // The land is looked up here without HasResolvedLandKey. A miss leaves the image
            // cleared, the status blank, the size as "?" and the drop-rate button hidden.
            var landBaseObj = AxieDatabaseHelper.GetLandBaseByKey(sessionRef.landKeys);
            if (landBaseObj != null)
            {
                SetLandImage(ResourceHelper.LoadLandSprite(landBaseObj.imageUrl), landBaseObj.imageUrl);
            }
            else
            {
                ClearLandImage();
            }
            SetDropRateInfoButtonVisible(landBaseObj != null);

            statusRoot.SetActive(true);
            timerRoot.SetActive(false);

            mapSizeStatText.text = landBaseObj != null ? landBaseObj.xCount.ToString() + "x" + landBaseObj.yCount.ToString() : "?";
            mapStatsRoot.SetActive(true);

            statusText.text = landBaseObj != null ? landBaseObj.name : string.Empty;

            selectButton.SetActive(false);
            scoutButton.SetActive(false);
            rescoutButton.SetActive(false);
            speedScoutButton.SetActive(false);
            exploreButton.SetActive(false);
            exploreHonorPlatesButton.SetActive(false);
        }

        // The result reports only whether the axie was found, whichever state branch ran.
        return axie != null;
	}

    /// <summary>
    /// True when landKeys passes StringUtil.IsNotBlank and is not the literal text "null" in any
    /// letter case. For example, "NULL" yields false.
    /// </summary>
    private bool HasResolvedLandKey(ScoutSessionObj sessionRef)
    {
        return sessionRef != null
            && StringUtil.IsNotBlank(sessionRef.landKeys)
            && !string.Equals(sessionRef.landKeys, "null", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Sets a sprite with an empty key, so the next keyed call with the same sprite still counts as
    /// a change.
    /// </summary>
    public void SetLandImage(Sprite sprite)
    {
        SetLandImage(sprite, string.Empty);
    }

    /// <summary>
    /// Does nothing when no Image is assigned. The sprite and key are reassigned only when either
    /// differs, and a null key is stored as empty. The mask is switched on regardless, so an image
    /// set after ClearLandImage becomes visible.
    /// </summary>
    public void SetLandImage(Sprite sprite, string imageKey)
    {
        if (landImage == null) {
            return;
        }

        if (landImage.sprite != sprite || !string.Equals(currentLandImageKey, imageKey))
        {
            landImage.sprite = sprite;
            currentLandImageKey = imageKey ?? string.Empty;
        }
        if (landMask != null && !landMask.activeSelf)
        {
            landMask.SetActive(true);
        }
    }

    /// <summary>
    /// Resets the key and sprite and hides the mask. Null checks let slots without an image or mask
    /// use it too.
    /// </summary>
    public void ClearLandImage()
    {
        currentLandImageKey = string.Empty;
        if (landImage!=null)
        {
            landImage.sprite = null;
        }

        if(landMask!=null)
        {
            landMask.SetActive(false);
        }
    }

    public void DisplayAxieSelection()
    {
        landExploreController.DisplayAxieSelection();
    }

    /// <summary>
    /// Passes the resolved land base, or null when the key is unresolved, to the drop-rate display.
    /// It does nothing if no controller has been stored yet.
    /// </summary>
    public void DisplayDropRateInfo()
    {
        if (landExploreController != null)
        {
            var resolvedLand = HasResolvedLandKey(sessionRef)
                ? AxieDatabaseHelper.GetLandBaseByKey(sessionRef.landKeys)
                : null;
            landExploreController.DisplayWildExploreDropRates(resolvedLand);
        }
    }

    /// <summary>
    /// The drop-rate button is optional, so an unassigned reference is skipped.
    /// </summary>
    private void SetDropRateInfoButtonVisible(bool visible)
    {
        if (dropRateInfoButton != null)
        {
            dropRateInfoButton.SetActive(visible);
        }
    }

    /// <summary>
    /// Each action handler puts its own button into a "..." busy state through
    /// LobbyBusyButtonUtility and hands that busy target to the controller. Plain scouting is the
    /// one action that does not pass this node.
    /// </summary>
    public void InitiateScouting()
    {
        InlineBusyTarget busyTarget = LobbyBusyButtonUtility.Prepare(scoutButtonCanvasGroup, "...", null);
        landExploreController.InitiateScouting(busyTarget);
    }

    public void CancelSession()
    {
        InlineBusyTarget busyTarget = LobbyBusyButtonUtility.Prepare(cancelButton, "...", null);
        landExploreController.CancelSession(this, busyTarget);
    }

    public void InitiateRescouting()
    {
        InlineBusyTarget busyTarget = LobbyBusyButtonUtility.Prepare(rescoutButtonCanvasGroup, "...", null);
        landExploreController.AttemptInitiateRescouting(this, busyTarget);
    }

    public void InitiateSpeedScout()
    {
        InlineBusyTarget busyTarget = LobbyBusyButtonUtility.Prepare(speedScoutButton, "...", null);
        landExploreController.AttemptInitiateSpeedScout(this, busyTarget);
    }

    /// <summary>
    /// The busy indicator goes on the button that matches the chosen payment, honor plates or
    /// energy.
    /// </summary>
    public void InitiateExplore(bool useHonorPlates)
    {
        InlineBusyTarget busyTarget = useHonorPlates
            ? LobbyBusyButtonUtility.Prepare(exploreHonorPlatesButtonCanvasGroup, "...", null)
            : LobbyBusyButtonUtility.Prepare(exploreButtonCanvasGroup, "...", null);
        landExploreController.InitiateExplore(this, useHonorPlates, busyTarget);
    }

    /// <summary>
    /// Continuing needs no busy target, and only this node is passed to the controller.
    /// </summary>
    public void ContinueExplore()
    {
        landExploreController.ContinueExplore(this);
    }
}
