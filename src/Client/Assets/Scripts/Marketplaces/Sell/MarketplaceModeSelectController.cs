/*
 * Shows and hides the popup where the player picks between the marketplace buy and sell screens,
 * then hands off to the matching controller. Each choice hides the popup first. The sell path
 * shows the sell main panel before initializing it. Only opening and closing the popup play the
 * click sound.
 */
using UnityEngine;

public class MarketplaceModeSelectController : MonoBehaviour
{
	public GameObject marketplaceModeSelectPopupPanel;

	public MarketplaceSellController marketplaceSellController;
	public MarketplaceBuyController marketplaceBuyController;

	public void DisplayMarketplaceBuy()
	{
		HideMarketplaceModeSelect();
		marketplaceBuyController.InitializeMarketplaceBuy();
	}

	public void DisplayMarketplaceSell()
	{
		HideMarketplaceModeSelect();
		marketplaceSellController.DisplayMarketplaceSellMainPanel();
		marketplaceSellController.InitializeMarketplaceSell();
	}

	public void DisplayMarketplaceModeSelect()
	{
		DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("ButtonClick", 1f, null, 0f, null, null);
		LobbyUiTransitionUtility.Show(marketplaceModeSelectPopupPanel);
	}

	public void CloseMarketplaceModeSelect()
	{
		DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget("ButtonClick", 1f, null, 0f, null, null);
		HideMarketplaceModeSelect();
	}

	public void HideMarketplaceModeSelect()
	{
		// Shared by both choices and the close button, so the popup closes by the same transition
		// each time.
		LobbyUiTransitionUtility.Hide(marketplaceModeSelectPopupPanel);
	}

}
