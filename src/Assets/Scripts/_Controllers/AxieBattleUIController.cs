/*
 * Mirrors a shared BattleState into the battle scene's widgets and shows the result panels for
 * each game mode. Every frame, Update eases the loading bar toward the target set by
 * SyncLoadingUI, then calls SyncVariableUI to redraw health, shields, gem resources, skill costs,
 * the boss damage counter and mana cores. SyncVariableUI dereferences battleState without a null
 * check, so battleState must be assigned before Update first reaches it. LoadAxieImages binds each
 * AxieState to its turn indicators and mixer, and SetAxieTurnIndicator later reads those bindings.
 * Other methods pick widgets by the mode AxieSessionHelper reports, and several end-of-battle
 * flows pair a Prepare call that fills texts with a Display call that turns panels on.
 */
using CartoonFX;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using SkyMavis.AxieMixer;
using Newtonsoft.Json.Linq;
using TMPro;

public class AxieBattleUIController : MonoBehaviour
{
    /// <summary>
    /// Exact object name FindDamageModifierText matches when damageModifierText has no serialized
    /// reference. If the scene object is renamed, the lookup finds nothing and SyncDamageModifier
    /// silently does nothing.
    /// </summary>
    private const string DamageModifierValueTextName = "Text_ModValue";
    /// <summary>
    /// Scale given to player2BossMixer before the boss raid chimera is mixed in LoadAxieImages. The
    /// other player2 boss paths set the mixer type but never write this scale.
    /// </summary>
    private const float BossRaidChimeraScale = 2f;

    public ObtainedController obtainedController;

    /// <summary>
    /// Shared battle model that the sync methods read every frame. SyncResourcesNumbers,
    /// SyncHealthNumbers, SyncSkillReqNumbers and SyncSkillCast reach into player1 and player2
    /// without checks, so both players must exist before Update runs SyncVariableUI.
    /// </summary>
    public BattleState battleState;
    /// <summary>
    /// Popup tab index, read by RefreshPopupInfo: 0, 1 and 2 choose the active, passive or trigger
    /// skill descriptions, 3 shows the meta view and 4 the mana core. RefreshPopupInfo clamps it to
    /// the tab count before use, so an out-of-range value from SetSkillView is corrected rather
    /// than thrown on.
    /// </summary>
    public int skillViewIndex;



    [Header("Safe Area")]
    public TextMeshProUGUI errorMessageText;
    public GameObject errorMessagePanel;
    /// <summary>
    /// Rect resized by SetSafeArea and SetNoSafeArea. Both stretch it across the whole parent and
    /// differ only in the horizontal insets.
    /// </summary>
    public RectTransform safeArea;
    public Sprite wildHuntIcon;
    public Sprite dojoIcon;

    public GameObject arenaBackgroundGroup;
    public GameObject dojoBackgroundGroup;
    public GameObject wildHuntBackgroundGroup;
    public GameObject bossRaidBackgroundGroup;
    public GameObject retryButton;
    public GameObject playerBossPowerAura;
    public GameObject bossPowerAura;




    /// <summary>
    /// Player 1 lists and arrays are indexed by axie slot. LoadAxieImages, SyncSkillReqNumbers and
    /// SyncSkillCast use the same index for battleState.player1.axies and for these widgets, so
    /// each list needs at least as many entries as player1 has axies.
    /// </summary>
    [Header("Player 1")]

    public GameObject player1TurnIndicator;
    public Axie player1ProfileAxie;
    public Image player1ProfileIcon;
    public AxieMixerController player1ProfileMixer;

    public TextMeshProUGUI player1Name;
    public List<GameObject> player1AxiePanels;
    public List<GameObject> player1AxieTurnIndicators;
    public List<GameObject> player1AxiePanelTurnIndicators;
    public List<AxieMixerController> player1AxieMixers;
    public List<AxieMixerController> player1PanelAxieMixers;
    public List<Image> player1AxieImages;
    public List<Image> player1PanelAxieImages;
    public List<Image> player1PanelAxieClassIcons;
    public List<Image> player1PanelBackgroundFill;
    public List<Image> player1PanelPrimal1EffectIcons;
    public List<Image> player1PanelPrimal2EffectIcons;
    public List<TextMeshProUGUI> player1PanelPrimal1FactorTexts;
    public List<TextMeshProUGUI> player1PanelPrimal2FactorTexts;
    public List<GameObject> player1PanelPrimal1Roots;
    public List<GameObject> player1PanelPrimal2Roots;
    public List<Image> player1PanelPrimalEnchantIcons;
    public List<TextMeshProUGUI> player1PanelPrimalEnchantTexts;
    public List<GameObject> player1PanelPrimalEnchantRoots;
    public List<GameObject> player1PanelManaCoreRoots;
    public List<Image> player1PanelManaCoreIcons;
    public List<TextMeshProUGUI> player1PanelManaCoreChargeTexts;
    public List<TextMeshProUGUI> player1PanelManaCoreTierTexts;
    public List<Image> player1PanelManaCoreEffectIcons;
    public List<TextMeshProUGUI> player1PanelManaCoreFactorTexts;
    public List<TextMeshProUGUI> player1ResourceAmounts;
    public List<TextMeshProUGUI> player1PanelAxieLevels;
    public List<TextMeshProUGUI> player1PanelAxieSpiritGrades;
    public List<GameObject> player1PanelAxieSpiritGradeRoots;

    public TextMeshProUGUI player1HealthAmount;
    public Slider player1HealthSlider;
    /// <summary>
    /// One slider and one amount text per axie slot for each gem type. SyncSkillReqNumbers fills
    /// them from the axie's real-time skill requirement and the player's resources.
    /// </summary>
    public Slider[] player1MoonSkillSlider;
    public TextMeshProUGUI[] player1MoonSkillAmount;
    public Slider[] player1StarSkillSlider;
    public TextMeshProUGUI[] player1StarSkillAmount;
    public Slider[] player1SunSkillSlider;
    public TextMeshProUGUI[] player1SunSkillAmount;
    /// <summary>
    /// Ready glow, ready text and cast button per player 1 slot. SyncSkillCast keeps them in step,
    /// enabling all three only for the current axie when its skill is ready.
    /// </summary>
    public GameObject[] player1SkillSlotReadyGlow;
    public GameObject[] player1SkillSlotReadyText;
    public Button[] player1SkillCastButtons;
    public GameObject player1ShieldPanel;
    public TextMeshProUGUI player1ShieldText;
    public List<GameObject> player1AxieShadows;
    public GameObject player1BossShadow;
    public Image player1BossImage;
    public AxieMixerController player1BossMixer;
    public GameObject player1BossTurnIndicator;

    /// <summary>
    /// Player 2 mirrors player 1's layout and adds chimera mixers. Wild hunt and boss raid
    /// opponents are drawn from a ChimeraMap rather than an Axie, so LoadAxieImages switches
    /// between the axie and chimera mixer lists by mode.
    /// </summary>
    [Header("Player 2")]
    public GameObject player2TurnIndicator;
    public Axie player2ProfileAxie;
    public Image player2ProfileIcon;
    public AxieMixerController player2ProfileMixer;
    public AxieMixerController player2ProfileChimeraMixer;
    
    public TextMeshProUGUI player2Name;
    public List<GameObject> player2AxiePanels;
    public List<GameObject> player2AxieTurnIndicators;
    public List<GameObject> player2AxiePanelTurnIndicators;
    public List<Image> player2AxieImages;
    public List<AxieMixerController> player2AxieMixers;
    public List<AxieMixerController> player2PanelAxieMixers;
    public List<AxieMixerController> player2ChimeraMixers;
    public List<AxieMixerController> player2PanelChimeraMixers;
    public List<Image> player2PanelAxieImages;
    public List<Image> player2PanelAxieClassIcons;
    public List<Image> player2PanelBackgroundFill;
    public List<Image> player2PanelPrimal1EffectIcons;
    public List<Image> player2PanelPrimal2EffectIcons;
    public List<TextMeshProUGUI> player2PanelPrimal1FactorTexts;
    public List<TextMeshProUGUI> player2PanelPrimal2FactorTexts;
    public List<GameObject> player2PanelPrimal1Roots;
    public List<GameObject> player2PanelPrimal2Roots;
    public List<Image> player2PanelPrimalEnchantIcons;
    public List<TextMeshProUGUI> player2PanelPrimalEnchantTexts;
    public List<GameObject> player2PanelPrimalEnchantRoots;
    public List<GameObject> player2PanelManaCoreRoots;
    public List<Image> player2PanelManaCoreIcons;
    public List<TextMeshProUGUI> player2PanelManaCoreChargeTexts;
    public List<TextMeshProUGUI> player2PanelManaCoreTierTexts;
    public List<Image> player2PanelManaCoreEffectIcons;
    public List<TextMeshProUGUI> player2PanelManaCoreFactorTexts;
    public List<TextMeshProUGUI> player2ResourceAmounts;
    public List<TextMeshProUGUI> player2PanelAxieLevels;
    public List<TextMeshProUGUI> player2PanelAxieSpiritGrades;
    public List<GameObject> player2PanelAxieSpiritGradeRoots;

    public TextMeshProUGUI player2HealthAmount;
    public Slider player2HealthSlider;
    public Slider[] player2MoonSkillSlider;
    public TextMeshProUGUI[] player2MoonSkillAmount;
    public Slider[] player2StarSkillSlider;
    public TextMeshProUGUI[] player2StarSkillAmount;
    public Slider[] player2SunSkillSlider;
    public TextMeshProUGUI[] player2SunSkillAmount;
    public GameObject player2ShieldPanel;
    public TextMeshProUGUI player2ShieldText;
    public List<GameObject> player2AxieShadows;
    public GameObject player2BossShadow;
    public Image player2BossImage;
    public AxieMixerController player2BossMixer;
    public GameObject player2BossTurnIndicator;
    
    
    [Header("Action Effect")]
    public GameObject player1ActionRoot;
    public GameObject player2ActionRoot;
    /// <summary>
    /// Prefab that DisplayParticleText instantiates at player1ActionRoot or player2ActionRoot. It
    /// must carry a CFXR_ParticleText_Runtime component, or the effect fails and is only logged as
    /// a warning.
    /// </summary>
    public GameObject actionPrefab;


    [Header("Combo Effect")]
    public GameObject comboRoot;
    public GameObject comboPrefab;



    [Header("Connecting")]
    public GameObject connectingPanel;


    [Header("Axie Trait and Special")]
    public GameObject noMetaRoot;
    public GameObject metaRoot;

    public TextMeshProUGUI nameText;
    public TextMeshProUGUI rankText;
    public Image metaImage;
    public Image affinityImage;

    public List<GameObject> traitRoots;
    public List<TextMeshProUGUI> traitTypeTexts;
    public List<TextMeshProUGUI> traitValueTexts;

    public List<GameObject> specialRoots;
    public List<TextMeshProUGUI> specialTypeTexts;
    public List<TextMeshProUGUI> specialValueTexts;


    [Header("Mana Core")]
    public GameObject noManaRoot;
    /// <summary>
    /// Popup mana core display. RefreshPopupMana fills it, and it shares its slot with noManaRoot:
    /// exactly one of the two is shown on tab 4.
    /// </summary>
    public ManaCoreSelectNodeController manaCoreNode;

    [Header("Popup Info")]
    public GameObject popupInfo;

    public GameObject skillRoot;

    public TextMeshProUGUI healthText;
    public TextMeshProUGUI speedText;
    public TextMeshProUGUI skillText;
    public TextMeshProUGUI moraleText;
    public TextMeshProUGUI damageText;
    public TextMeshProUGUI shieldingPowerText;
    public TextMeshProUGUI healingPowerText;
    public TextMeshProUGUI affinityRateText;
    public TextMeshProUGUI accuracyRateText;
    public TextMeshProUGUI dodgeRateText;
    public TextMeshProUGUI criticalRateText;
    public TextMeshProUGUI defenseRateText;

    public List<TextMeshProUGUI> partNames;
    public List<TextMeshProUGUI> partLevels;
    public List<Image> partImages;
    public List<GameObject> scrollRoots;
    public List<TextMeshProUGUI> skillDesc;
    public List<GameObject> focusedTabs;
    public List<GameObject> inactiveTabs;

    /// <summary>
    /// AxieState whose stats RefreshPopupInfo renders. It is dereferenced without a null check
    /// there, so SetPopupAxie must run before SetSkillView.
    /// </summary>
    public AxieState currPopupAxie;
    /// <summary>
    /// Set by both the stat popup and the game mode popup. Closing either one clears the single
    /// flag.
    /// </summary>
    public bool isPopup;

    [Header("Game Mode Popup")]
    public GameObject gameModePopupRoot;
    public List<GameObject> gameModeRoots;
    public List<TextMeshProUGUI> gameModeName;
    public List<TextMeshProUGUI> gameModeDesc;
    public List<Image> gameModeImages;

    [Header("Home Game Modes Panel (on Battle UI)")]
    public GameObject gameModesPanelRoot;
    public List<GameObject> gameModesPanelButtonRoots;
    public List<Image> gameModesPanelImages;



    [Header("Loading Panel")]
    public GameObject loadingPanel;
    public Slider loadingSlider;
    public TextMeshProUGUI loadingText;
    /// <summary>
    /// Progress units per second, on a 0 to 1 scale, that UpdateLoadingProgress uses until the
    /// final segment. At the default 1.75, an empty bar reaches full in about 0.57 seconds.
    /// </summary>
    public float loadingProgressFillSpeed = 1.75f;
    /// <summary>
    /// Intended length of the final segment. GetLoadingFillSpeed divides the remaining progress by
    /// it each frame; values below 0.01 are treated as 0.01.
    /// </summary>
    public float loadingFinalProgressDuration = 0.4f;
    /// <summary>
    /// Lowest speed allowed in the final segment. The computed speed shrinks along with the
    /// remaining distance, so this floor is what lets the bar actually reach
    /// loadingFinishThreshold.
    /// </summary>
    public float loadingMinimumFinalFillSpeed = 0.3f;
    /// <summary>
    /// Displayed progress at which a pending hide closes the loading panel. UpdateLoadingProgress
    /// compares against it so the panel can close without waiting for an exact 1.
    /// </summary>
    public float loadingFinishThreshold = 0.995f;
    /// <summary>
    /// Faded by SetTurnIndicatorAlpha, which writes the alpha straight through with no clamping of
    /// its own.
    /// </summary>
    public CanvasGroup turnPanel;
    public TextMeshProUGUI turnText;
    public TextMeshProUGUI damageModifierText;
    public GameObject bossDamageCounterRoot;
    public TextMeshProUGUI bossDamageCounterText;

    [Header("Game Set")]
    public AxieBattleInputController primaryInputController;

    public GameObject endGamePanel;
    public GameObject victoryPanel;


    public GameObject victoryRetryButton;
    public GameObject victoryNextButton;
    public TextMeshProUGUI[] axieLevelTexts;
    public TextMeshProUGUI[] expBarTexts;
    public TextMeshProUGUI[] expGainTexts;
    public TextMeshProUGUI rewardText;
    public TextMeshProUGUI expGainRewardText;
    public TextMeshProUGUI shardGainRewardText;
    public TextMeshProUGUI victoryStageText;
    public TextMeshProUGUI defeatStageText;
    public Slider[] expBarSliders;
    public Image[] axieImages;
    public AxieMixerController[] axieMixers;

    public GameObject defeatPanel;

    public GameObject expiredPanel;
    public GameObject bossRaidResultPanel;
    public TextMeshProUGUI bossRaidResultTitleText;
    public TextMeshProUGUI bossRaidResultDescriptionText;
    public TextMeshProUGUI bossRaidResultDamageText;
    public TextMeshProUGUI bossRaidResultHpText;
    public TextMeshProUGUI bossRaidResultAttemptsText;
    public TextMeshProUGUI bossRaidResultStatusText;

    public TextMeshProUGUI winnerName;
    public TextMeshProUGUI loserName;


    public TextMeshProUGUI victoryDojoName;
    public GameObject victoryChallengeRootPanel;
    public GameObject victoryMasterSelectPanel;
    public GameObject victoryDojoPanel;
    public GameObject victoryDojoAxpPanel;
    public GameObject[] victoryDojoAxieRoots;
    public AxieMixerController[] dojoAxpAxieMixers;
    public TextMeshProUGUI[] dojoAxpBarTexts;
    public TextMeshProUGUI[] dojoAxpGainTexts;
    public Slider[] dojoAxpGainSliders;

    //Master Select
    public GameObject[] masterSelectAxieRoots;
    public Image[] masterSelectAxieImages;
    public AxieMixerController[] masterSelectAxieMixers;
    public TextMeshProUGUI[] masterSelectAxieNames;
    public GameObject[] masterSelectAxieSelectedObjects;

    //Challenge Victory Panel
    public TextMeshProUGUI victoryDojoPanelName;
    public Image victoryDojoImage;
    public TextMeshProUGUI victoryDojoPanelOwnerName;
    public TextMeshProUGUI victoryDojoPanelAxieName;

    public Image victoryDojoPanelAxieImage;
    public AxieMixerController victoryDojoPanelAxieMixer;
    public TextMeshProUGUI victoryDojoPanelAxieMastery;


    //Challenge Defeat Panel
    public GameObject defeatDojoPanel;
    public TextMeshProUGUI defeatDojoName;
    public GameObject victoryDojoExitButton;

    public GameObject sparEndPanel;

    // wild hunt duplicate button
    public CanvasGroup wildHuntVictoryNextButton;
    public CanvasGroup wildHuntVictoryRetryButton;
    public CanvasGroup wildHuntDefeatRetryButton;
    
    public TextMeshProUGUI timerText;
    

    // Wild hunt
    public GameObject wildHuntVictoryAutoRetryButtonGroup;
    public Slider wildHuntVictoryAutoRetrySlider;
    public TextMeshProUGUI wildHuntVictoryAutoText;
    public GameObject wildHuntAutoNextButton;
    public GameObject wildHuntVictoryAutoRetryAddButton;
    public GameObject wildHuntVictoryAutoRetryMinusButton;
    
    public GameObject wildHuntDefeatAutoRetryButtonGroup;
    public Slider wildHuntDefeatAutoRetrySlider;
    public TextMeshProUGUI wildHuntDefeatAutoText;
    public GameObject wildHuntDefeatAutoRetryAddButton;
    public GameObject wildHuntDefeatAutoRetryMinusButton;

    // Arena
    public GameObject arenaVictoryAutoRetryButtonGroup;
    public Slider arenaVictoryAutoRetrySlider;
    public TextMeshProUGUI arenaVictoryAutoText;
    public GameObject arenaVictoryAutoRetryAddButton;
    public GameObject arenaVictoryAutoRetryMinusButton;
    
    public GameObject arenaDefeatAutoRetryButtonGroup;
    public Slider arenaDefeatAutoRetrySlider;
    public TextMeshProUGUI arenaDefeatAutoText;
    public GameObject arenaDefeatAutoRetryAddButton;
    public GameObject arenaDefeatAutoRetryMinusButton;
 
    public Color autoOffColor;
    public Color autoOnColor;

    /// <summary>
    /// Value currently drawn on the bar. Only UpdateLoadingProgress moves it toward
    /// loadingTargetProgress, except when SyncLoadingUI resets it on a count of zero or less.
    /// </summary>
    public float loadingDisplayedProgress;
    /// <summary>
    /// Where the bar is heading, from 0 to 1. SyncLoadingUI sets it from count divided by maxCount,
    /// or to 1 once loading has finished.
    /// </summary>
    public float loadingTargetProgress;
    /// <summary>
    /// Set when the count reaches maxCount. It switches GetLoadingFillSpeed to the final-segment
    /// speed and lets UpdateLoadingProgress hide the panel once the threshold is crossed.
    /// </summary>
    private bool loadingHidePending;
    /// <summary>
    /// Ensures ResolveDamageModifierText searches only once. The flag is set even when the search
    /// fails, so a text that appears later is never picked up.
    /// </summary>
    private bool damageModifierTextResolved;
    /// <summary>
    /// Once FinalizeBossDamageCounter sets this, the per-frame sync from SyncVariableUI stops
    /// writing the counter, so the final value stays on screen. InitializeBossDamageCounter clears
    /// it.
    /// </summary>
    private bool bossDamageCounterFinalized;
    /// <summary>
    /// Maps each mana core effect type to its loaded sprite. Failed loads are stored as null, so
    /// Resources.Load runs at most once per type for the life of this component.
    /// </summary>
    private readonly System.Collections.Generic.Dictionary<ManaCoreEffectType, Sprite> manaCoreEffectSpriteCache = new System.Collections.Generic.Dictionary<ManaCoreEffectType, Sprite>();
    // Auto

    public CanvasGroup autoBattleButtonGroup;
    public Image autoBattleImage;
    public Image autoBattleButtonImage;
    public Sprite autoBattleButtonOnSprite;
    public Sprite autoBattleButtonOffSprite;

    public CanvasGroup blitzModeButtonGroup;
    public GameObject blitzModeButtonOn;
    public GameObject blitzModeButtonOff;

    public GameObject arenaVictoryPanel;
    public GameObject arenaDefeatPanel;

    public TextMeshProUGUI arenaVictoryOffTeamPointGainText;
    public TextMeshProUGUI arenaVictoryDefTeamPointLossText;
    public TextMeshProUGUI arenaVictoryOffTeamPointText;
    public TextMeshProUGUI arenaVictoryDefTeamPointText;
    public TextMeshProUGUI arenaVictoryOffTeamPlayerNameText;
    public TextMeshProUGUI arenaVictoryDefTeamPlayerNameText;
    public AxieMixerController arenaVictoryOffTeamAxieMixer;
    public AxieMixerController arenaVictoryDefTeamAxieMixer;
    public Image arenaVictoryOffTeamProfileIcon;
    public Image arenaVictoryDefTeamProfileIcon;
    public GameObject arenaVictoryAxpPanel;
    public AxieMixerController[] arenaVictoryAxpAxieMixers;
    public TextMeshProUGUI[] arenaVictoryAxpBarTexts;
    public TextMeshProUGUI[] arenaVictoryAxpGainTexts;
    public Slider[] arenaVictoryAxpGainSliders;

    public TextMeshProUGUI arenaDefeatOffTeamPointLossText;
    public TextMeshProUGUI arenaDefeatDefTeamPointGainText;
    public TextMeshProUGUI arenaDefeatOffTeamPointText;
    public TextMeshProUGUI arenaDefeatDefTeamPointText;
    public TextMeshProUGUI arenaDefeatOffTeamPlayerNameText;
    public TextMeshProUGUI arenaDefeatDefTeamPlayerNameText;
    public AxieMixerController arenaDefeatOffTeamAxieMixer;
    public AxieMixerController arenaDefeatDefTeamAxieMixer;
    public Image arenaDefeatOffTeamProfileIcon;
    public Image arenaDefeatDefTeamProfileIcon;
    public GameObject arenaDefeatAxpPanel;
    public AxieMixerController[] arenaDefeatAxpAxieMixers;
    public TextMeshProUGUI[] arenaDefeatAxpBarTexts;
    public TextMeshProUGUI[] arenaDefeatAxpGainTexts;
    public Slider[] arenaDefeatAxpGainSliders;

    /// <summary>
    /// Turn-order strip slots. InitializeTurnDisplay walks these by index, so the axie, chimera,
    /// frame and root lists must all be as long as turnDisplayAxieImages.
    /// </summary>
    public List<Image> turnDisplayAxieImages;
    public List<AxieMixerController> turnDisplayAxieMixers;
    public List<AxieMixerController> turnDisplayChimeraMixers;
    public List<Image> turnDisplayAxieFrameImages;
    public List<GameObject> turnDisplayAxieRoots;
    public List<GameObject> turnDisplayAxieIndicators;
    public List<GameObject> turnDisplayTurnSeparators;

    public Sprite turnDisplayAxieFramePlayer1Sprite;
    public Sprite turnDisplayAxieFramePlayer2Sprite;



    /// <summary>
    /// Stretches safeArea over its parent, then insets it 100 units from the left edge (offsetMin.x
    /// = 100) and from the right edge (offsetMax.x = -100). There is no vertical inset.
    /// </summary>
    public void SetSafeArea()
    {
        safeArea.anchorMin = new Vector2(0, 0);
        safeArea.anchorMax = new Vector2(1, 1);
        safeArea.offsetMin = new Vector2(100, 0);
        safeArea.offsetMax = new Vector2(-100, 0);
    }

    public void SetNoSafeArea()
    {
        // Same full stretch as SetSafeArea, but with zero offsets, so the rect matches its parent
        // exactly.
        safeArea.anchorMin = new Vector2(0, 0);
        safeArea.anchorMax = new Vector2(1, 1);
        safeArea.offsetMin = new Vector2(0, 0);
        safeArea.offsetMax = new Vector2(0, 0);
    }

    /// <summary>
    /// The panel stays up until HideErrorMessage runs. A second call just replaces the text.
    /// </summary>
    public void DisplayErrorMessage(string errorMessage)
    {
        errorMessageText.text = errorMessage;

        errorMessagePanel.SetActive(true);
    }

    public void HideErrorMessage()
    {
        errorMessagePanel.SetActive(false);
    }

    /// <summary>
    /// Fills the turn-order strip: slot i shows the i-th AxieState of the sequence, and slots past
    /// the end of the sequence are hidden. Sequence entries beyond the number of slots are ignored.
    /// The call ends with SetCurrentTurnIndicator(0), so at least one separator and one indicator
    /// must exist.
    /// </summary>
    public void InitializeTurnDisplay(List<AxieState> turnSequenceAxieList)
    {
        int maxTurn = turnSequenceAxieList.Count;

        for (int i = 0; i < turnDisplayAxieImages.Count; i++)
        {
            if (i < maxTurn)
            {
                AxieState axieState = turnSequenceAxieList[i];
                // Monsters are rendered as chimeras, looked up by the axie's image key. Everything
                // else goes through the axie mixer.
                if (axieState.axie.isMonster == true)
                {
                    ChimeraMap chimeraMap = AxieDatabaseHelper.GetChimera(axieState.axie.image);
                    turnDisplayChimeraMixers[i].chimera = chimeraMap;
                    turnDisplayChimeraMixers[i].InitiateMix();
                }
                else
                {
                    turnDisplayAxieMixers[i].axie = axieState.axie;
                    turnDisplayAxieMixers[i].InitiateMix();
                }

                // Player 1 frames are turned 180 degrees about Y relative to their current
                // rotation. Because the turn is relative, calling this again on the same slot
                // flips the frame back. Player 2 frames keep their rotation and only swap the
                // sprite.
                if (battleState.player1.Equals(axieState.playerState) == true)
                {
                    Vector3 eulerRotation = turnDisplayAxieFrameImages[i].rectTransform.rotation.eulerAngles;
                    eulerRotation = new Vector3(eulerRotation.x, eulerRotation.y + 180, eulerRotation.z);
                    turnDisplayAxieFrameImages[i].rectTransform.rotation = Quaternion.Euler(eulerRotation);
                    turnDisplayAxieFrameImages[i].sprite = turnDisplayAxieFramePlayer1Sprite;
                }
                else
                {
                    turnDisplayAxieFrameImages[i].sprite = turnDisplayAxieFramePlayer2Sprite;
                }

                turnDisplayAxieRoots[i].SetActive(true);
            }
            else 
            {
                turnDisplayAxieRoots[i].SetActive(false);
            }
        }

        SetCurrentTurnIndicator(0);
    }

    /// <summary>
    /// Turns every separator and indicator off, then turns on the pair at turnSequence. The index
    /// must be valid for both lists, or the indexer throws after everything has already been
    /// hidden.
    /// </summary>
    public void SetCurrentTurnIndicator(int turnSequence)
    {
        foreach (GameObject obj in turnDisplayTurnSeparators)
        {
            obj.SetActive(false);
        }

        foreach (GameObject obj in turnDisplayAxieIndicators)
        {
            obj.SetActive(false);
        }

        turnDisplayTurnSeparators[turnSequence].SetActive(true);
        turnDisplayAxieIndicators[turnSequence].SetActive(true);
    }


    /// <summary>
    /// The disabled state takes priority over isBlitz: it shows the off graphic, halves the group
    /// alpha and blocks input. When enabled, the group returns to full alpha and input, and the on
    /// or off graphic follows isBlitz.
    /// </summary>
    public void UpdateBlitzMode(bool isDisabled, bool isBlitz)
    {
        if (isDisabled == true)
        {
            blitzModeButtonOff.SetActive(true);
            blitzModeButtonOn.SetActive(false);
            blitzModeButtonGroup.alpha = 0.5f;
            blitzModeButtonGroup.interactable = false;
        }
        else
        {
            if (isBlitz == true)
            {
                blitzModeButtonOff.SetActive(false);
                blitzModeButtonOn.SetActive(true);
            }
            else
            {
                blitzModeButtonOff.SetActive(true);
                blitzModeButtonOn.SetActive(false);
            }
            blitzModeButtonGroup.alpha = 1f;
            blitzModeButtonGroup.interactable = true;
        }
    }

    /// <summary>
    /// Selects one of four widget sets: the arena set when AxieSessionHelper.IsArena is true,
    /// otherwise the wild hunt set, and within each the victory or defeat variant. Arena labels its
    /// missing resource "No Plates"; every other mode uses "No Energy".
    /// </summary>
    public void UpdateAutoRetry(bool isVictory, bool hasResource, bool isAutoRetryEnabled, bool isAutoRetry, int autoRetryCount)
    {
        TextMeshProUGUI autoText;
        GameObject autoRetryButtonGroup;
        GameObject addButton, minusButton;
        string noResourceText;
        
        if (AxieSessionHelper.IsArena() == true)
        {
            if (isVictory == true)
            {
                autoText = arenaVictoryAutoText;
                autoRetryButtonGroup = arenaVictoryAutoRetryButtonGroup;
                addButton = arenaVictoryAutoRetryAddButton;
                minusButton = arenaVictoryAutoRetryMinusButton;
            }
            else
            {
                autoText = arenaDefeatAutoText;
                autoRetryButtonGroup = arenaDefeatAutoRetryButtonGroup;
                addButton = arenaDefeatAutoRetryAddButton;
                minusButton = arenaDefeatAutoRetryMinusButton;
            }

            noResourceText = "No Plates";
        }
        else
        {
            if (isVictory == true)
            {
                autoText = wildHuntVictoryAutoText;
                autoRetryButtonGroup = wildHuntVictoryAutoRetryButtonGroup;
                addButton = wildHuntVictoryAutoRetryAddButton;
                minusButton = wildHuntVictoryAutoRetryMinusButton;
            }
            else
            {
                autoText = wildHuntDefeatAutoText;
                autoRetryButtonGroup = wildHuntDefeatAutoRetryButtonGroup;
                addButton = wildHuntDefeatAutoRetryAddButton;
                minusButton = wildHuntDefeatAutoRetryMinusButton;
            }

            noResourceText = "No Energy";
        }

        // When auto retry is enabled, the label shows one of three things: the remaining count in
        // the on colour with the +/- buttons visible, "Off", or the missing-resource text. The
        // last two use the off colour and hide the buttons.
        if (isAutoRetryEnabled == true)
        {
            if (hasResource == true)
            {
                if (isAutoRetry == true)
                {
                    autoText.text = autoRetryCount.ToString();
                    autoText.color = autoOnColor;
                    minusButton.SetActive(true);
                    addButton.SetActive(true);
                }
                else
                {
                    autoText.text = "Off";
                    autoText.color = autoOffColor;
                    minusButton.SetActive(false);
                    addButton.SetActive(false);
                }
            }
            else
            {
                autoText.text = noResourceText;
                autoText.color = autoOffColor;
                minusButton.SetActive(false);
                addButton.SetActive(false);
            }

            // wildHuntAutoNextButton is toggled together with whichever group was chosen, in arena
            // as well as wild hunt.
            wildHuntAutoNextButton.SetActive(true);
            autoRetryButtonGroup.SetActive(true);
        }
        else
        {
            wildHuntAutoNextButton.SetActive(false);
            autoRetryButtonGroup.SetActive(false);
        }
    }

    /// <summary>
    /// Three visual states. Disabled: off sprite, group at half alpha and not interactable. On: on
    /// sprite, full alpha. Off: off sprite, full alpha. The icon image keeps its RGB, and only its
    /// alpha changes, to 0.5 when disabled or off and 1 when on.
    /// </summary>
    public void UpdateAutoBattle(bool isDisabled, bool isAuto)
    {
        if (isDisabled == true)
        {
            autoBattleButtonImage.sprite = autoBattleButtonOffSprite;
            autoBattleButtonGroup.alpha = 0.5f;
            autoBattleButtonGroup.interactable = false;

            // A new Color is built from the current RGB so that only the alpha changes. Assigning
            // autoBattleImage.color a fresh value is needed because Color is a struct copy.
            Color color = new Color();
            color.r = autoBattleImage.color.r;
            color.g = autoBattleImage.color.g;
            color.b = autoBattleImage.color.b;
            color.a = 0.5f;

            autoBattleImage.color = color;
        }
        else
        {
            if (isAuto == true)
            {
                autoBattleButtonImage.sprite = autoBattleButtonOnSprite;
                autoBattleButtonGroup.alpha = 1f;
                autoBattleButtonGroup.interactable = true;

                Color color = new Color();
                color.r = autoBattleImage.color.r;
                color.g = autoBattleImage.color.g;
                color.b = autoBattleImage.color.b;
                color.a = 1f;

                autoBattleImage.color = color;
            }
            else
            {
                autoBattleButtonImage.sprite = autoBattleButtonOffSprite;
                autoBattleButtonGroup.alpha = 1f;
                autoBattleButtonGroup.interactable = true;

                Color color = new Color();
                color.r = autoBattleImage.color.r;
                color.g = autoBattleImage.color.g;
                color.b = autoBattleImage.color.b;
                color.a = 0.5f;

                autoBattleImage.color = color;
            }
        }
    }

    /// <summary>
    /// Pads each part below 10 with a leading zero. For example, (5, 7) gives "05:07" and (12, 30)
    /// gives "12:30". Values of 100 or more are printed in full, so 125 minutes appears as "125".
    /// </summary>
    public void SetTimerText(int minutes, int seconds)
    {
        string text = "";

        if (minutes >= 10)
        {
            text = text + minutes.ToString();
        }
        else
        {
            text = text + "0" + minutes.ToString();
        }

        text = text + ":";

        if (seconds >= 10)
        {
            text = text + seconds.ToString();
        }
        else
        {
            text = text + "0" + seconds.ToString();
        }

        timerText.text = text;
    }

    public void SetTurnIndicatorAlpha(float alpha)
    {
        turnPanel.alpha = alpha;
    }

    public void DisplayPlayer1TurnIndicator()
    {
        player1TurnIndicator.SetActive(true);
        player2TurnIndicator.SetActive(false);
    }

    public void DisplayPlayer2TurnIndicator()
    {
        player1TurnIndicator.SetActive(false);
        player2TurnIndicator.SetActive(true);
    }

    public void SetTurnIndicatorText(string indicatorText)
    {
        turnText.text = indicatorText;
    }

    /// <summary>
    /// Resolves the text lazily, then shows the multiplier as a rounded percentage. A
    /// damageModifier of 1.25 gives "125%"; 0.5 gives "50%".
    /// </summary>
    public void SyncDamageModifier()
    {
        ResolveDamageModifierText();
        if (damageModifierText == null || battleState == null)
        {
            return;
        }

        int roundedDamageModifier = Mathf.RoundToInt(battleState.damageModifier * 100f);
        damageModifierText.text = roundedDamageModifier.ToString() + "%";
    }

    /// <summary>
    /// Clears the finalized lock so a new battle can update the counter. The counter root is shown
    /// only in boss raid; there, a forced sync writes the starting value at once instead of waiting
    /// for the next Update.
    /// </summary>
    public void InitializeBossDamageCounter()
    {
        bossDamageCounterFinalized = false;

        bool isBossRaid = AxieSessionHelper.IsBossRaid();
        if (bossDamageCounterRoot != null)
        {
            bossDamageCounterRoot.SetActive(isBossRaid);
        }

        if (isBossRaid)
        {
            SyncBossDamageCounter(true);
        }
    }

    /// <summary>
    /// Called every frame through SyncVariableUI. It does nothing once FinalizeBossDamageCounter
    /// has locked the value.
    /// </summary>
    public void SyncBossDamageCounter()
    {
        SyncBossDamageCounter(false);
    }

    /// <summary>
    /// Writes one last value with force and then locks the counter. Later calls return early, and
    /// outside boss raid the call has no effect.
    /// </summary>
    public void FinalizeBossDamageCounter()
    {
        if (bossDamageCounterFinalized || !AxieSessionHelper.IsBossRaid())
        {
            return;
        }

        SyncBossDamageCounter(true);
        bossDamageCounterFinalized = true;
    }

    /// <summary>
    /// force only bypasses the finalized lock; the text and battleState must still exist. The
    /// amount comes from AxieBattleController.GetCurrentBossRaidDamage with the session's boss raid
    /// context. "N0" adds group separators for the current culture, e.g. 1234567 becomes
    /// "1,234,567" where the comma is the separator.
    /// </summary>
    private void SyncBossDamageCounter(bool force)
    {
        if ((bossDamageCounterFinalized && !force) || bossDamageCounterText == null || battleState == null)
        {
            return;
        }

        int bossDamageAmount = AxieBattleController.GetCurrentBossRaidDamage(battleState, AxieSessionHelper.GetBossRaidContext());
        bossDamageCounterText.text = bossDamageAmount.ToString("N0");
    }

    /// <summary>
    /// Keeps a serialized reference when one exists. Otherwise it searches this object's children,
    /// inactive ones included, and then the children of a scene object named "DamageModifier".
    /// GameObject.Find only returns active objects, so an inactive root is never found.
    /// </summary>
    private void ResolveDamageModifierText()
    {
        if (damageModifierTextResolved)
        {
            return;
        }

        if (damageModifierText == null)
        {
            damageModifierText = FindDamageModifierText(GetComponentsInChildren<TextMeshProUGUI>(true));
        }

        if (damageModifierText == null)
        {
            GameObject damageModifierRoot = GameObject.Find("DamageModifier");
            if (damageModifierRoot != null)
            {
                damageModifierText = FindDamageModifierText(damageModifierRoot.GetComponentsInChildren<TextMeshProUGUI>(true));
            }
        }

        // Marked resolved whatever the outcome, so Awake and every SyncDamageModifier call after
        // the first skip the hierarchy searches.
        damageModifierTextResolved = true;
    }

    /// <summary>
    /// Returns the first text whose object name matches DamageModifierValueTextName exactly, or
    /// null if the array is null or has no match. Null entries are skipped.
    /// </summary>
    private TextMeshProUGUI FindDamageModifierText(TextMeshProUGUI[] texts)
    {
        if (texts == null)
        {
            return null;
        }

        for (int i = 0; i < texts.Length; i++)
        {
            if (texts[i] != null && texts[i].name.Equals(DamageModifierValueTextName))
            {
                return texts[i];
            }
        }

        return null;
    }

    /// <summary>
    /// The panel's transition is prepared by LobbyUiTransitionUtility.EnsureTransition in Awake,
    /// before either of these calls can run.
    /// </summary>
    public void DisplayConnectingPanel()
    {
        LobbyUiTransitionUtility.Show(connectingPanel);
    }

    public void HideConnectingPanel()
    {
        LobbyUiTransitionUtility.Hide(connectingPanel);
    }

    /// <summary>
    /// Only fills the two names; the panel that shows them is turned on elsewhere.
    /// </summary>
    public void PreparePVPEndGame(string winner, string loser)
    {
        winnerName.text = winner;
        loserName.text = loser;
    }

    /// <summary>
    /// Shows the expired panel inside the end-game container without hiding any other result panel.
    /// </summary>
    public void DisplayExpiredEndGame()
    {
        expiredPanel.SetActive(true);
        endGamePanel.SetActive(true);
    }

    /// <summary>
    /// On victory, the battle controller's PrepareDojoMasterResult runs before the dojo name is
    /// filled in and victoryDojoPanel is shown. On defeat, only the defeat panel gets the name and
    /// is shown.
    /// </summary>
    public void PrepareChallengeEndGame(bool isVictory, GymObj gymObj, AxieBattleController axieBattleController)
    {
        if (isVictory == true)
        {
            axieBattleController.PrepareDojoMasterResult();

            victoryDojoName.text = gymObj.name;
            victoryDojoPanel.SetActive(true);
        }
        else
        {
            defeatDojoName.text = gymObj.name;
            defeatDojoPanel.SetActive(true);
        }
    }

    /// <summary>
    /// Fills the dojo victory card from the gym, master axie and wallet, then builds one AXP row
    /// per entry of axpInfoList, in list order. The dojoAxp arrays and victoryDojoAxieRoots must be
    /// at least as long as the list.
    /// </summary>
    public void PrepareVictoryDojoPanel(GymObj gymObj, Axie masterAxie, AccountWalletObj accountWallet, List<AxpInfoObj> axpInfoList)
    {
        // Prepare Victory dojo result
        // Set Dojo Image
        victoryDojoImage.sprite = ResourceHelper.LoadDojoSprite(gymObj.image);

        // Set Dojo Name
        victoryDojoPanelName.text = gymObj.name;

        // Set Dojo Owner Name (Wallet Nickname)
        victoryDojoPanelOwnerName.text = accountWallet.nickname;

        // Set Dojo Object (Master) Axie Mixer
        victoryDojoPanelAxieMixer.axie = masterAxie;
        victoryDojoPanelAxieMixer.InitiateMix();

        // Set Dojo Object (Master) Axie Name
        victoryDojoPanelAxieName.text = masterAxie.name;

        // Set Dojo Object (Master) Axie Mastery
        victoryDojoPanelAxieMastery.text = masterAxie.mastery.ToString();

        // The exit button is shown on every call, whatever state earlier code left it in.
        victoryDojoExitButton.SetActive(true);

        // All rows are hidden first, so a shorter list than last time leaves no stale rows
        // showing.
        foreach (GameObject obj in victoryDojoAxieRoots)
        { obj.SetActive(false); }

        if (axpInfoList != null
         && axpInfoList.Count > 0)
        {
            int i = 0;
            foreach (AxpInfoObj info in axpInfoList)
            {
                // The axie is resolved by id from the session. Starter axies get "N/A" and a full
                // bar instead of AXP numbers.
                Axie axie = AxieSessionHelper.GetAxieById(info.axieId);
                dojoAxpAxieMixers[i].axie = axie;
                dojoAxpAxieMixers[i].InitiateMix();

                if (AxieDatabaseHelper.IsStarterAxie(axie.id))
                {
                    dojoAxpBarTexts[i].text = "N/A";
                    dojoAxpGainTexts[i].text = "";
                    dojoAxpGainSliders[i].minValue = 0;
                    dojoAxpGainSliders[i].maxValue = 1;
                    dojoAxpGainSliders[i].value = 1;
                }
                else
                {
                    // The new AXP is current plus gained. For example, 40 + 15 gives "55/100" with
                    // a cap of 100, a "+15" label and the slider at 55 of 100. Nothing here caps
                    // the sum; the Slider clamps its value to maxValue.
                    int newAxp = info.currentAxp + info.gainedAxp;
                    dojoAxpBarTexts[i].text = newAxp.ToString() + "/" + info.axpCap.ToString();
                    dojoAxpGainTexts[i].text = "+" + info.gainedAxp.ToString();
                    dojoAxpGainSliders[i].minValue = 0;
                    dojoAxpGainSliders[i].maxValue = info.axpCap;
                    dojoAxpGainSliders[i].value = newAxp;
                }

                victoryDojoAxieRoots[i].SetActive(true);

                i++;
            }
        }
    }

    /// <summary>
    /// On victory, fills three fixed result slots from battleState.player1.axies, so player 1 needs
    /// at least three axies. Level and experience start from the battle state and are replaced by
    /// the first newAxieExtDataList entry with the same axieId. On defeat, only the stage label is
    /// written.
    /// </summary>
    public void PrepareEndGame(bool isVictory, List<AxieExtDataObj> newAxieExtDataList, int totalExpGain, int shardReward, int stageNo, int latestClearedStageNo, int hasEnergy)
    {
        if (isVictory == true)
        {
            int maxLevel = AxieDatabaseHelper.GetMaxLevel();
            for (int i = 0; i < 3; i++)
            {
                string axieId = battleState.player1.axies[i].axie.id;
                axieMixers[i].axie = battleState.player1.axies[i].axie;
                axieMixers[i].InitiateMix();

                int axieLevel = battleState.player1.axies[i].axie.level;
                // The bar's maximum is GetExpRequired(level - 1). For example, a level 5 axie uses
                // GetExpRequired(4), and this is recomputed whenever the extension data supplies a
                // new level.
                int requiredExp = AxieDatabaseHelper.GetExpRequired(axieLevel - 1);
                int currentExp = battleState.player1.axies[i].axie.exp;
                for (int j = 0; j < newAxieExtDataList.Count; j++)
                {
                    if (newAxieExtDataList[j].axieId.Equals(axieId))
                    {
                        axieLevel = newAxieExtDataList[j].level;
                        requiredExp = AxieDatabaseHelper.GetExpRequired(axieLevel - 1);
                        currentExp = newAxieExtDataList[j].exp;
                        break;
                    }
                }

                // At or above GetMaxLevel, the slot shows "MAXED" with a full 0..1 bar and no gain
                // text. Below it, the bar shows current against required experience, and every
                // slot gets the same "+totalExpGain" label.
                if (axieLevel >= maxLevel)
                {
                    expBarSliders[i].minValue = 0;
                    expBarSliders[i].maxValue = 1;
                    expBarSliders[i].value = 1;
                    expBarTexts[i].text = "MAXED";
                    expGainTexts[i].text = "";
                }
                else
                {
                    expBarSliders[i].minValue = 0;
                    expBarSliders[i].maxValue = requiredExp;
                    expBarSliders[i].value = currentExp;
                    expBarTexts[i].text = currentExp.ToString() + "/" + requiredExp.ToString();
                    expGainTexts[i].text = "+" + totalExpGain.ToString();
                }

                axieLevelTexts[i].text = axieLevel.ToString();
            }

            // hasEnergy is an integer multiplier here. A value of 3 gives "REWARDS (x3)"; 0 or 1
            // gives "REWARDS".
            if (hasEnergy > 1)
            {
                rewardText.text = "REWARDS (x" + hasEnergy.ToString() + ")";
            }
            else
            {
                rewardText.text = "REWARDS";
            }

            expGainRewardText.text = totalExpGain.ToString();
            shardGainRewardText.text = shardReward.ToString();
            victoryStageText.text = "Stage " + stageNo.ToString();

            // If we need to unlock an axie
            List<StarterAxieObj> starterAxieList = AxieDatabaseHelper.GetStarterAxieListByStageUnlock(stageNo);
            if (starterAxieList.Count > 0
             && latestClearedStageNo < stageNo)
            {
                obtainedController.ResetObtainedList();
                obtainedController.SetTitle("UNLOCKED AXIE");
                foreach (StarterAxieObj starterAxie in starterAxieList)
                {
                    obtainedController.SetAxieLevelObtained(starterAxie.axie, starterAxie.axie.name);
                }
                obtainedController.ShowObtainedPanel();
            }
        }
        else
        {
            defeatStageText.text = "Stage " + stageNo.ToString();
        }
    }

    /// <summary>
    /// The boss raid result panel is hidden at the start of every battle. For boss raid, the
    /// standard victory and defeat panels, the wild hunt auto retry groups and the victory retry
    /// button are hidden too. Each widget is null-checked, so a scene may leave any of them
    /// unassigned.
    /// </summary>
    public void InitializeBattleType(BattleType battleType)
    {
        if (bossRaidResultPanel != null)
        {
            bossRaidResultPanel.SetActive(false);
        }

        if (battleType != BattleType.BossRaid)
        {
            return;
        }

        if (victoryPanel != null)
        {
            victoryPanel.SetActive(false);
        }

        if (defeatPanel != null)
        {
            defeatPanel.SetActive(false);
        }

        if (wildHuntVictoryAutoRetryButtonGroup != null)
        {
            wildHuntVictoryAutoRetryButtonGroup.SetActive(false);
        }

        if (wildHuntDefeatAutoRetryButtonGroup != null)
        {
            wildHuntDefeatAutoRetryButtonGroup.SetActive(false);
        }

        if (victoryRetryButton != null)
        {
            victoryRetryButton.SetActive(false);
        }
    }

    /// <summary>
    /// Fills either the arena victory or defeat card, never both. Names and icons come from the
    /// session's off and def arena profiles, whichever way the fight went. Both teams' point
    /// changes use the same formula; victory and defeat differ only in which text fields receive
    /// them.
    /// </summary>
    public void PrepareEndArena(bool isVictory,
                                ArenaPointAuditMiniObj offTeamInit,
                                ArenaPointAuditMiniObj defTeamInit,
                                ArenaPointAuditObj offTeamArenaResult,
                                ArenaPointAuditObj defTeamArenaResult,
                                List<AxpInfoObj> axpInfoList)
    {
        AccountWalletMiniObj offTeamAccountWallet = AxieSessionHelper.GetOffArenaProfile().AccountWallet;
        AccountWalletMiniObj defTeamAccountWallet = AxieSessionHelper.GetDefArenaProfile().AccountWallet;

        if (isVictory == true)
        {
            arenaVictoryOffTeamPlayerNameText.text = offTeamAccountWallet.nickname;
            // The shown change is (result.toPoint - result.fromPoint) + (init.toPoint -
            // init.fromPoint). For example, init 1000 to 1020 and result 1020 to 1025 give 20 + 5,
            // shown as "+25" next to a total of 1025. Zero and negative results print without a
            // plus sign.
            int possibleGain = offTeamInit.toPoint - offTeamInit.fromPoint;
            int finalPointGain = offTeamArenaResult.toPoint - offTeamArenaResult.fromPoint + possibleGain;
            if (finalPointGain > 0)
            {
                arenaVictoryOffTeamPointGainText.text = "+" + finalPointGain.ToString();
            }
            else
            {
                arenaVictoryOffTeamPointGainText.text = finalPointGain.ToString();
            }
            arenaVictoryOffTeamPointText.text = offTeamArenaResult.toPoint.ToString();
            arenaVictoryOffTeamProfileIcon.sprite = ResourceHelper.LoadProfileIconSprite(offTeamAccountWallet.profileIconId);

            arenaVictoryDefTeamPlayerNameText.text = defTeamAccountWallet.nickname;
            possibleGain = defTeamInit.toPoint - defTeamInit.fromPoint;
            int finalPointLoss = defTeamArenaResult.toPoint - defTeamArenaResult.fromPoint + possibleGain;
            if (finalPointLoss > 0)
            {
                arenaVictoryDefTeamPointLossText.text = "+" + finalPointLoss.ToString();
            }
            else
            {
                arenaVictoryDefTeamPointLossText.text = finalPointLoss.ToString();
            }
            arenaVictoryDefTeamPointText.text = defTeamArenaResult.toPoint.ToString();
            arenaVictoryDefTeamProfileIcon.sprite = ResourceHelper.LoadProfileIconSprite(defTeamAccountWallet.profileIconId);

            // AXP rows work as in PrepareVictoryDojoPanel, with one row per list entry and starter
            // axies showing "N/A". The rows' roots are not toggled here; DisplayEndArena shows the
            // whole AXP panel.
            if (axpInfoList != null
             && axpInfoList.Count > 0)
            {
                int i = 0;
                foreach (AxpInfoObj info in axpInfoList)
                {
                    Axie axie = AxieSessionHelper.GetAxieById(info.axieId);
                    arenaVictoryAxpAxieMixers[i].axie = axie;
                    arenaVictoryAxpAxieMixers[i].InitiateMix();

                    if (AxieDatabaseHelper.IsStarterAxie(axie.id))
                    {
                        arenaVictoryAxpBarTexts[i].text = "N/A";
                        arenaVictoryAxpGainTexts[i].text = "";
                        arenaVictoryAxpGainSliders[i].minValue = 0;
                        arenaVictoryAxpGainSliders[i].maxValue = 1;
                        arenaVictoryAxpGainSliders[i].value = 1;
                    }
                    else
                    {
                        int newAxp = info.currentAxp + info.gainedAxp;
                        arenaVictoryAxpBarTexts[i].text = newAxp.ToString() + "/" + info.axpCap.ToString();
                        arenaVictoryAxpGainTexts[i].text = "+" + info.gainedAxp.ToString();
                        arenaVictoryAxpGainSliders[i].minValue = 0;
                        arenaVictoryAxpGainSliders[i].maxValue = info.axpCap;
                        arenaVictoryAxpGainSliders[i].value = newAxp;
                    }

                    i++;
                }
            }
        }
        else
        {
            arenaDefeatOffTeamPlayerNameText.text = offTeamAccountWallet.nickname;
            int possibleGain = offTeamInit.toPoint - offTeamInit.fromPoint;
            int finalPointLoss = offTeamArenaResult.toPoint - offTeamArenaResult.fromPoint + possibleGain;
            if (finalPointLoss > 0)
            {
                arenaDefeatOffTeamPointLossText.text = "+" + finalPointLoss.ToString();
            }
            else
            {
                arenaDefeatOffTeamPointLossText.text = finalPointLoss.ToString();
            }
            arenaDefeatOffTeamPointText.text = offTeamArenaResult.toPoint.ToString();
            arenaDefeatOffTeamProfileIcon.sprite = ResourceHelper.LoadProfileIconSprite(offTeamAccountWallet.profileIconId);

            arenaDefeatDefTeamPlayerNameText.text = defTeamAccountWallet.nickname;
            possibleGain = defTeamInit.toPoint - defTeamInit.fromPoint;
            int finalPointGain = defTeamArenaResult.toPoint - defTeamArenaResult.fromPoint + possibleGain;
            if (finalPointGain > 0)
            {
                arenaDefeatDefTeamPointGainText.text = "+" + finalPointGain.ToString();
            }
            else
            {
                arenaDefeatDefTeamPointGainText.text = finalPointGain.ToString();
            }
            arenaDefeatDefTeamPointText.text = defTeamArenaResult.toPoint.ToString();
            arenaDefeatDefTeamProfileIcon.sprite = ResourceHelper.LoadProfileIconSprite(defTeamAccountWallet.profileIconId);

            if (axpInfoList != null
             && axpInfoList.Count > 0)
            {
                int i = 0;
                foreach (AxpInfoObj info in axpInfoList)
                {
                    Axie axie = AxieSessionHelper.GetAxieById(info.axieId);
                    arenaDefeatAxpAxieMixers[i].axie = axie;
                    arenaDefeatAxpAxieMixers[i].InitiateMix();

                    if (AxieDatabaseHelper.IsStarterAxie(axie.id))
                    {
                        arenaDefeatAxpBarTexts[i].text = "N/A";
                        arenaDefeatAxpGainTexts[i].text = "";
                        arenaDefeatAxpGainSliders[i].minValue = 0;
                        arenaDefeatAxpGainSliders[i].maxValue = 1;
                        arenaDefeatAxpGainSliders[i].value = 1;
                    }
                    else
                    {
                        int newAxp = info.currentAxp + info.gainedAxp;
                        arenaDefeatAxpBarTexts[i].text = newAxp.ToString() + "/" + info.axpCap.ToString();
                        arenaDefeatAxpGainTexts[i].text = "+" + info.gainedAxp.ToString();
                        arenaDefeatAxpGainSliders[i].minValue = 0;
                        arenaDefeatAxpGainSliders[i].maxValue = info.axpCap;
                        arenaDefeatAxpGainSliders[i].value = newAxp;
                    }

                    i++;
                }
            }
        }
    }

	/// <summary>
	/// Picks the same arena or wild hunt slider, victory or defeat, as UpdateAutoRetry, then sets
	/// its range to 0..maxTimer. For example, currTimer 2.5 with maxTimer 5 draws a half-filled
	/// slider.
	/// </summary>
	public void UpdateAutoRetrySlider(bool isVictory, float currTimer, float maxTimer)
    {
        Slider autoRetrySlider;
        if (AxieSessionHelper.IsArena() == true)
        {
            if (isVictory == true)
            {
                autoRetrySlider = arenaVictoryAutoRetrySlider;
            }
            else
            {
                autoRetrySlider = arenaDefeatAutoRetrySlider;
            }
        }
        else
        {
            if (isVictory == true)
            {
                autoRetrySlider = wildHuntVictoryAutoRetrySlider;
            }
            else
            {
                autoRetrySlider = wildHuntDefeatAutoRetrySlider;
            }
        }
        autoRetrySlider.maxValue = maxTimer;
        autoRetrySlider.minValue = 0f;
        autoRetrySlider.value = currTimer;
    }

    /// <summary>
    /// The victory stage number comes from the session, not from a parameter. Defeat always
    /// refreshes the auto retry widgets. Both outcomes then open endGamePanel and return the three
    /// wild hunt button groups to full alpha and interactivity, whatever state earlier code left
    /// them in.
    /// </summary>
    public void DisplayEndGame(bool isVictory,
                               bool hasEnergy,
                               bool isAutoRetryEnabled,
                               bool isAutoRetry,
                               int autoRetryCount)
    {
        if (isVictory == true)
        {
            victoryPanel.SetActive(true);

            int stageNo = AxieSessionHelper.GetAxieStage().stageNo;
            int maxStageNo = AxieDatabaseHelper.GetMaxStageLevel();
            // Stages from 8 upward get retry and auto retry, plus a next button while below
            // GetMaxStageLevel. Lower stages hide next, retry and the wild hunt auto retry group.
            // For example, with a maximum of 20: stage 7 shows neither button, stage 8 shows both,
            // stage 20 shows retry only.
            if (stageNo >= 8)
            {
                if (stageNo < maxStageNo)
                {
                    victoryNextButton.SetActive(true);
                }
                else
                {
                    victoryNextButton.SetActive(false);
                }

                UpdateAutoRetry(isVictory, hasEnergy, isAutoRetryEnabled, isAutoRetry, autoRetryCount);
                victoryRetryButton.SetActive(true);
            }
            else
            {
                victoryNextButton.SetActive(false);

                victoryRetryButton.SetActive(false);
                wildHuntVictoryAutoRetryButtonGroup.SetActive(false);
            }

            defeatPanel.SetActive(false);
        }
        else
        {
            UpdateAutoRetry(isVictory, hasEnergy, isAutoRetryEnabled, isAutoRetry, autoRetryCount);

            victoryPanel.SetActive(false);
            defeatPanel.SetActive(true);
        }

        endGamePanel.SetActive(true);

        wildHuntVictoryRetryButton.alpha = 1f;
        wildHuntVictoryRetryButton.interactable = true;

        wildHuntVictoryNextButton.alpha = 1f;
        wildHuntVictoryNextButton.interactable = true;

        wildHuntDefeatRetryButton.alpha = 1f;
        wildHuntDefeatRetryButton.interactable = true;
    }

    /// <summary>
    /// Hides every other result panel and auto retry group, each null-checked, before showing the
    /// boss raid result. If the result panel is unassigned, it logs an error and returns without
    /// opening endGamePanel, so no result appears at all.
    /// </summary>
    public void DisplayEndBossRaid()
    {
        if (victoryPanel != null)
        {
            victoryPanel.SetActive(false);
        }

        if (defeatPanel != null)
        {
            defeatPanel.SetActive(false);
        }

        if (victoryChallengeRootPanel != null)
        {
            victoryChallengeRootPanel.SetActive(false);
        }

        if (defeatDojoPanel != null)
        {
            defeatDojoPanel.SetActive(false);
        }

        if (sparEndPanel != null)
        {
            sparEndPanel.SetActive(false);
        }

        if (arenaVictoryPanel != null)
        {
            arenaVictoryPanel.SetActive(false);
        }

        if (arenaDefeatPanel != null)
        {
            arenaDefeatPanel.SetActive(false);
        }

        if (expiredPanel != null)
        {
            expiredPanel.SetActive(false);
        }

        if (wildHuntVictoryAutoRetryButtonGroup != null)
        {
            wildHuntVictoryAutoRetryButtonGroup.SetActive(false);
        }

        if (wildHuntDefeatAutoRetryButtonGroup != null)
        {
            wildHuntDefeatAutoRetryButtonGroup.SetActive(false);
        }

        if (bossRaidResultPanel == null)
        {
            Debug.LogError("Boss Raid result panel is not serialized in the Battle scene.");
            return;
        }

        bossRaidResultPanel.SetActive(true);
        endGamePanel.SetActive(true);
    }

    /// <summary>
    /// Turns the spar panel and container on without hiding other panels.
    /// </summary>
    public void DisplayEndSpar()
    {
        sparEndPanel.SetActive(true);
        endGamePanel.SetActive(true);
    }

    /// <summary>
    /// Victory opens the challenge root on the master select step, and DisplayEndChallengeDojo
    /// later swaps to the dojo panel. DisplayEndChallengeSolo skips master select by calling
    /// DisplayEndChallengeDojo directly.
    /// </summary>
    public void DisplayEndChallenge(bool isVictory)
    {
        if (isVictory == true)
        {
            victoryMasterSelectPanel.SetActive(true);
            defeatDojoPanel.SetActive(false);
            victoryChallengeRootPanel.SetActive(true);
        }
        else
        {
            victoryChallengeRootPanel.SetActive(false);
            defeatDojoPanel.SetActive(true);
        }

        endGamePanel.SetActive(true);
    }

    public void DisplayEndChallengeSolo(bool isVictory)
    {
        if (isVictory == true)
        {
            defeatDojoPanel.SetActive(false);

            victoryChallengeRootPanel.SetActive(true);
            DisplayEndChallengeDojo();
        }
        else
        {
            victoryChallengeRootPanel.SetActive(false);
            defeatDojoPanel.SetActive(true);
        }

        endGamePanel.SetActive(true);
    }

    public void DisplayEndArena(bool isVictory, bool hasPlates, bool isAutoRetryEnabled, bool isAutoRetry, int autoRetryCount)
    {
        if (isVictory == true)
        {
            arenaVictoryPanel.SetActive(true);
            arenaVictoryAxpPanel.SetActive(true);
        }
        else
        {
            arenaDefeatPanel.SetActive(true);
            arenaDefeatAxpPanel.SetActive(true);
        }

        UpdateAutoRetry(isVictory, hasPlates, isAutoRetryEnabled, isAutoRetry, autoRetryCount);

        endGamePanel.SetActive(true);
    }

    /// <summary>
    /// Exactly three selection markers are cleared, so index must be 0, 1 or 2 and the array must
    /// have at least three entries.
    /// </summary>
    public void SetMasterAxieSelected(int index)
    {
        for (int i = 0; i < 3; i++)
        {
            masterSelectAxieSelectedObjects[i].SetActive(false);
        }

        masterSelectAxieSelectedObjects[index].SetActive(true);
    }

    /// <summary>
    /// Swaps master select for the dojo result and its AXP panel. The challenge root must already
    /// be active for them to be visible.
    /// </summary>
    public void DisplayEndChallengeDojo()
    {
        victoryMasterSelectPanel.SetActive(false);
        victoryDojoPanel.SetActive(true);
        victoryDojoAxpPanel.SetActive(true);
    }

    /// <summary>
    /// Both setters redraw at once. Because RefreshPopupInfo also sets isPopup and activates
    /// popupInfo, each of them opens the popup as well.
    /// </summary>
    public void SetSkillView(int index)
    {
        skillViewIndex = index;
        RefreshPopupInfo();
    }

    public void SetPopupAxie(AxieState axieState)
    {
        currPopupAxie = axieState;
        RefreshPopupInfo();
    }

    // Game mode popup code
    public void DisplayGameModePanel()
    {
        if (gameModesPanelRoot != null)
        {
            gameModesPanelRoot.SetActive(true);
        }
    }

    public void HideGameModePanel()
    {
        if (gameModesPanelRoot != null)
        {
            gameModesPanelRoot.SetActive(false);
        }
    }

    public void DisplayGameModePopup()
    {
        isPopup = true;
        gameModePopupRoot.SetActive(true);
    }

    public void HideGameModePopup()
    {
        isPopup = false;
        gameModePopupRoot.SetActive(false);
    }

    /// <summary>
    /// A null or empty list leaves every widget unchanged. Otherwise all mode entries and home
    /// panel buttons are hidden, then entry i is filled from modeBaseList[i]. The popup lists must
    /// be at least as long as modeBaseList, while the home panel lists are bounds- and
    /// null-checked, so shorter ones just show fewer buttons.
    /// </summary>
    public void RefreshGameModes(List<ModeBaseObj> modeBaseList)
    {
        if (modeBaseList != null
            && modeBaseList.Count > 0)
        {
            for (int i = 0; i < gameModeRoots.Count; i++)
            {
                gameModeRoots[i].SetActive(false);
            }

            if (gameModesPanelButtonRoots != null)
            {
                for (int i = 0; i < gameModesPanelButtonRoots.Count; i++)
                {
                    if (gameModesPanelButtonRoots[i] != null)
                    {
                        gameModesPanelButtonRoots[i].SetActive(false);
                    }
                }
            }

            for (int i = 0; i < modeBaseList.Count; i++)
            {
                ModeBaseObj modeBase = modeBaseList[i];
                Sprite image = ResourceHelper.LoadModeSprite(modeBase.type);
                gameModeName[i].text = modeBase.name;
                gameModeImages[i].sprite = image;
                gameModeDesc[i].text = modeBase.desc;
                gameModeRoots[i].SetActive(true);

                if (gameModesPanelImages != null && i < gameModesPanelImages.Count && gameModesPanelImages[i] != null)
                {
                    gameModesPanelImages[i].sprite = image;
                }

                if (gameModesPanelButtonRoots != null && i < gameModesPanelButtonRoots.Count && gameModesPanelButtonRoots[i] != null)
                {
                    gameModesPanelButtonRoots[i].SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Same effect as HideGameModePopup.
    /// </summary>
    public void CloseModePopup()
    {
        isPopup = false;
        gameModePopupRoot.SetActive(false);
    }

    /// <summary>
    /// Rebuilds the stat popup for currPopupAxie and opens it. All tabs are reset, and
    /// skillViewIndex is clamped to the shorter of the two tab lists; for example, with four tabs
    /// an index of 7 becomes 3. The mana node is hidden first, so only tab 4 turns it back on.
    /// </summary>
    public void RefreshPopupInfo()
    {
        for (int i = 0; i < focusedTabs.Count; i++)
        {
            focusedTabs[i].SetActive(false);
        }

        for (int i = 0; i < inactiveTabs.Count; i++)
        {
            inactiveTabs[i].SetActive(true);
        }

        int tabCount = Mathf.Min(focusedTabs.Count, inactiveTabs.Count);
        if (tabCount > 0)
        {
            skillViewIndex = Mathf.Clamp(skillViewIndex, 0, tabCount - 1);
            focusedTabs[skillViewIndex].SetActive(true);
            inactiveTabs[skillViewIndex].SetActive(false);
        }

        HidePopupMana();

        healthText.text = currPopupAxie.finalHealth.ToString();
        speedText.text = currPopupAxie.finalSpeed.ToString();
        skillText.text = currPopupAxie.finalSkill.ToString();
        moraleText.text = currPopupAxie.finalMorale.ToString();

        damageText.text = currPopupAxie.damagePower.ToString();
        shieldingPowerText.text = currPopupAxie.shieldingPower.ToString();
        healingPowerText.text = currPopupAxie.healingPower.ToString();
        // "{0:0%}" multiplies by 100 and drops decimals. For example, an accuracyFactor of 0.25
        // shows "25%".
        accuracyRateText.text = string.Format("{0:0%}", currPopupAxie.accuracyFactor);
        dodgeRateText.text = string.Format("{0:0%}", currPopupAxie.dodgeFactor);
        affinityRateText.text = string.Format("{0:0%}", currPopupAxie.skillAffinity);
        criticalRateText.text = string.Format("{0:0%}", currPopupAxie.criticalFactor);
        defenseRateText.text = string.Format("{0:0%}", currPopupAxie.defenseFactor);

        // partNames, partLevels, partImages, scrollRoots and skillDesc are indexed by part, so
        // each must be at least as long as the axie's parts array.
        Part[] parts = currPopupAxie.axie.parts;
        for (int i = 0; i < parts.Length; i++)
        {
            AxieSkillBase axieSkillBase = parts[i].GetAxieSkillBase(currPopupAxie.axie.isMonster);

            partNames[i].text = axieSkillBase.partName;
            partLevels[i].text = "Lv " + axieSkillBase.level;
            partImages[i].sprite = parts[i].partBase.image;

            bool isScalable = StringUtil.IsNotBlank(parts[i].morphPartId);
            int partSkillIndex = parts[i].skillIndex;
            // A scroll marker appears only for parts with a non-blank morphPartId whose skillIndex
            // is 0 or 4.
            if (isScalable && (partSkillIndex == 0 || partSkillIndex == 4))
            {
                scrollRoots[i].SetActive(true);
            }
            else
            {
                scrollRoots[i].SetActive(false);
            }

            // For tabs 0 to 3, root visibility is set inside this loop, once per part. An axie
            // with no parts leaves the roots as the previous view left them.
            if (skillViewIndex == 0)
            {
                skillDesc[i].text = axieSkillBase.GetActiveSkillEffectDesc();
                skillRoot.SetActive(true);
                metaRoot.SetActive(false);
                noMetaRoot.SetActive(false);
            }
            else if (skillViewIndex == 1)
            {
                skillDesc[i].text = axieSkillBase.GetPassiveSkillEffectDesc();
                skillRoot.SetActive(true);
                metaRoot.SetActive(false);
                noMetaRoot.SetActive(false);
            }
            else if (skillViewIndex == 2)
            {
                skillDesc[i].text = axieSkillBase.GetTriggerSkillEffectDesc();
                skillRoot.SetActive(true);
                metaRoot.SetActive(false);
                noMetaRoot.SetActive(false);
            }
            else if (skillViewIndex == 3)
            {
                // The meta view needs a meta, its metaObj and at least one trait; otherwise
                // noMetaRoot is shown. All trait and special rows are hidden before refilling, and
                // row j must exist for each trait or special j.
                Meta targetMeta = currPopupAxie.axie.meta;
                if (targetMeta != null
                 && targetMeta.metaObj != null
                 && targetMeta.metaObj.traits != null
                 && targetMeta.metaObj.traits.Count > 0)
                {
                    ItemBaseObj itemBase = targetMeta.metaObj.accountItemObj.ItemBase;
                    MetaBaseObj metaBase = targetMeta.metaObj.metaBaseObj;

                    nameText.text = metaBase.name;
                    rankText.text = AxieDatabaseHelper.GetItemRankName(itemBase.rank);
                    metaImage.sprite = ResourceHelper.LoadMetaSprite(metaBase.name);
                    affinityImage.sprite = ResourceHelper.LoadGemSprite(metaBase.affinity);

                    for (int j = 0; j < traitRoots.Count; j++)
                    {
                        traitRoots[j].SetActive(false);
                    }

                    for (int j = 0; j < specialRoots.Count; j++)
                    {
                        specialRoots[j].SetActive(false);
                    }

                    if (targetMeta.metaObj.traits != null
                     && targetMeta.metaObj.traits.Count > 0)
                    {
                        for (int j = 0; j < targetMeta.metaObj.traits.Count; j++)
                        {
                            MetaTraitObj metaTrait = targetMeta.metaObj.traits[j];
                            MetaTraitType metaTraitType = metaTrait.GetMetaTraitType();
                            MetaTraitBaseObj metaTraitBase = metaBase.FindMetaTraitBase(metaTraitType);

                            traitTypeTexts[j].text = MetaDescHelper.GetMetaTraitName(metaTraitType);
                            // The description format receives the trait's factor, the base's
                            // minimum factor and its maximum as arguments 0, 1 and 2.
                            traitValueTexts[j].text = string.Format(MetaDescHelper.GetMetaTraitDesc(metaTraitType), metaTrait.factor, metaTraitBase.minFactor, metaTraitBase.maxFactor);

                            traitRoots[j].SetActive(true);
                        }
                    }

                    if (targetMeta.metaObj.specials != null
                     && targetMeta.metaObj.specials.Count > 0)
                    {
                        for (int j = 0; j < targetMeta.metaObj.specials.Count; j++)
                        {
                            MetaTraitObj metaTrait = targetMeta.metaObj.specials[j];
                            MetaTraitType metaTraitType = metaTrait.GetMetaTraitType();
                            MetaTraitBaseObj metaTraitBase = metaBase.FindMetaTraitBase(metaTraitType);

                            specialTypeTexts[j].text = MetaDescHelper.GetMetaTraitName(metaTraitType);
                            specialValueTexts[j].text = string.Format(MetaDescHelper.GetMetaTraitDesc(metaTraitType), metaTrait.factor, metaTraitBase.minFactor, metaTraitBase.maxFactor);

                            specialRoots[j].SetActive(true);
                        }
                    }

                    skillRoot.SetActive(false);
                    metaRoot.SetActive(true);
                    noMetaRoot.SetActive(false);
                }
                else
                {
                    skillRoot.SetActive(false);
                    metaRoot.SetActive(false);
                    noMetaRoot.SetActive(true);
                }
            }
        }

        // Tab 4 is handled once, after the part loop, and is reachable only when at least five
        // tabs exist, because of the clamp above.
        if (skillViewIndex == 4)
        {
            skillRoot.SetActive(false);
            metaRoot.SetActive(false);
            noMetaRoot.SetActive(false);
            RefreshPopupMana();
        }

        isPopup = true;
        popupInfo.SetActive(true);
    }

    /// <summary>
    /// Both mana widgets are optional and null-checked, so a scene without them still opens the
    /// popup.
    /// </summary>
    private void HidePopupMana()
    {
        if (manaCoreNode != null)
        {
            manaCoreNode.gameObject.SetActive(false);
        }

        if (noManaRoot != null)
        {
            noManaRoot.SetActive(false);
        }
    }

    /// <summary>
    /// An axie counts as having mana when its manaCore and manaCoreBase exist; no name check is
    /// made here. The node receives the core only in that case, and noManaRoot takes the opposite
    /// visibility.
    /// </summary>
    private void RefreshPopupMana()
    {
        ManaCoreObj manaCoreObj = currPopupAxie != null && currPopupAxie.axie != null
            ? currPopupAxie.axie.manaCore
            : null;
        bool hasMana = manaCoreObj != null
            && manaCoreObj.manaCoreBase != null;

        if (manaCoreNode != null)
        {
            manaCoreNode.showFavouriteIcon = false;
            manaCoreNode.SetManaCore(null, hasMana ? manaCoreObj : null, -1);
            manaCoreNode.gameObject.SetActive(hasMana);
        }

        if (noManaRoot != null)
        {
            noManaRoot.SetActive(!hasMana);
        }
    }

    public void ClosePopupInfo()
    {
        isPopup = false;
        popupInfo.SetActive(false);
    }

    /// <summary>
    /// Shown only while player 1 is the current player. The counter is formatted with the invariant
    /// culture, e.g. "COMBO 3".
    /// </summary>
    public void RefreshCombo()
    {
        if (battleState != null && battleState.currentPlayer == battleState.player1)
        {
            DisplayParticleText(comboPrefab, comboRoot, "COMBO " + battleState.comboCounter.ToString(CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// Uses player 1's root only when playerState is battleState.player1. Anything else, including
    /// null or a missing battleState, goes to player 2's root.
    /// </summary>
    public void DisplayAction(string text, PlayerState playerState)
    {
        GameObject actionRoot = battleState != null && playerState == battleState.player1 ? player1ActionRoot : player2ActionRoot;
        DisplayParticleText(actionPrefab, actionRoot, text);
    }

    /// <summary>
    /// These wrappers route the text to the current player's side or the target player's side.
    /// </summary>
    public void DisplayAction(string text)
    {
        DisplayAction(text, battleState != null ? battleState.currentPlayer : null);
    }

    public void DisplayEnemyAction(string text)
    {
        DisplayAction(text, battleState != null ? battleState.targetPlayer : null);
    }

    /// <summary>
    /// Instantiates the prefab at the root's position and rotation, without parenting it. A missing
    /// prefab, root or text component throws inside the try; the exception is logged as a warning
    /// with the text, so the caller's battle flow continues without the effect.
    /// </summary>
    private void DisplayParticleText(GameObject prefab, GameObject root, string text)
    {
        try
        {
            GameObject comboObj = Instantiate(prefab, root.transform.position, root.transform.rotation);
            CFXR_ParticleText_Runtime particleText = comboObj.GetComponent<CFXR_ParticleText_Runtime>();
            particleText.GenerateText(text);
        }
        catch (Exception exception)
        {
            Debug.LogWarning("Battle text effect could not be displayed: [" + text + "] " + exception, this);
        }
    }

    /// <summary>
    /// Binds each AxieState to its on-screen widgets by setting turnIndicator, panelTurnIndicator
    /// and mixerController, which SetAxieTurnIndicator and later code read back. Player 1 uses only
    /// slot 0 on the boss mixer in dojo and spar dojo, and every slot otherwise. Player 2's layout
    /// follows the mode: one boss slot for dojo, spar dojo and boss raid, chimera slots for wild
    /// hunt, and axie slots for arena and spar arena.
    /// </summary>
    public void LoadAxieImages()
    {
        int i = 0;
        if (AxieSessionHelper.IsDojo() ||
            AxieSessionHelper.IsSparDojo())
        {
            // Only axies[0] is read in the dojo layout. The battle figure is the boss mixer, while
            // the side panel still uses slot 0's panel widgets.
            AxieState axieState = battleState.player1.axies[i];
            if (axieState.hasAxie == true)
            {
                axieState.turnIndicator = player1BossTurnIndicator;
                axieState.panelTurnIndicator = player1AxiePanelTurnIndicators[i];
                player1BossMixer.axie = axieState.axie;
                player1BossMixer.InitiateMix();
                axieState.mixerController = player1BossMixer;

                player1PanelAxieMixers[i].axie = axieState.axie;
                player1PanelAxieMixers[i].InitiateMix();

                player1PanelAxieClassIcons[i].sprite = axieState.axie.axieBase.classSprite;
                player1PanelAxieClassIcons[i].enabled = true;

                player1PanelAxieLevels[i].text = axieState.axie.level.ToString();

                // The spirit grade label is shown only for grades above zero.
                if (axieState.axie.spiritGrade > 0)
                {
                    player1PanelAxieSpiritGrades[i].text = axieState.axie.spiritGrade.ToString();
                    player1PanelAxieSpiritGradeRoots[i].SetActive(true);
                }
                else
                {
                    player1PanelAxieSpiritGradeRoots[i].SetActive(false);
                }

                player1PanelBackgroundFill[i].color = axieState.axie.axieBase.baseColor;

                // Both primal rows are hidden first. Only the first two primal effects are
                // displayed, and any further effects are skipped by the j checks.
                player1PanelPrimal1Roots[i].SetActive(false);
                player1PanelPrimal2Roots[i].SetActive(false);

                if (axieState.axie.primalCore != null
                 && axieState.axie.primalCore.primalCoreObj != null
                 && axieState.axie.primalCore.primalCoreObj.GetPrimalEffectBases().Count > 0)
                {
                    List<PrimalEffectBaseObj> primalEffectBases = axieState.axie.primalCore.primalCoreObj.GetPrimalEffectBases();
                    for (int j = 0; j < primalEffectBases.Count; j++)
                    {
                        PrimalEffectType primalEffectType = primalEffectBases[j].GetEffectType();

                        if (j == 0)
                        {
                            player1PanelPrimal1EffectIcons[i].sprite = ResourceHelper.LoadEffectSprite(primalEffectType.ToString());
                            player1PanelPrimal1FactorTexts[i].text = string.Format(PrimalCoreDescHelper.GetPrimalEffectFactorFormat(primalEffectType), primalEffectBases[j].factor);
                            player1PanelPrimal1Roots[i].SetActive(true);
                        }
                        else if (j == 1)
                        {
                            player1PanelPrimal2EffectIcons[i].sprite = ResourceHelper.LoadEffectSprite(primalEffectType.ToString());
                            player1PanelPrimal2FactorTexts[i].text = string.Format(PrimalCoreDescHelper.GetPrimalEffectFactorFormat(primalEffectType), primalEffectBases[j].factor);
                            player1PanelPrimal2Roots[i].SetActive(true);
                        }
                    }

                    // The enchant row is hidden, then shown only when an enchant base exists with
                    // a non-blank id. The no-effects branch below does not touch it.
                    player1PanelPrimalEnchantRoots[i].SetActive(false);
                    PrimalCoreObj backendPrimalCore = axieState.axie.primalCore.primalCoreObj;
                    if (backendPrimalCore.primalEnchantBase != null
                    && StringUtil.IsNotBlank(backendPrimalCore.primalEnchantBase.id))
                    {
                        player1PanelPrimalEnchantIcons[i].sprite = ResourceHelper.LoadEnchantSprite(backendPrimalCore.primalEnchantBase.type.ToString());
                        player1PanelPrimalEnchantTexts[i].text = string.Format("{0}", backendPrimalCore.primalEnchantBase.factor);
                        player1PanelPrimalEnchantRoots[i].SetActive(true);
                    }
                }
                else
                {
                    // Without primal effects, row 1 still shows the Damage effect icon and the
                    // factor 0.3, formatted by the same helper.
                    PrimalEffectType primalEffectType = PrimalEffectType.Damage;
                    player1PanelPrimal1EffectIcons[i].sprite = ResourceHelper.LoadEffectSprite(primalEffectType.ToString());
                    player1PanelPrimal1FactorTexts[i].text = string.Format(PrimalCoreDescHelper.GetPrimalEffectFactorFormat(primalEffectType), 0.3f);
                    player1PanelPrimal1Roots[i].SetActive(true);
                }

                player1AxiePanels[i].SetActive(true);

                player1BossTurnIndicator.SetActive(false);
                player1AxiePanelTurnIndicators[i].SetActive(false);
            }
            else
            {
                player1AxiePanels[i].SetActive(false);

                player1BossTurnIndicator.SetActive(false);
                player1AxiePanelTurnIndicators[i].SetActive(false);
            }
        }
        else
        {
            // i counts slots in the order of player1.axies, so widget index i always belongs to
            // the i-th AxieState.
            foreach (AxieState axieState in battleState.player1.axies)
            {
                if (axieState.hasAxie == true)
                {
                    axieState.turnIndicator = player1AxieTurnIndicators[i];
                    axieState.panelTurnIndicator = player1AxiePanelTurnIndicators[i];
                    player1AxieMixers[i].axie = axieState.axie;
                    player1AxieMixers[i].InitiateMix();
                    axieState.mixerController = player1AxieMixers[i];

                    player1PanelAxieMixers[i].axie = axieState.axie;
                    player1PanelAxieMixers[i].InitiateMix();

                    player1PanelAxieClassIcons[i].sprite = axieState.axie.axieBase.classSprite;
                    player1PanelAxieClassIcons[i].enabled = true;

                    player1PanelAxieLevels[i].text = axieState.axie.level.ToString();

                    if (axieState.axie.spiritGrade > 0)
                    {
                        player1PanelAxieSpiritGrades[i].text = axieState.axie.spiritGrade.ToString();
                        player1PanelAxieSpiritGradeRoots[i].SetActive(true);
                    }
                    else
                    {
                        player1PanelAxieSpiritGradeRoots[i].SetActive(false);
                    }

                    player1PanelBackgroundFill[i].color = axieState.axie.axieBase.baseColor;

                    player1PanelPrimal1Roots[i].SetActive(false);
                    player1PanelPrimal2Roots[i].SetActive(false);

                    if (axieState.axie.primalCore != null
                     && axieState.axie.primalCore.primalCoreObj != null
                     && axieState.axie.primalCore.primalCoreObj.GetPrimalEffectBases().Count > 0)
                    {
                        List<PrimalEffectBaseObj> primalEffectBases = axieState.axie.primalCore.primalCoreObj.GetPrimalEffectBases();
                        for (int j = 0; j < primalEffectBases.Count; j++)
                        {
                            PrimalEffectType primalEffectType = primalEffectBases[j].GetEffectType();

                            if (j == 0)
                            {
                                player1PanelPrimal1EffectIcons[i].sprite = ResourceHelper.LoadEffectSprite(primalEffectType.ToString());
                                player1PanelPrimal1FactorTexts[i].text = string.Format(PrimalCoreDescHelper.GetPrimalEffectFactorFormat(primalEffectType), primalEffectBases[j].factor);
                                player1PanelPrimal1Roots[i].SetActive(true);
                            }
                            else if (j == 1)
                            {
                                player1PanelPrimal2EffectIcons[i].sprite = ResourceHelper.LoadEffectSprite(primalEffectType.ToString());
                                player1PanelPrimal2FactorTexts[i].text = string.Format(PrimalCoreDescHelper.GetPrimalEffectFactorFormat(primalEffectType), primalEffectBases[j].factor);
                                player1PanelPrimal2Roots[i].SetActive(true);
                            }
                        }

                        player1PanelPrimalEnchantRoots[i].SetActive(false);
                        PrimalCoreObj backendPrimalCore = axieState.axie.primalCore.primalCoreObj;
                        if (backendPrimalCore.primalEnchantBase != null
                        && StringUtil.IsNotBlank(backendPrimalCore.primalEnchantBase.id))
                        {
                            player1PanelPrimalEnchantIcons[i].sprite = ResourceHelper.LoadEnchantSprite(backendPrimalCore.primalEnchantBase.type.ToString());
                            player1PanelPrimalEnchantTexts[i].text = string.Format("{0}", backendPrimalCore.primalEnchantBase.factor);
                            player1PanelPrimalEnchantRoots[i].SetActive(true);
                        }
                    }
                    else
                    {
                        PrimalEffectType primalEffectType = PrimalEffectType.Damage;
                        player1PanelPrimal1EffectIcons[i].sprite = ResourceHelper.LoadEffectSprite(primalEffectType.ToString());
                        player1PanelPrimal1FactorTexts[i].text = string.Format(PrimalCoreDescHelper.GetPrimalEffectFactorFormat(primalEffectType), 0.3f);
                        player1PanelPrimal1Roots[i].SetActive(true);
                    }

                    player1AxiePanels[i].SetActive(true);

                    player1AxieTurnIndicators[i].SetActive(false);
                }
                else
                {
                    // Only this branch hides an empty slot's shadow along with its panel and
                    // indicators.
                    player1AxieShadows[i].SetActive(false);

                    player1AxiePanels[i].SetActive(false);

                    player1AxieTurnIndicators[i].SetActive(false);
                    player1AxiePanelTurnIndicators[i].SetActive(false);
                }

                i++;
            }
        }

        // Boss raid sits in this first test, so it gets the single-boss layout and never reaches
        // the wild hunt branch. Modes that match no branch leave player 2's widgets untouched.
        if (AxieSessionHelper.IsDojo() ||
            AxieSessionHelper.IsSparDojo() ||
            AxieSessionHelper.IsBossRaid())
        {
            retryButton.SetActive(false);

            i = 0;

            AxieState axieState = battleState.player2.axies[i];
            if (axieState.hasAxie == true)
            {
                axieState.turnIndicator = player2BossTurnIndicator;
                axieState.panelTurnIndicator = player2AxiePanelTurnIndicators[i];

                if (AxieSessionHelper.IsBossRaid())
                {
                    ChimeraMap bossChimeraMap = AxieDatabaseHelper.GetChimera(axieState.axie.image);
                    // A missing boss chimera logs an error and returns at once. The rest of player
                    // 2's panel is left unset, while the retry button has already been hidden.
                    if (bossChimeraMap == null)
                    {
                        Debug.LogError("Boss Raid chimera is missing for monster image: " + axieState.axie.image);
                        return;
                    }

                    // Mixer type, scale and chimera are all set before InitiateMix. The axie path
                    // sets the type back to Axie before mixing.
                    player2BossMixer.mixerType = MixerType.Chimera;
                    player2BossMixer.scale = BossRaidChimeraScale;
                    player2BossMixer.chimera = bossChimeraMap;
                    player2BossMixer.InitiateMix();
                }
                else
                {
                    player2BossMixer.mixerType = MixerType.Axie;
                    player2BossMixer.axie = axieState.axie;
                    player2BossMixer.InitiateMix();
                }

                axieState.mixerController = player2BossMixer;

                // The boss raid panel portrait is looked up again by image and drawn with the
                // chimera panel mixer. Other single-boss modes use the axie panel mixer.
                if (AxieSessionHelper.IsBossRaid())
                {
                    ChimeraMap chimeraMap = AxieDatabaseHelper.GetChimera(axieState.axie.image);
                    player2PanelChimeraMixers[i].chimera = chimeraMap;
                    player2PanelChimeraMixers[i].InitiateMix();
                }
                else
                {
                    player2PanelAxieMixers[i].axie = axieState.axie;
                    player2PanelAxieMixers[i].InitiateMix();
                }

                player2PanelAxieClassIcons[i].sprite = axieState.axie.axieBase.classSprite;
                player2PanelAxieClassIcons[i].enabled = true;

                player2PanelAxieLevels[i].text = axieState.axie.level.ToString();

                if (axieState.axie.spiritGrade > 0)
                {
                    player2PanelAxieSpiritGrades[i].text = axieState.axie.spiritGrade.ToString();
                    player2PanelAxieSpiritGradeRoots[i].SetActive(true);
                }
                else
                {
                    player2PanelAxieSpiritGradeRoots[i].SetActive(false);
                }

                player2PanelBackgroundFill[i].color = axieState.axie.axieBase.baseColor;

                player2PanelPrimal1Roots[i].SetActive(false);
                player2PanelPrimal2Roots[i].SetActive(false);

                if (axieState.axie.primalCore != null
                 && axieState.axie.primalCore.primalCoreObj != null
                 && axieState.axie.primalCore.primalCoreObj.GetPrimalEffectBases().Count > 0)
                {
                    List<PrimalEffectBaseObj> primalEffectBases = axieState.axie.primalCore.primalCoreObj.GetPrimalEffectBases();
                    for (int j = 0; j < primalEffectBases.Count; j++)
                    {
                        PrimalEffectType primalEffectType = primalEffectBases[j].GetEffectType();

                        if (j == 0)
                        {
                            player2PanelPrimal1EffectIcons[i].sprite = ResourceHelper.LoadEffectSprite(primalEffectType.ToString());
                            player2PanelPrimal1FactorTexts[i].text = string.Format(PrimalCoreDescHelper.GetPrimalEffectFactorFormat(primalEffectType), primalEffectBases[j].factor);
                            player2PanelPrimal1Roots[i].SetActive(true);
                        }
                        else if (j == 1)
                        {
                            player2PanelPrimal2EffectIcons[i].sprite = ResourceHelper.LoadEffectSprite(primalEffectType.ToString());
                            player2PanelPrimal2FactorTexts[i].text = string.Format(PrimalCoreDescHelper.GetPrimalEffectFactorFormat(primalEffectType), primalEffectBases[j].factor);
                            player2PanelPrimal2Roots[i].SetActive(true);
                        }
                    }

                    player2PanelPrimalEnchantRoots[i].SetActive(false);
                    PrimalCoreObj backendPrimalCore = axieState.axie.primalCore.primalCoreObj;
                    if (backendPrimalCore.primalEnchantBase != null
                    && StringUtil.IsNotBlank(backendPrimalCore.primalEnchantBase.id))
                    {
                        player2PanelPrimalEnchantIcons[i].sprite = ResourceHelper.LoadEnchantSprite(backendPrimalCore.primalEnchantBase.type.ToString());
                        player2PanelPrimalEnchantTexts[i].text = string.Format("{0}", backendPrimalCore.primalEnchantBase.factor);
                        player2PanelPrimalEnchantRoots[i].SetActive(true);
                    }
                }
                else
                {
                    PrimalEffectType primalEffectType = PrimalEffectType.Damage;
                    player2PanelPrimal1EffectIcons[i].sprite = ResourceHelper.LoadEffectSprite(primalEffectType.ToString());
                    player2PanelPrimal1FactorTexts[i].text = string.Format(PrimalCoreDescHelper.GetPrimalEffectFactorFormat(primalEffectType), 0.3f);
                    player2PanelPrimal1Roots[i].SetActive(true);
                }

                player2AxiePanels[i].SetActive(true);

                player2BossTurnIndicator.SetActive(false);
                player2AxiePanelTurnIndicators[i].SetActive(false);
            }
            else
            {
                player2AxiePanels[i].SetActive(false);

                player2BossTurnIndicator.SetActive(false);
                player2AxiePanelTurnIndicators[i].SetActive(false);
            }
        }
        else if (AxieSessionHelper.IsWildHunt())
        {
            // The retry button needs a CanvasGroup component. Wild hunt restores it to full alpha
            // and interactivity before showing it, whatever an earlier result screen left.
            CanvasGroup retryButtonGroup = retryButton.GetComponent<CanvasGroup>();
            retryButtonGroup.alpha = 1f;
            retryButtonGroup.interactable = true;
            retryButton.SetActive(true);

            i = 0;
            foreach (AxieState axieState in battleState.player2.axies)
            {
                if (axieState.hasAxie == true)
                {
                    axieState.turnIndicator = player2AxieTurnIndicators[i];
                    axieState.panelTurnIndicator = player2AxiePanelTurnIndicators[i];

                    // One chimera lookup feeds both the battle mixer and the panel mixer for the
                    // slot.
                    ChimeraMap chimeraMap = AxieDatabaseHelper.GetChimera(axieState.axie.image);
                    player2ChimeraMixers[i].chimera = chimeraMap;
                    player2ChimeraMixers[i].InitiateMix();
                    axieState.mixerController = player2ChimeraMixers[i];

                    player2PanelChimeraMixers[i].chimera = chimeraMap;
                    player2PanelChimeraMixers[i].InitiateMix();

                    player2PanelAxieClassIcons[i].sprite = axieState.axie.axieBase.classSprite;
                    player2PanelAxieClassIcons[i].enabled = true;

                    player2PanelAxieLevels[i].text = axieState.axie.level.ToString();

                    if (axieState.axie.spiritGrade > 0)
                    {
                        player2PanelAxieSpiritGrades[i].text = axieState.axie.spiritGrade.ToString();
                        player2PanelAxieSpiritGradeRoots[i].SetActive(true);
                    }
                    else
                    {
                        player2PanelAxieSpiritGradeRoots[i].SetActive(false);
                    }

                    player2PanelBackgroundFill[i].color = axieState.axie.axieBase.baseColor;

                    player2PanelPrimal1Roots[i].SetActive(false);
                    player2PanelPrimal2Roots[i].SetActive(false);

                    if (axieState.axie.primalCore != null
                     && axieState.axie.primalCore.primalCoreObj != null
                     && axieState.axie.primalCore.primalCoreObj.GetPrimalEffectBases().Count > 0)
                    {
                        List<PrimalEffectBaseObj> primalEffectBases = axieState.axie.primalCore.primalCoreObj.GetPrimalEffectBases();
                        for (int j = 0; j < primalEffectBases.Count; j++)
                        {
                            PrimalEffectType primalEffectType = primalEffectBases[j].GetEffectType();

                            if (j == 0)
                            {
                                player2PanelPrimal1EffectIcons[i].sprite = ResourceHelper.LoadEffectSprite(primalEffectType.ToString());
                                player2PanelPrimal1FactorTexts[i].text = string.Format(PrimalCoreDescHelper.GetPrimalEffectFactorFormat(primalEffectType), primalEffectBases[j].factor);
                                player2PanelPrimal1Roots[i].SetActive(true);
                            }
                            else if (j == 1)
                            {
                                player2PanelPrimal2EffectIcons[i].sprite = ResourceHelper.LoadEffectSprite(primalEffectType.ToString());
                                player2PanelPrimal2FactorTexts[i].text = string.Format(PrimalCoreDescHelper.GetPrimalEffectFactorFormat(primalEffectType), primalEffectBases[j].factor);
                                player2PanelPrimal2Roots[i].SetActive(true);
                            }
                        }

                        player2PanelPrimalEnchantRoots[i].SetActive(false);
                        PrimalCoreObj backendPrimalCore = axieState.axie.primalCore.primalCoreObj;
                        if (backendPrimalCore.primalEnchantBase != null
                        && StringUtil.IsNotBlank(backendPrimalCore.primalEnchantBase.id))
                        {
                            player2PanelPrimalEnchantIcons[i].sprite = ResourceHelper.LoadEnchantSprite(backendPrimalCore.primalEnchantBase.type.ToString());
                            player2PanelPrimalEnchantTexts[i].text = string.Format("{0}", backendPrimalCore.primalEnchantBase.factor);
                            player2PanelPrimalEnchantRoots[i].SetActive(true);
                        }
                    }
                    else
                    {
                        PrimalEffectType primalEffectType = PrimalEffectType.Damage;
                        player2PanelPrimal1EffectIcons[i].sprite = ResourceHelper.LoadEffectSprite(primalEffectType.ToString());
                        player2PanelPrimal1FactorTexts[i].text = string.Format(PrimalCoreDescHelper.GetPrimalEffectFactorFormat(primalEffectType), 0.3f);
                        player2PanelPrimal1Roots[i].SetActive(true);
                    }

                    player2AxiePanels[i].SetActive(true);

                    player2AxieTurnIndicators[i].SetActive(false);
                    player2AxiePanelTurnIndicators[i].SetActive(false);
                }
                else
                {
                    player2AxiePanels[i].SetActive(false);

                    player2AxieTurnIndicators[i].SetActive(false);
                    player2AxiePanelTurnIndicators[i].SetActive(false);
                }

                i++;
            }
        }
        else if (AxieSessionHelper.IsArena() ||
                 AxieSessionHelper.IsSparArena())
        {
            retryButton.SetActive(false);

            i = 0;
            foreach (AxieState axieState in battleState.player2.axies)
            {
                if (axieState.hasAxie == true)
                {
                    axieState.turnIndicator = player2AxieTurnIndicators[i];
                    axieState.panelTurnIndicator = player2AxiePanelTurnIndicators[i];
                    player2AxieMixers[i].axie = axieState.axie;
                    player2AxieMixers[i].InitiateMix();
                    axieState.mixerController = player2AxieMixers[i];

                    player2PanelAxieMixers[i].axie = axieState.axie;
                    player2PanelAxieMixers[i].InitiateMix();

                    player2PanelAxieClassIcons[i].sprite = axieState.axie.axieBase.classSprite;
                    player2PanelAxieClassIcons[i].enabled = true;

                    player2PanelAxieLevels[i].text = axieState.axie.level.ToString();

                    if (axieState.axie.spiritGrade > 0)
                    {
                        player2PanelAxieSpiritGrades[i].text = axieState.axie.spiritGrade.ToString();
                        player2PanelAxieSpiritGradeRoots[i].SetActive(true);
                    }
                    else
                    {
                        player2PanelAxieSpiritGradeRoots[i].SetActive(false);
                    }

                    player2PanelBackgroundFill[i].color = axieState.axie.axieBase.baseColor;

                    player2PanelPrimal1Roots[i].SetActive(false);
                    player2PanelPrimal2Roots[i].SetActive(false);

                    if (axieState.axie.primalCore != null
                     && axieState.axie.primalCore.primalCoreObj != null
                     && axieState.axie.primalCore.primalCoreObj.GetPrimalEffectBases().Count > 0)
                    {
                        List<PrimalEffectBaseObj> primalEffectBases = axieState.axie.primalCore.primalCoreObj.GetPrimalEffectBases();
                        for (int j = 0; j < primalEffectBases.Count; j++)
                        {
                            PrimalEffectType primalEffectType = primalEffectBases[j].GetEffectType();

                            if (j == 0)
                            {
                                player2PanelPrimal1EffectIcons[i].sprite = ResourceHelper.LoadEffectSprite(primalEffectType.ToString());
                                player2PanelPrimal1FactorTexts[i].text = string.Format(PrimalCoreDescHelper.GetPrimalEffectFactorFormat(primalEffectType), primalEffectBases[j].factor);
                                player2PanelPrimal1Roots[i].SetActive(true);
                            }
                            else if (j == 1)
                            {
                                player2PanelPrimal2EffectIcons[i].sprite = ResourceHelper.LoadEffectSprite(primalEffectType.ToString());
                                player2PanelPrimal2FactorTexts[i].text = string.Format(PrimalCoreDescHelper.GetPrimalEffectFactorFormat(primalEffectType), primalEffectBases[j].factor);
                                player2PanelPrimal2Roots[i].SetActive(true);
                            }
                        }

                        player2PanelPrimalEnchantRoots[i].SetActive(false);
                        PrimalCoreObj backendPrimalCore = axieState.axie.primalCore.primalCoreObj;
                        if (backendPrimalCore.primalEnchantBase != null
                        && StringUtil.IsNotBlank(backendPrimalCore.primalEnchantBase.id))
                        {
                            player2PanelPrimalEnchantIcons[i].sprite = ResourceHelper.LoadEnchantSprite(backendPrimalCore.primalEnchantBase.type.ToString());
                            player2PanelPrimalEnchantTexts[i].text = string.Format("{0}", backendPrimalCore.primalEnchantBase.factor);
                            player2PanelPrimalEnchantRoots[i].SetActive(true);
                        }
                    }
                    else
                    {
                        PrimalEffectType primalEffectType = PrimalEffectType.Damage;
                        player2PanelPrimal1EffectIcons[i].sprite = ResourceHelper.LoadEffectSprite(primalEffectType.ToString());
                        player2PanelPrimal1FactorTexts[i].text = string.Format(PrimalCoreDescHelper.GetPrimalEffectFactorFormat(primalEffectType), 0.3f);
                        player2PanelPrimal1Roots[i].SetActive(true);
                    }

                    player2AxiePanels[i].SetActive(true);

                    player2AxieTurnIndicators[i].SetActive(false);
                    player2AxiePanelTurnIndicators[i].SetActive(false);
                }
                else
                {
                    player2AxiePanels[i].SetActive(false);

                    player2AxieTurnIndicators[i].SetActive(false);
                    player2AxiePanelTurnIndicators[i].SetActive(false);
                }

                i++;
            }
        }

        i = 0;
    }

    /// <summary>
    /// Turns on only the indicators of the AxieState equal to currentAxie, on both sides, and turns
    /// every other one off. Null indicators are skipped, which covers slots LoadAxieImages never
    /// bound, such as empty slots and dojo player 1 slots after 0.
    /// </summary>
    public void SetAxieTurnIndicator(AxieState currentAxie)
    {
        foreach (AxieState axieState in battleState.player1.axies)
        {
            if (axieState.turnIndicator != null)
            {
                if (axieState.Equals(currentAxie))
                {
                    axieState.turnIndicator.SetActive(true);
                }
                else
                {
                    axieState.turnIndicator.SetActive(false);
                }
            }

            if (axieState.panelTurnIndicator != null)
            {
                if (axieState.Equals(currentAxie))
                {
                    axieState.panelTurnIndicator.SetActive(true);
                }
                else
                {
                    axieState.panelTurnIndicator.SetActive(false);
                }
            }
        }

        foreach (AxieState axieState in battleState.player2.axies)
        {
            if (axieState.turnIndicator != null)
            {
                if (axieState.Equals(currentAxie))
                {
                    axieState.turnIndicator.SetActive(true);
                }
                else
                {
                    axieState.turnIndicator.SetActive(false);
                }
            }

            if (axieState.panelTurnIndicator != null)
            {
                if (axieState.Equals(currentAxie))
                {
                    axieState.panelTurnIndicator.SetActive(true);
                }
                else
                {
                    axieState.panelTurnIndicator.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Converts count and maxCount into a 0..1 target. For example, 3 of 10 gives 0.3, and a
    /// maxCount of 0 or less is treated as 1. The displayed value is moved only by
    /// UpdateLoadingProgress, so here the text just repeats the current displayed progress.
    /// </summary>
    public void SyncLoadingUI(int count, int maxCount)
    {
        if (loadingPanel == null)
        {
            return;
        }

        int safeMaxCount = Mathf.Max(1, maxCount);
        float targetProgress = Mathf.Clamp01(count / (float)safeMaxCount);

        // A count of zero or less restarts the bar: the displayed value, target and hide flag are
        // reset, and the slider snaps to empty, so the bar never animates backwards from a
        // previous load.
        if (count <= 0)
        {
            loadingDisplayedProgress = 0f;
            loadingTargetProgress = 0f;
            loadingHidePending = false;
            ApplyLoadingProgressImmediate(0f);
        }

        loadingPanel.SetActive(true);
        loadingTargetProgress = targetProgress;
        // Reaching maxCount marks the panel for hiding; UpdateLoadingProgress closes it once the
        // bar has visibly filled.
        loadingHidePending = count >= safeMaxCount;

        if (loadingHidePending)
        {
            // Always animate into the final segment instead of snapping to full cache progress.
            loadingTargetProgress = 1f;
        }

        UpdateLoadingText(loadingDisplayedProgress);
    }

    /// <summary>
    /// Null data logs an error and leaves the texts unchanged. Negative or missing damage becomes
    /// 0. The boss counts as defeated if any one of three holds: the data reports derivedCleared,
    /// the raid reports IsCleared, or maxHp is positive and the remaining HP is at or below zero.
    /// </summary>
    public void PrepareBossRaidEndGame(BossRaidData data)
    {
        if (data == null)
        {
            Debug.LogError("Cannot prepare Boss Raid result without backend data.");
            return;
        }

        int damageDealt = data.battleSession != null
            ? Mathf.Max(0, data.battleSession.damageDealt)
            : 0;
        int maxHp = Mathf.Max(0, data.GetMaxHp());
        int remainingHp = data.GetRemainingHp();
        bool bossDefeated = data.derivedCleared || (data.bossRaid != null && data.bossRaid.IsCleared()) || (maxHp > 0 && remainingHp <= 0);
        // A defeated boss always shows 0 HP; otherwise the remaining HP is clamped to 0..maxHp.
        // For example, with maxHp 1000, a remaining value of -50 shows "0 / 1,000", and 1200 on an
        // undefeated boss shows "1,000 / 1,000".
        int displayedRemainingHp = bossDefeated ? 0 : Mathf.Clamp(remainingHp, 0, maxHp);
        // attemptWon is true only when a battle session exists and its result equals 1.
        bool attemptWon = data.battleSession != null && data.battleSession.result == 1;

        if (bossRaidResultTitleText != null)
        {
            // "VICTORY" when the boss is defeated, "DEFEATED" when any damage landed or the
            // attempt was won, and "ATTEMPT FAILED" otherwise.
            bossRaidResultTitleText.text = bossDefeated
                ? "VICTORY"
                : ((damageDealt > 0 || attemptWon) ? "DEFEATED" : "ATTEMPT FAILED");
        }

        if (bossRaidResultDescriptionText != null)
        {
            bossRaidResultDescriptionText.text = GetBossRaidResultDescription(bossDefeated, attemptWon, damageDealt);
        }

        if (bossRaidResultDamageText != null)
        {
            bossRaidResultDamageText.text = damageDealt.ToString("N0") + " DAMAGE";
        }

        if (bossRaidResultHpText != null)
        {
            bossRaidResultHpText.text = "RAID HP  " + displayedRemainingHp.ToString("N0") + " / " + maxHp.ToString("N0");
        }

        if (bossRaidResultAttemptsText != null)
        {
            bossRaidResultAttemptsText.text = data.weeklyAttemptsRemaining.ToString("N0") + " ATTEMPTS REMAINING";
        }

        if (bossRaidResultStatusText != null)
        {
            bossRaidResultStatusText.text = bossDefeated
                ? "Return to the raid to claim available rewards."
                : "Return to the raid to view the latest shared progress.";
        }
    }

    /// <summary>
    /// Checks run in order: a cleared raid first, then zero damage, then the attempt outcome. A won
    /// attempt with no damage therefore still gets the no-damage text.
    /// </summary>
    private string GetBossRaidResultDescription(bool raidCleared, bool attemptWon, int damage)
    {
        if (raidCleared)
        {
            return "The shared raid boss has been defeated.";
        }

        if (damage <= 0)
        {
            return "Your team was defeated before dealing raid damage.";
        }

        return attemptWon
            ? "The encounter boss was defeated and your damage was recorded."
            : "Your team was defeated, but its raid damage was recorded.";
    }

    /// <summary>
    /// Runs every frame from Update. The boss counter and mana core steps guard against missing
    /// data; the other four dereference battleState and both players directly.
    /// </summary>
    public void SyncVariableUI()
    {
        SyncResourcesNumbers();
        SyncHealthNumbers();
        SyncBossDamageCounter();
        SyncSkillReqNumbers();
        SyncSkillCast();
        SyncManaCoreIndicators();
    }

    private void SyncManaCoreIndicators()
    {
        SyncPlayerManaCoreIndicators(
            battleState.player1,
            player1PanelManaCoreRoots,
            player1PanelManaCoreIcons,
            player1PanelManaCoreChargeTexts,
            player1PanelManaCoreTierTexts,
            player1PanelManaCoreEffectIcons,
            player1PanelManaCoreFactorTexts);

        SyncPlayerManaCoreIndicators(
            battleState.player2,
            player2PanelManaCoreRoots,
            player2PanelManaCoreIcons,
            player2PanelManaCoreChargeTexts,
            player2PanelManaCoreTierTexts,
            player2PanelManaCoreEffectIcons,
            player2PanelManaCoreFactorTexts);
    }

    /// <summary>
    /// Loops over the widget slots, not the axies. A slot beyond the player's axie count, or whose
    /// mana core has no base or an empty base name, is hidden and skipped. Each of the other lists
    /// is null- and bounds-checked separately, so any of them may be shorter than roots.
    /// </summary>
    private void SyncPlayerManaCoreIndicators(
        PlayerState playerState,
        List<GameObject> roots,
        List<Image> manaCoreIcons,
        List<TextMeshProUGUI> chargeTexts,
        List<TextMeshProUGUI> tierTexts,
        List<Image> effectIcons,
        List<TextMeshProUGUI> factorTexts)
    {
        if (playerState == null || playerState.axies == null || roots == null)
        {
            return;
        }

        for (int i = 0; i < roots.Count; i++)
        {
            AxieState axieState = i < playerState.axies.Count ? playerState.axies[i] : null;
            ManaCoreObj manaCoreObj = axieState != null && axieState.axie != null ? axieState.axie.manaCore : null;
            bool hasMana = manaCoreObj != null
                && manaCoreObj.manaCoreBase != null
                && !string.IsNullOrEmpty(manaCoreObj.manaCoreBase.name);

            if (roots[i] != null)
            {
                roots[i].SetActive(hasMana);
            }

            if (!hasMana)
            {
                continue;
            }

            int manaCharge = axieState.GetManaCoreCharge();
            List<ManaCoreEffectBaseObj> activeEffects = axieState.GetManaCoreActiveEffects();
            // Only the first active effect decides the shown icon and colour. When nothing is
            // active, GetDisplayedManaCoreEffectType falls back to the core's configured effects.
            ManaCoreEffectBaseObj activeManaCoreEffect = activeEffects.Count > 0 ? activeEffects[0] : null;
            ManaCoreEffectBaseObj nextManaCoreEffect = GetNextManaCoreEffect(axieState);
            ManaCoreEffectType displayedManaCoreEffectType = GetDisplayedManaCoreEffectType(axieState, activeManaCoreEffect);
            Color manaCoreEffectColor = GetManaCoreEffectColor(displayedManaCoreEffectType);

            if (manaCoreIcons != null && i < manaCoreIcons.Count && manaCoreIcons[i] != null)
            {
                manaCoreIcons[i].sprite = ResourceHelper.LoadManaSprite(manaCoreObj.manaCoreBase.name);
                manaCoreIcons[i].gameObject.SetActive(manaCoreIcons[i].sprite != null);
            }

            if (chargeTexts != null && i < chargeTexts.Count && chargeTexts[i] != null)
            {
                // Shows the charge against the next unmet threshold, or "MAX" when none is left.
                // For example, with thresholds 5, 10 and 15, a charge of 7 shows "7/10" and a
                // charge of 15 shows "15/MAX".
                chargeTexts[i].text = nextManaCoreEffect != null
                    ? manaCharge.ToString() + "/" + nextManaCoreEffect.threshold.ToString()
                    : manaCharge.ToString() + "/MAX";
            }

            if (tierTexts != null && i < tierTexts.Count && tierTexts[i] != null)
            {
                tierTexts[i].text = "T" + GetManaCoreTierIndex(axieState).ToString();
            }

            if (factorTexts != null && i < factorTexts.Count && factorTexts[i] != null)
            {
                factorTexts[i].text = FormatManaCoreEffects(activeEffects);
                // The effect colour applies only with exactly one active effect. "NO BUFF" and
                // lists of several effects are drawn in white.
                factorTexts[i].color = activeEffects.Count == 1 ? manaCoreEffectColor : Color.white;
            }

            if (effectIcons != null && i < effectIcons.Count && effectIcons[i] != null)
            {
                effectIcons[i].sprite = GetManaCoreEffectSprite(displayedManaCoreEffectType);
                effectIcons[i].color = manaCoreEffectColor;
                // The icon is hidden when no sprite is found, which always happens for the None
                // type.
                effectIcons[i].gameObject.SetActive(effectIcons[i].sprite != null);
            }
        }
    }

    /// <summary>
    /// With an active effect, its type wins. Otherwise the core's configured effects decide: any
    /// Damage entry returns Damage at once, then Heal if present, then Shield, and None when there
    /// is no core or no matching entry.
    /// </summary>
    private ManaCoreEffectType GetDisplayedManaCoreEffectType(AxieState axieState, ManaCoreEffectBaseObj activeEffect)
    {
        if (activeEffect != null)
        {
            return activeEffect.GetEffectType();
        }

        if (axieState == null
            || axieState.axie == null
            || axieState.axie.manaCore == null)
        {
            return ManaCoreEffectType.None;
        }

        bool hasHeal = false;
        bool hasShield = false;

        foreach (ManaCoreEffectBaseObj effectBase in axieState.axie.manaCore.GetManaCoreEffectBases())
        {
            if (effectBase == null)
            {
                continue;
            }

            ManaCoreEffectType effectType = effectBase.GetEffectType();
            if (effectType == ManaCoreEffectType.Damage)
            {
                return ManaCoreEffectType.Damage;
            }

            hasHeal = hasHeal || effectType == ManaCoreEffectType.Heal;
            hasShield = hasShield || effectType == ManaCoreEffectType.Shield;
        }

        if (hasHeal)
        {
            return ManaCoreEffectType.Heal;
        }

        if (hasShield)
        {
            return ManaCoreEffectType.Shield;
        }

        return ManaCoreEffectType.None;
    }

    /// <summary>
    /// Builds one label per non-null effect, joined by two spaces. Damage is shortened to "DMG",
    /// and other types use their upper-case enum name. For example, factors 0.25 and 0.1 for Damage
    /// and Heal give "DMG +25%  HEAL +10%". An empty or all-null list gives "NO BUFF".
    /// </summary>
    private string FormatManaCoreEffects(List<ManaCoreEffectBaseObj> activeEffects)
    {
        if (activeEffects == null || activeEffects.Count == 0)
        {
            return "NO BUFF";
        }

        List<string> labels = new List<string>();
        foreach (ManaCoreEffectBaseObj effectBase in activeEffects)
        {
            if (effectBase == null)
            {
                continue;
            }

            ManaCoreEffectType effectType = effectBase.GetEffectType();
            string label = effectType == ManaCoreEffectType.Damage ? "DMG" : effectType.ToString().ToUpperInvariant();
            labels.Add(label + " +" + string.Format("{0:0%}", effectBase.factor));
        }

        return labels.Count > 0 ? string.Join("  ", labels.ToArray()) : "NO BUFF";
    }

    /// <summary>
    /// Gives a fixed colour to each of Damage, Heal and Shield, and one fallback colour to None and
    /// any other type.
    /// </summary>
    private Color GetManaCoreEffectColor(ManaCoreEffectType effectType)
    {
        switch (effectType)
        {
            case ManaCoreEffectType.Damage:
                return new Color32(255, 153, 32, 255);
            case ManaCoreEffectType.Heal:
                return new Color32(112, 232, 72, 255);
            case ManaCoreEffectType.Shield:
                return new Color32(48, 214, 255, 255);
            default:
                return new Color32(190, 200, 215, 255);
        }
    }

    /// <summary>
    /// Loads "Stats/" plus the enum name from Resources on first use and caches the result, even a
    /// null one, so a missing sprite is not searched for again.
    /// </summary>
    private Sprite GetManaCoreEffectSprite(ManaCoreEffectType effectType)
    {
        if (effectType == ManaCoreEffectType.None)
        {
            return null;
        }

        Sprite sprite;
        if (!manaCoreEffectSpriteCache.TryGetValue(effectType, out sprite))
        {
            sprite = Resources.Load<Sprite>("Stats/" + effectType.ToString());
            manaCoreEffectSpriteCache[effectType] = sprite;
        }

        return sprite;
    }

    /// <summary>
    /// Returns the effect with the smallest threshold strictly above the current charge, or null
    /// once every threshold has been reached. Start-gain effects are included, and on a tie the
    /// earlier entry is kept.
    /// </summary>
    private ManaCoreEffectBaseObj GetNextManaCoreEffect(AxieState axieState)
    {
        int manaCharge = axieState.GetManaCoreCharge();
        ManaCoreEffectBaseObj nextEffect = null;
        foreach (ManaCoreEffectBaseObj effectBase in axieState.axie.manaCore.GetManaCoreEffectBases())
        {
            if (effectBase == null || effectBase.threshold <= manaCharge)
            {
                continue;
            }

            if (nextEffect == null || effectBase.threshold < nextEffect.threshold)
            {
                nextEffect = effectBase;
            }
        }

        return nextEffect;
    }

    /// <summary>
    /// Counts the distinct thresholds the charge has reached, leaving out start-gain effects. For
    /// example, thresholds 5, 5 and 10 with a charge of 7 give tier 1. The duplicate check compares
    /// against every earlier non-null entry, start-gain ones included.
    /// </summary>
    private int GetManaCoreTierIndex(AxieState axieState)
    {
        if (axieState == null
            || axieState.axie == null
            || axieState.axie.manaCore == null)
        {
            return 0;
        }

        List<ManaCoreEffectBaseObj> effects = axieState.axie.manaCore.GetManaCoreEffectBases();
        int manaCharge = axieState.GetManaCoreCharge();
        int tierIndex = 0;

        for (int i = 0; i < effects.Count; i++)
        {
            ManaCoreEffectBaseObj effectBase = effects[i];
            if (effectBase == null
                || effectBase.IsStartGainEffect()
                || effectBase.threshold > manaCharge)
            {
                continue;
            }

            bool duplicateThreshold = false;
            for (int j = 0; j < i; j++)
            {
                ManaCoreEffectBaseObj previousEffect = effects[j];
                if (previousEffect != null && previousEffect.threshold == effectBase.threshold)
                {
                    duplicateThreshold = true;
                    break;
                }
            }

            if (!duplicateThreshold)
            {
                tierIndex++;
            }
        }

        return tierIndex;
    }

    /// <summary>
    /// Loops over each player's resources array, so the amount text lists must be at least as long
    /// as it.
    /// </summary>
    private void SyncResourcesNumbers()
    {
        for (int i = 0; i < battleState.player1.resources.Length; i++)
        {
            int amount = battleState.player1.resources[i];
            player1ResourceAmounts[i].text = amount.ToString();
        }

        for (int i = 0; i < battleState.player2.resources.Length; i++)
        {
            int amount = battleState.player2.resources[i];
            player2ResourceAmounts[i].text = amount.ToString();
        }
    }

    private void SyncHealthNumbers()
    {
        // The shield panel appears only while the shield is above zero; its text is written only
        // then.
        if (battleState.player1.currentShield > 0)
        {
            player1ShieldPanel.SetActive(true);
            player1ShieldText.text = battleState.player1.currentShield.ToString();
        }
        else
        {
            player1ShieldPanel.SetActive(false);
        }

        player1HealthAmount.text = battleState.player1.currentHealth.ToString() + "/" + battleState.player1.maxHealth.ToString();
        player1HealthSlider.minValue = 0;
        player1HealthSlider.maxValue = battleState.player1.maxHealth;
        player1HealthSlider.value = battleState.player1.currentHealth;

        if (battleState.player2.currentShield > 0)
        {
            player2ShieldPanel.SetActive(true);
            player2ShieldText.text = battleState.player2.currentShield.ToString();
        }
        else
        {
            player2ShieldPanel.SetActive(false);
        }

        int bossCurrentHealth = battleState.player2.currentHealth;
        int bossMaxHealth = battleState.player2.maxHealth;
        // In boss raid, the raid's shared maximum HP replaces the battle's, and current health is
        // clamped to it. For example, 5000 health against a raid maximum of 3000 shows
        // "3000/3000". Without a positive raid maximum, the battle values are used.
        if (AxieSessionHelper.IsBossRaid())
        {
            BossRaidData bossRaidData = AxieSessionHelper.GetBossRaidContext();
            if (bossRaidData != null && bossRaidData.GetMaxHp() > 0)
            {
                bossMaxHealth = bossRaidData.GetMaxHp();
                bossCurrentHealth = Mathf.Clamp(battleState.player2.currentHealth, 0, bossMaxHealth);
            }
        }

        player2HealthAmount.text = bossCurrentHealth.ToString() + "/" + bossMaxHealth.ToString();
        player2HealthSlider.minValue = 0;
        player2HealthSlider.maxValue = bossMaxHealth;
        player2HealthSlider.value = bossCurrentHealth;
    }

    /// <summary>
    /// Each slider's range is the requirement plus a buffer of 10% of it, rounded with
    /// Mathf.RoundToInt. For example, a requirement of 10 gives a buffer of 1 and a maximum of 11:
    /// holding 4 draws 5 of 11, and holding 10 or more draws a full 11. The text always shows the
    /// unbuffered amount against the requirement.
    /// </summary>
    private void SyncSkillReqNumbers()
    {
        // Resources and gem modifiers are indexed by casting AxieGemType to int, so both arrays
        // must follow the enum's order.
        int player1MoonAmount = battleState.player1.resources[(int)AxieGemType.Moon];
        int player1StarAmount = battleState.player1.resources[(int)AxieGemType.Star];
        int player1SunAmount = battleState.player1.resources[(int)AxieGemType.Sun];
        for (int i = 0; i < battleState.player1.axies.Count; i++)
        {
            AxieState axieState = battleState.player1.axies[i];

            int moonRequirement = axieState.realTimeSkillRequirement.gemModifiers[(int)AxieGemType.Moon];
            int starRequirement = axieState.realTimeSkillRequirement.gemModifiers[(int)AxieGemType.Star];
            int sunRequirement = axieState.realTimeSkillRequirement.gemModifiers[(int)AxieGemType.Sun];

            int moonBufferValue = Mathf.RoundToInt(moonRequirement * 0.1f);
            int starBufferValue = Mathf.RoundToInt(starRequirement * 0.1f);
            int sunBufferValue = Mathf.RoundToInt(sunRequirement * 0.1f);

            int moonBufferRequirement = moonRequirement + moonBufferValue;
            int starBufferRequirement = starRequirement + starBufferValue;
            int sunBufferRequirement = sunRequirement + sunBufferValue;

            player1MoonSkillSlider[i].minValue = 0;
            player1MoonSkillSlider[i].maxValue = moonBufferRequirement;

            // A zero requirement hides the slider and clears its text. The range is then reset to
            // a full 1 of 1, overriding the buffered maximum set just above.
            if (moonRequirement == 0)
            {
                player1MoonSkillSlider[i].gameObject.SetActive(false);
                player1MoonSkillAmount[i].text = "";

                player1MoonSkillSlider[i].maxValue = 1;
                player1MoonSkillSlider[i].value = 1;
            }
            else
            {
                player1MoonSkillSlider[i].gameObject.SetActive(true);

                if (player1MoonAmount >= moonRequirement)
                {
                    player1MoonSkillAmount[i].text = player1MoonAmount.ToString() + "/" + moonRequirement.ToString();
                    player1MoonSkillSlider[i].value = moonBufferRequirement;
                }
                else
                {
                    player1MoonSkillAmount[i].text = player1MoonAmount.ToString() + "/" + moonRequirement.ToString();
                    player1MoonSkillSlider[i].value = player1MoonAmount + moonBufferValue;
                }
            }

            player1StarSkillSlider[i].minValue = 0;
            player1StarSkillSlider[i].maxValue = starBufferRequirement;

            if (starRequirement == 0)
            {
                player1StarSkillSlider[i].gameObject.SetActive(false);
                player1StarSkillAmount[i].text = "";

                player1StarSkillSlider[i].maxValue = 1;
                player1StarSkillSlider[i].value = 1;
            }
            else
            {
                player1StarSkillSlider[i].gameObject.SetActive(true);

                if (player1StarAmount >= starRequirement)
                {
                    player1StarSkillAmount[i].text = player1StarAmount.ToString() + "/" + starRequirement.ToString();
                    player1StarSkillSlider[i].value = starBufferRequirement;
                }
                else
                {
                    player1StarSkillAmount[i].text = player1StarAmount.ToString() + "/" + starRequirement.ToString();
                    player1StarSkillSlider[i].value = player1StarAmount + starBufferValue;
                }
            }

            player1SunSkillSlider[i].minValue = 0;
            player1SunSkillSlider[i].maxValue = sunBufferRequirement;

            if (sunRequirement == 0)
            {
                player1SunSkillSlider[i].gameObject.SetActive(false);
                player1SunSkillAmount[i].text = "";

                player1SunSkillSlider[i].maxValue = 1;
                player1SunSkillSlider[i].value = 1;
            }
            else
            {
                player1SunSkillSlider[i].gameObject.SetActive(true);

                if (player1SunAmount >= sunRequirement)
                {
                    player1SunSkillAmount[i].text = player1SunAmount.ToString() + "/" + sunRequirement.ToString();
                    player1SunSkillSlider[i].value = sunBufferRequirement;
                }
                else
                {
                    player1SunSkillAmount[i].text = player1SunAmount.ToString() + "/" + sunRequirement.ToString();
                    player1SunSkillSlider[i].value = player1SunAmount + sunBufferValue;
                }
            }
        }

        // Player 2 repeats the same buffered calculation with its own resources and widget arrays.
        int player2MoonAmount = battleState.player2.resources[(int)AxieGemType.Moon];
        int player2StarAmount = battleState.player2.resources[(int)AxieGemType.Star];
        int player2SunAmount = battleState.player2.resources[(int)AxieGemType.Sun];
        for (int i = 0; i < battleState.player2.axies.Count; i++)
        {
            AxieState axieState = battleState.player2.axies[i];

            int moonRequirement = axieState.realTimeSkillRequirement.gemModifiers[(int)AxieGemType.Moon];
            int starRequirement = axieState.realTimeSkillRequirement.gemModifiers[(int)AxieGemType.Star];
            int sunRequirement = axieState.realTimeSkillRequirement.gemModifiers[(int)AxieGemType.Sun];

            int moonBufferValue = Mathf.RoundToInt(moonRequirement * 0.1f);
            int starBufferValue = Mathf.RoundToInt(starRequirement * 0.1f);
            int sunBufferValue = Mathf.RoundToInt(sunRequirement * 0.1f);

            int moonBufferRequirement = moonRequirement + moonBufferValue;
            int starBufferRequirement = starRequirement + starBufferValue;
            int sunBufferRequirement = sunRequirement + sunBufferValue;

            player2MoonSkillSlider[i].minValue = 0;
            player2MoonSkillSlider[i].maxValue = moonBufferRequirement;

            if (moonRequirement == 0)
            {
                player2MoonSkillSlider[i].gameObject.SetActive(false);
                player2MoonSkillAmount[i].text = "";

                player2MoonSkillSlider[i].maxValue = 1;
                player2MoonSkillSlider[i].value = 1;
            }
            else
            {
                player2MoonSkillSlider[i].gameObject.SetActive(true);

                if (player2MoonAmount >= moonRequirement)
                {
                    player2MoonSkillAmount[i].text = player2MoonAmount.ToString() + "/" + moonRequirement.ToString();
                    player2MoonSkillSlider[i].value = moonBufferRequirement;
                }
                else
                {
                    player2MoonSkillAmount[i].text = player2MoonAmount.ToString() + "/" + moonRequirement.ToString();
                    player2MoonSkillSlider[i].value = player2MoonAmount + moonBufferValue;
                }
            }

            player2StarSkillSlider[i].minValue = 0;
            player2StarSkillSlider[i].maxValue = starBufferRequirement;

            if (starRequirement == 0)
            {
                player2StarSkillSlider[i].gameObject.SetActive(false);
                player2StarSkillAmount[i].text = "";

                player2StarSkillSlider[i].maxValue = 1;
                player2StarSkillSlider[i].value = 1;
            }
            else
            {
                player2StarSkillSlider[i].gameObject.SetActive(true);

                if (player2StarAmount >= starRequirement)
                {
                    player2StarSkillAmount[i].text = player2StarAmount.ToString() + "/" + starRequirement.ToString();
                    player2StarSkillSlider[i].value = starBufferRequirement;
                }
                else
                {
                    player2StarSkillAmount[i].text = player2StarAmount.ToString() + "/" + starRequirement.ToString();
                    player2StarSkillSlider[i].value = player2StarAmount + starBufferValue;
                }
            }

            player2SunSkillSlider[i].minValue = 0;
            player2SunSkillSlider[i].maxValue = sunBufferRequirement;

            if (sunRequirement == 0)
            {
                player2SunSkillSlider[i].gameObject.SetActive(false);
                player2SunSkillAmount[i].text = "";

                player2SunSkillSlider[i].maxValue = 1;
                player2SunSkillSlider[i].value = 1;
            }
            else
            {
                player2SunSkillSlider[i].gameObject.SetActive(true);

                if (player2SunAmount >= sunRequirement)
                {
                    player2SunSkillAmount[i].text = player2SunAmount.ToString() + "/" + sunRequirement.ToString();
                    player2SunSkillSlider[i].value = sunBufferRequirement;
                }
                else
                {
                    player2SunSkillAmount[i].text = player2SunAmount.ToString() + "/" + sunRequirement.ToString();
                    player2SunSkillSlider[i].value = player2SunAmount + sunBufferValue;
                }
            }
        }
    }

    /// <summary>
    /// Writes values that stay fixed for the battle: names, profile icons and the background group.
    /// Player 1's icon always comes from the session. Player 2's icon depends on the mode, with
    /// wild hunt and boss raid sharing wildHuntIcon.
    /// </summary>
    public void SyncStaticUI()
    {
        player1Name.text = battleState.player1.playerName;

        player2Name.text = battleState.player2.playerName;

        AxieDatabaseHelper.GetGlobalProfileIconList();
        string profileIconId = AxieSessionHelper.GetProfileIconId();
        player1ProfileIcon.sprite = ResourceHelper.LoadProfileIconSprite(profileIconId);
        if (AxieSessionHelper.IsWildHunt() || AxieSessionHelper.IsBossRaid())
        {
            ChimeraMap chimeraMap = AxieDatabaseHelper.GetChimera(battleState.player2.axies[0].axie.image);
            player2ProfileIcon.sprite = wildHuntIcon;
        }
        else if (AxieSessionHelper.IsArena())
        {
            string opponentProfileIconId = AxieSessionHelper.GetDefArenaProfile().AccountWallet.profileIconId;
            player2ProfileIcon.sprite = ResourceHelper.LoadProfileIconSprite(opponentProfileIconId);
        }
        else if (AxieSessionHelper.IsSparArena())
        {
            string opponentProfileIconId = AxieSessionHelper.GetAccountWallet().profileIconId;
            player2ProfileIcon.sprite = ResourceHelper.LoadProfileIconSprite(opponentProfileIconId);
        }
        else if (AxieSessionHelper.IsDojo() ||
                 AxieSessionHelper.IsSparDojo())
        {
            player2ProfileIcon.sprite = dojoIcon;
        }

        // Boss raid is checked first and gets its own background. Each recognised mode activates
        // exactly one group; other modes leave all groups as they were. Only
        // bossRaidBackgroundGroup is null-checked.
        if (AxieSessionHelper.IsBossRaid())
        {
            dojoBackgroundGroup.SetActive(false);
            wildHuntBackgroundGroup.SetActive(false);
            arenaBackgroundGroup.SetActive(false);
            if (bossRaidBackgroundGroup != null)
            {
                bossRaidBackgroundGroup.SetActive(true);
            }
        }
        else if (AxieSessionHelper.IsDojo() ||
                 AxieSessionHelper.IsSparDojo())
        {
            dojoBackgroundGroup.SetActive(true);
            wildHuntBackgroundGroup.SetActive(false);
            arenaBackgroundGroup.SetActive(false);
            if (bossRaidBackgroundGroup != null)
            {
                bossRaidBackgroundGroup.SetActive(false);
            }
        }
        else if (AxieSessionHelper.IsWildHunt())
        {
            dojoBackgroundGroup.SetActive(false);
            wildHuntBackgroundGroup.SetActive(true);
            arenaBackgroundGroup.SetActive(false);
            if (bossRaidBackgroundGroup != null)
            {
                bossRaidBackgroundGroup.SetActive(false);
            }
        }
        else if (AxieSessionHelper.IsArena() ||
                 AxieSessionHelper.IsSparArena())
        {
            dojoBackgroundGroup.SetActive(false);
            wildHuntBackgroundGroup.SetActive(false);
            arenaBackgroundGroup.SetActive(true);
            if (bossRaidBackgroundGroup != null)
            {
                bossRaidBackgroundGroup.SetActive(false);
            }
        }
    }

    /// <summary>
    /// While the primary input is active, only the current axie with a ready skill gets its glow,
    /// ready text and an interactable cast button; every other slot is turned off. While input is
    /// inactive, every slot is off. Player 2 has no cast controls.
    /// </summary>
    private void SyncSkillCast()
    {
        if (primaryInputController.isActive == true)
        {
            for (int i = 0; i < battleState.player1.axies.Count; i++)
            {
                if (battleState.player1.axies[i].skillReady == true && battleState.currentAxie.Equals(battleState.player1.axies[i]))
                {
                    player1SkillSlotReadyGlow[i].SetActive(true);
                    player1SkillSlotReadyText[i].SetActive(true);
                    player1SkillCastButtons[i].interactable = true;
                }
                else
                {
                    player1SkillSlotReadyGlow[i].SetActive(false);
                    player1SkillSlotReadyText[i].SetActive(false);
                    player1SkillCastButtons[i].interactable = false;
                }
            }
        }
        else
        {
            for (int i = 0; i < battleState.player1.axies.Count; i++)
            {
                player1SkillSlotReadyGlow[i].SetActive(false);
                player1SkillSlotReadyText[i].SetActive(false);
                player1SkillCastButtons[i].interactable = false;
            }
        }
    }

    /// <summary>
    /// Prepares the connecting panel's transition, resolves the modifier text, and starts the
    /// loading slider empty before any SyncLoadingUI call.
    /// </summary>
    private void Awake()
    {
        LobbyUiTransitionUtility.EnsureTransition(connectingPanel);
        ResolveDamageModifierText();
        ApplyLoadingProgressImmediate(0f);
    }

    /// <summary>
    /// Loading progress advances before the battle widgets sync. SyncVariableUI runs every frame
    /// whether or not the loading panel is showing.
    /// </summary>
    private void Update()
    {
        UpdateLoadingProgress();
        SyncVariableUI();
    }

    /// <summary>
    /// Moves the displayed value toward the target by at most speed × deltaTime. At the default
    /// 1.75 and a 0.02-second frame, that is 0.035 per frame. MoveTowards also moves downward when
    /// the target is lower. Text is redrawn while the panel is active even when the value has
    /// stopped.
    /// </summary>
    private void UpdateLoadingProgress()
    {
        if (loadingPanel == null)
        {
            return;
        }

        float fillSpeed = GetLoadingFillSpeed();
        float nextProgress = Mathf.MoveTowards(loadingDisplayedProgress, loadingTargetProgress, fillSpeed * Time.deltaTime);

        if (!Mathf.Approximately(nextProgress, loadingDisplayedProgress))
        {
            loadingDisplayedProgress = nextProgress;
            ApplyLoadingProgressImmediate(loadingDisplayedProgress);
            UpdateLoadingText(loadingDisplayedProgress);
        }
        else if (loadingPanel.activeSelf)
        {
            UpdateLoadingText(loadingDisplayedProgress);
        }

        // The panel closes only after the displayed value crosses loadingFinishThreshold, not when
        // loading reports completion. This lets the final fill play out first.
        if (loadingHidePending && loadingDisplayedProgress >= loadingFinishThreshold)
        {
            loadingPanel.SetActive(false);
            loadingHidePending = false;
        }
    }

    /// <summary>
    /// Forces a 0..1 range on every call, so whatever range the slider is serialized with, progress
    /// values map the same way.
    /// </summary>
    private void ApplyLoadingProgressImmediate(float progress01)
    {
        if (loadingSlider == null)
        {
            return;
        }

        loadingSlider.maxValue = 1f;
        loadingSlider.minValue = 0f;
        loadingSlider.value = Mathf.Clamp01(progress01);
    }

    /// <summary>
    /// Clamps to 0..1 and formats as a whole percentage. For example, 0.45 gives "Loading... 45%".
    /// </summary>
    private void UpdateLoadingText(float progress01)
    {
        if (loadingText != null)
        {
            loadingText.text = "Loading... " + string.Format("{0:0%}", Mathf.Clamp01(progress01));
        }
    }

    /// <summary>
    /// In the final segment, speed is the remaining distance divided by the segment duration,
    /// floored by loadingMinimumFinalFillSpeed. With the defaults, 0.6 remaining gives 1.5 per
    /// second and 0.1 remaining gives 0.25, raised to 0.3. Because this is recomputed every frame,
    /// the bar slows as it nears full until the floor holds it at a steady pace.
    /// </summary>
    private float GetLoadingFillSpeed()
    {
        if (loadingHidePending && loadingTargetProgress >= 0.999f)
        {
            float remainingProgress = Mathf.Max(0f, loadingTargetProgress - loadingDisplayedProgress);
            if (remainingProgress > 0f)
            {
                float fillDuration = Mathf.Max(0.01f, loadingFinalProgressDuration);
                return Mathf.Max(loadingMinimumFinalFillSpeed, remainingProgress / fillDuration);
            }
        }

        return loadingProgressFillSpeed;
    }
}
