/*
 * Fills one row of the team popup: the team's name, up to three axie previews with error
 * placeholders for empty slots, and either a selected frame or a select button. Its clicks are
 * forwarded to the owning TeamSelectController using the list index it was given. The controller
 * decides whether the move and delete buttons are available, both at setup and again on each
 * click.
 */
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TeamSelectNodeController : MonoBehaviour
{
    public AxieMixerController[] axieMixers;
    public GameObject[] errorRoots;

    public TextMeshProUGUI teamName;
    public GameObject selectButtonRoot;
    public GameObject selectedFrame;
    public Button moveUpButton;
    public Button moveDownButton;
    public Button deleteButton;

    public TeamSetupObj teamRef;
    public TeamSelectController teamSelectController;
    public int index;

    public void SetTeam(TeamSelectController teamSelectController, TeamSetupObj team, int index, bool selected, bool disableInvalid)
    {
        this.teamRef = team;

        // The team must not be null, because its name and order are read here without a check.
        this.teamName.text = this.teamRef.teamName is null ? "Team " + this.teamRef.active: this.teamRef.teamName;

        var axies = AxieSessionHelper.GetTeamAxies(team);
        // There are always three slots. For example, 2 axies fill slots 0 and 1 and show the error
        // root in slot 2, and axies beyond the third are ignored. axieMixers and errorRoots need
        // at least three entries.
        for (int axieIndex = 0; axieIndex < 3; axieIndex++)
        {
            if (axieIndex < axies.Count)
            {
                axieMixers[axieIndex].axie = axies[axieIndex];
                axieMixers[axieIndex].InitiateMix();
                errorRoots[axieIndex].SetActive(false);
            }
            else
            {
                errorRoots[axieIndex].SetActive(true);
            }
        }

        if (selected)
        {
            selectButtonRoot.SetActive(false);
            selectedFrame.SetActive(true);
        }
        else
        {
            // An invalid team loses its select button only when the popup was opened with
            // disableInvalid.
            if (disableInvalid && !team.isValid)
            {
                selectButtonRoot.SetActive(false);
            }
            else
            {
                selectButtonRoot.SetActive(true);
            }

            selectedFrame.SetActive(false);
        }

        // The index and controller are set before the button updates because those updates query
        // the controller with this index.
        this.index = index;
        this.teamSelectController = teamSelectController;
        this.UpdateReorderButtons();
        this.UpdateDeleteButton();
    }

    public void SelectTeam()
    {
        this.teamSelectController.SelectTeam(index);
    }

    public void UpdateTeamName()
    {
        this.teamSelectController.UpdateTeamName(index);
    }

    public void MoveTeamUp()
    {
        // The check is repeated at click time because the list may have changed. When it is
        // refused, the buttons are refreshed instead.
        if (this.teamSelectController == null || !this.teamSelectController.CanReorderTeam(this.index, -1))
        {
            this.UpdateReorderButtons();
            return;
        }

        this.teamSelectController.ReorderTeam(this.index, -1);
    }

    public void MoveTeamDown()
    {
        if (this.teamSelectController == null || !this.teamSelectController.CanReorderTeam(this.index, 1))
        {
            this.UpdateReorderButtons();
            return;
        }

        this.teamSelectController.ReorderTeam(this.index, 1);
    }

    public void DeleteTeam()
    {
        if (this.teamSelectController == null || !this.teamSelectController.CanDeleteTeam(this.index))
        {
            this.UpdateDeleteButton();
            return;
        }

        this.teamSelectController.DeleteTeam(this.index);
    }

    private void UpdateReorderButtons()
    {
        this.UpdateReorderButton(this.moveUpButton, this.teamSelectController != null && this.teamSelectController.CanReorderTeam(this.index, -1));
        this.UpdateReorderButton(this.moveDownButton, this.teamSelectController != null && this.teamSelectController.CanReorderTeam(this.index, 1));
    }

    private void UpdateDeleteButton()
    {
        // A row with no delete button assigned is skipped.
        if (this.deleteButton == null)
        {
            return;
        }

        bool canDelete = this.teamSelectController != null && this.teamSelectController.CanDeleteTeam(this.index);
        this.deleteButton.interactable = canDelete;
        // The delete button is hidden entirely, while the move buttons stay visible and are only
        // dimmed.
        this.deleteButton.gameObject.SetActive(canDelete);
    }

    private void UpdateReorderButton(Button button, bool canReorder)
    {
        if (button == null)
        {
            return;
        }

        button.interactable = canReorder;

        CanvasGroup buttonCanvasGroup = button.GetComponent<CanvasGroup>();
        if (buttonCanvasGroup != null)
        {
            // A disabled button is drawn at 35% opacity and stops blocking raycasts, in addition
            // to being non-interactable.
            buttonCanvasGroup.alpha = canReorder ? 1.0f : 0.35f;
            buttonCanvasGroup.blocksRaycasts = canReorder;
        }
    }
}
