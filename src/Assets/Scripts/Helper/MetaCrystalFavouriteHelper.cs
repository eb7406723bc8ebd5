using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manages favourite MetaCrystal ids in PlayerPrefs.
/// Favourites are stored per wallet and capped at a maximum count.
/// </summary>
public static class MetaCrystalFavouriteHelper
{
	/// <summary>
	/// Fallback key used only while there is no wallet id. It is separate from every wallet-scoped
	/// key.
	/// </summary>
	private const string PLAYER_PREFS_KEY = "META_CRYSTAL_FAVOURITES";
	private const int MAX_FAVOURITE_COUNT = 20;
	private const string LOG_PREFIX = "[MetaCrystalFavouriteHelper]";

	#region Local Persistence
	/// <summary>
	/// Returns favourite ids in the order they were added.
	/// </summary>
	public static List<string> GetFavouriteIds()
	{
		// The key is looked up per call, so reads always target the current wallet.
		return ParseFavouriteIds(PlayerPrefs.GetString(GetPlayerPrefsKey(), ""));
	}
	/// <summary>
	/// Returns true if the id exists in the persisted favourites list.
	/// </summary>
	public static bool IsFavourite(string metaCrystalId)
	{
		if (string.IsNullOrEmpty(metaCrystalId))
		{
			return false;
		}

		List<string> favouriteIds = GetFavouriteIds();
		for (int index = 0; index < favouriteIds.Count; index++)
		{
			// Ordinal, case-sensitive match.
			if (favouriteIds[index].Equals(metaCrystalId))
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
	public static void SetFavourite(string metaCrystalId, bool isFavourite)
	{
		if (string.IsNullOrEmpty(metaCrystalId))
		{
			return;
		}

		List<string> favouriteIds = GetFavouriteIds();
		// The id is removed first, so re-favouriting moves it to the end and does not count
		// against the cap.
		favouriteIds.RemoveAll(id => id.Equals(metaCrystalId));

		if (isFavourite)
		{
			// The stored list is counted as-is, including unavailable ids. Hitting the cap returns
			// with no save and no signal to the caller.
			if (favouriteIds.Count >= MAX_FAVOURITE_COUNT)
			{
				return;
			}

			favouriteIds.Add(metaCrystalId);
		}

		// Saving an empty list deletes the key.
		SaveFavouriteIds(favouriteIds, $"SetFavourite:{metaCrystalId}:{isFavourite}");
	}
	/// <summary>
	/// Returns the configured cap.
	/// </summary>
	public static int GetMaxFavouriteCount()
	{
		return MAX_FAVOURITE_COUNT;
	}
	/// <summary>
	/// Returns the number of currently available favourite MetaCrystals after sanitizing against the given list.
	/// </summary>
	public static int GetValidFavouriteCount(List<MetaObj> availableMetaCrystalList)
	{
		return GetSanitizedFavouriteIds(availableMetaCrystalList, false).Count;
	}
	/// <summary>
	/// Attempts to set a favourite while enforcing the cap.
	/// Unfavouring always succeeds. Favouriting fails when the cap is already reached.
	/// </summary>
	public static bool TrySetFavourite(string metaCrystalId, bool isFavourite, List<MetaObj> availableMetaCrystalList)
	{
		if (string.IsNullOrEmpty(metaCrystalId))
		{
			return false;
		}

		if (!isFavourite)
		{
			SetFavourite(metaCrystalId, false);
			return true;
		}

		// Unavailable ids do not count toward the cap, and the save below persists this pruned
		// list, dropping them from storage.
		List<string> favouriteIds = GetSanitizedFavouriteIds(availableMetaCrystalList, false);
		favouriteIds.RemoveAll(id => id.Equals(metaCrystalId));
		if (favouriteIds.Count >= MAX_FAVOURITE_COUNT)
		{
			return false;
		}

		favouriteIds.Add(metaCrystalId);
		SaveFavouriteIds(favouriteIds, $"TrySetFavourite:{metaCrystalId}:{isFavourite}");
		return true;
	}
	/// <summary>
	/// Removes favourite ids that are no longer available in the current MetaCrystal list.
	/// Returns the cleaned favourite ids (in stored order, trimmed to max count).
	/// </summary>
	public static List<string> CleanupUnavailableFavourites(List<MetaObj> availableMetaCrystalList)
	{
		// Only this entry point persists pruning and produces the cleanup warning log.
		return GetSanitizedFavouriteIds(availableMetaCrystalList, true, "CleanupUnavailableFavourites");
	}
	/// <summary>
	/// Reorders available MetaCrystals so favourites come first.
	/// Favourites and non-favourites each keep their original relative order.
	/// </summary>
	public static List<MetaObj> SortForUi(List<MetaObj> metaCrystalList)
	{
		List<MetaObj> sortedMetaCrystalList = new List<MetaObj>();
		if (metaCrystalList == null || metaCrystalList.Count == 0)
		{
			return sortedMetaCrystalList;
		}

		// Sanitized against the input list itself, so only favourites present in it, up to 20, are
		// moved to the front.
		HashSet<string> favouriteIds = new HashSet<string>(GetSanitizedFavouriteIds(metaCrystalList, false));

		List<MetaObj> nonFavouriteMetaCrystalList = new List<MetaObj>();
		for (int index = 0; index < metaCrystalList.Count; index++)
		{
			MetaObj metaCrystal = metaCrystalList[index];
			// Items without an id are omitted from the sorted output.
			if (metaCrystal == null || metaCrystal.accountItemObj == null || string.IsNullOrEmpty(metaCrystal.accountItemObj.id))
			{
				continue;
			}

			if (favouriteIds.Contains(metaCrystal.accountItemObj.id))
			{
				sortedMetaCrystalList.Add(metaCrystal);
			}
			else
			{
				nonFavouriteMetaCrystalList.Add(metaCrystal);
			}
		}

		// Both groups keep input order. For example, input [A,B,C] with favourites [C,A] gives
		// [A,C,B].
		sortedMetaCrystalList.AddRange(nonFavouriteMetaCrystalList);
		return sortedMetaCrystalList;
	}
	/// <summary>
	/// Returns a wallet-specific PlayerPrefs key so favourite MetaCrystals
	/// do not leak between different wallets on the same device.
	/// </summary>
	private static string GetPlayerPrefsKey()
	{
		AccountWalletObj accountWalletRef = AxieSessionHelper.GetAccountWallet();
		if (accountWalletRef != null && !string.IsNullOrEmpty(accountWalletRef.id))
		{
			return $"META_CRYSTAL_FAVOURITES_{accountWalletRef.id}";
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
		// Blanks and repeats are dropped, so " x, ,y,x" parses to ["x","y"]. Ids must not contain
		// commas.
		string[] favouriteIdParts = rawFavouriteIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
		for (int index = 0; index < favouriteIdParts.Length; index++)
		{
			string metaCrystalId = favouriteIdParts[index].Trim();
			if (string.IsNullOrEmpty(metaCrystalId) || !distinctFavouriteIds.Add(metaCrystalId))
			{
				continue;
			}

			favouriteIds.Add(metaCrystalId);
		}

		return favouriteIds;
	}
	/// <summary>
	/// Order matters, so a reordered list counts as changed.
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
	private static List<string> GetSanitizedFavouriteIds(List<MetaObj> availableMetaCrystalList, bool persistChanges, string persistReason = null)
	{
		List<string> favouriteIds = GetFavouriteIds();
		// With no availability list, the only thing applied is trimming to the first 20 stored
		// ids.
		if (availableMetaCrystalList == null)
		{
			if (favouriteIds.Count <= MAX_FAVOURITE_COUNT)
			{
				return favouriteIds;
			}

			List<string> trimmedFavouriteIds = favouriteIds.GetRange(0, MAX_FAVOURITE_COUNT);
			if (persistChanges)
			{
				SaveFavouriteIds(
					trimmedFavouriteIds,
					$"{persistReason}:TrimToMax:nullAvailableList");
			}
			return trimmedFavouriteIds;
		}

		HashSet<string> availableMetaCrystalIdSet = new HashSet<string>();
		for (int index = 0; index < availableMetaCrystalList.Count; index++)
		{
			MetaObj metaCrystal = availableMetaCrystalList[index];
			if (metaCrystal != null && metaCrystal.accountItemObj != null && !string.IsNullOrEmpty(metaCrystal.accountItemObj.id))
			{
				availableMetaCrystalIdSet.Add(metaCrystal.accountItemObj.id);
			}
		}

		List<string> validFavouriteIds = new List<string>();
		HashSet<string> validFavouriteIdSet = new HashSet<string>();
		for (int index = 0; index < favouriteIds.Count; index++)
		{
			string favouriteId = favouriteIds[index];
			// Only ids that pass the checks count toward the cap.
			if (validFavouriteIds.Count >= MAX_FAVOURITE_COUNT)
			{
				break;
			}
			if (!availableMetaCrystalIdSet.Contains(favouriteId))
			{
				continue;
			}
			if (!validFavouriteIdSet.Add(favouriteId))
			{
				continue;
			}

			validFavouriteIds.Add(favouriteId);
		}

		// Storage is rewritten only when pruning actually changed the list.
		if (persistChanges && IsFavouriteListChanged(favouriteIds, validFavouriteIds))
		{
			SaveFavouriteIds(
				validFavouriteIds,
				$"{persistReason}:availableCount={availableMetaCrystalList.Count}:validCount={availableMetaCrystalIdSet.Count}");
		}
		return validFavouriteIds;
	}
	private static void SaveFavouriteIds(List<string> favouriteIds, string reason)
	{
		string playerPrefsKey = GetPlayerPrefsKey();
		string previousFavouriteIds = PlayerPrefs.GetString(playerPrefsKey, "");
		bool hadPreviousFavouriteIds = PlayerPrefs.HasKey(playerPrefsKey);
		// Cleanup saves are recognised by their reason prefix, so the reason strings must keep it.
		bool isCleanupInitiatedSave = !string.IsNullOrEmpty(reason) && reason.StartsWith("CleanupUnavailableFavourites");
		bool isWalletScopedKey = !playerPrefsKey.Equals(PLAYER_PREFS_KEY);

		// An empty list removes the key rather than storing an empty value, and removing an
		// existing key is always logged.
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
			// Writes to disk immediately.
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
