/*
 * Keeps the player's favourite primal-core ids in PlayerPrefs as one comma-joined string, capped
 * at twenty ids, under a key scoped to the current wallet. Every read goes back to PlayerPrefs and
 * is parsed and deduplicated. Every write goes through SaveFavouriteIds, which deletes the key
 * when the list is empty. Methods that take the list of owned cores first sanitize the stored ids
 * against it, dropping ids no longer present and trimming to the cap. SortForUi and
 * FilterOutFavourites use that sanitized set to reorder or exclude cores.
 */
using System.Collections.Generic;
using UnityEngine;

public static class PrimalCoreFavouriteHelper {
    /// <summary>
    /// This is the base key; GetPlayerPrefsKey appends the wallet id so each wallet keeps its own
    /// list.
    /// </summary>
    private const string PLAYER_PREFS_KEY = "PRIMAL_CORE_FAVOURITES";
    private const int MAX_FAVOURITE_COUNT = 20;
    private const string LOG_PREFIX = "[PrimalCoreFavouriteHelper]";

    /// <summary>
    /// Nothing is cached: each call reads PlayerPrefs under the key of whichever wallet the session
    /// holds now.
    /// </summary>
    public static List<string> GetFavouriteIds() {
        return ParseFavouriteIds(PlayerPrefs.GetString(GetPlayerPrefsKey(), ""));
    }

    public static bool IsFavourite(string primalCoreId) {
        if (string.IsNullOrEmpty(primalCoreId)) {
            return false;
        }

        List<string> favouriteIds = GetFavouriteIds();
        for (int i = 0; i < favouriteIds.Count; i++) {
            if (favouriteIds[i].Equals(primalCoreId)) {
                return true;
            }
        }

        return false;
    }

    public static void SetFavourite(string primalCoreId, bool isFavourite) {
        if (string.IsNullOrEmpty(primalCoreId)) {
            return;
        }

        List<string> favouriteIds = GetFavouriteIds();
        // Removing first keeps ids unique and moves a re-added id to the end. Example:
        // re-favouriting an id in a full list of 20 leaves 19 after removal, so the id is appended
        // and saved.
        favouriteIds.RemoveAll(id => id.Equals(primalCoreId));

        if (isFavourite) {
            // When adding to a full list, the method returns before saving, so the stored list
            // stays as it was.
            if (favouriteIds.Count >= MAX_FAVOURITE_COUNT) {
                return;
            }
            favouriteIds.Add(primalCoreId);
        }

        SaveFavouriteIds(favouriteIds, "SetFavourite:" + primalCoreId + ":" + isFavourite);
    }

    public static int GetMaxFavouriteCount() {
        return MAX_FAVOURITE_COUNT;
    }

    /// <summary>
    /// Counts only saved ids still present in the given list, after dedupe and the cap, and writes
    /// nothing back.
    /// </summary>
    public static int GetValidFavouriteCount(List<PrimalCoreObj> availablePrimalCoreList) {
        return GetSanitizedFavouriteIds(availablePrimalCoreList, false, null).Count;
    }

    public static bool TrySetFavourite(string primalCoreId, bool isFavourite, List<PrimalCoreObj> availablePrimalCoreList) {
        if (string.IsNullOrEmpty(primalCoreId)) {
            return false;
        }

        if (!isFavourite) {
            // Unfavouriting goes through SetFavourite and reports success for any non-empty id.
            SetFavourite(primalCoreId, false);
            return true;
        }

        // The cap counts available ids only. Example: 20 saved ids with 3 no longer owned gives
        // 17, so the add succeeds and 18 ids are stored, with the unavailable ones dropped. A null
        // list skips the availability filter and only trims to 20.
        List<string> favouriteIds = GetSanitizedFavouriteIds(availablePrimalCoreList, false, null);
        favouriteIds.RemoveAll(id => id.Equals(primalCoreId));
        if (favouriteIds.Count >= MAX_FAVOURITE_COUNT) {
            return false;
        }

        favouriteIds.Add(primalCoreId);
        SaveFavouriteIds(favouriteIds, "TrySetFavourite:" + primalCoreId + ":" + isFavourite);
        return true;
    }

    // Drops saved favourite ids that are no longer available, dedupes and
    // caps them, and persists the result when it changed.
    public static List<string> CleanupUnavailableFavourites(List<PrimalCoreObj> availablePrimalCoreList) {
        // A null list only trims past the cap. An empty non-null list drops every id, which makes
        // SaveFavouriteIds delete the key.
        return GetSanitizedFavouriteIds(availablePrimalCoreList, true, "CleanupUnavailableFavourites");
    }

    public static List<PrimalCoreObj> FilterOutFavourites(List<PrimalCoreObj> primalCoreList) {
        List<PrimalCoreObj> filteredPrimalCoreList = new List<PrimalCoreObj>();
        if (primalCoreList == null || primalCoreList.Count == 0) {
            return filteredPrimalCoreList;
        }

        // The input list is also the availability list, so a saved favourite counts only if it
        // appears here. Entries without an id are dropped along with favourites.
        HashSet<string> favouriteIdMap = new HashSet<string>(GetSanitizedFavouriteIds(primalCoreList, false, null));
        for (int i = 0; i < primalCoreList.Count; i++) {
            PrimalCoreObj primalCore = primalCoreList[i];
            if (primalCore != null && primalCore.accountItemObj != null && !string.IsNullOrEmpty(primalCore.accountItemObj.id) && !favouriteIdMap.Contains(primalCore.accountItemObj.id)) {
                filteredPrimalCoreList.Add(primalCore);
            }
        }

        return filteredPrimalCoreList;
    }

    public static List<PrimalCoreObj> SortForUi(List<PrimalCoreObj> primalCoreList) {
        List<PrimalCoreObj> sortedPrimalCoreList = new List<PrimalCoreObj>();
        if (primalCoreList == null || primalCoreList.Count == 0) {
            return sortedPrimalCoreList;
        }

        // Favourites come first, then the rest, each group in input order rather than saved order.
        // Entries without an id are left out.
        HashSet<string> favouriteIdMap = new HashSet<string>(GetSanitizedFavouriteIds(primalCoreList, false, null));
        List<PrimalCoreObj> nonFavouritePrimalCoreList = new List<PrimalCoreObj>();
        for (int i = 0; i < primalCoreList.Count; i++) {
            PrimalCoreObj primalCore = primalCoreList[i];
            if (primalCore == null || primalCore.accountItemObj == null || string.IsNullOrEmpty(primalCore.accountItemObj.id)) {
                continue;
            }

            if (favouriteIdMap.Contains(primalCore.accountItemObj.id)) {
                sortedPrimalCoreList.Add(primalCore);
            } else {
                nonFavouritePrimalCoreList.Add(primalCore);
            }
        }

        sortedPrimalCoreList.AddRange(nonFavouritePrimalCoreList);
        return sortedPrimalCoreList;
    }

    private static string GetPlayerPrefsKey() {
        AccountWalletObj accountWallet = AxieSessionHelper.GetAccountWallet();
        // With no wallet or a blank wallet id, the shared unsuffixed key is used.
        if (accountWallet != null && !string.IsNullOrEmpty(accountWallet.id)) {
            return PLAYER_PREFS_KEY + "_" + accountWallet.id;
        }

        return PLAYER_PREFS_KEY;
    }

    /// <summary>
    /// Example: " a, b,,a" parses to [a, b]. Items are trimmed, blanks are skipped, and a repeated
    /// id keeps its first position. No cap is applied here.
    /// </summary>
    private static List<string> ParseFavouriteIds(string rawFavouriteIds) {
        List<string> favouriteIds = new List<string>();
        if (string.IsNullOrEmpty(rawFavouriteIds)) {
            return favouriteIds;
        }

        HashSet<string> seenIds = new HashSet<string>();
        string[] splitIds = rawFavouriteIds.Split(',');
        for (int i = 0; i < splitIds.Length; i++) {
            string favouriteId = splitIds[i].Trim();
            if (string.IsNullOrEmpty(favouriteId) || !seenIds.Add(favouriteId)) {
                continue;
            }

            favouriteIds.Add(favouriteId);
        }

        return favouriteIds;
    }

    /// <summary>
    /// The comparison is order-sensitive: the same ids in a different order count as a change.
    /// </summary>
    private static bool IsFavouriteListChanged(List<string> previousFavouriteIds, List<string> newFavouriteIds) {
        if (previousFavouriteIds.Count != newFavouriteIds.Count) {
            return true;
        }

        for (int i = 0; i < previousFavouriteIds.Count; i++) {
            if (!previousFavouriteIds[i].Equals(newFavouriteIds[i])) {
                return true;
            }
        }

        return false;
    }

    private static List<string> GetSanitizedFavouriteIds(List<PrimalCoreObj> availablePrimalCoreList, bool persistChanges, string persistReason) {
        List<string> favouriteIds = GetFavouriteIds();
        // Without an availability list only the cap is enforced, and the trimmed list is saved
        // only when persisting was requested.
        if (availablePrimalCoreList == null) {
            if (favouriteIds.Count > MAX_FAVOURITE_COUNT) {
                List<string> trimmedIds = favouriteIds.GetRange(0, MAX_FAVOURITE_COUNT);
                if (persistChanges) {
                    SaveFavouriteIds(trimmedIds, persistReason + ":TrimToMax:nullAvailableList");
                }
                return trimmedIds;
            }
            return favouriteIds;
        }

        HashSet<string> availableIdSet = new HashSet<string>();
        for (int i = 0; i < availablePrimalCoreList.Count; i++) {
            PrimalCoreObj primalCore = availablePrimalCoreList[i];
            if (primalCore != null && primalCore.accountItemObj != null && !string.IsNullOrEmpty(primalCore.accountItemObj.id)) {
                availableIdSet.Add(primalCore.accountItemObj.id);
            }
        }

        List<string> validIds = new List<string>();
        HashSet<string> seenIds = new HashSet<string>();
        for (int i = 0; i < favouriteIds.Count; i++) {
            string favouriteId = favouriteIds[i];
            // The cap is checked before each add, so at most twenty valid ids are kept, in saved
            // order.
            if (validIds.Count >= MAX_FAVOURITE_COUNT) {
                break;
            }

            if (availableIdSet.Contains(favouriteId) && seenIds.Add(favouriteId)) {
                validIds.Add(favouriteId);
            }
        }

        // Only a real difference triggers a write. The reason string records the count of
        // available entries and of distinct available ids.
        if (persistChanges && IsFavouriteListChanged(favouriteIds, validIds)) {
            SaveFavouriteIds(validIds, persistReason + ":availableCount=" + availablePrimalCoreList.Count + ":validCount=" + availableIdSet.Count);
        }

        return validIds;
    }

    private static void SaveFavouriteIds(List<string> favouriteIds, string reason) {
        string playerPrefsKey = GetPlayerPrefsKey();
        string previousValue = PlayerPrefs.GetString(playerPrefsKey, "");
        bool hadPreviousValue = PlayerPrefs.HasKey(playerPrefsKey);
        // Cleanup saves are recognised by the reason prefix that CleanupUnavailableFavourites
        // passes in. Only those non-empty saves are logged with a stack trace.
        bool isCleanupSave = !string.IsNullOrEmpty(reason) && reason.StartsWith("CleanupUnavailableFavourites");
        bool isWalletScopedKey = !playerPrefsKey.Equals(PLAYER_PREFS_KEY);
        // An empty or null list deletes the key instead of storing an empty string, and the
        // warning fires only if a value existed.
        if (favouriteIds == null || favouriteIds.Count == 0) {
            if (hadPreviousValue) {
                Debug.LogWarning(LOG_PREFIX + " Deleting favourites PlayerPrefs key." + "\nReason: " + reason + "\nKey: " + playerPrefsKey + "\nWalletScopedKey: " + isWalletScopedKey + "\nPreviousValue: " + previousValue + "\nStackTrace:\n" + StackTraceUtility.ExtractStackTrace());
            }
            PlayerPrefs.DeleteKey(playerPrefsKey);
            PlayerPrefs.Save();
            return;
        }

        string favouriteIdsString = string.Join(",", favouriteIds);
        if (isCleanupSave) {
            Debug.LogWarning(LOG_PREFIX + " Saving favourites PlayerPrefs during cleanup." + "\nReason: " + reason + "\nKey: " + playerPrefsKey + "\nWalletScopedKey: " + isWalletScopedKey + "\nPreviousValue: " + previousValue + "\nNewValue: " + favouriteIdsString + "\nStackTrace:\n" + StackTraceUtility.ExtractStackTrace());
        }
        PlayerPrefs.SetString(playerPrefsKey, favouriteIdsString);
        PlayerPrefs.Save();
    }
}
