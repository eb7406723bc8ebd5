/*
 * Drives one dojo card in a challenge list. SetGym stores the controller, gym and index, then
 * fills the card from the gym: name, earning rows, lock timer, mode, owner, trainer axie,
 * background and primal icon. RefreshGym repaints the same fields from the stored gymRef, so
 * SetGym has to run first. DisplayNode shows the card only when its gym level matches the
 * controller's selected index, and HideNode turns it off. SelectGym plays a click and passes
 * gymRef back to the controller, which decides what selection means.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;
using I2.Loc;

public class DojoChallengeNodeController : MonoBehaviour
{
    public DojoChallengeController dojoChallengeController;

    public GameObject rootPanel;

    public GameObject selectedFrame;
    public Image dojoBackgroundImage;

    public GameObject dojoShardEarningRoot;
    public GameObject dojoPointEarningRoot;
    public GameObject dojoHonorCoreEarningRoot;

    public TextMeshProUGUI dojoNameText;
    public TextMeshProUGUI dojoShardEarningText;
    public TextMeshProUGUI dojoPointEarningText;
    public TextMeshProUGUI dojoHonorCoreEarningText;
    public TextMeshProUGUI ownerNameText;
    public TextMeshProUGUI trainerAxieNameText;
    public TextMeshProUGUI trainerMasteryText;

    public GameObject lockRoot;

    public TextMeshProUGUI lockStatusText;
    public TextMeshProUGUI lockDurationText;

    public Image trainerImage;
    public AxieMixerController axieMixer;
    public Image primalImage;

    public GameObject modeRoot;
    public Image modeImage;
    public TextMeshProUGUI modeName;
    public TextMeshProUGUI modeDesc;

    /// <summary>
    /// Mirrors whether selectedFrame is active; SetSelected keeps the two in step.
    /// </summary>
    public bool selected;

    public GymObj gymRef;
    public int gymIndex;
    /// <summary>
    /// Set true at the end of SetGym and RefreshGym; nothing here sets it back to false.
    /// </summary>
    public bool loaded;

    public int hours;
    public int minutes;
    public int seconds;

    public void SetSelected(bool selected)
    {
        this.selected = selected;
        selectedFrame.SetActive(selected);
    }

    public void HideNode()
    {
        rootPanel.SetActive(false);
    }

    public void DisplayNode()
    {
        trainerImage.sprite = gymRef.trainer.imageSprite;

        // Levels are one-based against a zero-based index, so selectedIndex 0 shows level 1 gyms.
        // A mismatch leaves the panel as it was; only HideNode turns it off.
        if (dojoChallengeController.selectedIndex + 1 == gymRef.level)
            rootPanel.SetActive(true);
    }

    public void RefreshGym()
    {
        dojoChallengeController = dojoChallengeController;
        SetSelected(false);

        GymObj gymObj = gymRef;

        Axie axie = gymObj.trainer;

        dojoNameText.text = gymObj.name;

        GymBaseObj gymBaseObj = gymObj.gymBaseObj;

        // Each earning row is shown only for a positive rate, and zero or negative hides it. A
        // rate of 5 reads "+5 / " followed by the helper's period text.
        if (gymBaseObj.shardEarnRate > 0)
        {
            dojoShardEarningText.text = "+" + gymBaseObj.shardEarnRate.ToString() + " / " + AxieFormulaHelper.GetDojoEarningRateText();
            dojoShardEarningRoot.SetActive(true);
        }
        else
            dojoShardEarningRoot.SetActive(false);

        if (gymBaseObj.dojoPointRate > 0)
        {
            dojoPointEarningText.text = "+" + gymBaseObj.dojoPointRate.ToString() + " / " + AxieFormulaHelper.GetDojoEarningRateText();
            dojoPointEarningRoot.SetActive(true);
        }
        else
            dojoPointEarningRoot.SetActive(false);

        if (gymBaseObj.honorCoreRate > 0)
        {
            dojoHonorCoreEarningText.text = "+" + gymBaseObj.honorCoreRate.ToString() + " / " + AxieFormulaHelper.GetDojoEarningRateText();
            dojoHonorCoreEarningRoot.SetActive(true);
        }
        else
            dojoHonorCoreEarningRoot.SetActive(false);

        RefreshLockTime();

        // The mode block appears only when a mode exists with a non-empty name; otherwise modeRoot
        // is hidden.
        if (gymObj.mode != null && gymObj.mode.name != null && gymObj.mode.name != "")
        {
            ModeBaseObj modeObj = gymObj.mode;
            Sprite modeIconSprite = ResourceHelper.LoadModeSprite(modeObj.type);
            modeName.text = modeObj.name;
            modeImage.sprite = modeIconSprite;
            modeDesc.text = modeObj.desc;
            modeRoot.SetActive(true);
        }
        else
            modeRoot.SetActive(false);

        // ownerAccount and trainer are read without null checks, so the gym must carry both.
        ownerNameText.text = gymObj.ownerAccount.nickname;
        trainerAxieNameText.text = axie.name;
        trainerMasteryText.text = axie.mastery.ToString();
        axieMixer.axie = gymRef.trainer;
        axieMixer.InitiateMix();

        dojoBackgroundImage.sprite = ResourceHelper.LoadDojoSprite(gymObj.image);

        RefreshPrimalImage();

        loaded = true;
    }

    /// <summary>
    /// Copies the controller, gym and index into fields before painting, since RefreshLockTime,
    /// RefreshPrimalImage and SelectGym read gymRef rather than the argument.
    /// </summary>
    public void SetGym(DojoChallengeController dojoChallengeController, GymObj gymObj, int index)
    {
        this.dojoChallengeController = dojoChallengeController;
        gymRef = gymObj;
        gymIndex = index;

        // Every node starts unselected; the controller marks a selection afterwards through
        // SetSelected.
        SetSelected(false);

        Axie axie = gymObj.trainer;

        dojoNameText.text = gymObj.name;

        GymBaseObj gymBaseObj = gymObj.gymBaseObj;

        if (gymBaseObj.shardEarnRate > 0)
        {
            dojoShardEarningText.text = "+" + gymBaseObj.shardEarnRate.ToString() + " / " + AxieFormulaHelper.GetDojoEarningRateText();
            dojoShardEarningRoot.SetActive(true);
        }
        else
            dojoShardEarningRoot.SetActive(false);

        if (gymBaseObj.dojoPointRate > 0)
        {
            dojoPointEarningText.text = "+" + gymBaseObj.dojoPointRate.ToString() + " / " + AxieFormulaHelper.GetDojoEarningRateText();
            dojoPointEarningRoot.SetActive(true);
        }
        else
            dojoPointEarningRoot.SetActive(false);

        if (gymBaseObj.honorCoreRate > 0)
        {
            dojoHonorCoreEarningText.text = "+" + gymBaseObj.honorCoreRate.ToString() + " / " + AxieFormulaHelper.GetDojoEarningRateText();
            dojoHonorCoreEarningRoot.SetActive(true);
        }
        else
            dojoHonorCoreEarningRoot.SetActive(false);

        RefreshLockTime();

        if (gymObj.mode != null && gymObj.mode.name != null && gymObj.mode.name != "")
        {
            ModeBaseObj modeObj = gymObj.mode;
            Sprite modeIconSprite = ResourceHelper.LoadModeSprite(modeObj.type);
            modeName.text = modeObj.name;
            modeImage.sprite = modeIconSprite;
            modeDesc.text = modeObj.desc;
            modeRoot.SetActive(true);
        }
        else
            modeRoot.SetActive(false);

        ownerNameText.text = gymObj.ownerAccount.nickname;
        trainerAxieNameText.text = axie.name;
        trainerMasteryText.text = axie.mastery.ToString();
        axieMixer.axie = gymRef.trainer;
        axieMixer.InitiateMix();

        dojoBackgroundImage.sprite = ResourceHelper.LoadDojoSprite(gymObj.image);

        RefreshPrimalImage();

        loaded = true;
    }

    public void RefreshLockTime()
    {
        // Unix timestamp of when anyone may next challenge this gym.
        long nextDate = gymRef.nextChallengeDate;
        string challengedByAccountId = gymRef.lastChallengedByAccountId;

        // If my account was the last challenger,
        // use nextRepeatDate as the time I am able to fight again
        if (AxieSessionHelper.GetAccountWallet().id.Equals(challengedByAccountId) && gymRef.nextRepeatDate > 0 && gymRef.nextRepeatDate > nextDate)
        {
            // Replaced only when the repeat date is positive and later, so this step can lengthen
            // the lock but never shorten it.
            nextDate = gymRef.nextRepeatDate;
        }

        DateTime nextDateTime = DateUtil.UnixTimeStampToDateTime(nextDate);
        DateTime dateTimeNow = DateTime.Now;

        // Computed once per call against the local clock, so the shown duration only changes when
        // this method runs again.
        TimeSpan difference = (nextDateTime - dateTimeNow);
        // A time equal to now already counts as unlocked: the lock is hidden and the background
        // goes back to full opacity.
        if (nextDateTime <= dateTimeNow)
        {
            lockRoot.SetActive(false);
            SetDojoAlpha(1);
        }
        else
        {
            // While locked, the background is drawn at half opacity and the remaining time is
            // written as text by DateUtil.GetDuration.
            SetDojoAlpha(0.5f);

            string durationText = DateUtil.GetDuration(difference);
            lockDurationText.text = durationText;
        }
    }

    public void RefreshPrimalImage()
    {
        // Null, empty and the literal text "null" all count as no primal effect.
        if (gymRef.gymTrainerPrimalEffectId != null && gymRef.gymTrainerPrimalEffectId != "" && gymRef.gymTrainerPrimalEffectId != "null")
        {
            // The effect id is turned into a primal core, and that core's base name picks the
            // sprite.
            PrimalCoreObj primalCoreObj = AxieDatabaseHelper.GetPrimalCoreFromEffectBaseId(gymRef.gymTrainerPrimalEffectId);
            primalImage.sprite = ResourceHelper.LoadPrimalSprite(primalCoreObj.primalCoreBase.name);
            primalImage.gameObject.SetActive(true);
        }
        else
        {
            // Clears the sprite as well as hiding it, so a node that is painted again does not
            // keep an earlier gym's icon.
            primalImage.sprite = null;
            primalImage.gameObject.SetActive(false);
        }
    }

    public void SetDojoAlpha(float alpha)
    {
        // Color is a struct, so it is copied, changed and assigned back; setting color.a on the
        // property directly would not compile.
        Color color = dojoBackgroundImage.color;
        color.a = alpha;
        dojoBackgroundImage.color = color;
    }

    public void SelectGym()
    {
        // The click sound plays before the controller is told, regardless of what the controller
        // then does with the gym.
        MasterAudio.PlaySoundAndForget(SoundName.ButtonClick.ToString());
        dojoChallengeController.SelectGym(gymRef);
    }
}
