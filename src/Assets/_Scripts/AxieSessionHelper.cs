/*
 * Holds one client session in a single persistent object and exposes it through static getters and
 * setters: the account wallet and its counters, the item inventory, axies, teams, the current
 * battle mode, server client settings, and device preferences kept in PlayerPrefs. Awake makes the
 * first instance the shared one, and nearly every static method dereferences `instance`, so the
 * object must exist before they are called. Every inventory change is funnelled into
 * SetAccountItemsList, which rebuilds the lookup maps by item base id and by item type, then
 * rebuilds the primal core and mana core caches; the meta crystal cache is rebuilt lazily or
 * through ReloadMetaList. Team editing works on a copy, currentEditTeam, checked against a revert
 * snapshot; slot fields are comma-separated strings in which "null" marks an empty slot. Reward,
 * spend and usage methods adjust the locally held wallet in place, and gym owner sessions are
 * upserted by merging incoming data over cached data.
 */
using I2.Loc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// A MonoBehaviour so it can sit in a scene and survive scene loads; all data lives on the one
/// instance and the static methods act as proxies to it.
/// </summary>
public class AxieSessionHelper : MonoBehaviour
{
   /// <summary>
   /// Assigned by the first Awake. Only QueueBossRaidLobbyReturn, ConsumeBossRaidLobbyReturn,
   /// UpdateHunterPointsAmount and the guarded Update*Count style methods check it for null; the
   /// rest assume it is set.
   /// </summary>
   public static AxieSessionHelper instance;
   /// <summary>
   /// Stays at -1 until SetBaseLoadedVersion is called, so -1 means no base version has been
   /// recorded in this session.
   /// </summary>
   public int baseLoadedVersion = -1;
   /// <summary>
   /// A single enum value; the Set* battle mode methods overwrite it, so the session is in exactly
   /// one battle mode at a time.
   /// </summary>
   public BattleType battleType;
   /// <summary>
   /// Source for the event window, version, and maintenance readers; those fall back to their
   /// defaults while this is null or has no items.
   /// </summary>
   public SettingList clientSettings;
   public TeamSetupObj dojoOffTeam;
   /// <summary>
   /// Held only through SetUpdatedTeam and GetUpdatedTeam; nothing in this class reads it
   /// otherwise.
   /// </summary>
   public TeamSetupObj updatedTeam;
   public string soloAxieId;

   /// <summary>
   /// In-memory mirror of the NEWS_SEQ preference; GetNewsSequence reloads it from PlayerPrefs on
   /// every call.
   /// </summary>
   public int newsSequence = 0;
   public bool loggedIn = false;
   public bool hasNewAccount = false;
   /// <summary>
   /// Cache of the SHAKE preference, refreshed by GetShakeMode, which defaults it to true when the
   /// key is absent; no setter writes SHAKE in this class.
   /// </summary>
   public bool shake;
   /// <summary>
   /// Cache of the FASTMODE preference; the getter re-reads PlayerPrefs each call, so reading the
   /// field directly can give a stale value.
   /// </summary>
   public bool fastMode = false;
   public bool autoBattle = false;
   /// <summary>
   /// Stored as a raw int in the AUTORETRY preference, with 0 when the key is absent.
   /// </summary>
   public int autoRetry = 0;
   /// <summary>
   /// Mirrors the accessToken preference; GetAccessToken reloads it from PlayerPrefs when the key
   /// exists.
   /// </summary>
   public string accessToken;
   /// <summary>
   /// Mirrors the transactionId preference in the same way as accessToken.
   /// </summary>
   public string transactionId;
   public ArenaProfileObj offArenaProfile;
   public ArenaProfileObj defArenaProfile;
   public string accountWalletId;
   /// <summary>
   /// Static and writable, so changing it at runtime affects every later IsTimeToCollect check.
   /// </summary>
   public static int AUTO_COLLECT_DELAY_MINS = 240;
   /// <summary>
   /// Minimum gap in minutes between manual collections, used by IsAllowedToCollect.
   /// </summary>
   public static int MANUAL_COLLECT_DELAY_MINS = 5;
   public string tracker;
   public string ssoClient;
   public string authUrl;

   public AccountWalletObj accountWallet;
   public AxieStage axieStage;
   public BattleSessionObj battleSession;
   public BossRaidData bossRaidContext;
   /// <summary>
   /// Raid id queued by QueueBossRaidLobbyReturn and cleared by ConsumeBossRaidLobbyReturn.
   /// </summary>
   private string pendingBossRaidReturnId;
   /// <summary>
   /// Wallet id captured at queue time, so a queued return is handed back only to the same account.
   /// </summary>
   private string pendingBossRaidReturnAccountId;
   public List<ModeBaseObj> modes;
   public List<AccountProfileIconObj> accountProfileIconList;
   /// <summary>
   /// Built by SetAccountItemsList: item base id to every account item with that base id, in list
   /// order. The inner lists hold the same item objects as accountItemsList, so a quantity change
   /// made through a map entry is visible in the list.
   /// </summary>
   public Dictionary<string, List<AccountItemObj>> accountItemsListItemBaseIdMap;
   /// <summary>
   /// Built by SetAccountItemsList: item base type name (the ItemBaseType enum name as text) to the
   /// matching account items; GetAccountItemsByType hands out these inner lists directly.
   /// </summary>
   public Dictionary<string, List<AccountItemObj>> accountItemsListTypeMap;
   /// <summary>
   /// The master inventory list; the two maps above and the core and meta caches are derived from
   /// it and go stale whenever it changes without a call to SetAccountItemsList.
   /// </summary>
   public List<AccountItemObj> accountItemsList;

   //equipment
   public List<string> enlistedAxieIds;
   /// <summary>
   /// Working copy of enlistedAxieIds, kept sorted with string.CompareTo just as the original is,
   /// so IsEnlistAxieIdsEdited can compare the two position by position.
   /// </summary>
   public List<string> editEnlistedAxieIds;

   //Axies
   public List<Axie> fullAxieList;

   //Primal Cores
   public List<PrimalCoreObj> fullPrimalCoreList;

   //Mana Cores
   public List<ManaCoreObj> fullManaCoreList;

   //Meta Crystals
   public List<MetaObj> fullMetaList;

   //Team
   public List<GymOwnerSessionObj> gymOwnerSessionList;
   /// <summary>
   /// GetDefaultTeam resolves the default team through the wallet's default team id and teamMap
   /// rather than through this field; ClearRetiredTeamReferences nulls it when its id is retired.
   /// </summary>
   public TeamSetupObj defaultTeam;
   /// <summary>
   /// Snapshot taken by SetCurrentEditTeam; IsCurrentEditTeamDirty compares currentEditTeam against
   /// it.
   /// </summary>
   public TeamSetupObj revertEditTeam;
   /// <summary>
   /// Separate TeamSetupObj built by SetCurrentEditTeam; the SetCurrentEditTeam* methods edit it
   /// without touching the team in teamList.
   /// </summary>
   public TeamSetupObj currentEditTeam;
   public TeamSetupObj selectedTeam;
   /// <summary>
   /// Kept in step with teamMap by SetTeamList; UpsertTeam replaces this with a new list instead of
   /// editing it in place.
   /// </summary>
   public List<TeamSetupObj> teamList;
   /// <summary>
   /// Team id to team, recreated from scratch by SetTeamList, which requires team ids to be unique
   /// because it uses Dictionary.Add.
   /// </summary>
   public Dictionary<string, TeamSetupObj> teamMap;

   //boss
   public Axie bossAxie;

   //singleplayer
   public string[] playerPrefsAxieIds;
   /// <summary>
   /// Written to the profileAxie preference by SetProfileAxieId.
   /// </summary>
   public string profileAxieId;
   public string profileIconId;
   /// <summary>
   /// Plain in-memory value, not persisted.
   /// </summary>
   public string sessionId;
   public string lastEvent;
   public int eventCount = 0;

   //training
   public Axie trainingAxieRef;
   /// <summary>
   /// Set and read only through SetTrainingPart and GetTrainingPart.
   /// </summary>
   public Part trainingPartRef;
   public GymObj trainingGymRef;

   //offers
   public OfferBaseObj purchaseOfferRef;

   //competition
   public CompetitionObj competition;
   /// <summary>
   /// Cache of the LAST_COLLECT_TIMESTAMP preference, stored there as the text of a long.
   /// </summary>
   public long lastCollectTimestamp;

   public static void QueueBossRaidLobbyReturn(string raidId)
   {
      // Before Awake has run there is nowhere to store the request, so it is dropped silently.
      if (instance == null)
      {
         return;
      }

      // A later call overwrites an earlier one, so only the last queued raid survives.
      instance.pendingBossRaidReturnId = raidId;
      // Captures the current account id, or null with no wallet, so that Consume can reject the
      // return after an account switch.
      instance.pendingBossRaidReturnAccountId = instance.accountWallet != null ? instance.accountWallet.id : null;
   }

   /// <summary>
   /// One-shot read: returns the queued raid id only if the wallet now loaded has the same id that
   /// was captured at queue time. For example, queue raid R under account A, then log in as B:
   /// Consume returns null, and R is forgotten.
   /// </summary>
   public static string ConsumeBossRaidLobbyReturn()
   {
      if (instance == null)
      {
         return null;
      }

      // With no wallet loaded the id comparison is skipped, and the result is null.
      string pendingRaidId = instance.accountWallet != null &&
         instance.accountWallet.id == instance.pendingBossRaidReturnAccountId
         ? instance.pendingBossRaidReturnId
         : null;
      // Both fields are cleared whether or not the id was returned, so a second call always yields
      // null.
      instance.pendingBossRaidReturnId = null;
      instance.pendingBossRaidReturnAccountId = null;
      return pendingRaidId;
   }

   private void Awake()
   {
      // The first instance becomes the shared one and is kept alive across scene loads.
      if (instance == null)
      {
         instance = this;
         DontDestroyOnLoad(gameObject);
      }
      else
      {
         // Any later copy, such as one in a scene loaded again, destroys its whole GameObject, so
         // the first instance's data is never replaced.
         Destroy(gameObject);
      }
   }

   //COLLECT
   public static bool IsAllowedToCollect()
   {
      // Manual collection is allowed once MANUAL_COLLECT_DELAY_MINS have passed since the last
      // collection, inclusive at the boundary. With no stored timestamp the last time reads as 0,
      // so the check passes. The stored value must use the same unit as
      // DateUtil.GetCurrentUnixTimestamp.
      long currentTimestampMs = DateUtil.GetCurrentUnixTimestamp();
      // Also creates the preference with value 0 on first use.
      long lastCollectTimestamp = AxieSessionHelper.GetLastCollectTimestamp();

      // Add 5 minutes to the last collect timestamp
      long lastCollectTimestampPlus5Mins = DateUtil.AddMinutesToUnixTimestamp(lastCollectTimestamp, AxieSessionHelper.MANUAL_COLLECT_DELAY_MINS);

      // Check if the current time is equal to or after the last collect timestamp + 5 minutes
      if (currentTimestampMs >= lastCollectTimestampPlus5Mins)
      {
         return true;
      }

      return false;
   }

   //COLLECT
   public static bool IsTimeToCollect()
   {
      // Same comparison as IsAllowedToCollect, but with AUTO_COLLECT_DELAY_MINS (240 minutes, four
      // hours); both read the same stored last collection time.
      long currentTimestampMs = DateUtil.GetCurrentUnixTimestamp();
      long lastCollectTimestamp = AxieSessionHelper.GetLastCollectTimestamp();

      // Add 4 hours to the last collect timestamp
      long lastCollectTimestampPlus240Mins = DateUtil.AddMinutesToUnixTimestamp(lastCollectTimestamp, AxieSessionHelper.AUTO_COLLECT_DELAY_MINS);

      // Check if the current time is equal to or after the last collect timestamp + 240 minutes
      if (currentTimestampMs >= lastCollectTimestampPlus240Mins)
      {
         return true;
      }

      return false;
   }

   public static long GetLastCollectTimestamp()
   {
      // Reads the preference into the instance field; the field doubles as the return value.
      if (PlayerPrefs.HasKey("LAST_COLLECT_TIMESTAMP"))
      {
         string retrievedValue = PlayerPrefs.GetString("LAST_COLLECT_TIMESTAMP");
         // An empty stored string counts as never collected and gives 0.
         if (retrievedValue != null && retrievedValue != "")
         {
            instance.lastCollectTimestamp = long.Parse(retrievedValue);
         }
         else
         {
            instance.lastCollectTimestamp = 0;
         }
      }
      else
      {
         // A missing key is written as 0, which leaves the field at 0 and makes later calls take
         // the stored-value branch.
         SetLastCollectTimestamp(0);
      }

      return instance.lastCollectTimestamp;
   }

   /// <summary>
   /// Updates the cache and the preference together, so the next GetLastCollectTimestamp returns
   /// the same value.
   /// </summary>
   public static void SetLastCollectTimestamp(long timestamp)
   {
      instance.lastCollectTimestamp = timestamp;
      PlayerPrefs.SetString("LAST_COLLECT_TIMESTAMP", timestamp.ToString());
   }

   //ENERGY
   public static int GetAvailableEnergy()
   {
      // Available energy is energyLimit minus today's dailyEnergyCount; for example, a limit of 20
      // with 7 used gives 13. The result is not clamped and is negative if usage exceeds the
      // limit. A wallet with AccountStat must be loaded.
      AccountWalletObj accountWalletObj = AxieSessionHelper.GetAccountWallet();
      int dailyEnergyConsumed = accountWalletObj.AccountStat.dailyEnergyCount;
      int availableEnergyToday = accountWalletObj.energyLimit - dailyEnergyConsumed;
      return availableEnergyToday;
   }

   //EXPLORE
   public static int GetAvailableExploreCount()
   {
      // Uses the wallet's enlistLimit as the daily cap against dailyExploreCount, which
      // UpdateExploreCount increases; for example, 5 minus 2 gives 3.
      AccountWalletObj accountWalletObj = AxieSessionHelper.GetAccountWallet();
      int dailyExploreConsumed = accountWalletObj.AccountStat.dailyExploreCount;
      int availableExploreToday = accountWalletObj.enlistLimit - dailyExploreConsumed;
      return availableExploreToday;
   }

   public static void SetUpdatedTeam(TeamSetupObj updatedTeam)
   {
      instance.updatedTeam = updatedTeam;
   }

   public static TeamSetupObj GetUpdatedTeam()
   {
      return instance.updatedTeam;
   }

   public static void SetModes(List<ModeBaseObj> modes)
   {
      instance.modes = modes;
   }

   public static List<ModeBaseObj> GetModes()
   {
      return instance.modes;
   }

   public static void SetOffArenaProfile(ArenaProfileObj offArenaProfile)
   {
      instance.offArenaProfile = offArenaProfile;
   }

   public static ArenaProfileObj GetOffArenaProfile()
   {
      return instance.offArenaProfile;
   }

   public static void SetDefArenaProfile(ArenaProfileObj defArenaProfile)
   {
      instance.defArenaProfile = defArenaProfile;
   }

   public static ArenaProfileObj GetDefArenaProfile()
   {
      return instance.defArenaProfile;
   }

   public static bool GetResolveDNS()
   {
      // Defaults to true when the key was never written; any stored int other than 1 reads as
      // false. Nothing in this class writes RESOLVEDNS.
      if (PlayerPrefs.HasKey("RESOLVEDNS"))
      {
         return PlayerPrefs.GetInt("RESOLVEDNS") == 1;
      }
      else
      {
         return true;
      }
   }

   public static bool GetShowStarterAxies()
   {
      if (PlayerPrefs.HasKey("STARTERAXIE"))
      {
         // A stored "hide starter axies" choice only holds while the player owns at least three
         // non-starter axies; below that it is forced back to 1. For example, with a stored 0 and
         // 2 owned axies, the method writes 1 and returns true. Reads fullAxieList, so SetAxieList
         // must have run.
         if (PlayerPrefs.GetInt("STARTERAXIE") != 1 && AxieSessionHelper.GetAxieListWithoutStarterAxies().Count < 3)
         {
            AxieSessionHelper.SetShowStarterAxies(true);
            return true;
         }
         else
         {
            return PlayerPrefs.GetInt("STARTERAXIE") == 1;
         }  
      }
      else
      {
         // First run: the key is created as 1, so starter axies are shown by default.
         AxieSessionHelper.SetShowStarterAxies(true);
         return true;
      }
   }

   public static void SetShowStarterAxies(bool showStarterAxies)
   {
      if (showStarterAxies)
      {
         // Stored as 1 or 0 because PlayerPrefs has no bool type; GetShowStarterAxies reads 1 as
         // true.
         PlayerPrefs.SetInt("STARTERAXIE", 1);
      }
      else
      {
         PlayerPrefs.SetInt("STARTERAXIE", 0);
      }
   }

   public static void SetAutoBattle(bool autoBattle)
   {
      // The field and the preference are both written, but GetAutoBattle reloads the preference
      // anyway, so the preference is the source of truth.
      instance.autoBattle = autoBattle;
      if (autoBattle)
      {
         PlayerPrefs.SetInt("AUTOBATTLE", 1);
      }
      else
      {
         PlayerPrefs.SetInt("AUTOBATTLE", 0);
      }
   }
   public static bool GetAutoBattle()
   {
      // Reloads from PlayerPrefs first, so a value written to AUTOBATTLE elsewhere is picked up.
      RetrieveAutoBattle();
      return instance.autoBattle;
   }

   private static void RetrieveAutoBattle()
   {
      // Default is false when the key was never written.
      instance.autoBattle = false;
      if (PlayerPrefs.HasKey("AUTOBATTLE"))
      {
         instance.autoBattle = (PlayerPrefs.GetInt("AUTOBATTLE") == 1);
      }
   }

   public static void SetAutoRetry(int autoRetry)
   {
      instance.autoRetry = autoRetry;
      // Persists the value exactly as given; GetAutoRetry returns it unchanged, or 0 when the key
      // is absent.
      PlayerPrefs.SetInt("AUTORETRY", autoRetry);
   }

   public static int GetAutoRetry()
   {
      RetrieveAutoRetry();
      return instance.autoRetry;
   }

   private static void RetrieveAutoRetry()
   {
      instance.autoRetry = 0;
      if (PlayerPrefs.HasKey("AUTORETRY"))
      {
         instance.autoRetry = PlayerPrefs.GetInt("AUTORETRY");
      }
   }

   public static void SetSSOClient(string ssoClient)
   {
      instance.ssoClient = ssoClient;
   }

   public static string GetSSOClient()
   {
      return instance.ssoClient;
   }

   public static void SetAuthUrl(string authUrl)
   {
      instance.authUrl = authUrl;
   }

   public static string GetAuthUrl()
   {
      return instance.authUrl;
   }

   public static void SetTracker(string tracker)
   {
      instance.tracker = tracker;
   }

   public static string GetSoloAxieId()
   {
      return instance.soloAxieId;
   }

   public static void SetSoloAxieId(string soloAxieId)
   {
      instance.soloAxieId = soloAxieId;
   }

   public static string GetTracker()
   {
      return instance.tracker;
   }

   public static void SetSessionId(string sessionId)
   {
      instance.sessionId = sessionId;
   }

   public static string GetSessionId()
   {
      return instance.sessionId;
   }

   public static void SetLastEvent(string lastEvent)
   {
      instance.lastEvent = lastEvent;
   }

   public static string GetLastEvent()
   {
      return instance.lastEvent;
   }

   public static void SetEventCount(int eventCount)
   {
      instance.eventCount = eventCount;
   }

   public static int GetEventCount()
   {
      return instance.eventCount;
   }

   public static void SetNewsSequence(int newsSequence)
   {
      instance.newsSequence = newsSequence;
      // The preference is the source of truth; GetNewsSequence resets the field to 0 and reloads
      // it.
      PlayerPrefs.SetInt("NEWS_SEQ", newsSequence);
   }

   public static int GetNewsSequence()
   {
      // Reset first so a missing key reads as 0 instead of keeping an older in-memory value.
      instance.newsSequence = 0;
      if (PlayerPrefs.HasKey("NEWS_SEQ"))
      {
         instance.newsSequence = PlayerPrefs.GetInt("NEWS_SEQ");

      }

      return instance.newsSequence;
   }
   
   public static string GetK()
   {
      return PlayerPrefs.GetString("k", "");
   }

   public static void SetFastMode(bool fastMode)
   {
      instance.fastMode = fastMode;
      // Stored as 1 or 0; RetrieveFastMode reads only the value 1 as true.
      if (fastMode)
      {
         PlayerPrefs.SetInt("FASTMODE", 1);
      }
      else
      {
         PlayerPrefs.SetInt("FASTMODE", 0);
      }
   }

   public static bool GetShakeMode()
   {
      // SHAKE defaults to true, unlike FASTMODE and AUTOBATTLE, which default to false.
      RetrieveShakeMode();
      return instance.shake;
   }

   private static void RetrieveShakeMode()
   {
      instance.shake = true;
      if (PlayerPrefs.HasKey("SHAKE"))
      {
         instance.shake = (PlayerPrefs.GetInt("SHAKE") == 1);
      }
   }

   /// <summary>
   /// Re-reads FASTMODE on each call, so SetFastMode and outside writes to the preference are both
   /// reflected.
   /// </summary>
   public static bool GetFastMode()
   {
      RetrieveFastMode();
      return instance.fastMode;
   }

   private static void RetrieveFastMode()
   {
      instance.fastMode = false;
      if (PlayerPrefs.HasKey("FASTMODE"))
      {
         instance.fastMode = (PlayerPrefs.GetInt("FASTMODE") == 1);
      }
   }

   /// <summary>
   /// Replaces the whole settings list; the event, version, and maintenance getters below read from
   /// it on every call.
   /// </summary>
   public static void SetClientSettings(SettingList settingList)
   {
      instance.clientSettings = settingList;
   }

   /// <summary>
   /// -999 is the "not configured" value, returned both when settings are absent and when
   /// GetLongValue reports the key missing, so callers see one sentinel for both cases.
   /// </summary>
   public static long GetEventStart()
   {
      if (instance.clientSettings != null &&
         instance.clientSettings.items != null &&
         instance.clientSettings.items.Count > 0)
      {
         long eventStart = instance.clientSettings.GetLongValue(ClientSettingConstants.EVENT_START);
         if (eventStart != -999)
         {
            return eventStart;
         }
      }
      return -999;
   }

   /// <summary>
   /// Same rules as GetEventStart, for the EVENT_END key.
   /// </summary>
   public static long GetEventEnd()
   {
      if (instance.clientSettings != null &&
         instance.clientSettings.items != null &&
         instance.clientSettings.items.Count > 0)
      {
         long eventEnd = instance.clientSettings.GetLongValue(ClientSettingConstants.EVENT_END);
         if (eventEnd != -999)
         {
            return eventEnd;
         }
      }
      return -999;
   }

   /// <summary>
   /// The event shows only when both bounds are set (non-negative) and now falls in the half-open
   /// window from start to end. For example, with start 100 and end 200, time 100 shows and time
   /// 200 does not. Either bound still at -999 hides the event.
   /// </summary>
   public static bool ShouldDisplayEvent()
   {
      long eventStart = GetEventStart();
      long eventEnd = GetEventEnd();

      if (eventStart >= 0 && eventEnd >= 0)
      {
         long currentTimestampMs = DateUtil.GetCurrentUnixTimestamp();

         // The bounds are compared directly against DateUtil.GetCurrentUnixTimestamp, so the
         // settings must use the same unit.
         if (currentTimestampMs >= eventStart && eventEnd > currentTimestampMs)
         {
            return true;
         }
      }

      return false;
   }

   /// <summary>
   /// True only when an active season exists and its type text begins with "SeasonPass".
   /// </summary>
   public static bool ShouldDisplayValor()
   {
      SeasonEntryObj seasonEntryObj = AxieDatabaseHelper.GetActiveSeason();

      if (seasonEntryObj != null && seasonEntryObj.type.StartsWith("SeasonPass"))
      {
         return true;
      }
      return false;
   }

   /// <summary>
   /// Falls back to 99999 when settings are absent or BASE_VERSION is missing (-999).
   /// </summary>
   public static int GetClientBaseVersion()
   {
      if (instance.clientSettings != null &&
         instance.clientSettings.items != null &&
         instance.clientSettings.items.Count > 0)
      {
         int baseVersion = instance.clientSettings.GetIntValue(ClientSettingConstants.BASE_VERSION);
         if (baseVersion != -999)
         {
            return baseVersion;
         }
      }
      return 99999;
   }

   /// <summary>
   /// Same fallback as GetClientBaseVersion, applied to MIN_VERSION.
   /// </summary>
   public static int GetClientMinVersion()
   {
      if (instance.clientSettings != null &&
         instance.clientSettings.items != null &&
         instance.clientSettings.items.Count > 0)
      {
         int minVersion = instance.clientSettings.GetIntValue(ClientSettingConstants.MIN_VERSION);
         if (minVersion != -999)
         {
            return minVersion;
         }
      }
      return 99999;
   }

   /// <summary>
   /// Defaults to 0 when settings are absent or MAINTENANCE is missing; any other int the setting
   /// holds is returned as is.
   /// </summary>
   public static int GetMaintenanceFlag()
   {
      if (instance.clientSettings != null &&
         instance.clientSettings.items != null &&
         instance.clientSettings.items.Count > 0)
      {
         int maintenanceFlag = instance.clientSettings.GetIntValue(ClientSettingConstants.MAINTENANCE);
         if (maintenanceFlag != -999)
         {
            return maintenanceFlag;
         }
      }
      return 0;
   }

   /// <summary>
   /// Returns null when settings are absent or the key has no string value.
   /// </summary>
   public static string GetMaintenanceMessage()
   {
      if (instance.clientSettings != null &&
         instance.clientSettings.items != null &&
         instance.clientSettings.items.Count > 0)
      {
         string maintenanceMsg = instance.clientSettings.GetStringValue(ClientSettingConstants.MAINTENANCE_MSG);
         if (maintenanceMsg != null)
         {
            return maintenanceMsg;
         }
      }
      return null;
   }

   public static void SetBaseLoadedVersion(int baseLoadedVersion)
   {
      instance.baseLoadedVersion = baseLoadedVersion;
   }

   public static int GetBaseLoadedVersion()
   {
      return instance.baseLoadedVersion;
   }

   public static void SetAccountProfileIconList(List<AccountProfileIconObj> accountProfileIcons)
   {
      instance.accountProfileIconList = accountProfileIcons;
   }

   /// <summary>
   /// Ignored while no wallet is loaded. A null list is stored as an empty list so the mail methods
   /// below can iterate without null checks on the list.
   /// </summary>
   public static void SetAccountMails(List<AccountMailObj> accountMails)
   {
      if (instance.accountWallet != null)
      {
         instance.accountWallet.accountMails = accountMails != null ? accountMails : new List<AccountMailObj>();
      }
   }

   /// <summary>
   /// Marks only the first mail whose id equals the given id, compared case-sensitively; an unknown
   /// id changes nothing. collected is set to 1 rather than a bool.
   /// </summary>
   public static void MarkAccountMailCollected(string accountMailId)
   {
      if (instance.accountWallet == null || instance.accountWallet.accountMails == null)
      {
         return;
      }

      foreach (AccountMailObj accountMail in instance.accountWallet.accountMails)
      {
         if (accountMail != null && accountMail.id.Equals(accountMailId))
         {
            accountMail.collected = 1;
            break;
         }
      }
   }

   /// <summary>
   /// Removes every mail with that id, so duplicates go too; null entries are skipped by the
   /// predicate.
   /// </summary>
   public static void RemoveAccountMail(string accountMailId)
   {
      if (instance.accountWallet == null || instance.accountWallet.accountMails == null)
      {
         return;
      }

      instance.accountWallet.accountMails.RemoveAll(accountMail => accountMail != null && accountMail.id.Equals(accountMailId));
   }

   /// <summary>
   /// Rebuilds every derived inventory index from the given list and makes that list the master
   /// list. Order matters: the item base is resolved before the type map is filled, and both maps
   /// must be complete before the core caches rebuild, because those read the type map. For
   /// example, items i1 and i2 with base B1 (type PrimalCore) and i3 with base B2 (type ManaCore)
   /// give base map {B1:[i1,i2], B2:[i3]} and type map {PrimalCore:[i1,i2], ManaCore:[i3]}.
   /// </summary>
   public static void SetAccountItemsList(List<AccountItemObj> accountItemsList)
   {
      // Both maps are recreated rather than cleared, so lists returned earlier by
      // GetAccountItemsByType keep their old contents.
      instance.accountItemsListItemBaseIdMap = new Dictionary<string, List<AccountItemObj>>();
      instance.accountItemsListTypeMap = new Dictionary<string, List<AccountItemObj>>();
      // A null list is replaced with an empty one so later lookups and the Add* methods can
      // iterate safely.
      instance.accountItemsList = accountItemsList ?? new List<AccountItemObj>();
      foreach (AccountItemObj accountItemObj in instance.accountItemsList)
      {
         // Null entries remain in the list but go into neither map.
         if (accountItemObj == null)
         {
            continue;
         }

         // The base id is normalized before it is read, so items whose base id arrives in a
         // different form still group under the same key.
         accountItemObj.NormalizeItemBaseId();
         string itemBaseId = accountItemObj.GetItemBaseId();
         // Items without a base id are kept in the list but cannot be found through the base id
         // lookups.
         if (!string.IsNullOrEmpty(itemBaseId))
         {
            List<AccountItemObj> accountItemObjList;
            if (instance.accountItemsListItemBaseIdMap.ContainsKey(itemBaseId))
            {
               accountItemObjList = instance.accountItemsListItemBaseIdMap[itemBaseId];
            }
            else
            {
               accountItemObjList = new List<AccountItemObj>();
               instance.accountItemsListItemBaseIdMap.Add(itemBaseId, accountItemObjList);
            }
            accountItemObjList.Add(accountItemObj);
         }

         // Fills in the missing item base from the database and stores it on the item, so later
         // calls and IsMarketplaceListableItem see it without another lookup.
         if (accountItemObj.ItemBase == null && !string.IsNullOrEmpty(itemBaseId))
         {
            accountItemObj.ItemBase = AxieDatabaseHelper.GetItemBaseById(itemBaseId);
         }

         // Type grouping depends on a resolved item base; an item whose base cannot be found is
         // missing from every by-type result.
         string itemType = accountItemObj.ItemBase != null ? accountItemObj.ItemBase.type : null;
         if (!string.IsNullOrEmpty(itemType))
         {
            List<AccountItemObj> accountItemTypeObjList;
            if (instance.accountItemsListTypeMap.ContainsKey(itemType))
            {
               accountItemTypeObjList = instance.accountItemsListTypeMap[itemType];
            }
            else
            {
               accountItemTypeObjList = new List<AccountItemObj>();
               instance.accountItemsListTypeMap.Add(itemType, accountItemTypeObjList);
            }
            accountItemTypeObjList.Add(accountItemObj);
         }
      }

      // Empty caches force GetPrimalCoreList and GetManaCoreList to rebuild, because each treats
      // an empty list as "not built". The meta list is left empty here and is rebuilt on the next
      // GetMetaList or ReloadMetaList.
      instance.fullPrimalCoreList = new List<PrimalCoreObj>();
      instance.fullManaCoreList = new List<ManaCoreObj>();
      instance.fullMetaList = new List<MetaObj>();

      // Rebuilds the primal and mana core caches immediately from the new type map; their return
      // values are discarded.
      GetPrimalCoreList();
      GetManaCoreList();
   }

   /// <summary>
   /// Filters the master list, so SetAccountItemsList must have run; the result is a new list, but
   /// the items in it are shared with the inventory.
   /// </summary>
   public static List<AccountItemObj> GetOnSaleItemList()
   {
      List<AccountItemObj> onSaleItemList = new List<AccountItemObj>();
      foreach (AccountItemObj item in GetAccountItemsList())
      {
         if (item.IsOnSale())
         {
            onSaleItemList.Add(item);
         }
      }
      return onSaleItemList;
   }

   /// <summary>
   /// Keeps only items whose resolved item base has a positive listable value.
   /// </summary>
   public static List<AccountItemObj> GetListableItemList()
   {
      List<AccountItemObj> listableItemList = new List<AccountItemObj>();
      foreach (AccountItemObj item in GetAccountItemsList())
      {
         if (IsMarketplaceListableItem(item))
         {
            listableItemList.Add(item);
         }
      }
      return listableItemList;
   }

   public static bool IsMarketplaceListableItem(AccountItemObj accountItem)
   {
      // Items whose base could not be resolved count as not listable.
      if (accountItem == null || accountItem.ItemBase == null)
      {
         return false;
      }

      return accountItem.ItemBase.listable > 0;
   }

   public static List<AccountItemObj> GetAccountItemsList()
   {
      return instance.accountItemsList;
   }

   /// <summary>
   /// Counts inventory entries, not units, with a positive quantity: quantities 3, 0 and 1 give 2.
   /// Returns 0 before any inventory is set.
   /// </summary>
   public static int GetValidAccountItemsCount()
   {
      int validCount = 0;
      if (instance.accountItemsList != null)
      {
         foreach (AccountItemObj accountItem in instance.accountItemsList)
         {
            if (accountItem.quantity > 0)
            {
               validCount++;
            }
         }
      }

      return validCount;
   }

   /// <summary>
   /// Returns the first item of that type in inventory order, or null. The key is the enum name, so
   /// it must match the item base type text exactly.
   /// </summary>
   public static AccountItemObj GetAccountItemByType(ItemBaseType type)
   {
      if (!instance.accountItemsListTypeMap.ContainsKey(type.ToString()))
      {
         return null;
      }
      List<AccountItemObj> accountItems = instance.accountItemsListTypeMap[type.ToString()];
      if (accountItems.Count > 0)
      {
         return accountItems[0];
      }
      return null;
   }

   /// <summary>
   /// Returns the map's own list when present, so adding to or removing from it changes the index
   /// until the next rebuild; when absent, a fresh empty list.
   /// </summary>
   public static List<AccountItemObj> GetAccountItemsByType(ItemBaseType type)
   {
      if (!instance.accountItemsListTypeMap.ContainsKey(type.ToString()))
      {
         return new List<AccountItemObj>();
      }
      return instance.accountItemsListTypeMap[type.ToString()];
   }
   /// <summary>
   /// Exact, case-sensitive id match, unlike FindAccountItem, which ignores case and tolerates null
   /// entries.
   /// </summary>
   public static AccountItemObj GetAccountItemById(string accountItemId)
   {
      List<AccountItemObj> accountItemsList = instance.accountItemsList;
      for (int i = 0; i < accountItemsList.Count; i++)
      {
         if (accountItemsList[i].id.Equals(accountItemId))
         {
            return accountItemsList[i];
         }
      }
      return null;

   }
   /// <summary>
   /// Looks up the item base for the type name, then returns the quantity of the first item with
   /// that base id only; for example, two stacks of base B with quantities 4 and 6 return 4.
   /// Returns 0 when the base or the item is unknown.
   /// </summary>
   public static int GetAccountItemQuantityByType(ItemBaseType type)
   {
      ItemBaseObj itemBaseObj = AxieDatabaseHelper.GetItemBaseByType(type.ToString());

      if (itemBaseObj != null)
      {
         if (!instance.accountItemsListItemBaseIdMap.ContainsKey(itemBaseObj.id))
         {
            return 0;
         }
         List<AccountItemObj> accountItems = instance.accountItemsListItemBaseIdMap[itemBaseObj.id];
         if (accountItems.Count > 0)
         {
            return accountItems[0].quantity;
         }
      }

      return 0;
   }

   /// <summary>
   /// Lowers the first stack of that type and floors it at zero: quantity 3 reduced by 5 becomes 0.
   /// The maps are not rebuilt; the change is visible everywhere because the item object is shared.
   /// </summary>
   public static void ReduceAccountItemQuantityByType(ItemBaseType type, int quantity)
   {
      ItemBaseObj itemBaseObj = AxieDatabaseHelper.GetItemBaseByType(type.ToString());

      if (itemBaseObj != null &&
         instance.accountItemsListItemBaseIdMap != null &&
         instance.accountItemsListItemBaseIdMap.ContainsKey(itemBaseObj.id))
      {
         List<AccountItemObj> accountItems = instance.accountItemsListItemBaseIdMap[itemBaseObj.id];
         if (accountItems.Count > 0)
         {
            int itemQuantity = accountItems[0].quantity;
            int updatedQuantity = Mathf.Max(0, itemQuantity - quantity);
            accountItems[0].quantity = updatedQuantity;
         }
      }
   }

   /// <summary>
   /// Same clamped reduction as ReduceAccountItemQuantityByType, but starting from an item base
   /// object instead of a type.
   /// </summary>
   public static void ReduceAccountItemQuantityByItemBase(ItemBaseObj itemBase, int quantity)
   {
      if (itemBase == null ||
         instance.accountItemsListItemBaseIdMap == null ||
         !instance.accountItemsListItemBaseIdMap.ContainsKey(itemBase.id))
      {
         return;
      }

      List<AccountItemObj> accountItems = instance.accountItemsListItemBaseIdMap[itemBase.id];
      if (accountItems.Count > 0)
      {
         int itemQuantity = accountItems[0].quantity;
         int updatedQuantity = Mathf.Max(0, itemQuantity - quantity);
         accountItems[0].quantity = updatedQuantity;
      }
   }

   /// <summary>
   /// Finds the item case-insensitively, clamps it at zero, then rebuilds the indexes so the primal
   /// and mana core caches drop items whose quantity reached 0.
   /// </summary>
   public static void ReduceAccountItemQuantityByAccountItemId(string accountItemId, int quantity)
   {
      AccountItemObj accountItemObj = FindAccountItem(accountItemId);
      if (accountItemObj != null)
      {
         accountItemObj.quantity = Mathf.Max(0, accountItemObj.quantity - quantity);
         SetAccountItemsList(instance.accountItemsList);
      }
   }
   /// <summary>
   /// Merges incoming items by exact id: a match gains the incoming quantity, and an unmatched item
   /// object is appended as is. For example, an existing X of 2 plus an incoming X of 3 gives 5,
   /// and a new Y is added. One rebuild runs after all merges.
   /// </summary>
   public static void AddAccountItemQuantity(List<AccountItemObj> addedAccountItemList)
   {
      foreach (AccountItemObj addedAccountItem in addedAccountItemList)
      {
         bool isUpdated = false;
         foreach (AccountItemObj accountItemObj in instance.accountItemsList)
         {
            if (accountItemObj.id.Equals(addedAccountItem.id))
            {
               int updatedQuantity = accountItemObj.quantity + addedAccountItem.quantity;
               accountItemObj.quantity = updatedQuantity;
               isUpdated = true;
               break;
            }
         }

         if (!isUpdated)
         {
            instance.accountItemsList.Add(addedAccountItem);
         }
      }
      SetAccountItemsList(instance.accountItemsList);
   }

   /// <summary>
   /// Only increases an item the player already holds, on the first stack of that base; a zero or
   /// negative quantity, an unknown type, or no existing stack leaves the inventory unchanged.
   /// </summary>
   public static void AddAccountItemQuantityByType(string itemType, int quantity)
   {
      if (string.IsNullOrEmpty(itemType) || quantity <= 0)
      {
         return;
      }

      ItemBaseObj itemBaseObj = AxieDatabaseHelper.GetItemBaseByType(itemType);
      if (itemBaseObj == null || instance.accountItemsList == null)
      {
         return;
      }

      if (instance.accountItemsListItemBaseIdMap != null &&
         instance.accountItemsListItemBaseIdMap.ContainsKey(itemBaseObj.id) &&
         instance.accountItemsListItemBaseIdMap[itemBaseObj.id].Count > 0)
      {
         instance.accountItemsListItemBaseIdMap[itemBaseObj.id][0].quantity += quantity;
         SetAccountItemsList(instance.accountItemsList);
      }
   }

   /// <summary>
   /// Like GetAccountItemQuantityByType but keyed directly by base id; requires the base id map to
   /// have been built.
   /// </summary>
   public static int GetAccountItemQuantityByItemBaseId(string itemBaseId)
   {
      if (!instance.accountItemsListItemBaseIdMap.ContainsKey(itemBaseId))
      {
         return 0;
      }
      List<AccountItemObj> accountItems = instance.accountItemsListItemBaseIdMap[itemBaseId];
      if (accountItems.Count > 0)
      {
         return accountItems[0].quantity;
      }

      return 0;
   }

   public static List<AccountProfileIconObj> GetAccountProfileIcons()
   {
      return instance.accountProfileIconList;
   }

   /// <summary>
   /// Linear search over the profile icon list with exact matching; the list must have been set.
   /// </summary>
   public static bool HasProfileIcon(string profileIconId)
   {
      foreach (AccountProfileIconObj accountProfileIcon in instance.accountProfileIconList)
      {
         if (accountProfileIcon.profileIconId.Equals(profileIconId))
         {
            return true;
         }
      }
      return false;
   }

   /// <summary>
   /// Stores the caller's list object itself, so later changes the caller makes to that list show
   /// up here.
   /// </summary>
   public static void SetAxieList(List<Axie> inAxieList)
   {
      instance.fullAxieList = inAxieList;

   }

   public static List<string> GetEditEnlistedAxieIds()
   {
      return instance.editEnlistedAxieIds;
   }

   /// <summary>
   /// Reduces the axies to their ids and sorts them with string.CompareTo, so the enlisted set has
   /// one canonical order whatever order the input had.
   /// </summary>
   public static void SetEnlistedAxies(List<Axie> enlistedAxies)
   {
      List<string> enlistedAxieIds = new List<string>();
      foreach (Axie axie in enlistedAxies)
      {
         enlistedAxieIds.Add(axie.id);
      }

      enlistedAxieIds.Sort(
          delegate (string o1, string o2)
          {
             return o1.CompareTo(o2);
          }
      );
      instance.enlistedAxieIds = enlistedAxieIds;
   }

   /// <summary>
   /// Copies into a new list so editing the working copy never alters enlistedAxieIds; this must be
   /// called after SetEnlistedAxies and before the add and remove methods.
   /// </summary>
   public static void ResetEditEnlistedAxieIds()
   {
      List<string> editEnlistedAxieIds = new List<string>();
      foreach (string axieId in instance.enlistedAxieIds)
      {
         editEnlistedAxieIds.Add(axieId);
      }

      editEnlistedAxieIds.Sort(
          delegate (string o1, string o2)
          {
             return o1.CompareTo(o2);
          }
      );
      instance.editEnlistedAxieIds = editEnlistedAxieIds;
   }

   /// <summary>
   /// Rejects duplicates and returns false for them; otherwise appends and re-sorts to keep the
   /// canonical order.
   /// </summary>
   public static bool AddAxieIdToEditEnlistedAxieIds(string axieId)
   {
      if (!instance.editEnlistedAxieIds.Contains(axieId))
      {
         instance.editEnlistedAxieIds.Add(axieId);
         instance.editEnlistedAxieIds.Sort(
             delegate (string o1, string o2)
             {
                return o1.CompareTo(o2);
             }
         );
         return true;
      }
      return false;
   }

   /// <summary>
   /// Returns false when the id is absent; on success the list stays sorted.
   /// </summary>
   public static bool RemoveAxieIdFromEditEnlistedAxieIds(string axieId)
   {
      if (instance.editEnlistedAxieIds.Contains(axieId))
      {
         instance.editEnlistedAxieIds.Remove(axieId);
         instance.editEnlistedAxieIds.Sort(
             delegate (string o1, string o2)
             {
                return o1.CompareTo(o2);
             }
         );
         return true;
      }
      return false;
   }

   /// <summary>
   /// Because both lists share one sort order, the same set of ids gives identical sequences. For
   /// example, enlisted [a,b] against edit [a,c] differs at index 1, so the result is true; any
   /// difference in count is true at once.
   /// </summary>
   public static bool IsEnlistAxieIdsEdited()
   {
      if (instance.editEnlistedAxieIds.Count == instance.enlistedAxieIds.Count)
      {
         for (int i= 0; i < instance.editEnlistedAxieIds.Count; i++)
         {
            if (!instance.editEnlistedAxieIds[i].Equals(instance.enlistedAxieIds[i]))
            {
               return true;
            }
         }
      }
      else
      {
         return true;
      }

      return false;
   }

   /// <summary>
   /// Returns a new list without the ids the database reports as starter axies; GetShowStarterAxies
   /// uses its count.
   /// </summary>
   public static List<Axie> GetAxieListWithoutStarterAxies()
   {
      List<Axie> axies = new List<Axie>();

      foreach (Axie axie in instance.fullAxieList)
      {
         if (!AxieDatabaseHelper.IsStarterAxie(axie.id))
         {
            axies.Add(axie);
         }
      }

      return axies;
   }
   public static List<Axie> GetAxieList()
   {
      return instance.fullAxieList;
   }

   //SHARD SPENT
   public static void UpdateShardSpent(int totalShard)
   {
      // Spending adds to the daily, weekly and season counters and then subtracts from the
      // balance; for example, spending 30 from 100 shards leaves 70. No lower bound is applied to
      // the balance.
      instance.accountWallet.AccountStat.dailySpendShard += totalShard;
      instance.accountWallet.AccountStat.weeklySpendShard += totalShard;
      instance.accountWallet.AccountStat.seasonSpendShard += totalShard;

      AxieSessionHelper.UpdateShardAmount(-totalShard);
   }

   //GEM SPENT
   public static void UpdateGemSpent(int totalGem)
   {
      // Same pattern as UpdateShardSpent, for gems.
      instance.accountWallet.AccountStat.dailySpendGem += totalGem;
      instance.accountWallet.AccountStat.weeklySpendGem += totalGem;
      instance.accountWallet.AccountStat.seasonSpendGem += totalGem;
      AxieSessionHelper.UpdateGemAmount(-totalGem);
   }

   //CLAIM QUEST
   public static void UpdateAccountQuestClaim(string questType)
   {
      // Passes the claim to the wallet's quest claim object, which raises its sequence for that
      // quest type.
      instance.accountWallet.AccountQuestClaim.IncreaseSequenceClaimByType(questType);
   }

   //OFFER PURCHASED COUNT : BUY OFFER
   public static void UpdateOfferPurchaseCount(string offerId, int purchaseQuantity)
   {
      // Purchase counts are per day: a count from before the day boundary given by
      // GetStartOfDayUTCWithDayOffSet(0) is discarded. For example, 2 bought yesterday plus 1
      // today gives 1; 2 bought earlier today plus 1 gives 3.
      AccountOfferObj accountOffer = AxieSessionHelper.FindAccountOffer(offerId);
      if (accountOffer != null)
      {
         DateTime currentDate = DateUtil.GetStartOfDayUTCWithDayOffSet(0);
         DateTime lastPurchaceDate = DateUtil.UnixTimeStampToDateTimeUtc(accountOffer.lastPurchasedDate);
         int lastPurchaceQuantity = 0;
         // lastPurchasedDate is a Unix timestamp converted to UTC before it is compared with the
         // day boundary.
         if (lastPurchaceDate >= currentDate)
         {
            lastPurchaceQuantity = accountOffer.purchasedQuantity;
         }
         accountOffer.purchasedQuantity = lastPurchaceQuantity + purchaseQuantity;
         // The purchase time is refreshed so the next call can tell whether the count belongs to
         // today.
         accountOffer.lastPurchasedDate = DateUtil.GetCurrentUnixTimestamp();
      }
      else
      {
         //create new
         {
            int purchasedQuantity = 0;
            // First purchase of this offer: a record is created with the bought quantity and the
            // current time.
            accountOffer = new AccountOfferObj();
            accountOffer.offerBaseId = offerId;
            accountOffer.purchasedQuantity = purchasedQuantity + purchaseQuantity;
            accountOffer.lastPurchasedDate = DateUtil.GetCurrentUnixTimestamp();

         }
         // The offer container and its item list are created on demand, so a wallet that arrived
         // without offers can still record a purchase.
         if (instance.accountWallet.AccountOffers == null)
         {
            instance.accountWallet.AccountOffers = new AccountOfferObjList();
         }
         if (instance.accountWallet.AccountOffers.items == null)
         {
            instance.accountWallet.AccountOffers.items = new List<AccountOfferObj>();
         }
         instance.accountWallet.AccountOffers.items.Add(accountOffer);
      }
   }

   public static AccountOfferObj FindAccountOffer(string id)
   {
      // Searches by offerBaseId, not by record id, and returns the first exact match or null; a
      // wallet must be loaded.
      if (instance.accountWallet.AccountOffers != null &&
         instance.accountWallet.AccountOffers.items != null &&
         instance.accountWallet.AccountOffers.items.Count > 0)
      {
         for (int i = 0; i < instance.accountWallet.AccountOffers.items.Count; i++)
         {
            if (instance.accountWallet.AccountOffers.items[i].offerBaseId.Equals(id))
            {
               return instance.accountWallet.AccountOffers.items[i];
            }
         }
      }
      return null;
   }

   //GENERIC RESPONSE
   public static void UpdateGenericItemResponse(GenericItemResponseData data)
   {
      // Applies each reward field only when it is positive, so zero or negative fields never
      // deduct. Energy is credited by lowering today's usage through UpdateEnergyRestore rather
      // than by raising a balance.
      if (data.shardObtained > 0)
      {
         AxieSessionHelper.UpdateShardAmount(data.shardObtained);
      }

      if (data.gemObtained > 0)
      {
         AxieSessionHelper.UpdateGemAmount(data.gemObtained);
      }

      if (data.energyObtained > 0)
      {
         AxieSessionHelper.UpdateEnergyRestore(data.energyObtained);
      }

      if (data.dojoPointsObtained > 0)
      {
         AxieSessionHelper.UpdateDojoPointsAmount(data.dojoPointsObtained);
      }

      if (data.hunterPointsObtained > 0)
      {
         AxieSessionHelper.UpdateHunterPointsAmount(data.hunterPointsObtained);
      }

      if (data.exploreObtained > 0)
      {
         AxieSessionHelper.UpdateExplorePointsAmount(data.exploreObtained);
      }

      if (data.valorObtained > 0)
      {
         AxieSessionHelper.UpdateValorAmount(data.valorObtained);
      }

      if (data.seasonPointsObtained > 0)
      {
         AxieSessionHelper.UpdateSeasonPointsAmount(data.seasonPointsObtained);
      }

      // Icons and items are merged last, after the currency counters.
      if (data.profileIconsObtained != null && data.profileIconsObtained.Count > 0)
      {
         AxieSessionHelper.UpdateObtainedProfileIcons(data.profileIconsObtained);
      }

      if (data.obtainedItems != null && data.obtainedItems.Count > 0)
      {
         AxieSessionHelper.UpdateObtainedItems(data.obtainedItems);
      }
   }

   public static void UpdateObtainedProfileIcons(List<string> obtainedProfileIconList)
   {
      // Checked on each iteration, so an icon listed twice in the input is still added only once.
      foreach (string obtainedProfileIcon in obtainedProfileIconList)
      {
         if (!HasProfileIcon(obtainedProfileIcon))
         {
            AccountProfileIconObj accountProfileIconObj = new AccountProfileIconObj();
            accountProfileIconObj.profileIconId = obtainedProfileIcon;
            instance.accountProfileIconList.Add(accountProfileIconObj);
         }
      }
   }

   /// <summary>
   /// Merges rewarded items into the inventory. Items without an id are skipped; each item's
   /// highest primal grade is recorded before merging; matches found case-insensitively gain
   /// quantity, and new ones are appended. One index rebuild and a meta reload follow.
   /// </summary>
   public static void UpdateObtainedItems(List<AccountItemObj> obtainedAccountItemList)
   {
      foreach (AccountItemObj accountItem in obtainedAccountItemList)
      {
         if (accountItem == null || string.IsNullOrEmpty(accountItem.id))
         {
            continue;
         }

         accountItem.NormalizeItemBaseId();
         // Runs before the merge so that a newly obtained primal core can raise the account's
         // highest primal grade even when it is merged into an existing stack.
         UpdateHighestPrimalGrade(accountItem);
         AccountItemObj findAccountItemObj = FindAccountItem(accountItem.id);
         if (findAccountItemObj != null)
         {
            findAccountItemObj.quantity += accountItem.quantity;
         }
         else
         {
            instance.accountItemsList.Add(accountItem);
         }
      }
      // The rebuild also refreshes the primal and mana core caches; the meta list is then reloaded
      // explicitly, because the rebuild leaves it empty.
      SetAccountItemsList(instance.accountItemsList);

      ReloadMetaList();
   }

   /// <summary>
   /// Case-insensitive ordinal match on id, skipping null entries; a null or empty id returns null
   /// immediately.
   /// </summary>
   public static AccountItemObj FindAccountItem(string id)
   {
      if (string.IsNullOrEmpty(id))
      {
         return null;
      }

      if (instance.accountItemsList != null &&
         instance.accountItemsList.Count > 0)
      {
         for (int i = 0; i < instance.accountItemsList.Count; i++)
         {
            AccountItemObj accountItemObj = instance.accountItemsList[i];
            if (accountItemObj != null && string.Equals(accountItemObj.id, id, System.StringComparison.OrdinalIgnoreCase))
            {
               return accountItemObj;
            }
         }
      }
      return null;
   }

   public static void UpdateShardAmount(int deltaAmount)
   {
      // The delta can be negative; no bounds are applied.
      instance.accountWallet.shardAmount = instance.accountWallet.shardAmount + deltaAmount;
   }

   public static void UpdateGemAmount(int deltaAmount)
   {
      instance.accountWallet.gemAmount = instance.accountWallet.gemAmount + deltaAmount;
   }

   /// <summary>
   /// Keeps the season valor counter and the arena profile's valor points in step; both AccountStat
   /// and ArenaProfile must be present.
   /// </summary>
   public static void UpdateValorAmount(int deltaAmount)
   {
      instance.accountWallet.AccountStat.seasonValor = instance.accountWallet.AccountStat.seasonValor + deltaAmount;
      instance.accountWallet.ArenaProfile.valorPoints = instance.accountWallet.ArenaProfile.valorPoints + deltaAmount;
   }

   /// <summary>
   /// Adds the same delta to the season, lifetime and arena profile dojo point counters.
   /// </summary>
   public static void UpdateDojoPointsAmount(int deltaAmount)
   {
      instance.accountWallet.AccountStat.seasonDojoPoints = instance.accountWallet.AccountStat.seasonDojoPoints + deltaAmount;
      instance.accountWallet.AccountStat.dojoPoints = instance.accountWallet.AccountStat.dojoPoints + deltaAmount;
      instance.accountWallet.ArenaProfile.dojoPoints = instance.accountWallet.ArenaProfile.dojoPoints + deltaAmount;
   }

   public static void UpdateHunterPointsAmount(int deltaAmount)
   {
      // Unlike the neighbouring currency updates, this one tolerates a missing session or wallet,
      // and it updates AccountStat and ArenaProfile independently when only one of them is
      // present.
      if (instance == null || instance.accountWallet == null)
         return;

      if (instance.accountWallet.AccountStat != null)
      {
         instance.accountWallet.AccountStat.hunterPoints += deltaAmount;
         instance.accountWallet.AccountStat.seasonHunterPoints += deltaAmount;
      }

      if (instance.accountWallet.ArenaProfile != null)
      {
         instance.accountWallet.ArenaProfile.hunterPoints += deltaAmount;
      }
   }

   /// <summary>
   /// Adds to the season and lifetime explore points and to the arena profile's copy.
   /// </summary>
   public static void UpdateExplorePointsAmount(int deltaAmount)
   {
      instance.accountWallet.AccountStat.seasonExplorePoints = instance.accountWallet.AccountStat.seasonExplorePoints + deltaAmount;
      instance.accountWallet.AccountStat.explorePoints = instance.accountWallet.AccountStat.explorePoints + deltaAmount;
      instance.accountWallet.ArenaProfile.explorePoints = instance.accountWallet.ArenaProfile.explorePoints + deltaAmount;
   }

   public static void UpdateSeasonPointsAmount(int deltaAmount)
   {
      // The season point rules sit in SeasonHelper; this passes the live AccountStat so its
      // counters change in place.
      SeasonHelper.UpdateSeasonPointGained(instance.accountWallet.AccountStat, deltaAmount);
   }

   public static void UpdateEnergyUsage(int usedAmount)
   {
      // Daily usage feeds GetAvailableEnergy: using 3 when 7 are already used brings the daily
      // count to 10.
      instance.accountWallet.AccountStat.dailyEnergyCount = instance.accountWallet.AccountStat.dailyEnergyCount + usedAmount;
      instance.accountWallet.AccountStat.weeklyEnergyCount = instance.accountWallet.AccountStat.weeklyEnergyCount + usedAmount;
      instance.accountWallet.AccountStat.seasonEnergyCount = instance.accountWallet.AccountStat.seasonEnergyCount + usedAmount;
   }

   public static void UpdateScoutCount(int addedCount)
   {
      // Non-positive counts are ignored, as is a missing session, wallet or AccountStat. Scouting
      // updates a lifetime count plus daily, weekly and season counts, whereas the speed-up,
      // harvest, craft and chest counters below keep only a lifetime total.
      if (addedCount <= 0 ||
         instance == null ||
         instance.accountWallet == null ||
         instance.accountWallet.AccountStat == null)
      {
         return;
      }

      instance.accountWallet.AccountStat.scoutCount += addedCount;
      instance.accountWallet.AccountStat.dailyScoutCount += addedCount;
      instance.accountWallet.AccountStat.weeklyScoutCount += addedCount;
      instance.accountWallet.AccountStat.seasonScoutCount += addedCount;
   }

   /// <summary>
   /// Same guard as UpdateScoutCount; only the lifetime speed-up total changes.
   /// </summary>
   public static void UpdateSpeedUpCount(int addedCount)
   {
      if (addedCount <= 0 ||
         instance == null ||
         instance.accountWallet == null ||
         instance.accountWallet.AccountStat == null)
      {
         return;
      }

      instance.accountWallet.AccountStat.speedUpCount += addedCount;
   }

   public static void UpdateHarvestCount(int addedCount)
   {
      if (addedCount <= 0 ||
         instance == null ||
         instance.accountWallet == null ||
         instance.accountWallet.AccountStat == null)
      {
         return;
      }

      instance.accountWallet.AccountStat.harvestCount += addedCount;
   }

   public static void UpdateMetaCraftCount(int addedCount)
   {
      if (addedCount <= 0 ||
         instance == null ||
         instance.accountWallet == null ||
         instance.accountWallet.AccountStat == null)
      {
         return;
      }

      instance.accountWallet.AccountStat.metaCraftCount += addedCount;
   }

   /// <summary>
   /// The daily count is what GetAvailableExploreCount subtracts from enlistLimit.
   /// </summary>
   public static void UpdateExploreCount(int addedCount)
   {
      instance.accountWallet.AccountStat.dailyExploreCount = instance.accountWallet.AccountStat.dailyExploreCount + addedCount;
      instance.accountWallet.AccountStat.weeklyExploreCount = instance.accountWallet.AccountStat.weeklyExploreCount + addedCount;
      instance.accountWallet.AccountStat.seasonExploreCount = instance.accountWallet.AccountStat.seasonExploreCount + addedCount;
   }

   /// <summary>
   /// Same guard as UpdateScoutCount; the opened chest total only grows here.
   /// </summary>
   public static void UpdatePrimalChestOpened(int openedCount)
   {
      if (openedCount <= 0 ||
         instance == null ||
         instance.accountWallet == null ||
         instance.accountWallet.AccountStat == null)
      {
         return;
      }

      instance.accountWallet.AccountStat.primalChestOpened += openedCount;
   }

   /// <summary>
   /// Keeps a running maximum: current 5 with new 3 stays 5, and new 7 makes it 7. Zero or negative
   /// levels are ignored.
   /// </summary>
   public static void UpdateHighestPartLevel(int partLevel)
   {
      if (partLevel <= 0 ||
         instance == null ||
         instance.accountWallet == null ||
         instance.accountWallet.AccountStat == null)
      {
         return;
      }

      instance.accountWallet.AccountStat.highestPartLevel = Mathf.Max(instance.accountWallet.AccountStat.highestPartLevel, partLevel);
   }

   /// <summary>
   /// Non-primal items yield grade 0, which the int overload ignores, so any account item can be
   /// passed here.
   /// </summary>
   public static void UpdateHighestPrimalGrade(AccountItemObj accountItemObj)
   {
      UpdateHighestPrimalGrade(GetPrimalCoreGrade(accountItemObj));
   }

   public static void UpdateHighestPrimalGrade(int primalGrade)
   {
      // Same running maximum rule as UpdateHighestPartLevel.
      if (primalGrade <= 0 ||
         instance == null ||
         instance.accountWallet == null ||
         instance.accountWallet.AccountStat == null)
      {
         return;
      }

      instance.accountWallet.AccountStat.highestPrimalGrade = Mathf.Max(instance.accountWallet.AccountStat.highestPrimalGrade, primalGrade);
   }

   public static void UpdateSalvagePrimalCount(int salvageCount)
   {
      if (salvageCount <= 0 ||
         instance == null ||
         instance.accountWallet == null ||
         instance.accountWallet.AccountStat == null)
      {
         return;
      }

      instance.accountWallet.AccountStat.salvagePrimalCount += salvageCount;
   }

   /// <summary>
   /// Records whether any meta or primal core slot of a saved team is filled. The flags are only
   /// ever set to 1 here, so removing equipment later does not lower them.
   /// </summary>
   public static void UpdateEquippedTeamStats(TeamSetupObj teamSetupObj)
   {
      if (teamSetupObj == null ||
         instance == null ||
         instance.accountWallet == null ||
         instance.accountWallet.AccountStat == null)
      {
         return;
      }

      if (HasEquippedId(teamSetupObj.metaIds))
      {
         instance.accountWallet.AccountStat.equipMetaCount = 1;
      }

      if (HasEquippedId(teamSetupObj.primalCoreIds))
      {
         instance.accountWallet.AccountStat.equipPrimalCount = 1;
      }
   }

   /// <summary>
   /// True if any comma-separated entry is non-blank and not "null" (the "null" check ignores case
   /// and surrounding spaces). For example, "null, ,abc" gives true and "null,NULL" gives false.
   /// </summary>
   private static bool HasEquippedId(string csvIds)
   {
      if (string.IsNullOrEmpty(csvIds))
      {
         return false;
      }

      string[] ids = csvIds.Split(",");
      foreach (string id in ids)
      {
         if (!string.IsNullOrWhiteSpace(id) &&
            !string.Equals(id.Trim(), "null", System.StringComparison.OrdinalIgnoreCase))
         {
            return true;
         }
      }

      return false;
   }

   /// <summary>
   /// The grade comes from the item's Grade metadata; non-primal items and items without that
   /// metadata give 0.
   /// </summary>
   private static int GetPrimalCoreGrade(AccountItemObj accountItemObj)
   {
      if (accountItemObj == null || !IsPrimalCoreAccountItem(accountItemObj))
      {
         return 0;
      }

      if (accountItemObj.ItemMetadatas == null || accountItemObj.ItemMetadatas.items == null)
      {
         return 0;
      }

      AccountItemMetadataObj gradeMetadata = accountItemObj.ItemMetadatas.GetMetadataByName(ItemMetadataName.Grade.ToString());
      if (gradeMetadata == null)
      {
         return 0;
      }

      // factor is rounded to the nearest int, so 2.6 becomes 3.
      int primalGrade = Mathf.RoundToInt(gradeMetadata.factor);
      // Falls back to the metadata text when factor gives no positive grade; for example, factor 0
      // with value "4" gives 4. int.TryParse leaves 0 when the text is not a number.
      if (primalGrade <= 0 && !string.IsNullOrEmpty(gradeMetadata.value))
      {
         int.TryParse(gradeMetadata.value, out primalGrade);
      }
      return primalGrade;
   }

   /// <summary>
   /// Checks whether the item base type is PrimalCore, resolving the base from the database when
   /// the item does not carry one. Unlike SetAccountItemsList, it does not store the resolved base
   /// on the item.
   /// </summary>
   private static bool IsPrimalCoreAccountItem(AccountItemObj accountItemObj)
   {
      if (accountItemObj == null)
      {
         return false;
      }

      ItemBaseObj itemBase = accountItemObj.ItemBase;
      if (itemBase == null && !string.IsNullOrEmpty(accountItemObj.accountItemItemBaseId))
      {
         itemBase = AxieDatabaseHelper.GetItemBaseById(accountItemObj.accountItemItemBaseId);
      }
      if (itemBase != null && !string.IsNullOrEmpty(itemBase.type))
      {
         return itemBase.type.Equals(ItemBaseType.PrimalCore.ToString());
      }

      return false;
   }

   public static void UpdateHonorPlateUsage(int usedAmount)
   {
      // Adds the same amount to the daily, weekly and season honor plate counters.
      instance.accountWallet.AccountStat.dailyHonorPlateCount = instance.accountWallet.AccountStat.dailyHonorPlateCount + usedAmount;
      instance.accountWallet.AccountStat.weeklyHonorPlateCount = instance.accountWallet.AccountStat.weeklyHonorPlateCount + usedAmount;
      instance.accountWallet.AccountStat.seasonHonorPlateCount = instance.accountWallet.AccountStat.seasonHonorPlateCount + usedAmount;
   }

   public static void UpdateStaminaUsed(int usedAmount)
   {
      // Adds the same amount to the daily, weekly and season stamina counters.
      instance.accountWallet.AccountStat.dailyStaminaUsed = instance.accountWallet.AccountStat.dailyStaminaUsed + usedAmount;
      instance.accountWallet.AccountStat.weeklyStaminaUsed = instance.accountWallet.AccountStat.weeklyStaminaUsed + usedAmount;
      instance.accountWallet.AccountStat.seasonStaminaUsed = instance.accountWallet.AccountStat.seasonStaminaUsed + usedAmount;
   }

   public static void UpdateHeartUsed(int usedAmount)
   {
      // Adds the same amount to the daily, weekly and season heart counters.
      instance.accountWallet.AccountStat.dailyHeartUsed = instance.accountWallet.AccountStat.dailyHeartUsed + usedAmount;
      instance.accountWallet.AccountStat.weeklyHeartUsed = instance.accountWallet.AccountStat.weeklyHeartUsed + usedAmount;
      instance.accountWallet.AccountStat.seasonHeartUsed = instance.accountWallet.AccountStat.seasonHeartUsed + usedAmount;
   }

   public static void UpdateTilesExplored(int addedCount)
   {
      // Adds the same count to the daily, weekly and season tiles explored counters.
      instance.accountWallet.AccountStat.dailyTilesExplored = instance.accountWallet.AccountStat.dailyTilesExplored + addedCount;
      instance.accountWallet.AccountStat.weeklyTilesExplored = instance.accountWallet.AccountStat.weeklyTilesExplored + addedCount;
      instance.accountWallet.AccountStat.seasonTilesExplored = instance.accountWallet.AccountStat.seasonTilesExplored + addedCount;
   }

   public static void UpdateEnergyRestore(int restoredAmount)
   {
      // Restoring energy lowers today's usage, floored at zero: usage 8 restored by 3 becomes 5,
      // restored by 8 or 10 becomes 0. Weekly and season usage are left as they were.
      instance.accountWallet.AccountStat.dailyEnergyCount = restoredAmount < instance.accountWallet.AccountStat.dailyEnergyCount ? instance.accountWallet.AccountStat.dailyEnergyCount - restoredAmount : 0;
   }

   //AXIE

   public static void UpdateAxieInList(AxieExtDataObj extData)
   {
      // Copies server progress onto the first axie with the given id, including per-part level and
      // experience, then runs AxieDatabaseHelper.FetchDatabase on that axie alone. If no axie
      // matches, FetchDatabase receives an empty list. This overload does not update the highest
      // part level.
      if (extData == null)
      {
         return;
      }

      List<Axie> axies = new List<Axie>();
      foreach (Axie axie in instance.fullAxieList)
      {
         if (axie.id.Equals(extData.axieId))
         {
            axie.level = extData.level;
            axie.exp = extData.exp;
            axie.mastery = extData.mastery;
            axie.spiritGrade = extData.spiritGrade;
            if (extData.AxiePartExtData != null &&
               extData.AxiePartExtData.items != null)
            {
               foreach (AxiePartExtDataObj axiePartExtDataObj in extData.AxiePartExtData.items)
               {
                  if (axiePartExtDataObj != null)
                  {
                     foreach (Part part in axie.parts)
                     {
                        // Both part ids are passed through SkillDescHelper.GetPartId with the same
                        // argument so that the axie's part and the server's part are compared in
                        // one form.
                        string partCardId = SkillDescHelper.GetPartId(part.id, 1);
                        string axiePartId = SkillDescHelper.GetPartId(axiePartExtDataObj.partId, 1);
                        if (partCardId.Equals(axiePartId))
                        {
                           part.level = axiePartExtDataObj.level;
                           part.exp = axiePartExtDataObj.exp;
                           // Clearing calculated before GetAxieSkillBase makes the part recompute
                           // its skill from the new level.
                           part.calculated = false;
                           part.GetAxieSkillBase(axie.isMonster);
                           break;
                        }
                     }
                  }
               }
            }
            axies.Add(axie);
            break;
         }
      }

      // Only the changed axie is passed in, limiting the database fetch to what was updated.
      AxieDatabaseHelper.FetchDatabase(axies);
   }

   public static void UpdateAxieInList(AxiePartExtDataObj partExtData)
   {
      if (partExtData == null)
      {
         return;
      }
      // Recorded before the axie search, so the part level counts toward the account maximum even
      // when the axie is not in this session's list.
      AxieSessionHelper.UpdateHighestPartLevel(partExtData.level);

      //Update Axie
      List<Axie> axies = new List<Axie>();
      foreach (Axie axie in instance.fullAxieList)
      {
         if (axie.id.Equals(partExtData.axieId))
         {
            foreach (Part part in axie.parts)
            {
               string partCardId = SkillDescHelper.GetPartId(part.id, 1);
               string axiePartId = SkillDescHelper.GetPartId(partExtData.partId, 1);
               if (partCardId.Equals(axiePartId))
               {
                  part.level = partExtData.level;
                  part.exp = partExtData.exp;
                  part.calculated = false;
                  part.GetAxieSkillBase(axie.isMonster);
                  break;
               }
            }
            axies.Add(axie);
            break;
         }
      }

      AxieDatabaseHelper.FetchDatabase(axies);
   }

   /// <summary>
   /// Every part of the axie whose type matches receives the change, not just the first. A blank
   /// morph id clears the morph through MorphExtractionHelper; any other value sets morphPartId and
   /// marks the part for recalculation.
   /// </summary>
   public static void UpdateAxieMorphIdInList(string axieId, string partType, string morphId)
   {
      List<Axie> affectedAxies = new List<Axie>();
      foreach (Axie axie in instance.fullAxieList)
      {
         if (axie.id.Equals(axieId))
         {
            foreach (Part part in axie.parts)
            {
               if (part.type.Equals(partType))
               {
                  if (string.IsNullOrWhiteSpace(morphId))
                  {
                     MorphExtractionHelper.ClearMorph(part);
                  }
                  else
                  {
                     part.morphPartId = morphId;
                     part.calculated = false;
                  }
               }
            }
            affectedAxies.Add(axie);
            break;
         }
      }

      // The database fetch runs before skill bases are rebuilt, so the recomputation sees
      // refreshed data.
      AxieDatabaseHelper.FetchDatabase(affectedAxies);
      foreach (Axie axie in affectedAxies)
      {
         foreach (Part part in axie.parts)
         {
            part.GetAxieSkillBase(false);
         }
      }
   }

   //TEAM

   public static List<string> GetCurrentEditTeamConfigs()
   {
      // The configs text is split as stored, so the list has as many entries as the text has; only
      // when no team is being edited is the three "null" default used.
      List<string> teamConfigs;
      TeamSetupObj currentEditTeam = GetCurrentEditTeam();
      if (currentEditTeam != null)
      {
         teamConfigs = new List<string>(currentEditTeam.configs.Split(","));
      }
      else
      {
         //default all positions

         teamConfigs = new List<string>();
         teamConfigs.Add("null");
         teamConfigs.Add("null");
         teamConfigs.Add("null");
      }
      return teamConfigs;
   }

   /// <summary>
   /// Forces a CSV into exactly three slots: "a,,b,c" becomes "a,null,b", "a" becomes
   /// "a,null,null", and null becomes "null,null,null".
   /// </summary>
   public static string NormalizeThreeSlotCsv(string csv)
   {
      return string.Join(",", GetThreeSlotCsvList(csv).ToArray());
   }

   /// <summary>
   /// Keeps at most the first three entries, replaces empty entries with "null" (whitespace-only
   /// entries are kept as they are), and pads to three.
   /// </summary>
   private static List<string> GetThreeSlotCsvList(string csv)
   {
      List<string> slots = new List<string>();

      if (!string.IsNullOrEmpty(csv))
      {
         string[] rawSlots = csv.Split(",");
         for (int i = 0; i < rawSlots.Length && i < 3; i++)
         {
            string rawSlot = rawSlots[i];
            slots.Add(string.IsNullOrEmpty(rawSlot) ? "null" : rawSlot);
         }
      }

      while (slots.Count < 3)
      {
         slots.Add("null");
      }

      return slots;
   }

   /// <summary>
   /// An empty string and the "null" placeholder both count as an empty slot.
   /// </summary>
   private static bool IsEquippedId(string itemId)
   {
      return itemId != null && !itemId.Equals("") && !itemId.Equals("null");
   }

   /// <summary>
   /// A null metaIds string becomes three "null" entries; a non-null string is split as stored and
   /// is not padded to three.
   /// </summary>
   public static List<string> GetCurrentEditTeamMetaIds()
   {
      List<string> metaIds;
      TeamSetupObj currentEditTeam = GetCurrentEditTeam();
      if (currentEditTeam != null)
      {
         if (currentEditTeam.metaIds != null)
         {
            metaIds = new List<string>(currentEditTeam.metaIds.Split(","));
         }
         else
         {
            metaIds = new List<string>();
            metaIds.Add("null");
            metaIds.Add("null");
            metaIds.Add("null");
         }
      }
      else
      {
         //default all positions
         metaIds = new List<string>();
         metaIds.Add("null");
         metaIds.Add("null");
         metaIds.Add("null");
      }
      return metaIds;
   }

   /// <summary>
   /// Always returns exactly three mana core slots, normalized even when no team is being edited.
   /// </summary>
   public static List<string> GetCurrentEditTeamManaCoreIds()
   {
      TeamSetupObj currentEditTeam = GetCurrentEditTeam();
      if (currentEditTeam == null)
      {
         return GetThreeSlotCsvList(null);
      }

      return GetThreeSlotCsvList(currentEditTeam.manaCoreIds);
   }

   /// <summary>
   /// Tests whether each team's metaIds text contains metaId as a substring, without splitting into
   /// slots; teamList and each team's metaIds must be non-null.
   /// </summary>
   public static bool IsMetaCrystalBeingUsed(string metaId)
   {
      foreach (TeamSetupObj team in AxieSessionHelper.GetTeamList())
      {
         if (team != null && team.metaIds.Contains(metaId))
         {
            return true;
         }
      }
      return false;
   }

   public static bool IsPrimalCoreBeingUsed(string primalCoreId)
   {
      foreach (TeamSetupObj team in AxieSessionHelper.GetTeamList())
      {
         if (team != null && team.primalCoreIds.Contains(primalCoreId))
         {
            return true;
         }
      }
      return false;
   }

   /// <summary>
   /// Unlike the meta and primal checks, this compares slot by slot after normalizing to three
   /// slots, so only an exact id counts.
   /// </summary>
   public static bool IsManaCoreBeingUsed(string manaCoreId)
   {
      foreach (TeamSetupObj team in AxieSessionHelper.GetTeamList())
      {
         if (team != null)
         {
            foreach (string teamManaCoreId in GetThreeSlotCsvList(team.manaCoreIds))
            {
               if (teamManaCoreId.Equals(manaCoreId))
               {
                  return true;
               }
            }
         }
      }
      return false;
   }

   /// <summary>
   /// primalCoreIds is split as stored, so the entry count follows the stored text.
   /// </summary>
   public static List<string> GetCurrentEditTeamPrimalCoreIds()
   {
      List<string> primalCoreIds;
      TeamSetupObj currentEditTeam = GetCurrentEditTeam();
      if (currentEditTeam != null)
      {
         primalCoreIds = new List<string>(currentEditTeam.primalCoreIds.Split(","));
      }
      else
      {
         //default all positions
         primalCoreIds = new List<string>();
         primalCoreIds.Add("null");
         primalCoreIds.Add("null");
         primalCoreIds.Add("null");
      }
      return primalCoreIds;
   }

   public static string GetCurrentEditTeamSkills()
   {
      TeamSetupObj currentEditTeam = GetCurrentEditTeam();
      if (currentEditTeam != null)
      {
         return currentEditTeam.skills;
      }
      else
      {
         //default all positions
         return "null,null,null";
      }
   }

   /// <summary>
   /// The skills text holds one entry per team slot, and each entry holds colon-separated
   /// selections per part. A missing or "null" selection returns "00". For example, with
   /// "00:12:00:00:00:00,null,null", slot 0 part 1 gives the normalized form of "12", and slot 1
   /// gives "00".
   /// </summary>
   public static string GetCurrentEditTeamSkillBySlotAndPartIndex(int slotIndex, int partIndex)
   {
      List<string> skills;
      TeamSetupObj currentEditTeam = GetCurrentEditTeam();
      if (currentEditTeam != null)
      {
         skills = new List<string>(currentEditTeam.skills.Split(","));
      }
      else
      {
         skills = new List<string>();
         skills.Add("null");
         skills.Add("null");
         skills.Add("null");
      }
      // A slot with no colon (such as "null") has a single element, so it is treated as having no
      // selections.
      string[] skillSlots = skills[slotIndex].Split(":");
      if (skillSlots.Length <= 1)
      {
         return "00";
      }

      string selection = skillSlots[partIndex];
      if (selection.Equals("null"))
      {
         return "00";
      }
      return SkillSelectionCodec.Normalize(selection);
   }

   /// <summary>
   /// Always three slots; without an arena defense team, all three are "null".
   /// </summary>
   public static List<string> GetArenaDefTeamPrimalCoreIds()
   {
		TeamSetupObj arenaDefTeam = GetArenaDefTeam();
      return GetThreeSlotCsvList(arenaDefTeam != null ? arenaDefTeam.primalCoreIds : null);
   }

   public static List<string> GetArenaDefTeamMetaIds()
   {
		TeamSetupObj arenaDefTeam = GetArenaDefTeam();
      return GetThreeSlotCsvList(arenaDefTeam != null ? arenaDefTeam.metaIds : null);
   }

   public static List<string> GetArenaDefTeamManaCoreIds()
   {
      TeamSetupObj arenaDefTeam = GetArenaDefTeam();
      if (arenaDefTeam == null)
      {
         return GetThreeSlotCsvList(null);
      }

      return GetThreeSlotCsvList(arenaDefTeam.manaCoreIds);
   }

   public static List<string> GetDefaultTeamPrimalCoreIds()
   {
      TeamSetupObj defaultTeam = GetDefaultTeam();
      return GetThreeSlotCsvList(defaultTeam != null ? defaultTeam.primalCoreIds : null);
   }

   public static List<string> GetDefaultTeamMetaIds()
   {
      TeamSetupObj defaultTeam = GetDefaultTeam();
      return GetThreeSlotCsvList(defaultTeam != null ? defaultTeam.metaIds : null);
   }

   public static List<string> GetDefaultTeamManaCoreIds()
   {
      TeamSetupObj defaultTeam = GetDefaultTeam();
      if (defaultTeam == null)
      {
         return GetThreeSlotCsvList(null);
      }

      return GetThreeSlotCsvList(defaultTeam.manaCoreIds);
   }

   /// <summary>
   /// Returns the first team in list order whose primalCoreIds text contains the id as a substring,
   /// or null.
   /// </summary>
   public static TeamSetupObj GetTeamOfEquippedPrimalCoreId(string primalCoreId)
   {
      foreach (TeamSetupObj team in instance.teamList)
      {
         if (team.primalCoreIds.Contains(primalCoreId))
         {
            return team;
         }
      }
      return null;
   }

   /// <summary>
   /// Collects the filled primal core ids across all teams without duplicates, in team order then
   /// slot order. For example, teams "a,null,b" and "b,c,null" give [a,b,c].
   /// </summary>
   public static List<string> GetAllEquippedPrimalCoreIds()
   {
      List<string> equippedPrimalCoreIdList = new List<string>();
      foreach (TeamSetupObj team in instance.teamList)
      {
         string[] primalCoreIds = team.primalCoreIds.Split(",");
         foreach (string primalCoreId in primalCoreIds)
         {
            if (primalCoreId != null &&
               !primalCoreId.Equals("") &&
               !primalCoreId.Equals("null") &&
               !equippedPrimalCoreIdList.Contains(primalCoreId))
            {
               equippedPrimalCoreIdList.Add(primalCoreId);
            }
         }
      }
      return equippedPrimalCoreIdList;
   }

   public static List<string> GetAllEquippedMetaIds()
   {
      List<string> equippedMetaIdList = new List<string>();
      foreach (TeamSetupObj team in instance.teamList)
      {
         string[] metaIds = team.metaIds != null ? team.metaIds.Split(",") : new string[0];
         foreach (string metaId in metaIds)
         {
            if (metaId != null &&
               !metaId.Equals("") &&
               !metaId.Equals("null") &&
               !equippedMetaIdList.Contains(metaId))
            {
               equippedMetaIdList.Add(metaId);
            }
         }
      }
      return equippedMetaIdList;
   }

   /// <summary>
   /// Exact match per normalized slot; returns the first team in list order.
   /// </summary>
   public static TeamSetupObj GetTeamOfEquippedManaCoreId(string manaCoreId)
   {
      foreach (TeamSetupObj team in instance.teamList)
      {
         foreach (string teamManaCoreId in GetThreeSlotCsvList(team != null ? team.manaCoreIds : null))
         {
            if (teamManaCoreId.Equals(manaCoreId))
            {
               return team;
            }
         }
      }
      return null;
   }

   /// <summary>
   /// Filled, distinct mana core ids across all teams, in first-seen order.
   /// </summary>
   public static List<string> GetAllEquippedManaCoreIds()
   {
      List<string> equippedManaCoreIdList = new List<string>();
      foreach (TeamSetupObj team in instance.teamList)
      {
         foreach (string manaCoreId in GetThreeSlotCsvList(team != null ? team.manaCoreIds : null))
         {
            if (IsEquippedId(manaCoreId) && !equippedManaCoreIdList.Contains(manaCoreId))
            {
               equippedManaCoreIdList.Add(manaCoreId);
            }
         }
      }
      return equippedManaCoreIdList;
   }

   /// <summary>
   /// Returns three entries aligned with the arena defense slots, with null for an empty slot or
   /// for a core that is not in the cached primal core list (cores with quantity 0 are left out of
   /// that list).
   /// </summary>
   public static List<PrimalCoreObj> GetArenaDefTeamPrimalCores()
   {
      List<PrimalCoreObj> primalCoreObjList = new List<PrimalCoreObj>();
      foreach (string primalCoreId in GetArenaDefTeamPrimalCoreIds())
      {
         if (primalCoreId != null &&
            !primalCoreId.Equals("") &&
            !primalCoreId.Equals("null"))
         {
            PrimalCoreObj primalCoreObj = GetPrimalCoreById(primalCoreId);
            if (primalCoreObj != null)
            {
               primalCoreObjList.Add(primalCoreObj);
            }
            else
            {
               primalCoreObjList.Add(null);
            }
         }
         else
         {
            primalCoreObjList.Add(null);
         }
      }
      return primalCoreObjList;
   }

   /// <summary>
   /// Same slot-aligned resolution as GetArenaDefTeamPrimalCores, for the default team.
   /// </summary>
   public static List<PrimalCoreObj> GetDefaultTeamPrimalCores()
   {
      List<PrimalCoreObj> primalCoreObjList = new List<PrimalCoreObj>();
      foreach (string primalCoreId in GetDefaultTeamPrimalCoreIds())
      {
         if (primalCoreId != null &&
            !primalCoreId.Equals("") &&
            !primalCoreId.Equals("null"))
         {
            PrimalCoreObj primalCoreObj = GetPrimalCoreById(primalCoreId);
            if (primalCoreObj != null)
            {
               primalCoreObjList.Add(primalCoreObj);
            }
            else
            {
               primalCoreObjList.Add(null);
            }
         }
         else
         {
            primalCoreObjList.Add(null);
         }
      }
      return primalCoreObjList;
   }

   /// <summary>
   /// Always three entries aligned with slots; null marks an empty slot or an id that
   /// GetManaCoreById cannot find.
   /// </summary>
   public static List<ManaCoreObj> GetManaCoresFromIds(string manaCoreIds)
   {
      List<ManaCoreObj> manaCoreObjList = new List<ManaCoreObj>();
      foreach (string manaCoreId in GetThreeSlotCsvList(manaCoreIds))
      {
         if (IsEquippedId(manaCoreId))
         {
            ManaCoreObj manaCoreObj = GetManaCoreById(manaCoreId);
            manaCoreObjList.Add(manaCoreObj);
         }
         else
         {
            manaCoreObjList.Add(null);
         }
      }
      return manaCoreObjList;
   }

   public static List<ManaCoreObj> GetArenaDefTeamManaCores()
   {
      TeamSetupObj arenaDefTeam = GetArenaDefTeam();
      return GetManaCoresFromIds(arenaDefTeam != null ? arenaDefTeam.manaCoreIds : null);
   }

   public static List<ManaCoreObj> GetDefaultTeamManaCores()
   {
      TeamSetupObj defaultTeam = GetDefaultTeam();
      return GetManaCoresFromIds(defaultTeam != null ? defaultTeam.manaCoreIds : null);
   }

   /// <summary>
   /// Three entries aligned with the arena defense slots, with null for empty or unknown meta ids.
   /// </summary>
   public static List<MetaObj> GetArenaDefTeamMetas()
   {
      List<MetaObj> metaObjList = new List<MetaObj>();
      List<string> metaIds = GetArenaDefTeamMetaIds();
      foreach (string metaId in metaIds)
      {
         if (metaId != null &&
            !metaId.Equals("") &&
            !metaId.Equals("null"))
         {
            MetaObj metaObj = GetMetaById(metaId);
            if (metaObj != null)
            {
               metaObjList.Add(metaObj);
            }
            else
            {
               metaObjList.Add(null);
            }
         }
         else
         {
            metaObjList.Add(null);
         }
      }
      return metaObjList;
   }

   public static List<MetaObj> GetDefaultTeamMetas()
   {
      List<MetaObj> metaObjList = new List<MetaObj>();
      List<string> metaIds = GetDefaultTeamMetaIds();
      foreach (string metaId in metaIds)
      {
         if (metaId != null &&
            !metaId.Equals("") &&
            !metaId.Equals("null"))
         {
            MetaObj metaObj = GetMetaById(metaId);
            if (metaObj != null)
            {
               metaObjList.Add(metaObj);
            }
            else
            {
               metaObjList.Add(null);
            }
         }
         else
         {
            metaObjList.Add(null);
         }
      }
      return metaObjList;
   }

   /// <summary>
   /// The length follows GetCurrentEditTeamMetaIds, which is not forced to three, so stored text
   /// with more or fewer entries changes the count.
   /// </summary>
   public static List<MetaObj> GetCurrentEditTeamMetas()
   {
      List<MetaObj> metaObjList = new List<MetaObj>();
      List<string> metaIds = GetCurrentEditTeamMetaIds();
      foreach (string metaId in metaIds)
      {
         if (metaId != null &&
            !metaId.Equals("") &&
            !metaId.Equals("null"))
         {
            MetaObj metaObj = GetMetaById(metaId);
            if (metaObj != null)
            {
               metaObjList.Add(metaObj);
            }
            else
            {
               metaObjList.Add(null);
            }
         }
         else
         {
            metaObjList.Add(null);
         }
      }
      return metaObjList;
   }

   /// <summary>
   /// Slot-aligned like the meta variant; the length follows the stored primalCoreIds text.
   /// </summary>
   public static List<PrimalCoreObj> GetCurrentEditTeamPrimalCores()
   {
      List<PrimalCoreObj> primalCoreObjList = new List<PrimalCoreObj>();
      List<string> primalCoreIds = GetCurrentEditTeamPrimalCoreIds();
      foreach (string primalCoreId in primalCoreIds)
      {
         if (primalCoreId != null &&
            !primalCoreId.Equals("") &&
            !primalCoreId.Equals("null"))
         {
            PrimalCoreObj primalCoreObj = GetPrimalCoreById(primalCoreId);
            if (primalCoreObj != null)
            {
               primalCoreObjList.Add(primalCoreObj);
            }
            else
            {
               primalCoreObjList.Add(null);
            }
         }
         else
         {
            primalCoreObjList.Add(null);
         }
      }
      return primalCoreObjList;
   }

   public static List<ManaCoreObj> GetCurrentEditTeamManaCores()
   {
      TeamSetupObj currentEditTeam = GetCurrentEditTeam();
      return GetManaCoresFromIds(currentEditTeam != null ? currentEditTeam.manaCoreIds : null);
   }

   /// <summary>
   /// Returns 0 when no wallet or quest claim data is loaded.
   /// </summary>
   public static int GetSequenceClaimByType(string type)
   {
      AccountWalletObj accountWalletObj = GetAccountWallet();
      if (accountWalletObj != null &&
         accountWalletObj.AccountQuestClaim != null)
      {
         return accountWalletObj.AccountQuestClaim.GetSequenceClaimByType(type);
      }
      return 0;
   }

   /// <summary>
   /// Replaces every entry whose id matches exactly with the given object, then rebuilds all
   /// indexes and caches. An id not in the list adds nothing, and nothing runs when the inventory
   /// is empty or unset.
   /// </summary>
   public static void UpdateAccountItem(AccountItemObj accountItemObj)
   {
      // Records the grade before the replacement, so an upgraded primal core can raise the account
      // maximum.
      AxieSessionHelper.UpdateHighestPrimalGrade(accountItemObj);
      if (instance.accountItemsList != null &&
         instance.accountItemsList.Count > 0)
      {
         for (int i = 0; i < instance.accountItemsList.Count; i++)
         {
            if (instance.accountItemsList[i].id.Equals(accountItemObj.id))
            {
               instance.accountItemsList[i] = accountItemObj;
            }
         }
         SetAccountItemsList(instance.accountItemsList);
         ReloadMetaList();
         ReloadManaCoreList();
      }
   }

   /// <summary>
   /// Appends without merging by id, unlike AddAccountItemQuantity, so an id already held becomes a
   /// second stack. Nothing happens before an inventory has been set.
   /// </summary>
   public static void AddAccountItem(List<AccountItemObj> accountItemList)
   {
      if (instance.accountItemsList != null)
      {
         instance.accountItemsList.AddRange(accountItemList);
         SetAccountItemsList(instance.accountItemsList);
         ReloadMetaList();
         ReloadManaCoreList();
      }
   }

   /// <summary>
   /// Rebuilds the meta cache from MetaCrystal items with a positive quantity, sorts it by rank,
   /// and drops favourites that no longer match an available crystal.
   /// </summary>
   public static List<MetaObj> ReloadMetaList()
   {
      List<AccountItemObj> accountItemObjList = GetAccountItemsByType(ItemBaseType.MetaCrystal);
      List<MetaObj> metaList = new List<MetaObj>();
      foreach (AccountItemObj accountItemObj in accountItemObjList)
      {
         if (accountItemObj.quantity > 0)
         {
            MetaObj metaObj = new MetaObj(accountItemObj);
            metaList.Add(metaObj);
         }
      }

      instance.fullMetaList = metaList;
      SortMetaList();
      MetaCrystalFavouriteHelper.CleanupUnavailableFavourites(metaList);

      return metaList;
   }

   public static List<AccountItemObj> GetScrollList()
   {
      return GetAccountItemsByType(ItemBaseType.MorphScroll);
   }

   /// <summary>
   /// Reuses the cache when it is non-empty. An empty cache always triggers a rebuild, so an
   /// account with no meta crystals rebuilds on every call.
   /// </summary>
   public static List<MetaObj> GetMetaList()
   {
      if (instance.fullMetaList != null &&
         instance.fullMetaList.Count > 0)
      {
         MetaCrystalFavouriteHelper.CleanupUnavailableFavourites(instance.fullMetaList);
         return instance.fullMetaList;
      }
      else
      {
         List<AccountItemObj> accountItemObjList = GetAccountItemsByType(ItemBaseType.MetaCrystal);
         List<MetaObj> metaList = new List<MetaObj>();
         foreach (AccountItemObj accountItemObj in accountItemObjList)
         {
            if (accountItemObj.quantity > 0)
            {
               MetaObj metaObj = new MetaObj(accountItemObj);
               metaList.Add(metaObj);
            }
         }

         instance.fullMetaList = metaList;
         SortMetaList();
         MetaCrystalFavouriteHelper.CleanupUnavailableFavourites(metaList);

         return metaList;
      }
   }

   /// <summary>
   /// Sorts by item base rank, highest first, because y is compared with x: ranks 1, 3, 2 become 3,
   /// 2, 1. Every entry needs a resolved ItemBase.
   /// </summary>
   public static void SortMetaList()
   {
      if (instance.fullMetaList != null &&
         instance.fullMetaList.Count > 0)
      {
         instance.fullMetaList.Sort(
            delegate (MetaObj x, MetaObj y)
            {
               return y.accountItemObj.ItemBase.rank.CompareTo(x.accountItemObj.ItemBase.rank);
            }
         );
      }
   }

   /// <summary>
   /// Builds a new list without every item that has that exact id, then rebuilds all indexes and
   /// caches from it.
   /// </summary>
   public static void RemoveAccountItemFromAccountItemList(string accountItemId)
   {
      if (instance.accountItemsList != null &&
         instance.accountItemsList.Count > 0)
      {
         List<AccountItemObj> updatedAccountItems = new List<AccountItemObj>();
         foreach (AccountItemObj accountItemObj in instance.accountItemsList)
         {
            if (!accountItemObj.id.Equals(accountItemId))
            {
               updatedAccountItems.Add(accountItemObj);
            }
         }
         SetAccountItemsList(updatedAccountItems);
         ReloadMetaList();
         ReloadManaCoreList();
      }
   }

   /// <summary>
   /// Cached primal cores, rebuilt when empty from PrimalCore items with positive quantity, ordered
   /// by tier descending and then grade descending. For example, (tier 2, grade 1), (tier 3, grade
   /// 0), (tier 2, grade 4) become tier 3, then tier 2 grade 4, then tier 2 grade 1.
   /// </summary>
   public static List<PrimalCoreObj> GetPrimalCoreList()
   {
      if (instance.fullPrimalCoreList != null &&
         instance.fullPrimalCoreList.Count > 0)
      {
         // Favourites are pruned on every read, not only when the cache is rebuilt.
         PrimalCoreFavouriteHelper.CleanupUnavailableFavourites(instance.fullPrimalCoreList);
         return instance.fullPrimalCoreList;
      }
      else
      {
         List<AccountItemObj> accountItemObjList = GetAccountItemsByType(ItemBaseType.PrimalCore);
         List<PrimalCoreObj> primalCoreObjList = new List<PrimalCoreObj>();
         foreach (AccountItemObj accountItemObj in accountItemObjList)
         {
            if (accountItemObj.quantity > 0)
            {
               PrimalCoreObj primalCoreObj = new PrimalCoreObj();
               primalCoreObj.ConvertFromAccountItem(accountItemObj);
               primalCoreObjList.Add(primalCoreObj);
            }
         }

         primalCoreObjList.Sort(
            delegate(PrimalCoreObj x, PrimalCoreObj y)
            {
               int primalTierComparison = y.GetTierInt().CompareTo(x.GetTierInt());
               if (primalTierComparison == 0)
               {
                  //if the prime tier is the same, sort by grade
                  return y.grade.CompareTo(x.grade);
               }
               else
               {
                  return primalTierComparison;
               }
            }
         );
         instance.fullPrimalCoreList = primalCoreObjList;
         PrimalCoreFavouriteHelper.CleanupUnavailableFavourites(primalCoreObjList);
         return primalCoreObjList;
      }  
   }

   /// <summary>
   /// Setting the cache to null forces GetManaCoreList to rebuild it from the current type map.
   /// </summary>
   public static List<ManaCoreObj> ReloadManaCoreList()
   {
      instance.fullManaCoreList = null;
      return GetManaCoreList();
   }

   /// <summary>
   /// Same caching and ordering rules as GetPrimalCoreList, applied to ManaCore items.
   /// </summary>
   public static List<ManaCoreObj> GetManaCoreList()
   {
      if (instance.fullManaCoreList != null &&
         instance.fullManaCoreList.Count > 0)
      {
         ManaCoreFavouriteHelper.CleanupUnavailableFavourites(instance.fullManaCoreList);
         return instance.fullManaCoreList;
      }
      else
      {
         List<AccountItemObj> accountItemObjList = GetAccountItemsByType(ItemBaseType.ManaCore);
         List<ManaCoreObj> manaCoreObjList = new List<ManaCoreObj>();
         foreach (AccountItemObj accountItemObj in accountItemObjList)
         {
            if (accountItemObj.quantity > 0)
            {
               ManaCoreObj manaCoreObj = new ManaCoreObj();
               manaCoreObj.ConvertFromAccountItem(accountItemObj);
               manaCoreObjList.Add(manaCoreObj);
            }
         }

         manaCoreObjList.Sort(
            delegate(ManaCoreObj x, ManaCoreObj y)
            {
               int manaCoreTierComparison = y.GetTierInt().CompareTo(x.GetTierInt());
               if (manaCoreTierComparison == 0)
               {
                  return y.grade.CompareTo(x.grade);
               }
               else
               {
                  return manaCoreTierComparison;
               }
            }
         );
         instance.fullManaCoreList = manaCoreObjList;
         ManaCoreFavouriteHelper.CleanupUnavailableFavourites(manaCoreObjList);
         return manaCoreObjList;
      }
   }


   /// <summary>
   /// Unused raw primal cores of one rank: grade 0, not on sale, matching rank, and not in any slot
   /// of the team being edited (matched against the exact slot ids).
   /// </summary>
   public static List<PrimalCoreObj> GetRawPrimalCoresByRarity(int rankIndex)
   {
      List<PrimalCoreObj> primalCoreObjList = new List<PrimalCoreObj>();
      List<PrimalCoreObj> fullPrimalCoreList = GetPrimalCoreList();
      List<string> equippedPrimalCoreIdList = GetCurrentEditTeamPrimalCoreIds();

      foreach (PrimalCoreObj primalCoreObj in fullPrimalCoreList)
      {
         if (primalCoreObj.grade == 0 &&
            !primalCoreObj.accountItemObj.IsOnSale() &&
            primalCoreObj.accountItemObj.ItemBase.rank == rankIndex &&
            !equippedPrimalCoreIdList.Contains(primalCoreObj.accountItemObj.id))
         {
            primalCoreObjList.Add(primalCoreObj);
         }
      }
      return primalCoreObjList;
   }

   /// <summary>
   /// Same filter as GetRawPrimalCoresByRarity, applied to mana cores and the edit team's
   /// normalized mana core slots.
   /// </summary>
   public static List<ManaCoreObj> GetRawManaCoresByRarity(int rankIndex)
   {
      List<ManaCoreObj> manaCoreObjList = new List<ManaCoreObj>();
      List<ManaCoreObj> fullManaCoreList = GetManaCoreList();
      List<string> equippedManaCoreIdList = GetCurrentEditTeamManaCoreIds();

      foreach (ManaCoreObj manaCoreObj in fullManaCoreList)
      {
         if (manaCoreObj.grade == 0 &&
            !manaCoreObj.accountItemObj.IsOnSale() &&
            manaCoreObj.accountItemObj.ItemBase.rank == rankIndex &&
            !equippedManaCoreIdList.Contains(manaCoreObj.accountItemObj.id))
         {
            manaCoreObjList.Add(manaCoreObj);
         }
      }
      return manaCoreObjList;
   }

   /// <summary>
   /// Split as stored, without padding; the three "null" default applies only when no team is being
   /// edited.
   /// </summary>
   public static string[] GetCurrentEditTeamAxieIds()
   {
      TeamSetupObj currentEditTeam = GetCurrentEditTeam();
      if (currentEditTeam != null)
      {
         return currentEditTeam.axieIds.Split(",");
      }
      else
      {
         //default all positions
         return new string[] {"null", "null", "null"};
      }

   }
   /// <summary>
   /// Uses the default team's axies when one exists; otherwise uses the three ids saved on the
   /// device, loaded once on demand. The stored array itself is returned, so a caller that changes
   /// it changes the cache.
   /// </summary>
   public static string[] GetDefaultTeamAxieIds()
   {
      TeamSetupObj defaultTeam = GetDefaultTeam();
      if (defaultTeam != null)
      {
         return GetThreeSlotCsvList(defaultTeam.axieIds).ToArray();
      }
      else
      {
         // Loaded only when the cache is empty; RetrievePlayerPrefsAxieIds leaves it null when any
         // of the three keys is missing, which leads to the "null" fallback.
         if (instance.playerPrefsAxieIds == null ||
            instance.playerPrefsAxieIds.Length == 0) 
         {
            RetrievePlayerPrefsAxieIds();
         }
         //If the account has no default team, use the list id stored locally
         return instance.playerPrefsAxieIds ?? new string[] {"null", "null", "null"};
      }

   }

   /// <summary>
   /// Without an arena defense team, returns three null references rather than "null" strings;
   /// GetAxieById finds nothing for either.
   /// </summary>
   public static string[] GetArenaDefTeamAxieIds()
   {
      TeamSetupObj defArenaTeam = GetArenaDefTeam();
      if (defArenaTeam != null)
      {
         return GetThreeSlotCsvList(defArenaTeam.axieIds).ToArray();
      }
      else
      {
         return new string[3];
      }
   }

   /// <summary>
   /// Keeps a null placeholder for each unresolved id so that list positions match team slots; the
   /// other team axie getters drop missing axies and shorten the list.
   /// </summary>
   public static List<Axie> GetCurrentEditTeamAxies()
   {
      List<Axie> axieList = new List<Axie>();
      string[] currentEditTeamAxieIds = GetCurrentEditTeamAxieIds();

      foreach (string axieId in currentEditTeamAxieIds)
      {
         Axie axie = GetAxieById(axieId);
         if (axie != null)
         {
            axieList.Add(axie);
         }
         else
         {
            axieList.Add(null);
         }
      }

      return axieList;
   }

   /// <summary>
   /// Unresolved ids are skipped, so the result can have fewer than three axies and no longer lines
   /// up with slots.
   /// </summary>
   public static List<Axie> GetTeamAxies(TeamSetupObj team)
   {
      List<Axie> axieList = new List<Axie>();
      string[] teamAxieIds = team.axieIds.Split(",");

      foreach (string axieId in teamAxieIds)
      {
         Axie axie = GetAxieById(axieId);
         if (axie != null)
         {
            axieList.Add(axie);
         }
      }

      return axieList;
   }

   public static List<Axie> GetDojoOffTeamAxies()
   {
      List<Axie> axieList = new List<Axie>();
      string[] teamAxieIds = GetDojoOffTeam().axieIds.Split(",");

      foreach (string axieId in teamAxieIds)
      {
         Axie axie = GetAxieById(axieId);
         if (axie != null)
         {
            axieList.Add(axie);
         }
      }

      return axieList;
   }

   public static List<Axie> GetDefaultTeamAxies()
   {
      List<Axie> axieList = new List<Axie>();
      string[] defaultTeamAxieIds = GetDefaultTeamAxieIds();

      foreach (string axieId in defaultTeamAxieIds)
      {
         Axie axie = GetAxieById(axieId);
         if (axie != null)
         {
            axieList.Add(axie);
         }
      }

      return axieList;
   }

   public static List<Axie> GetArenaDefTeamAxies()
   {
      List<Axie> axieList = new List<Axie>();
      string[] defaultTeamAxieIds = GetArenaDefTeamAxieIds();

      foreach (string axieId in defaultTeamAxieIds)
      {
         Axie axie = GetAxieById(axieId);
         if (axie != null)
         {
            axieList.Add(axie);
         }
      }

      return axieList;
   }

   /// <summary>
   /// The wallet's icon always wins and overwrites the cache; without a wallet, the device-saved
   /// icon is read only when the cache is empty.
   /// </summary>
   public static string GetProfileIconId()
   {
      if (instance.accountWallet != null)
      {
         instance.profileIconId = instance.accountWallet.profileIconId;
      }
      else
      {
         if (string.IsNullOrEmpty(instance.profileIconId))
         {
            RetrievePlayerPrefsProfileIconId();
         }
      }
      return instance.profileIconId;
   }

   /// <summary>
   /// Goes through GetMetaList, so it may rebuild the meta cache; matches the account item id
   /// exactly.
   /// </summary>
   public static MetaObj GetMetaById(string metaId)
   {
      foreach (MetaObj meta in GetMetaList())
      {
         if (meta.accountItemObj.id.Equals(metaId))
         {
            return meta;
         }
      }
      return null;
   }

   public static PrimalCoreObj GetPrimalCoreById(string primalCoreId)
   {
      foreach (PrimalCoreObj primalCore in GetPrimalCoreList())
      {
         if (primalCore.accountItemObj.id.Equals(primalCoreId))
         {
            return primalCore;
         }
      }
      return null;
   }

   /// <summary>
   /// The "null" placeholder and empty ids return null before any cache access.
   /// </summary>
   public static ManaCoreObj GetManaCoreById(string manaCoreId)
   {
      if (string.IsNullOrEmpty(manaCoreId) || manaCoreId.Equals("null"))
      {
         return null;
      }

      foreach (ManaCoreObj manaCore in GetManaCoreList())
      {
         if (manaCore != null &&
            manaCore.accountItemObj != null &&
            manaCore.accountItemObj.id.Equals(manaCoreId))
         {
            return manaCore;
         }
      }
      return null;
   }

   /// <summary>
   /// Exact id match over the full axie list; a null id matches nothing and returns null.
   /// SetAxieList must have run.
   /// </summary>
   public static Axie GetAxieById(string axieId)
   {
      foreach (Axie axie in instance.fullAxieList)
      {
         if (axie.id.Equals(axieId))
         {
            return axie;
         }
      }
      return null;
   }

   /// <summary>
   /// All three keys axie1 to axie3 must exist; if any is missing, the cached ids are set to null
   /// so that a partial set is never used.
   /// </summary>
   private static void RetrievePlayerPrefsAxieIds()
   {
      bool invalid = false;
      instance.playerPrefsAxieIds = new string[3];
      if (PlayerPrefs.HasKey("axie1"))
      {
         instance.playerPrefsAxieIds[0] = PlayerPrefs.GetString("axie1");
      }
      else
      {
         invalid = true;
      }

      if (PlayerPrefs.HasKey("axie2"))
      {
         instance.playerPrefsAxieIds[1] = PlayerPrefs.GetString("axie2");
      }
      else
      {
         invalid = true;
      }

      if (PlayerPrefs.HasKey("axie3"))
      {
         instance.playerPrefsAxieIds[2] = PlayerPrefs.GetString("axie3");
      }
      else
      {
         invalid = true;
      }

      if (invalid)
      {
         instance.playerPrefsAxieIds = null;
      }
   }

   /// <summary>
   /// Arrays shorter than three are ignored; only the first three ids are saved, to the device and
   /// the cache together.
   /// </summary>
   public static void SetPlayerPrefsAxieIds(string[] axieIds)
   {
      if (axieIds.Length >= 3)
      {
         instance.playerPrefsAxieIds = new string[3];
         PlayerPrefs.SetString("axie1", axieIds[0]);
         instance.playerPrefsAxieIds[0] = axieIds[0];

         PlayerPrefs.SetString("axie2", axieIds[1]);
         instance.playerPrefsAxieIds[1] = axieIds[1];

         PlayerPrefs.SetString("axie3", axieIds[2]);
         instance.playerPrefsAxieIds[2] = axieIds[2];

      }
   }
   /// <summary>
   /// A null icon id is ignored; otherwise the device preference, the cache and the loaded wallet
   /// all receive it, so GetProfileIconId agrees whether or not a wallet is loaded.
   /// </summary>
   public static void SetProfileIconId(string iconId)
   {
      if (iconId != null)
      {
         PlayerPrefs.SetString("profileIcon", iconId);
         instance.profileIconId = iconId;
         if (instance.accountWallet != null)
         {
            instance.accountWallet.profileIconId = iconId;
         }
      }
   }

   /// <summary>
   /// A null id is ignored; otherwise the id is saved to the profileAxie preference and cached.
   /// </summary>
   public static void SetProfileAxieId(string axieId)
   {
      if (axieId != null)
      {
         PlayerPrefs.SetString("profileAxie", axieId);
         instance.profileAxieId = axieId;
      }
   }

   private static void RetrievePlayerPrefsProfileIconId()
   {
      if (PlayerPrefs.HasKey("profileIcon"))
      {
         instance.profileIconId = PlayerPrefs.GetString("profileIcon");
      }
      else
      {
         instance.profileIconId = null;
      }
   }

   private static void RetrievePlayerPrefsProfileAxieId()
   {
      if (PlayerPrefs.HasKey("profileAxie"))
      {
         instance.profileAxieId = PlayerPrefs.GetString("profileAxie");
      }
      else
      {
         instance.profileAxieId = null;
      }
   }

   public static AccountWalletObj GetAccountWallet()
   {
      return instance.accountWallet;
   }

   /// <summary>
   /// Replacing the wallet also resets the cached profile icon to the wallet's icon; a null wallet
   /// clears it, so the next GetProfileIconId falls back to the device preference.
   /// </summary>
   public static void SetAccountWallet(AccountWalletObj inAccountWallet)
   {
      instance.accountWallet = inAccountWallet;
      instance.profileIconId = inAccountWallet != null ? inAccountWallet.profileIconId : null;
   }

   public static AxieStage GetAxieStage()
   {
      return instance.axieStage;
   }

   public static void SetAxieStage(AxieStage inAxieStage)
   {
      instance.axieStage = inAxieStage;
   }

   public static BattleSessionObj GetBattleSession()
   {
      return instance.battleSession;
   }

   public static void SetBattleSession(BattleSessionObj inBattleSession)
   {
      instance.battleSession = inBattleSession;
   }

   public static BossRaidData GetBossRaidContext()
   {
      return instance.bossRaidContext;
   }

   public static void SetBossRaidContext(BossRaidData bossRaidContext)
   {
      instance.bossRaidContext = bossRaidContext;
   }

   public static TeamSetupObj GetDojoOffTeam()
   {
      return instance.dojoOffTeam;
   }

   public static void SetDojoOffTeam(TeamSetupObj dojoOffTeam)
   {
      instance.dojoOffTeam = dojoOffTeam; 
   }

   //battle type accessor
   public static bool IsWildHunt()
   {
      // Each Is* check compares the single stored battle type, so at most one of them is true at a
      // time.
      return instance.battleType.Equals(BattleType.WildHunt);
   }

   public static BattleType GetBattleType()
   {
      return instance.battleType;
   }

   public static void SetWildHunt()
   {
      instance.battleType = BattleType.WildHunt;
   }

   public static bool IsBossRaid()
   {
      return instance.battleType.Equals(BattleType.BossRaid);
   }

   public static void SetBossRaid()
   {
      instance.battleType = BattleType.BossRaid;
   }

   public static bool IsDojo()
   {
      return instance.battleType.Equals(BattleType.ChallengeDojo);
   }

   public static void SetDojo()
   {
      instance.battleType = BattleType.ChallengeDojo;
   }

   public static bool IsArena()
   {
      return instance.battleType.Equals(BattleType.Arena);
   }

   public static void SetArena()
   {
      instance.battleType = BattleType.Arena;
   }

   public static bool IsSparDojo()
   {
      return instance.battleType.Equals(BattleType.SparDojo);
   }

   public static void SetSparDojo()
   {
      instance.battleType = BattleType.SparDojo;
   }

   public static bool IsSparArena()
   {
      return instance.battleType.Equals(BattleType.SparArena);
   }

   public static void SetSparArena()
   {
      instance.battleType = BattleType.SparArena;
   }

   //login status
   public static bool LoggedIn()
   {
      // Reads the same flag as GetLoggedIn.
      return instance.loggedIn;
   }

   public static void SetLoggedIn(bool isLoggedIn)
   {
      instance.loggedIn = isLoggedIn;
   }

   public static bool GetLoggedIn()
   {
      return instance.loggedIn;
   }

   public static void SetHasNewAccount(bool hasNewAccount)
   {
      instance.hasNewAccount = hasNewAccount;
   }

   /// <summary>
   /// Reloads from PlayerPrefs when the key exists; if the key is absent, whatever the field
   /// already holds is returned.
   /// </summary>
   public static string GetAccessToken()
   {
      RetrieveAccessToken();
      return instance.accessToken;
   }

   public static void SetAccessToken(string accessToken)
   {
      // The preference is written first, and then the field, so GetAccessToken returns the same
      // value.
      StoreAccessToken(accessToken);
      instance.accessToken = accessToken;
   }

   /// <summary>
   /// Same reload rule as GetAccessToken, for the transactionId key.
   /// </summary>
   public static string GetTransactionId()
   {
      RetrieveTransactionId();
      return instance.transactionId;
   }

   public static void SetTransactionId(string transactionId)
   {
      StoreTransactionId(transactionId);
      instance.transactionId = transactionId;
   }

   private static void StoreTransactionId(string transactionId)
   {
      PlayerPrefs.SetString("transactionId", transactionId);
   }

   private static void RetrieveTransactionId()
   {
      if (PlayerPrefs.HasKey("transactionId"))
      {
         instance.transactionId = PlayerPrefs.GetString("transactionId");
      }
   }

   /// <summary>
   /// Deletes the preference and clears the field, so the next GetTransactionId returns null.
   /// </summary>
   public static void RemoveTransactionId()
   {
      PlayerPrefs.DeleteKey("transactionId");
      instance.transactionId = null;
   }

   public static void RemoveAccessToken()
   {
      PlayerPrefs.DeleteKey("accessToken");
      instance.accessToken = null;
   }

   private static void StoreAccessToken(string accessToken)
   {
      PlayerPrefs.SetString("accessToken", accessToken);
   }

   private static void RetrieveAccessToken()
   {
      if (PlayerPrefs.HasKey("accessToken"))
      {
         instance.accessToken = PlayerPrefs.GetString("accessToken");
      }
   }

   //TRAINING
   public static Axie GetTrainingAxie()
   {
      // Reference set by SetTrainingAxie; nothing else in this class reads it.
      return instance.trainingAxieRef;
   }

   public static void SetTrainingAxie(Axie axieRef)
   {
      instance.trainingAxieRef = axieRef;
   }

   public static Part GetTrainingPart()
   {
      return instance.trainingPartRef;
   }

   public static void SetTrainingPart(Part partRef)
   {
      instance.trainingPartRef = partRef;
   }

   public static GymObj GetTrainingGym()
   {
      return instance.trainingGymRef;
   }

   public static void SetTrainingGym(GymObj gymRef)
   {
      instance.trainingGymRef = gymRef;
   }

   //OFFER
   public static OfferBaseObj GetPurchaseOffer()
   {
      // Reference held only through SetPurchaseOffer.
      return instance.purchaseOfferRef;
   }
   public static void SetPurchaseOffer(OfferBaseObj offerRef)
   {
      instance.purchaseOfferRef = offerRef;
   }

   //GYM
   public static List<GymOwnerSessionObj> GetGymOwnerSessionList()
   {
      // The live list; UpsertGymOwnerSession and RemoveGymOwnerSession modify it in place.
      return instance.gymOwnerSessionList;
   }

   public static void SetGymOwnerSessionList(List<GymOwnerSessionObj> gymOwnerSessionList)
   {
      instance.gymOwnerSessionList = gymOwnerSessionList;
   }

   /// <summary>
   /// Replaces the first cached session with the same non-empty id with a merge of the two; a
   /// session with no match is added only if it carries enough data to identify it. A null session
   /// is ignored, and the list is created on demand.
   /// </summary>
   public static void UpsertGymOwnerSession(GymOwnerSessionObj gymOwnerSession)
   {
      if (gymOwnerSession == null)
      {
         return;
      }

      if (instance.gymOwnerSessionList == null)
      {
         instance.gymOwnerSessionList = new List<GymOwnerSessionObj>();
      }

      bool hasExistingSession = false;
      for (int i = 0; i < instance.gymOwnerSessionList.Count; i++)
      {
         GymOwnerSessionObj existingSession = instance.gymOwnerSessionList[i];
         if (existingSession != null &&
            !string.IsNullOrEmpty(existingSession.id) &&
            existingSession.id.Equals(gymOwnerSession.id))
         {
            // The merged result is the incoming object filled in from the cache, so the incoming
            // object takes this slot.
            instance.gymOwnerSessionList[i] = MergeGymOwnerSessionForCache(existingSession, gymOwnerSession);
            hasExistingSession = true;
            break;
         }
      }

      // An incoming session with no id never matches a cached one and can only arrive through this
      // add path.
      if (!hasExistingSession && ShouldAddGymOwnerSessionToCache(gymOwnerSession))
      {
         instance.gymOwnerSessionList.Add(gymOwnerSession);
      }
   }

   /// <summary>
   /// Fills gaps in the incoming session with cached values and returns the incoming object,
   /// changed in place. Empty strings, null objects and non-positive dates count as missing; for
   /// example, an incoming status "" with startDate 0 takes both from the cache.
   /// </summary>
   private static GymOwnerSessionObj MergeGymOwnerSessionForCache(GymOwnerSessionObj cachedSession, GymOwnerSessionObj incomingSession)
   {
      if (cachedSession == null)
      {
         return incomingSession;
      }

      if (incomingSession == null)
      {
         return cachedSession;
      }

      if (string.IsNullOrEmpty(incomingSession.status))
      {
         incomingSession.status = cachedSession.status;
      }

      if (incomingSession.startDate <= 0)
      {
         incomingSession.startDate = cachedSession.startDate;
      }

      if (incomingSession.lastCollectionDate <= 0)
      {
         incomingSession.lastCollectionDate = cachedSession.lastCollectionDate;
      }

      // The end date is taken from the cache only when the cached one is positive.
      if (incomingSession.endDate <= 0 && cachedSession.endDate > 0)
      {
         incomingSession.endDate = cachedSession.endDate;
      }

      if (incomingSession.AccountWallet == null)
      {
         incomingSession.AccountWallet = cachedSession.AccountWallet;
      }

      // The gym is merged field by field as well, not replaced outright.
      incomingSession.Gym = MergeGymForCache(cachedSession.Gym, incomingSession.Gym);
      return incomingSession;
   }

   /// <summary>
   /// Same gap-filling rule for gyms: empty strings, nulls and non-positive numbers or dates in the
   /// incoming gym take the cached value, and the trainer axie is merged recursively.
   /// </summary>
   private static GymObj MergeGymForCache(GymObj cachedGym, GymObj incomingGym)
   {
      if (cachedGym == null)
      {
         return incomingGym;
      }

      if (incomingGym == null)
      {
         return cachedGym;
      }

      if (string.IsNullOrEmpty(incomingGym.id))
      {
         incomingGym.id = cachedGym.id;
      }

      if (string.IsNullOrEmpty(incomingGym.name))
      {
         incomingGym.name = cachedGym.name;
      }

      if (incomingGym.level <= 0)
      {
         incomingGym.level = cachedGym.level;
      }

      if (string.IsNullOrEmpty(incomingGym.image))
      {
         incomingGym.image = cachedGym.image;
      }

      if (incomingGym.lastOccupiedDate <= 0)
      {
         incomingGym.lastOccupiedDate = cachedGym.lastOccupiedDate;
      }

      if (incomingGym.lastChallengedDate <= 0)
      {
         incomingGym.lastChallengedDate = cachedGym.lastChallengedDate;
      }

      if (incomingGym.nextChallengeDate <= 0)
      {
         incomingGym.nextChallengeDate = cachedGym.nextChallengeDate;
      }

      if (incomingGym.nextRepeatDate <= 0)
      {
         incomingGym.nextRepeatDate = cachedGym.nextRepeatDate;
      }

      if (string.IsNullOrEmpty(incomingGym.gymOwnerSessionId))
      {
         incomingGym.gymOwnerSessionId = cachedGym.gymOwnerSessionId;
      }

      if (string.IsNullOrEmpty(incomingGym.lastChallengedByAccountId))
      {
         incomingGym.lastChallengedByAccountId = cachedGym.lastChallengedByAccountId;
      }

      if (string.IsNullOrEmpty(incomingGym.gymTrainerPrimalEffectId))
      {
         incomingGym.gymTrainerPrimalEffectId = cachedGym.gymTrainerPrimalEffectId;
      }

      if (string.IsNullOrEmpty(incomingGym.trainerPrimalEnchantKey))
      {
         incomingGym.trainerPrimalEnchantKey = cachedGym.trainerPrimalEnchantKey;
      }

      if (string.IsNullOrEmpty(incomingGym.trainerMetaId))
      {
         incomingGym.trainerMetaId = cachedGym.trainerMetaId;
      }

      if (incomingGym.trainerMetaAccountItem == null)
      {
         incomingGym.trainerMetaAccountItem = cachedGym.trainerMetaAccountItem;
      }

      if (string.IsNullOrEmpty(incomingGym.trainerConfig))
      {
         incomingGym.trainerConfig = cachedGym.trainerConfig;
      }

      if (string.IsNullOrEmpty(incomingGym.trainerSkill))
      {
         incomingGym.trainerSkill = cachedGym.trainerSkill;
      }

      if (string.IsNullOrEmpty(incomingGym.defaultModeBase))
      {
         incomingGym.defaultModeBase = cachedGym.defaultModeBase;
      }

      incomingGym.trainer = MergeAxieForCache(cachedGym.trainer, incomingGym.trainer);

      if (incomingGym.gymBaseObj == null)
      {
         incomingGym.gymBaseObj = cachedGym.gymBaseObj;
      }

      if (incomingGym.ownerAccount == null)
      {
         incomingGym.ownerAccount = cachedGym.ownerAccount;
      }

      if (incomingGym.mode == null)
      {
         incomingGym.mode = cachedGym.mode;
      }

      return incomingGym;
   }

   /// <summary>
   /// Gap-filling merge for axies. An incoming zero level, experience or other count is treated as
   /// missing, so the cached positive value stays.
   /// </summary>
   private static Axie MergeAxieForCache(Axie cachedAxie, Axie incomingAxie)
   {
      if (cachedAxie == null)
      {
         return incomingAxie;
      }

      if (incomingAxie == null)
      {
         return cachedAxie;
      }

      if (string.IsNullOrEmpty(incomingAxie.id))
      {
         incomingAxie.id = cachedAxie.id;
      }

      if (string.IsNullOrEmpty(incomingAxie.type))
      {
         incomingAxie.type = cachedAxie.type;
      }

      if (string.IsNullOrEmpty(incomingAxie.name))
      {
         incomingAxie.name = cachedAxie.name;
      }

      if (string.IsNullOrEmpty(incomingAxie.image))
      {
         incomingAxie.image = cachedAxie.image;
      }

      if (string.IsNullOrEmpty(incomingAxie.newGenes))
      {
         incomingAxie.newGenes = cachedAxie.newGenes;
      }

      if (incomingAxie.level <= 0)
      {
         incomingAxie.level = cachedAxie.level;
      }

      if (incomingAxie.exp <= 0)
      {
         incomingAxie.exp = cachedAxie.exp;
      }

      if (incomingAxie.mastery <= 0)
      {
         incomingAxie.mastery = cachedAxie.mastery;
      }

      if (incomingAxie.spiritGrade <= 0)
      {
         incomingAxie.spiritGrade = cachedAxie.spiritGrade;
      }

      if (incomingAxie.tier <= 0)
      {
         incomingAxie.tier = cachedAxie.tier;
      }

      if (incomingAxie.gainedAxp <= 0)
      {
         incomingAxie.gainedAxp = cachedAxie.gainedAxp;
      }

      if (incomingAxie.remainAxp <= 0)
      {
         incomingAxie.remainAxp = cachedAxie.remainAxp;
      }

      if (incomingAxie.axpCap <= 0)
      {
         incomingAxie.axpCap = cachedAxie.axpCap;
      }

      // The monster and boss flags only move from false to true during a merge; a cached true is
      // never cleared by incoming data.
      if (!incomingAxie.isMonster && cachedAxie.isMonster)
      {
         incomingAxie.isMonster = true;
      }

      if (!incomingAxie.isBoss && cachedAxie.isBoss)
      {
         incomingAxie.isBoss = true;
      }

      if (incomingAxie.bossModifier <= 0)
      {
         incomingAxie.bossModifier = cachedAxie.bossModifier;
      }

      if (incomingAxie.imageSprite == null)
      {
         incomingAxie.imageSprite = cachedAxie.imageSprite;
      }

      // An empty parts array counts as missing, the same as null.
      if (incomingAxie.parts == null || incomingAxie.parts.Length == 0)
      {
         incomingAxie.parts = cachedAxie.parts;
      }

      if (incomingAxie.axieBase == null)
      {
         incomingAxie.axieBase = cachedAxie.axieBase;
      }

      if (incomingAxie.equipmentInstances == null)
      {
         incomingAxie.equipmentInstances = cachedAxie.equipmentInstances;
      }

      if (string.IsNullOrEmpty(incomingAxie.primalEffectId))
      {
         incomingAxie.primalEffectId = cachedAxie.primalEffectId;
      }

      if (string.IsNullOrEmpty(incomingAxie.primalEnchantKey))
      {
         incomingAxie.primalEnchantKey = cachedAxie.primalEnchantKey;
      }

      if (incomingAxie.primalCore == null)
      {
         incomingAxie.primalCore = cachedAxie.primalCore;
      }

      if (string.IsNullOrEmpty(incomingAxie.manaCoreEffectBaseId))
      {
         incomingAxie.manaCoreEffectBaseId = cachedAxie.manaCoreEffectBaseId;
      }

      if (incomingAxie.manaCore == null)
      {
         incomingAxie.manaCore = cachedAxie.manaCore;
      }

      if (incomingAxie.manaCoreAccountItem == null)
      {
         incomingAxie.manaCoreAccountItem = cachedAxie.manaCoreAccountItem;
      }

      if (incomingAxie.metaAccountItem == null)
      {
         incomingAxie.metaAccountItem = cachedAxie.metaAccountItem;
      }

      if (incomingAxie.meta == null)
      {
         incomingAxie.meta = cachedAxie.meta;
      }

      return incomingAxie;
   }

   /// <summary>
   /// A session is worth caching only if it has a gym with a trainer, and at least one of the gym
   /// id, trainer id or trainer genes is set.
   /// </summary>
   private static bool ShouldAddGymOwnerSessionToCache(GymOwnerSessionObj gymOwnerSession)
   {
      if (gymOwnerSession == null)
      {
         return false;
      }

      GymObj gym = gymOwnerSession.Gym;
      Axie trainer = gym != null ? gym.trainer : null;
      if (gym == null || trainer == null)
      {
         return false;
      }

      return !string.IsNullOrEmpty(gym.id) ||
         !string.IsNullOrEmpty(trainer.id) ||
         !string.IsNullOrEmpty(trainer.newGenes);
   }

   /// <summary>
   /// Removes every cached session with that id; an empty id or an absent list does nothing.
   /// </summary>
   public static void RemoveGymOwnerSession(string gymOwnerSessionId)
   {
      if (string.IsNullOrEmpty(gymOwnerSessionId) || instance.gymOwnerSessionList == null)
      {
         return;
      }

      instance.gymOwnerSessionList.RemoveAll(session => session != null && session.id.Equals(gymOwnerSessionId));
   }

   public static void UpsertMarketplaceItem(MarketplaceItemObj marketplaceItem)
   {
   }

   //TEAM

   public static TeamSetupObj GetTeamById(string teamId)
   {
      // Returns null when the map has not been built yet or the id is unknown.
      if (instance.teamMap != null && instance.teamMap.ContainsKey(teamId)) 
      {
         return instance.teamMap[teamId];
      }
      return null;
   }
   public static List<TeamSetupObj> GetTeamList()
   {
      return instance.teamList;
   }

   /// <summary>
   /// Makes the given list the team list and rebuilds teamMap. Each team's mana core ids are
   /// normalized to three slots and its skills through MorphExtractionHelper, which resolves axies
   /// with GetAxieById, so SetAxieList must run first. Team ids must be unique because
   /// Dictionary.Add is used.
   /// </summary>
   public static void SetTeamList(List<TeamSetupObj> teamList)
   {
      instance.teamList = teamList;
      instance.teamMap = new Dictionary<string, TeamSetupObj>();
      foreach (TeamSetupObj team in teamList)
      {
         team.manaCoreIds = NormalizeThreeSlotCsv(team.manaCoreIds);
         team.skills = MorphExtractionHelper.NormalizeTeamSkills(team.skills, team.axieIds, GetAxieById);
         // Teams are added to the map after normalization, so map lookups and the list share the
         // same normalized objects.
         instance.teamMap.Add(team.id, team);

         // axieIds must contain at least three entries.
         string[] axieIds = team.axieIds.Split(",");
         Axie axie1 = GetAxieById(axieIds[0]);
         Axie axie2 = GetAxieById(axieIds[1]);
         Axie axie3 = GetAxieById(axieIds[2]);
         // isValid is only ever assigned true here; a team whose three axies do not all resolve
         // keeps whatever isValid it already had.
         if ((axie1 != null) && (axie2 != null) && (axie3 != null))
         {
            team.isValid = true;
         }
      }
   }

   /// <summary>
   /// Clears the session references (selected, edit, revert and default team objects) that point at
   /// the given team id; the team list and the wallet's stored team ids are left unchanged.
   /// </summary>
   public static void ClearRetiredTeamReferences(string teamId)
   {
      if (string.IsNullOrEmpty(teamId))
      {
         return;
      }

      if (instance.selectedTeam != null && string.Equals(instance.selectedTeam.id, teamId))
      {
         instance.selectedTeam = null;
      }

      if (instance.currentEditTeam != null && string.Equals(instance.currentEditTeam.id, teamId))
      {
         instance.currentEditTeam = null;
      }

      if (instance.revertEditTeam != null && string.Equals(instance.revertEditTeam.id, teamId))
      {
         instance.revertEditTeam = null;
      }

      if (instance.defaultTeam != null && string.Equals(instance.defaultTeam.id, teamId))
      {
         instance.defaultTeam = null;
      }
   }

   /// <summary>
   /// Inserts or replaces a saved team. previousTeamId lets a save whose result carries a new id
   /// replace the team it came from. For example, with [T1,T2], saving T2 with previousTeamId "T2"
   /// and a result id "T9" gives [T1,T9], and a default team id of T2 becomes T9.
   /// </summary>
   public static void UpsertTeam(TeamSetupObj teamSetupObj, string previousTeamId = null)
   {
      if (teamSetupObj == null)
      {
         return;
      }

      // Normalized before storage, so the mana core text always has three slots.
      teamSetupObj.manaCoreIds = NormalizeThreeSlotCsv(teamSetupObj.manaCoreIds);
      AxieSessionHelper.UpdateEquippedTeamStats(teamSetupObj);

      // Works on a copy, so the old teamList is not changed while the new one is built.
      List<TeamSetupObj> updatedTeamList = instance.teamList != null
         ? new List<TeamSetupObj>(instance.teamList)
         : new List<TeamSetupObj>();

      bool hasExistingSlot = false;
      int targetIndex = -1;
      for (int i = 0; i < updatedTeamList.Count; i++)
      {
         TeamSetupObj existingTeam = updatedTeamList[i];
         if (existingTeam == null)
         {
            continue;
         }

         bool existingTeamMatchesResultId = !string.IsNullOrEmpty(teamSetupObj.id) &&
            string.Equals(existingTeam.id, teamSetupObj.id);
         bool existingTeamMatchesOriginalId = !string.IsNullOrEmpty(previousTeamId) &&
            string.Equals(existingTeam.id, previousTeamId);
         if (existingTeamMatchesResultId || existingTeamMatchesOriginalId)
         {
            // An existing team keeps its position in the list; only the object in that position is
            // replaced.
            updatedTeamList[i] = teamSetupObj;
            hasExistingSlot = true;
            targetIndex = i;
            break;
         }
      }

      if (!hasExistingSlot)
      {
         // A team not found by either id is appended to the end.
         updatedTeamList.Add(teamSetupObj);
         targetIndex = updatedTeamList.Count - 1;
      }

      // Removes any other entries that match the result id, and also those matching the previous
      // id when that id differs. The first pass stopped at the earliest match, so every other
      // match lies above targetIndex, and walking down from the end never moves the kept team.
      for (int i = updatedTeamList.Count - 1; i >= 0; i--)
      {
         TeamSetupObj existingTeam = updatedTeamList[i];
         if (existingTeam != null && i != targetIndex)
         {
            bool existingTeamMatchesResultId = !string.IsNullOrEmpty(teamSetupObj.id) &&
               string.Equals(existingTeam.id, teamSetupObj.id);
            bool existingTeamMatchesOriginalId = !string.IsNullOrEmpty(previousTeamId) &&
               !string.Equals(previousTeamId, teamSetupObj.id) &&
               string.Equals(existingTeam.id, previousTeamId);

            if (existingTeamMatchesResultId || existingTeamMatchesOriginalId)
            {
               updatedTeamList.RemoveAt(i);
            }
         }
      }

      // Rebuilds teamMap and the normalized fields over the new list.
      SetTeamList(updatedTeamList);

      if (instance.accountWallet != null)
      {
         // The wallet is given the same list object, so later team changes are seen through both.
         instance.accountWallet.accountTeams = updatedTeamList;
         // Stored references to the old id are redirected only when the id actually changed.
         if (!string.IsNullOrEmpty(previousTeamId) &&
            !string.IsNullOrEmpty(teamSetupObj.id) &&
            !string.Equals(previousTeamId, teamSetupObj.id))
         {
            if (!string.IsNullOrEmpty(instance.accountWallet.accountWalletDefaultTeamId) &&
               string.Equals(instance.accountWallet.accountWalletDefaultTeamId, previousTeamId))
            {
               instance.accountWallet.accountWalletDefaultTeamId = teamSetupObj.id;
            }

            if (instance.accountWallet.ArenaProfile != null &&
               !string.IsNullOrEmpty(instance.accountWallet.ArenaProfile.arenaProfileDefTeamId) &&
               string.Equals(instance.accountWallet.ArenaProfile.arenaProfileDefTeamId, previousTeamId))
            {
               instance.accountWallet.ArenaProfile.arenaProfileDefTeamId = teamSetupObj.id;
            }
         }
      }
   }

   public static void SetDefaultTeamId(string teamId)
   {
      if (instance.accountWallet != null)
      {
         instance.accountWallet.accountWalletDefaultTeamId = teamId;
      }
   }

   public static TeamSetupObj GetDefaultTeam()
   {
      AccountWalletObj accountWalletObj = GetAccountWallet();
      if (accountWalletObj != null && !string.IsNullOrEmpty(accountWalletObj.accountWalletDefaultTeamId))
      {
         return GetTeamById(accountWalletObj.accountWalletDefaultTeamId);
      }
      return null;
   }

   public static TeamSetupObj GetArenaDefTeam()
   {
      AccountWalletObj accountWalletObj = GetAccountWallet();
      if (accountWalletObj != null)
      {
         if (accountWalletObj.ArenaProfile != null)
         {
            if (accountWalletObj.ArenaProfile.arenaProfileDefTeamId != null &&
               !accountWalletObj.ArenaProfile.arenaProfileDefTeamId.Equals(""))
            {
               return GetTeamById(accountWalletObj.ArenaProfile.arenaProfileDefTeamId);
            }
         }
      }
      return null;
   }

   public static void SetSelectedTeam(TeamSetupObj teamSetupObj)
   {
      instance.selectedTeam = teamSetupObj;
   }

   public static TeamSetupObj GetSelectedTeam()
   {
      return instance.selectedTeam;
   }

   /// <summary>
   /// Builds two independent copies of the team: one to edit and one to revert to. Copying each
   /// field is enough because they are strings and simple values. Mana cores are normalized in both
   /// copies so that normalization alone never makes the team look dirty.
   /// </summary>
   public static void SetCurrentEditTeam(TeamSetupObj teamSetupObj)
   {
      // Creating a new object means edits never reach the team held in teamList until it is saved
      // through UpsertTeam.
      instance.currentEditTeam = new TeamSetupObj();
      instance.currentEditTeam.id = teamSetupObj.id;
      instance.currentEditTeam.teamName = teamSetupObj.teamName;
      instance.currentEditTeam.axie1State = teamSetupObj.axie1State;
      instance.currentEditTeam.axie2State = teamSetupObj.axie2State;
      instance.currentEditTeam.axie3State = teamSetupObj.axie3State;
      instance.currentEditTeam.axieIds = teamSetupObj.axieIds;
      instance.currentEditTeam.primalCoreIds = teamSetupObj.primalCoreIds;
      instance.currentEditTeam.metaIds = teamSetupObj.metaIds;
      instance.currentEditTeam.manaCoreIds = NormalizeThreeSlotCsv(teamSetupObj.manaCoreIds);
      instance.currentEditTeam.configs = teamSetupObj.configs;
      instance.currentEditTeam.skills = teamSetupObj.skills;
      instance.currentEditTeam.active = teamSetupObj.active;
      instance.currentEditTeam.isValid = teamSetupObj.isValid;

      // The revert copy is a separate object, so edits to currentEditTeam cannot change it.
      instance.revertEditTeam = new TeamSetupObj();
      instance.revertEditTeam.id = teamSetupObj.id;
      instance.revertEditTeam.teamName = teamSetupObj.teamName;
      instance.revertEditTeam.axie1State = teamSetupObj.axie1State;
      instance.revertEditTeam.axie2State = teamSetupObj.axie2State;
      instance.revertEditTeam.axie3State = teamSetupObj.axie3State;
      instance.revertEditTeam.axieIds = teamSetupObj.axieIds;
      instance.revertEditTeam.primalCoreIds = teamSetupObj.primalCoreIds;
      instance.revertEditTeam.metaIds = teamSetupObj.metaIds;
      instance.revertEditTeam.manaCoreIds = NormalizeThreeSlotCsv(teamSetupObj.manaCoreIds);
      instance.revertEditTeam.configs = teamSetupObj.configs;
      instance.revertEditTeam.skills = teamSetupObj.skills;
      instance.revertEditTeam.active = teamSetupObj.active;
      instance.revertEditTeam.isValid = teamSetupObj.isValid;
   }

   public static TeamSetupObj GetCurrentEditTeam()
   {
      return instance.currentEditTeam;
   }

   public static TeamSetupObj GetRevertEditTeam()
   {
      return instance.revertEditTeam;
   }

   /// <summary>
   /// Replaces one slot of the configs text in place; slotIndex must be within the stored entries,
   /// and a team must be under edit.
   /// </summary>
   public static void SetCurrentEditTeamConfig(int slotIndex, string config)
   {
      string[] configList = instance.currentEditTeam.configs.Split(",");
      configList[slotIndex] = config;
      instance.currentEditTeam.configs = string.Join(",", configList);
   }

   public static void SetCurrentEditTeamPrimalCore(int slotIndex, string primalCoreId)
   {
      string[] primalCoreIds = instance.currentEditTeam.primalCoreIds.Split(",");
      primalCoreIds[slotIndex] = primalCoreId;
      instance.currentEditTeam.primalCoreIds = string.Join(",", primalCoreIds);
   }

   /// <summary>
   /// A null metaIds string is first expanded to three "null" slots, so slots 0 to 2 can be set.
   /// </summary>
   public static void SetCurrentEditTeamMeta(int slotIndex, string metaId)
   {
      string[] metaIds = instance.currentEditTeam.metaIds != null
         ? instance.currentEditTeam.metaIds.Split(",")
         : "null,null,null".Split(",");
      metaIds[slotIndex] = metaId;
      instance.currentEditTeam.metaIds = string.Join(",", metaIds);
   }

   /// <summary>
   /// The text is normalized to three slots first, so any index from 0 to 2 is valid.
   /// </summary>
   public static void SetCurrentEditTeamManaCore(int slotIndex, string manaCoreId)
   {
      string[] manaCoreIds = GetThreeSlotCsvList(instance.currentEditTeam.manaCoreIds).ToArray();
      manaCoreIds[slotIndex] = manaCoreId;
      instance.currentEditTeam.manaCoreIds = string.Join(",", manaCoreIds);
   }

   /// <summary>
   /// Writes the "null" placeholder into the slot, using the same null handling as
   /// SetCurrentEditTeamMeta.
   /// </summary>
   public static void ResetCurrentEditTeamMeta(int slotIndex)
   {
      string[] metaIds = instance.currentEditTeam.metaIds != null
         ? instance.currentEditTeam.metaIds.Split(",")
         : "null,null,null".Split(",");
      metaIds[slotIndex] = "null";
      instance.currentEditTeam.metaIds = string.Join(",", metaIds);
   }

   /// <summary>
   /// Puts "null" in the slot after normalizing to three slots.
   /// </summary>
   public static void ResetCurrentEditTeamManaCore(int slotIndex)
   {
      string[] manaCoreIds = GetThreeSlotCsvList(instance.currentEditTeam.manaCoreIds).ToArray();
      manaCoreIds[slotIndex] = "null";
      instance.currentEditTeam.manaCoreIds = string.Join(",", manaCoreIds);
   }

   /// <summary>
   /// Resets the slot to six "00" part selections rather than "null", so later per-part edits find
   /// six parts.
   /// </summary>
   public static void ResetCurrentEditTeamSkill(int slotIndex)
   {
      string[] skills = instance.currentEditTeam.skills.Split(",");
      skills[slotIndex] = "00:00:00:00:00:00";
      instance.currentEditTeam.skills = string.Join(",", skills);
   }

   /// <summary>
   /// A "null" slot is first expanded to six "00" parts, then one part is replaced with the codec's
   /// encoding. For example, skills "null,..." with slot 0 and part 2 become
   /// "00:00:X:00:00:00,...", where X is the encoded skill and level.
   /// </summary>
   public static void SetCurrentEditTeamSkill(int slotIndex, int partIndex, int skillIndex, int levelIndex)
   {
      string[] skills = instance.currentEditTeam.skills.Split(",");
      string skillValue = skills[slotIndex];
      if (skillValue.Equals("null"))
      {
         skillValue = "00:00:00:00:00:00";
      }
      string[] skillValues = skillValue.Split(":");
      skillValues[partIndex] = SkillSelectionCodec.Encode(skillIndex, levelIndex);
      skills[slotIndex] = string.Join(":", skillValues);
      instance.currentEditTeam.skills = string.Join(",", skills);
   }

   public static void SetCurrentEditTeamAxie(int slotIndex, string axieId)
   {
      string[] axieIds = instance.currentEditTeam.axieIds.Split(",");
      axieIds[slotIndex] = axieId;
      instance.currentEditTeam.axieIds = string.Join(",", axieIds);
   }

   /// <summary>
   /// Compares the edit copy with the revert snapshot field by field, using ordinal string
   /// equality. Mana cores are compared after normalization, and metaIds with a null-safe
   /// comparison. Swapping two axies changes the axieIds text, so the team is dirty; swapping them
   /// back makes it clean again. The name, axie states and active flag are not compared.
   /// </summary>
   public static bool IsCurrentEditTeamDirty()
   {
      TeamSetupObj currentTeam = instance.currentEditTeam;
      TeamSetupObj revertTeam = instance.revertEditTeam;

      bool isSameAxieIds = currentTeam.axieIds.Equals(revertTeam.axieIds);
      bool isSamePrimalCoreIds = currentTeam.primalCoreIds.Equals(revertTeam.primalCoreIds);
      bool isSameManaCoreIds = NormalizeThreeSlotCsv(currentTeam.manaCoreIds).Equals(NormalizeThreeSlotCsv(revertTeam.manaCoreIds));
      bool isSameConfigs = currentTeam.configs.Equals(revertTeam.configs);
      bool isSameSkills = currentTeam.skills.Equals(revertTeam.skills);
      bool isSameMetaIds = string.Equals(currentTeam.metaIds, revertTeam.metaIds);

      if (isSameAxieIds && isSamePrimalCoreIds && isSameManaCoreIds && isSameConfigs && isSameSkills && isSameMetaIds)
      {
         return false;
      }
      else
      {
         return true;
      }
   }
}
