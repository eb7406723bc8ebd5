/*
 * Drives a profile-icon picker: it builds one selector row per available icon, sorted newest
 * first, marks the session's current icon, and lets the player choose and save one. Choosing a row
 * only changes selectedIconId locally. Saving sends that id through APIHelper with
 * FinishSaveProfileAxie as the callback, wrapped in an inline request on the lobby controller
 * under a fixed key. profileSelectControllers and profileIconList share indices, so they are
 * rebuilt together.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using DarkTonic.MasterAudio;

public class ProfileController : MonoBehaviour
{
    /// <summary>
    /// The same key is passed to TryBeginInlineRequest and to both EndInlineRequest calls, so they
    /// all refer to one in-flight save.
    /// </summary>
    private const string SaveProfileIconRequestKey = "profile.save-icon";

	public GameObject profileSelectRoot;
    public ScrollRect scrollRect;
    public GameObject profileContentRoot;
    public GameObject profileSelectPrefab;
    public List<ProfileSelectController> profileSelectControllers;
    public List<ProfileIconBaseObj> profileIconList;
    public AxieLobbyController axieLobbyController;
    public string selectedIconId;
    /// <summary>
    /// Filled lazily by CacheSaveButtonRefs the first time a save is started.
    /// </summary>
    private GameObject saveButtonRoot;
    private TextMeshProUGUI saveButtonText;

    private void CacheSaveButtonRefs()
    {
        // Skips the lookup once the button is cached; if an earlier lookup found nothing, it
        // searches again on the next call.
        if (profileSelectRoot == null || saveButtonRoot != null)
        {
            return;
        }

        // Find only matches a direct child by name, so the fallback scans every descendant,
        // inactive ones included, and takes the first named Button_Save.
        Transform buttonTransform = profileSelectRoot.transform.Find("Button_Save");
        if (buttonTransform == null)
        {
            Transform[] transforms = profileSelectRoot.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < transforms.Length; i++)
            {
                Transform candidate = transforms[i];
                if (candidate != null && candidate.name.Equals("Button_Save"))
                {
                    buttonTransform = candidate;
                    break;
                }
            }
        }

        if (buttonTransform != null)
        {
            saveButtonRoot = buttonTransform.gameObject;
            saveButtonText = buttonTransform.GetComponentInChildren<TextMeshProUGUI>(true);
        }
    }

    public void InitializeProfileSelection()
    {
        this.RemoveAllNodes();
        this.profileIconList = AxieDatabaseHelper.GetGlobalAndAccountProfileIconList();
        // Uses CompareProfileIconsByCreatedAt, so the newest icons come first and undated ones go
        // last.
        this.profileIconList.Sort(CompareProfileIconsByCreatedAt);
        this.selectedIconId = AxieSessionHelper.GetProfileIconId();
        for(int i = 0; i < this.profileIconList.Count; i ++)
        {
            ProfileIconBaseObj profileIconBaseObj = this.profileIconList[i];
            bool isSelectedIcon = profileIconBaseObj.profileIconId.Equals(AxieSessionHelper.GetProfileIconId());
            ProfileSelectController profileSelectController = Instantiate(this.profileSelectPrefab, profileContentRoot.transform.position, profileContentRoot.transform.rotation, profileContentRoot.transform).GetComponent<ProfileSelectController>();
            // The row gets its index i so it can report it back to SelectProfileIndex, which
            // relies on rows matching profileIconList order.
            profileSelectController.SetProfileIcon(this, profileIconBaseObj, i);
            profileSelectController.SetSelected(isSelectedIcon);
            this.profileSelectControllers.Add(profileSelectController);
        }

        ForceScrollRectMin();
    }

    /// <summary>
    /// Orders nulls last, then dated icons before undated ones, newer before older, with ties
    /// broken by ordinal id. For example, if A was created later than B,
    /// rightTicks.CompareTo(leftTicks) is negative and A sorts first.
    /// </summary>
    private static int CompareProfileIconsByCreatedAt(ProfileIconBaseObj left, ProfileIconBaseObj right)
    {
        if (object.ReferenceEquals(left, right))
        {
            return 0;
        }

        if (left == null)
        {
            return 1;
        }

        if (right == null)
        {
            return -1;
        }

        long leftTicks;
        long rightTicks;
        bool leftHasCreatedAt = TryGetCreatedAtTicks(left.createdAt, out leftTicks);
        bool rightHasCreatedAt = TryGetCreatedAtTicks(right.createdAt, out rightTicks);

        if (leftHasCreatedAt && rightHasCreatedAt)
        {
            // The operands are swapped to give descending order.
            int compare = rightTicks.CompareTo(leftTicks);
            if (compare != 0)
            {
                return compare;
            }
        }
        else if (leftHasCreatedAt != rightHasCreatedAt)
        {
            return leftHasCreatedAt ? -1 : 1;
        }

        return string.Compare(left.profileIconId, right.profileIconId, StringComparison.Ordinal);
    }

    private static bool TryGetCreatedAtTicks(string value, out long ticks)
    {
        DateTimeOffset createdAt;
        // A string without an offset is read as UTC, and every result is converted to UTC, so
        // ticks compare on one timeline. Unparsable text gives false and zero ticks.
        if (DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out createdAt))
        {
            ticks = createdAt.UtcDateTime.Ticks;
            return true;
        }

        ticks = 0;
        return false;
    }

    public void ForceScrollRectMin()
    {
        Canvas.ForceUpdateCanvases();
        // Recomputes the grid and content size before scrolling, so the position applies to the
        // new content height rather than a stale one.
        scrollRect.content.GetComponent<GridLayoutGroup>().CalculateLayoutInputVertical();
        scrollRect.content.GetComponent<ContentSizeFitter>().SetLayoutVertical();
        scrollRect.verticalNormalizedPosition = 0f;
    }

    public void RemoveAllSelected()
    {
        for(int i = 0; i < this.profileSelectControllers.Count; i ++)
        {
            this.profileSelectControllers[i].SetSelected(false);
        }
    }

    public void RemoveAllNodes()
    {
        if(this.profileSelectControllers != null)
        {
            foreach (ProfileSelectController selectedObjectNode in this.profileSelectControllers)
            {
                // DestroyImmediate removes the old rows at once, so they are not laid out beside
                // the new ones built right after.
                DestroyImmediate(selectedObjectNode.gameObject);
            }
        }
        this.profileSelectControllers = new List<ProfileSelectController>();
    }

    public void SelectProfileIndex(int index)
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        this.RemoveAllSelected();
        // The index must come from a row built by the last InitializeProfileSelection.
        this.profileSelectControllers[index].SetSelected(true);
        this.selectedIconId = this.profileIconList[index].profileIconId;
    }

    public void DisplayProfileSelect()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        // Rebuilds the panel only when the profile scope has been marked dirty.
        if (axieLobbyController.HasDirtyScope(LobbyUiScope.Profile))
        {
            axieLobbyController.RefreshUi(LobbyUiScope.Profile, true);
        }
        LobbyUiTransitionUtility.Show(this.profileSelectRoot);
    }

    public void CloseProfileSelect()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        this.HideProfileSelect();
    }

    public void HideProfileSelect()
    {
        LobbyUiTransitionUtility.Hide(this.profileSelectRoot);
    }

    public void SaveProfileIcon()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        this.CacheSaveButtonRefs();
        // Shows "..." on the save button's label while the request is busy.
        InlineBusyTarget busyTarget = LobbyBusyButtonUtility.Prepare(this.saveButtonRoot, "...", this.saveButtonText);
        // Stops without sending when the controller refuses to start a request under this key.
        if (!axieLobbyController.TryBeginInlineRequest(SaveProfileIconRequestKey, busyTarget))
        {
            return;
        }
        APIHelper.UpdateProfileIconId(AxieSessionHelper.GetAccountWallet().id, this.selectedIconId, FinishSaveProfileAxie);
    }

    public void FinishSaveProfileAxie()
    {
        // Only a non-null response with result code "0" counts as success.
        if (APIHelper.instance.updateProfileIconIdResponse != null && APIHelper.instance.updateProfileIconIdResponse.resultCode.Equals("0"))
        {
            // The change is applied before the header and profile refresh, so the refresh sees the
            // new icon.
            LobbyMutationHelper.ApplyProfileIconChanged(selectedIconId);
            axieLobbyController.RefreshUi(LobbyUiScope.Header | LobbyUiScope.Profile, false);
            axieLobbyController.EndInlineRequest(SaveProfileIconRequestKey);
            HideProfileSelect();
        }
        else
        {
            axieLobbyController.EndInlineRequest(SaveProfileIconRequestKey);
            // Passes an empty message when no response object exists.
            axieLobbyController.DisplayErrorPanel(APIHelper.instance.updateProfileIconIdResponse != null ? APIHelper.instance.updateProfileIconIdResponse.resultMessage : "");
        }
    }

}
