using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manages favourite stage numbers in PlayerPrefs.
/// Favourites are stored per wallet and capped at a maximum count.
/// Only stages the account has unlocked count as valid favourites.
/// </summary>
public static class StageFavouriteHelper
{
    private const string PLAYER_PREFS_KEY = "STAGE_FAVOURITES";
    private const int MAX_FAVOURITE_COUNT = 20;
    private const string LOG_PREFIX = "[StageFavouriteHelper]";

    #region Local Persistence
    /// <summary>
    /// Returns true if the stage number exists in the persisted favourites list.
    /// </summary>
    public static bool IsFavourite(int stageNo)
    {
        return GetFavouriteStageNos().Contains(stageNo);
    }
    /// <summary>
    /// Returns true if the stage exists and is at most one past the latest cleared stage.
    /// </summary>
    public static bool IsStageUnlocked(int stageNo)
    {
        AccountWalletObj accountWalletRef = AxieSessionHelper.GetAccountWallet();
        if (stageNo <= 0 || accountWalletRef == null || accountWalletRef.AccountStat == null)
        {
            return false;
        }

        return stageNo <= accountWalletRef.AccountStat.latestStageCleared + 1 &&
               stageNo <= AxieDatabaseHelper.GetMaxStageLevel();
    }
    /// <summary>
    /// Returns the configured cap.
    /// </summary>
    public static int GetMaxFavouriteCount()
    {
        return MAX_FAVOURITE_COUNT;
    }
    /// <summary>
    /// Returns the number of favourite stages that are currently unlocked.
    /// </summary>
    public static int GetValidFavouriteCount()
    {
        return GetSanitizedFavouriteStageNos(false).Count;
    }
    /// <summary>
    /// Returns the unlocked favourite stage numbers in the order they were added.
    /// </summary>
    public static List<int> GetValidFavouriteStageNos()
    {
        return GetSanitizedFavouriteStageNos(false);
    }
    /// <summary>
    /// Attempts to set a favourite while enforcing the cap.
    /// Unfavouring always succeeds. Favouriting fails when the stage is locked or the cap is already reached.
    /// </summary>
    public static bool TrySetFavourite(int stageNo, bool isFavourite)
    {
        if (!isFavourite)
        {
            List<int> favouriteStageNos = GetFavouriteStageNos();
            favouriteStageNos.RemoveAll(favouriteStageNo => favouriteStageNo == stageNo);
            SaveFavouriteStageNos(favouriteStageNos, $"TrySetFavourite:{stageNo}:{isFavourite}");
            return true;
        }

        if (!IsStageUnlocked(stageNo))
        {
            return false;
        }

        List<int> validFavouriteStageNos = GetSanitizedFavouriteStageNos(false);
        validFavouriteStageNos.RemoveAll(favouriteStageNo => favouriteStageNo == stageNo);
        if (validFavouriteStageNos.Count >= MAX_FAVOURITE_COUNT)
        {
            return false;
        }

        validFavouriteStageNos.Add(stageNo);
        SaveFavouriteStageNos(validFavouriteStageNos, $"TrySetFavourite:{stageNo}:{isFavourite}");
        return true;
    }
    /// <summary>
    /// Removes favourite stages that are not unlocked (or no longer exist) and trims to the max count.
    /// </summary>
    public static void CleanupUnavailableFavourites()
    {
        GetSanitizedFavouriteStageNos(true, "CleanupUnavailableFavourites");
    }
    /// <summary>
    /// Returns a wallet-specific PlayerPrefs key so favourite stages
    /// do not leak between different wallets on the same device.
    /// </summary>
    private static string GetPlayerPrefsKey()
    {
        AccountWalletObj accountWalletRef = AxieSessionHelper.GetAccountWallet();
        if (accountWalletRef != null && !string.IsNullOrEmpty(accountWalletRef.id))
        {
            return $"STAGE_FAVOURITES_{accountWalletRef.id}";
        }

        return PLAYER_PREFS_KEY;
    }
    /// <summary>
    /// Returns favourite stage numbers in the order they were added.
    /// </summary>
    private static List<int> GetFavouriteStageNos()
    {
        return ParseFavouriteStageNos(PlayerPrefs.GetString(GetPlayerPrefsKey(), ""));
    }
    /// <summary>
    /// Parses the persisted comma-separated list, dropping blanks, non-numbers and duplicates.
    /// </summary>
    private static List<int> ParseFavouriteStageNos(string rawFavouriteStageNos)
    {
        List<int> favouriteStageNos = new List<int>();
        if (string.IsNullOrEmpty(rawFavouriteStageNos))
        {
            return favouriteStageNos;
        }

        HashSet<int> distinctFavouriteStageNos = new HashSet<int>();
        string[] favouriteStageNoParts = rawFavouriteStageNos.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        for (int index = 0; index < favouriteStageNoParts.Length; index++)
        {
            int stageNo;
            if (!int.TryParse(favouriteStageNoParts[index].Trim(), out stageNo) || !distinctFavouriteStageNos.Add(stageNo))
            {
                continue;
            }

            favouriteStageNos.Add(stageNo);
        }

        return favouriteStageNos;
    }
    private static bool IsFavouriteListChanged(List<int> previousFavouriteStageNos, List<int> newFavouriteStageNos)
    {
        if (previousFavouriteStageNos.Count != newFavouriteStageNos.Count)
        {
            return true;
        }

        for (int index = 0; index < previousFavouriteStageNos.Count; index++)
        {
            if (previousFavouriteStageNos[index] != newFavouriteStageNos[index])
            {
                return true;
            }
        }

        return false;
    }
    private static List<int> GetSanitizedFavouriteStageNos(bool persistChanges, string persistReason = null)
    {
        List<int> favouriteStageNos = GetFavouriteStageNos();
        List<int> validFavouriteStageNos = new List<int>();
        for (int index = 0; index < favouriteStageNos.Count; index++)
        {
            if (validFavouriteStageNos.Count >= MAX_FAVOURITE_COUNT)
            {
                break;
            }
            if (!IsStageUnlocked(favouriteStageNos[index]))
            {
                continue;
            }

            validFavouriteStageNos.Add(favouriteStageNos[index]);
        }

        if (persistChanges && IsFavouriteListChanged(favouriteStageNos, validFavouriteStageNos))
        {
            SaveFavouriteStageNos(
                validFavouriteStageNos,
                $"{persistReason}:storedCount={favouriteStageNos.Count}:validCount={validFavouriteStageNos.Count}");
        }
        return validFavouriteStageNos;
    }
    private static void SaveFavouriteStageNos(List<int> favouriteStageNos, string reason)
    {
        string favouriteStageNosKey = GetPlayerPrefsKey();
        bool isCleanupInitiatedSave = !string.IsNullOrEmpty(reason) && reason.StartsWith("CleanupUnavailableFavourites");

        if (favouriteStageNos == null || favouriteStageNos.Count == 0)
        {
            if (isCleanupInitiatedSave && PlayerPrefs.HasKey(favouriteStageNosKey))
            {
                Debug.LogWarning(
                    $"{LOG_PREFIX} Deleting favourites PlayerPrefs key.\n" +
                    $"Reason: {reason}\n" +
                    $"Key: {favouriteStageNosKey}\n" +
                    $"PreviousValue: {PlayerPrefs.GetString(favouriteStageNosKey, "")}");
            }
            PlayerPrefs.DeleteKey(favouriteStageNosKey);
            PlayerPrefs.Save();
            return;
        }

        PlayerPrefs.SetString(favouriteStageNosKey, string.Join(",", favouriteStageNos));
        PlayerPrefs.Save();
    }
    #endregion
}
