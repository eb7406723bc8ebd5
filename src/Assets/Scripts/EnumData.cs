/*
 * Shared enumerations for battle rules, skills, items, quests and lobby screens; System is
 * imported for the Flags attribute on LobbyUiScope. Apart from those bit flags and a few pinned
 * values, members are numbered by position. Inserting or reordering a member therefore renumbers
 * every later one and changes what any stored or cast integer means. Several enums share member
 * names but number them differently, so a numeric cast from one to another lands on a different
 * member.
 */
using System;

public enum ModeType
{
    Headstrong,
    Weakstart,
    Nullshield,
    Bloodmoon,
    Bomber,  // 폭파
    Slasher, // 작열
    TriggerOverload,
    Overheal,
    Piercer, // 관통
    ShieldBash, // 강타
    MightSurge, // 강력
    HealSurge, // 치유
    ShieldSurge, // 방어
    Resourceful,
    Berserker, // 발작
    MetalArmor, // 철갑
    CrossSlasher, // 십자베기
    Thunderstrike,
    ManaVoid,
    ManaSwap,

    /// <summary>
    /// Pinned to 20, one past ManaSwap (19); a mode appended after ManaSwap would also get 20 and
    /// share None's value.
    /// </summary>
    None = 20,
}

public enum AxieClass
{
    Plant,
    Reptile,
    Dusk,
    Beast,
    Bug,
    Mech,
    Aquatic,
    Bird,
    Dawn,

    /// <summary>
    /// 9 is the count of real classes, Plant 0 through Dawn 8.
    /// </summary>
    None = 9,
}

public enum PartType
{
    Mouth,
    Horn,
    Back,
    Tail,
    Ears,
    Eyes,

    /// <summary>
    /// 6 is one past Eyes (5), so real parts run 0 to 5.
    /// </summary>
    None = 6,
}

public enum BattleEventType
{
    Damage,
    Heal,
    Shield,

    GainResources,
    DestroyResources,
    StealResources,
    ConvertResources,

    StealHealth,

    BreakShield,
    BreakBoardGems,

    ConsumeResources,
}

public enum BattleEventStatus
{
    /// <summary>
    /// First member, so a default BattleEventStatus value is Pending.
    /// </summary>
    Pending,
    Progressing,
    Completed,
}

public enum AxieGemType
{
    Power,
    Moon,
    Star,
    Sun,
    Rainbow,
    Random,
}

public enum ActiveSkillEffectType
{
    /// <summary>
    /// None takes 0, so real effects start at 1 and run to BreakRandom at 28.
    /// </summary>
    None,

    // Base
    Damage,
    Shield,
    Heal,
    BreakShield,
    StealHealth,

    // Action on board gems
    GainMoon,
    GainStar,
    GainSun,
    GainRandom,

    StealMoon,
    StealStar,
    StealSun,
    StealRandom,

    DestroyMoon,
    DestroyStar,
    DestroySun,
    DestroyRandom,

    ConvertMoonToStar,
    ConvertMoonToSun,
    ConvertStarToMoon,
    ConvertStarToSun,
    ConvertSunToMoon,
    ConvertSunToStar,

    /// <summary>
    /// These five share names with PrimalEnchantType but not numbers: BreakMoon is 24 here and 0
    /// there.
    /// </summary>
    BreakMoon,
    BreakStar,
    BreakSun,
    BreakPower,
    BreakRandom,
}

public enum BusyVisualState
{
    Idle,
    Pressed,
    Busy,
    Slow,
    LongWait,
}

public enum LobbyRequestVisualMode
{
    InlineMutation,
    PanelRefresh,
    BlockingOperation,
    SceneTransition,
}

public enum UiTransitionMode
{
    ModalPop,
    ModalSlideUp,
    PanelSlide,
    FadeOnly,
    OverlayFade,
}

public enum PassiveSkillEffectType
{
    /// <summary>
    /// None takes 0, so IncHealth is 1 here while MetaTraitType.IncHealth is 0; casting
    /// PassiveSkillEffectType.IncHealth (1) to MetaTraitType gives IncSpeed.
    /// </summary>
    None,

    IncHealth,
    IncSpeed,
    IncSkill,
    IncMorale,

    DecHealth,
    DecSpeed,
    DecSkill,
    DecMorale,

    SwapHealthToSpeed,
    SwapHealthToSkill,
    SwapHealthToMorale,

    SwapSpeedToHealth,
    SwapSpeedToSkill,
    SwapSpeedToMorale,

    SwapSkillToHealth,
    SwapSkillToSpeed,
    SwapSkillToMorale,

    SwapMoraleToHealth,
    SwapMoraleToSpeed,
    SwapMoraleToSkill,

    IncMaxHealth,
    IncDamage,
    IncHealPower,
    IncShieldPower,
    /// <summary>
    /// IncSkillAffinity comes right after IncShieldPower here but after IncAccuracyRate in
    /// MetaTraitType, so the rate members also line up differently between the two enums.
    /// </summary>
    IncSkillAffinity,

    IncDodgeRate,
    IncAccuracyRate,
    IncCriticalRate,
    IncDefenseRate,

    IncSun,
    IncMoon,
    IncStar,
    IncPower
}

public enum MetaTraitType
{
    IncHealth,
    IncSpeed,
    IncSkill,
    IncMorale,

    DecHealth,
    DecSpeed,
    DecSkill,
    DecMorale,

    SwapHealthToSpeed,
    SwapHealthToSkill,
    SwapHealthToMorale,

    SwapSpeedToHealth,
    SwapSpeedToSkill,
    SwapSpeedToMorale,

    SwapSkillToHealth,
    SwapSkillToSpeed,
    SwapSkillToMorale,

    SwapMoraleToHealth,
    SwapMoraleToSpeed,
    SwapMoraleToSkill,

    IncMaxHealth,
    IncDamage,
    IncHealPower,
    IncShieldPower,
    IncDodgeRate,
    IncAccuracyRate,
    IncSkillAffinity,
    IncCriticalRate,
    IncDefenseRate,

    IncSun,
    IncMoon,
    IncStar,
    IncPower,

    MightSurge,
    HealSurge,
    ShieldSurge,

    Berserker,
    ShieldBash,
    Piercer,
    Overheal,
    Assassin,

    /// <summary>
    /// 41 equals the number of traits above it, IncHealth 0 through Assassin 40.
    /// </summary>
    None = 41,
}

public enum MixerType
{
    Axie,
    Chimera,
}

public enum SpecialPartType
{
    Chimera,
}

public enum AbilityStage
{
    None,
    First,
    Second,
}

public enum ManaCoreEffectType
{
    None,

    Damage,
    Heal,
    Shield,

    /// <summary>
    /// Gains run Star, Sun, Moon here, unlike Moon, Star, Sun in ActiveSkillEffectType, so GainStar
    /// is 4 here but 7 there.
    /// </summary>
    GainStar,
    GainSun,
    GainMoon,
    GainRandom,
}

public enum PrimalEffectType
{
    None,

    Damage,
    Shield,
    Heal,
    /// <summary>
    /// StealHealth is 4 and BreakShield 5 here, the reverse of ActiveSkillEffectType; Destroy
    /// members also come before Gain members, the opposite of that enum.
    /// </summary>
    StealHealth,
    BreakShield,

    DestroyMoon,
    DestroyStar,
    DestroySun,
    DestroyRandom,

    GainMoon,
    GainStar,
    GainSun,
    GainRandom,

    StealMoon,
    StealStar,
    StealSun,
    StealRandom,
}

public enum PrimalEnchantType
{
    /// <summary>
    /// Starts at 0 with no None member, so default(PrimalEnchantType) is BreakMoon.
    /// </summary>
    BreakMoon,
    BreakStar,
    BreakSun,
    BreakPower,
    BreakRandom,
}

public enum SkillEffectType
{
    None,

    Active,
    Passive,
    Trigger,
}

public enum TriggerEventType
{
    None,

    EndTurn,
    BreakSun,
    BreakMoon,
    BreakStar,
    BreakPower,
    Attack,
    EnemyHeal,
    EnemyShield,
    ReceiveDamage,
    ReceiveHeal,
    ReceiveShield,
    ReceiveShieldBreak,
    BreakShield,
    Dodge,
    DealCritical,
    ReceiveLifeSteal,
    LifeSteal,
}

public enum SkillAIType
{
    Never,
    Immediate,
    Random,
}

public enum BlockAIType
{
    Never,
    Low,
    Normal,
    High
}

public enum AIType
{
    Easy,
    Normal,
    Hard,
}

public enum BattleStatus
{
    NotStarted,
    Started,
    End,
}

public enum EnvironmentType
{
    /// <summary>
    /// Dev is 0, so an unset EnvironmentType reads as Dev.
    /// </summary>
    Dev,
    Prod
}

public enum QrLoginPayloadType
{
    None,
    AccountToken,
    HandoffCode,
    SkyMavisAccessToken
}

public enum EventQuestNodeState
{
    Locked,
    SequenceLocked,
    InProgress,
    Claimable,
    Claimed
}

public enum BattleType
{
    WildHunt,
    BossRaid,
    Arena,
    ChallengeDojo,
    SparDojo,
    SparArena,
}

public enum CompetitionSection
{
    ROUND1,
    ROUND2,
    ROUND3,
    FINAL_ROUND,
}

public enum BossRaidTab
{
    Active,
    MyRaids,
    Completed,
}

public enum ItemMetadataName
{
    Feature,
    Battle,
    Experience,
    Duration,
    Enlist,
    Primal,
    Grade,
    Energy,
    Scout,

    AXP,
    Shard,
    Level,
    Parts,
    Part,
    Enchant,
    Mana,
    ManaColor,
    EffectType,
}

public enum ItemBaseType
{
    None = 0,

    /// <summary>
    /// Icon is 1 because None is pinned to 0.
    /// </summary>
    Icon,
    Shard,
    AuthBadge,
    AxpBooster,
    ShardBooster,
    ExpBooster,
    AuthCharm,
    TransCrystal,
    EnergyPack,

    PrimalChest,
    PrimalChest2,
    PrimalCore,
    PrimalDust,

    SummonStone,
    ManaCore,
    ManaDust,
    ManaChest,

    MetaCrystal,
    FieryEssence,
    GlacierEssence,
    CresenceEssence,

    MetaFragment,
    SpiritStone,
    SpiritScroll,
    SpiritDust,
    MorphScroll,

    PrimeCrystal,
    PrimeCrystal2,
    PrimeCrystal3,

    /// <summary>
    /// SeasonPass0 to SeasonPass9 are consecutive, so SeasonPass0 + n is the SeasonPass member
    /// numbered n for n from 0 to 9; the GrowthPass members follow the same pattern.
    /// </summary>
    SeasonPass0,
    SeasonPass1,
    SeasonPass2,
    SeasonPass3,
    SeasonPass4,
    SeasonPass5,
    SeasonPass6,
    SeasonPass7,
    SeasonPass8,
    SeasonPass9,

    GrowthPass0,
    GrowthPass1,
    GrowthPass2,
    GrowthPass3,
    GrowthPass4,
    GrowthPass5,
    GrowthPass6,
    GrowthPass7,
    GrowthPass8,
    GrowthPass9,
}

public enum ItemCategory
{
    Consumable,
    Artifact,
    Chest,
    PrimalCore,
    MetaEssence,
    Material,
}

public enum PriceType
{
    Shard,
    Gem,
}

public enum MarketplaceItemStatus
{
    /// <summary>
    /// The only member is 1, so default(MarketplaceItemStatus), which is 0, matches no named
    /// member.
    /// </summary>
    ONGOING = 1,
}

public enum SoundName
{
    ButtonClick,
}

public enum AudioName
{
    /// <summary>
    /// Holds ButtonClick at 0, the same value as SoundName.ButtonClick.
    /// </summary>
    ButtonClick,
}

public enum QuestBaseType
{
    /// <summary>
    /// All members are positional, so the Season, Weekly and Daily blocks below shift together if
    /// anything is inserted above them.
    /// </summary>
    DailyLoginStreak,
    BlessingStreak,
    PrimalChestOpened,
    ManaChestOpened,
    ArenaPointReached,
    DojoPointGained,
    HunterPointGained,
    ExplorePointGained,
    WildHuntStageCleared,
    WildHuntBattleWon,
    WildHuntCount,
    EnlistAxieCount,
    DojoChallengeWon,
    DojoChallengeCount,
    ArenaChallengeWon,
    ArenaChallengeCount,
    HonorPlateCount,
    SeasonExplorePoints,
    SeasonArenaPoints,
    SeasonDojoPoints,
    SeasonHunterPoints,
    SeasonBossRaidDefeated,
    SeasonBossSummonCount,
    SeasonBossRaidAttempts,
    SeasonWildHuntWon,
    SeasonWildHuntCount,
    SeasonChallengeWon,
    SeasonChallengeCount,
    SeasonArenaWon,
    SeasonArenaCount,
    SeasonEnergyCount,
    SeasonHonorPlateCount,
    SeasonComboStreak,
    SeasonDamage,
    SeasonHeal,
    SeasonShield,
    SeasonMatchStar,
    SeasonMatchSun,
    SeasonMatchMoon,
    SeasonMatchPower,
    SeasonUseSkill,
    SeasonSpendShard,
    SeasonSpendGem,
    SeasonBreakShield,
    SeasonLifesteal,
    SeasonHighestDamage,
    SeasonHighestHeal,
    SeasonHighestShield,
    SeasonHighestLifesteal,
    /// <summary>
    /// Class-won entries follow AxieClass order, so SeasonPlantWon + (int)AxieClass.Beast is
    /// SeasonBeastWon; the Weekly and Daily blocks keep the same order.
    /// </summary>
    SeasonPlantWon,
    SeasonReptileWon,
    SeasonDuskWon,
    SeasonBeastWon,
    SeasonBugWon,
    SeasonMechWon,
    SeasonAquaWon,
    SeasonBirdWon,
    SeasonDawnWon,
    SeasonCritical,
    SeasonDodge,
    SeasonScoutCount,
    SeasonExploreCount,
    SeasonStaminaUsed,
    SeasonHeartUsed,
    SeasonTilesExplored,
    /// <summary>
    /// Weekly and Daily blocks list the same 44 counters in the same order, so each Daily member is
    /// its Weekly twin plus 44. The Season block orders its boss-raid and wild-hunt entries
    /// differently, so no fixed offset links it to Weekly.
    /// </summary>
    WeeklyWildHuntWon,
    WeeklyWildHuntCount,
    WeeklyBossRaidDefeated,
    WeeklyBossSummonCount,
    WeeklyBossRaidAttempts,
    WeeklyChallengeWon,
    WeeklyChallengeCount,
    WeeklyArenaWon,
    WeeklyArenaCount,
    WeeklyEnergyCount,
    WeeklyHonorPlateCount,
    WeeklyComboStreak,
    WeeklyDamage,
    WeeklyHeal,
    WeeklyShield,
    WeeklyMatchStar,
    WeeklyMatchSun,
    WeeklyMatchMoon,
    WeeklyMatchPower,
    WeeklyUseSkill,
    WeeklySpendShard,
    WeeklySpendGem,
    WeeklyBreakShield,
    WeeklyLifesteal,
    WeeklyHighestDamage,
    WeeklyHighestHeal,
    WeeklyHighestShield,
    WeeklyHighestLifesteal,
    WeeklyPlantWon,
    WeeklyReptileWon,
    WeeklyDuskWon,
    WeeklyBeastWon,
    WeeklyBugWon,
    WeeklyMechWon,
    WeeklyAquaWon,
    WeeklyBirdWon,
    WeeklyDawnWon,
    WeeklyCritical,
    WeeklyDodge,
    WeeklyScoutCount,
    WeeklyExploreCount,
    WeeklyStaminaUsed,
    WeeklyHeartUsed,
    WeeklyTilesExplored,
    DailyWildHuntWon,
    DailyWildHuntCount,
    DailyBossRaidDefeated,
    DailyBossSummonCount,
    DailyBossRaidAttempts,
    DailyChallengeWon,
    DailyChallengeCount,
    DailyArenaWon,
    DailyArenaCount,
    DailyEnergyCount,
    DailyHonorPlateCount,
    DailyComboStreak,
    DailyDamage,
    DailyHeal,
    DailyShield,
    DailyMatchStar,
    DailyMatchSun,
    DailyMatchMoon,
    DailyMatchPower,
    DailyUseSkill,
    DailySpendShard,
    DailySpendGem,
    DailyBreakShield,
    DailyLifesteal,
    DailyHighestDamage,
    DailyHighestHeal,
    DailyHighestShield,
    DailyHighestLifesteal,
    DailyPlantWon,
    DailyReptileWon,
    DailyDuskWon,
    DailyBeastWon,
    DailyBugWon,
    DailyMechWon,
    DailyAquaWon,
    DailyBirdWon,
    DailyDawnWon,
    DailyCritical,
    DailyDodge,
    DailyScoutCount,
    DailyExploreCount,
    DailyStaminaUsed,
    DailyHeartUsed,
    DailyTilesExplored,
    SeasonPoint,
    SeasonLevel,
    SeasonValor,
    SeasonGemBought,
    PremiumSeasonLevel,
}

#region Lobby Modal UI
/// <summary>
/// Each named scope is a single bit, so scopes combine with the | operator (Header | Team is 3) and
/// are tested with &amp;.
/// </summary>
[Flags]
public enum LobbyUiScope
{
    /// <summary>
    /// Being 0, None satisfies HasFlag for every value, so checking for None needs an equality test
    /// instead.
    /// </summary>
    None      = 0,
    Header    = 1 << 0,
    Team      = 1 << 1,
    DailyLogin = 1 << 2,
    Quests    = 1 << 3,
    Items     = 1 << 4,
    Shop      = 1 << 5,
    Forge     = 1 << 6,
    Profile   = 1 << 7,
    Mailbox   = 1 << 8,
    Marketplace = 1 << 9,
    Dojo      = 1 << 10,
    Explore   = 1 << 11,
    Season    = 1 << 12,
    /// <summary>
    /// ~0 is -1 with all 32 bits set, so All also covers bits that no named scope uses yet.
    /// </summary>
    All       = ~0,
}
#endregion

#region Axie Details
public enum AxieDetailsContentMode
{
    PartsAndSkills,
    Equipment,
}

public enum AxieDetailsStatMode
{
    Final,
    Base,
}

public enum AxieDetailsEquipmentKind
{
    Primal,
    ManaCore,
    MetaCrystal,
}
#endregion
