using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manages favourite Mana Core ids in PlayerPrefs.
/// Favourites are stored per wallet and capped at a maximum count.
/// </summary>
public static class ManaCoreFavouriteHelper
{
	/// <summary>
	/// Shared fallback key, used only while there is no wallet id. Favourites saved under it are
	/// not visible once a wallet key is in use.
	/// </summary>
	private const string PLAYER_PREFS_KEY = "MANA_CORE_FAVOURITES";
	private const int MAX_FAVOURITE_COUNT = 20;
	private const string LOG_PREFIX = "[ManaCoreFavouriteHelper]";

	#region Local Persistence
	/// <summary>
	/// Returns favourite ids in the order they were added.
	/// </summary>
	public static List<string> GetFavouriteIds()
	{
		// The key is resolved on every call, so the result follows whichever wallet is current at
		// call time.
		return ParseFavouriteIds(PlayerPrefs.GetString(GetPlayerPrefsKey(), ""));
	}
	/// <summary>
	/// Returns true if the id exists in the persisted favourites list.
	/// </summary>
	public static bool IsFavourite(string manaCoreId)
	{
		if (string.IsNullOrEmpty(manaCoreId))
		{
			return false;
		}

		List<string> favouriteIds = GetFavouriteIds();
		for (int index = 0; index < favouriteIds.Count; index++)
		{
			// string.Equals is ordinal and case-sensitive, so "a" and "A" are different
			// favourites.
			if (favouriteIds[index].Equals(manaCoreId))
			{
				return true;
			}
		}

		return false;
	}
	/// <summary>
	/// Adds or removes the id from the favourites list.
	/// Newly added ids are appended to the end.
	/// </summary>
	public static void SetFavourite(string manaCoreId, bool isFavourite)
	{
		if (string.IsNullOrEmpty(manaCoreId))
		{
			return;
		}

		List<string> favouriteIds = GetFavouriteIds();
		// Removing before appending means re-favouriting an existing id moves it to the end. It
		// also frees its slot, so that move still succeeds at the cap.
		favouriteIds.RemoveAll(id => id.Equals(manaCoreId));

		if (isFavourite)
		{
			// The cap here counts the raw stored list, including ids that are no longer available.
			// A rejected add returns silently without saving.
			if (favouriteIds.Count >= MAX_FAVOURITE_COUNT)
			{
				return;
			}

			favouriteIds.Add(manaCoreId);
		}

		// An empty list deletes the key instead of storing an empty string.
		SaveFavouriteIds(favouriteIds, $"SetFavourite:{manaCoreId}:{isFavourite}");
	}
	/// <summary>
	/// Returns the configured cap.
	/// </summary>
	public static int GetMaxFavouriteCount()
	{
		return MAX_FAVOURITE_COUNT;
	}
	/// <summary>
	/// Returns the number of currently available favourite Mana Cores after sanitizing against the given list.
	/// </summary>
	public static int GetValidFavouriteCount(List<ManaCoreObj> availableManaCoreList)
	{
		return GetSanitizedFavouriteIds(availableManaCoreList, false).Count;
	}
	/// <summary>
	/// Attempts to set a favourite while enforcing the cap.
	/// Unfavouring always succeeds. Favouriting fails when the cap is already reached.
	/// </summary>
	public static bool TrySetFavourite(string manaCoreId, bool isFavourite, List<ManaCoreObj> availableManaCoreList)
	{
		if (string.IsNullOrEmpty(manaCoreId))
		{
			return false;
		}

		if (!isFavourite)
		{
			SetFavourite(manaCoreId, false);
			return true;
		}

		// Only available ids count toward the cap here. Saving this sanitized list also drops
		// unavailable favourites from storage as a side effect.
		List<string> favouriteIds = GetSanitizedFavouriteIds(availableManaCoreList, false);
		favouriteIds.RemoveAll(id => id.Equals(manaCoreId));
		if (favouriteIds.Count >= MAX_FAVOURITE_COUNT)
		{
			return false;
		}

		favouriteIds.Add(manaCoreId);
		SaveFavouriteIds(favouriteIds, $"TrySetFavourite:{manaCoreId}:{isFavourite}");
		return true;
	}
	/// <summary>
	/// Removes favourite ids that are no longer available in the current Mana Core list.
	/// Returns the cleaned favourite ids (in stored order, trimmed to max count).
	/// </summary>
	public static List<string> CleanupUnavailableFavourites(List<ManaCoreObj> availableManaCoreList)
	{
		// This is the only path that persists pruning. The reason prefix is what makes
		// SaveFavouriteIds log the cleanup warning.
		return GetSanitizedFavouriteIds(availableManaCoreList, true, "CleanupUnavailableFavourites");
	}
	/// <summary>
	/// Returns only the non-favourite Mana Cores, preserving the incoming order.
	/// </summary>
	public static List<ManaCoreObj> FilterOutFavourites(List<ManaCoreObj> manaCoreList)
	{
		List<ManaCoreObj> nonFavouriteManaCoreList = new List<ManaCoreObj>();
		if (manaCoreList == null || manaCoreList.Count == 0)
		{
			return nonFavouriteManaCoreList;
		}

		// Favourites are sanitized against this same list, so a stored id past the first 20
		// available ones is treated as non-favourite.
		HashSet<string> favouriteIds = new HashSet<string>(GetSanitizedFavouriteIds(manaCoreList, false));
		for (int index = 0; index < manaCoreList.Count; index++)
		{
			ManaCoreObj manaCore = manaCoreList[index];
			// Entries without an id are left out of the result entirely, not just treated as
			// non-favourite.
			if (manaCore == null || manaCore.accountItemObj == null || string.IsNullOrEmpty(manaCore.accountItemObj.id))
			{
				continue;
			}

			if (!favouriteIds.Contains(manaCore.accountItemObj.id))
			{
				nonFavouriteManaCoreList.Add(manaCore);
			}
		}

		return nonFavouriteManaCoreList;
	}
	/// <summary>
	/// Reorders available Mana Cores so favourites come first.
	/// Favourites and non-favourites each keep their original relative order.
	/// </summary>
	public static List<ManaCoreObj> SortForUi(List<ManaCoreObj> manaCoreList)
	{
		List<ManaCoreObj> sortedManaCoreList = new List<ManaCoreObj>();
		if (manaCoreList == null || manaCoreList.Count == 0)
		{
			return sortedManaCoreList;
		}

		HashSet<string> favouriteIds = new HashSet<string>(GetSanitizedFavouriteIds(manaCoreList, false));

		List<ManaCoreObj> nonFavouriteManaCoreList = new List<ManaCoreObj>();
		for (int index = 0; index < manaCoreList.Count; index++)
		{
			ManaCoreObj manaCore = manaCoreList[index];
			if (manaCore == null || manaCore.accountItemObj == null || string.IsNullOrEmpty(manaCore.accountItemObj.id))
			{
				continue;
			}

			if (favouriteIds.Contains(manaCore.accountItemObj.id))
			{
				sortedManaCoreList.Add(manaCore);
			}
			else
			{
				nonFavouriteManaCoreList.Add(manaCore);
			}
		}

		// This is a stable partition in list order, not in the order favourites were added. For
		// example, list [A,B,C] with favourites [C,A] gives [A,C,B].
		sortedManaCoreList.AddRange(nonFavouriteManaCoreList);
		return sortedManaCoreList;
	}
	/// <summary>
	/// Returns a wallet-specific PlayerPrefs key so favourite Mana Cores
	/// do not leak between different wallets on the same device.
	/// </summary>
	private static string GetPlayerPrefsKey()
	{
		AccountWalletObj accountWalletRef = AxieSessionHelper.GetAccountWallet();
		if (accountWalletRef != null && !string.IsNullOrEmpty(accountWalletRef.id))
		{
			return $"MANA_CORE_FAVOURITES_{accountWalletRef.id}";
		}

		return PLAYER_PREFS_KEY;
	}
	/// <summary>
	/// Parses the persisted comma-separated list, dropping blanks and duplicates.
	/// </summary>
	private static List<string> ParseFavouriteIds(string rawFavouriteIds)
	{
		List<string> favouriteIds = new List<string>();
		if (string.IsNullOrEmpty(rawFavouriteIds))
		{
			return favouriteIds;
		}

		HashSet<string> distinctFavouriteIds = new HashSet<string>();
		// Ids must never contain commas, because saving joins them with ','. For example, " a,
		// ,b,a" parses to ["a","b"].
		string[] favouriteIdParts = rawFavouriteIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
		for (int index = 0; index < favouriteIdParts.Length; index++)
		{
			string manaCoreId = favouriteIdParts[index].Trim();
			if (string.IsNullOrEmpty(manaCoreId) || !distinctFavouriteIds.Add(manaCoreId))
			{
				continue;
			}

			favouriteIds.Add(manaCoreId);
		}

		return favouriteIds;
	}
	/// <summary>
	/// The comparison is order-sensitive, so the same ids in a different order count as a change.
	/// </summary>
	private static bool IsFavouriteListChanged(List<string> previousFavouriteIds, List<string> newFavouriteIds)
	{
		if (previousFavouriteIds.Count != newFavouriteIds.Count)
		{
			return true;
		}

		for (int index = 0; index < previousFavouriteIds.Count; index++)
		{
			if (!previousFavouriteIds[index].Equals(newFavouriteIds[index]))
			{
				return true;
			}
		}

		return false;
	}
	private static List<string> GetSanitizedFavouriteIds(List<ManaCoreObj> availableManaCoreList, bool persistChanges, string persistReason = null)
	{
		List<string> favouriteIds = GetFavouriteIds();
		// A null list gives no availability information, so only the cap is applied and nothing is
		// pruned.
		if (availableManaCoreList == null)
		{
			if (favouriteIds.Count <= MAX_FAVOURITE_COUNT)
			{
				return favouriteIds;
			}

			// The oldest 20 ids are kept, because new favourites are appended at the end.
			List<string> trimmedFavouriteIds = favouriteIds.GetRange(0, MAX_FAVOURITE_COUNT);
			if (persistChanges)
			{
				SaveFavouriteIds(
					trimmedFavouriteIds,
					$"{persistReason}:TrimToMax:nullAvailableList");
			}
			return trimmedFavouriteIds;
		}

		HashSet<string> availableManaCoreIdSet = new HashSet<string>();
		for (int index = 0; index < availableManaCoreList.Count; index++)
		{
			ManaCoreObj manaCore = availableManaCoreList[index];
			if (manaCore != null && manaCore.accountItemObj != null && !string.IsNullOrEmpty(manaCore.accountItemObj.id))
			{
				availableManaCoreIdSet.Add(manaCore.accountItemObj.id);
			}
		}

		List<string> validFavouriteIds = new List<string>();
		HashSet<string> validFavouriteIdSet = new HashSet<string>();
		for (int index = 0; index < favouriteIds.Count; index++)
		{
			string favouriteId = favouriteIds[index];
			// The cap counts only ids that passed the checks below, so unavailable ids never use
			// up a slot.
			if (validFavouriteIds.Count >= MAX_FAVOURITE_COUNT)
			{
				break;
			}
			if (!availableManaCoreIdSet.Contains(favouriteId))
			{
				continue;
			}
			if (!validFavouriteIdSet.Add(favouriteId))
			{
				continue;
			}

			validFavouriteIds.Add(favouriteId);
		}

		// Storage is written only when pruning actually changed the list. Non-persisting callers
		// get the pruned list while storage is left as it was.
		if (persistChanges && IsFavouriteListChanged(favouriteIds, validFavouriteIds))
		{
			SaveFavouriteIds(
				validFavouriteIds,
				$"{persistReason}:availableCount={availableManaCoreList.Count}:validCount={availableManaCoreIdSet.Count}");
		}
		return validFavouriteIds;
	}
	private static void SaveFavouriteIds(List<string> favouriteIds, string reason)
	{
		string playerPrefsKey = GetPlayerPrefsKey();
		string previousFavouriteIds = PlayerPrefs.GetString(playerPrefsKey, "");
		// The previous value and key state are read before any write, so the log can show what was
		// replaced.
		bool hadPreviousFavouriteIds = PlayerPrefs.HasKey(playerPrefsKey);
		// Matches the reason that CleanupUnavailableFavourites passes, including the longer reason
		// built on the null-list path.
		bool isCleanupInitiatedSave = !string.IsNullOrEmpty(reason) && reason.StartsWith("CleanupUnavailableFavourites");
		bool isWalletScopedKey = !playerPrefsKey.Equals(PLAYER_PREFS_KEY);

		// A delete of an existing key is always logged, whatever the reason, because it wipes
		// every favourite for that key.
		if (favouriteIds == null || favouriteIds.Count == 0)
		{
			if (hadPreviousFavouriteIds)
			{
				Debug.LogWarning(
					$"{LOG_PREFIX} Deleting favourites PlayerPrefs key.\n" +
					$"Reason: {reason}\n" +
					$"Key: {playerPrefsKey}\n" +
					$"WalletScopedKey: {isWalletScopedKey}\n" +
					$"PreviousValue: {previousFavouriteIds}\n" +
					$"StackTrace:\n{UnityEngine.StackTraceUtility.ExtractStackTrace()}");
			}
			PlayerPrefs.DeleteKey(playerPrefsKey);
			// Flushes to disk right away, so the change survives an unexpected exit.
			PlayerPrefs.Save();
			return;
		}

		string newFavouriteIds = string.Join(",", favouriteIds);
		if (isCleanupInitiatedSave)
		{
			Debug.LogWarning(
				$"{LOG_PREFIX} Saving favourites PlayerPrefs during cleanup.\n" +
				$"Reason: {reason}\n" +
				$"Key: {playerPrefsKey}\n" +
				$"WalletScopedKey: {isWalletScopedKey}\n" +
				$"PreviousValue: {previousFavouriteIds}\n" +
				$"NewValue: {newFavouriteIds}\n" +
				$"StackTrace:\n{UnityEngine.StackTraceUtility.ExtractStackTrace()}");
		}

		PlayerPrefs.SetString(playerPrefsKey, newFavouriteIds);
		PlayerPrefs.Save();
	}
	#endregion
}
