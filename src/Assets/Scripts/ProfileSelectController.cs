/*
 * Stands for one selectable profile icon. SetProfileIcon binds it to a ProfileController, loads
 * the icon sprite and stores its index. SelectProfile reports that index back to the controller.
 */
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

public class ProfileSelectController : MonoBehaviour
{
	public Image profileImage;
    public GameObject selectedFrame;
    public int index;
    public bool isSelected;
    public ProfileController profileController;

    public void SetProfileIcon(ProfileController profileController, ProfileIconBaseObj profileIcon, int iconIndex)
    {
        this.profileController = profileController;
        this.profileImage.sprite = ResourceHelper.LoadProfileIconSprite(profileIcon.profileIconId);
        this.index = iconIndex;
    }

    /// <summary>
    /// The isSelected field always matches the selected frame's visibility.
    /// </summary>
    public void SetSelected(bool isSelected) {
        this.isSelected = isSelected;
        this.selectedFrame.SetActive(isSelected);
    }

    public void SelectProfile()
    {
        this.profileController.SelectProfileIndex(index);
    }

}
