/*
 * Drives the lobby's settings popup and a login QR panel. Opening the popup first refreshes
 * whether the starter-axie toggle group can be used. ShowLoginQr hides the popup, encodes the
 * trimmed access token as a QR code with ZXing into a runtime texture and sprite, and shows it in
 * qrCodePanel. Closing the QR panel runs a session check; a missing token, a missing session id or
 * an inactive session sends the player back to login or to the MainMenu scene. This component owns
 * the QR texture and sprite and releases them before each new QR and when it is destroyed.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using UnityEngine;
using UnityEngine.UI;
using ZXing;
using ZXing.Common;
using ZXing.Rendering;

public class AxieSettingController : MonoBehaviour
{
    /// <summary>
    /// Requested width and height in pixels for the QR image; the texture itself is sized from what
    /// the writer actually returns.
    /// </summary>
    private const int LoginQrTextureSize = 768;

    public AxieLobbyController axieLobbyController;
    public GameObject settingRootObject;
    public CanvasGroup starterAxieToggleGroup;
    public List<AxieSettingButtonController> settingButtonControllers;
    public AxieTransitionController axieTransitionController;
    public GameObject qrCodePanel;
    public Image qrCodeImage;

    /// <summary>
    /// Runtime-created texture and sprite behind the QR image. Unity does not free these
    /// automatically, so ClearGeneratedQrCode destroys them before a new QR is made and in
    /// OnDestroy.
    /// </summary>
    private Texture2D generatedQrTexture;
    private Sprite generatedQrSprite;
    /// <summary>
    /// True between starting APIHelper.SessionCheck and its callback, so repeated closes do not
    /// start overlapping checks.
    /// </summary>
    private bool loginQrSessionCheckInProgress;

    public void OpenSettingsPopup()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        // Recomputed on every open, so the toggle group reflects the current axie count and which
        // panels are open.
        RefreshSetting();
        settingRootObject.SetActive(true);
    }

    public void CloseSettingsPopup()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        settingRootObject.SetActive(false);
    }

    public void ReloadToggleValues()
    {
        foreach (AxieSettingButtonController settingButtonController in settingButtonControllers)
        {
            // Null entries in the list are skipped.
            settingButtonController?.RefreshToggle();
        }
    }

    public void RefreshSetting()
    {
        if (starterAxieToggleGroup != null)
        {
            // The starter-axie toggles are locked when there are fewer than three non-starter
            // axies, or while the land explore or part select panel is open. For example, two
            // axies lock them even with both panels closed.
            if (AxieSessionHelper.GetAxieListWithoutStarterAxies().Count < 3
                || axieLobbyController.landExploreController.landExplorePanel.activeSelf
                || axieLobbyController.partSelectController.partSelectPanel.activeSelf)
            {
                starterAxieToggleGroup.interactable = false;
            }
            else
            {
                starterAxieToggleGroup.interactable = true;
            }
        }
    }

    public void ShowLoginQr()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        // Releases the previous QR texture and sprite first, so repeated opens do not pile up
        // unused objects.
        ClearGeneratedQrCode();

        if (settingRootObject != null)
        {
            settingRootObject.SetActive(false);
        }

        string accessToken = AxieSessionHelper.GetAccessToken();
        // Without a token the panel still opens, but with the image hidden.
        if (string.IsNullOrEmpty(accessToken))
        {
            Debug.LogWarning("Unable to create Login QR because access token is missing.");
            SetQrImageVisible(false);
            OpenQrCodePanel();
            return;
        }

        try
        {
            string qrPayload = BuildLoginQrPayload(accessToken);
            // CreateQrSprite also stores its texture in generatedQrTexture, so both objects are
            // tracked for the next cleanup.
            generatedQrSprite = CreateQrSprite(qrPayload);
            if (qrCodeImage != null)
            {
                qrCodeImage.sprite = generatedQrSprite;
                qrCodeImage.preserveAspect = true;
            }

            SetQrImageVisible(generatedQrSprite != null);
        }
        catch (Exception exception)
        {
            // Any encoding or texture failure is only logged; the panel still opens with the image
            // hidden, and a texture already created is cleared on the next ShowLoginQr.
            Debug.LogWarning("Failed to generate Login QR: " + exception.Message);
            SetQrImageVisible(false);
        }

        OpenQrCodePanel();
    }

    public void CloseLoginQr()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        if (qrCodePanel != null)
        {
            LobbyUiTransitionUtility.Hide(qrCodePanel);
        }

        // The session is checked every time the panel closes, right after its hide transition
        // starts.
        CheckSessionAfterLoginQrClosed();
    }

    private void CheckSessionAfterLoginQrClosed()
    {
        // While an earlier check is still waiting for its callback, this call does nothing.
        if (loginQrSessionCheckInProgress)
        {
            return;
        }

        // Missing local credentials fail immediately, without a network call.
        if (string.IsNullOrEmpty(AxieSessionHelper.GetSessionId()) || string.IsNullOrEmpty(AxieSessionHelper.GetAccessToken()))
        {
            BackToMainMenuAfterLoginQrSessionInvalid("missing session or access token");
            return;
        }

        loginQrSessionCheckInProgress = true;
        APIHelper.SessionCheck(CheckLoginQrSessionCheckResult);
    }

    /// <summary>
    /// Callback for APIHelper.SessionCheck. It clears the in-progress flag first so a later close
    /// can check again, then reads the response stored on APIHelper.instance.
    /// </summary>
    public void CheckLoginQrSessionCheckResult()
    {
        loginQrSessionCheckInProgress = false;
        SessionCheckResponseObj response = APIHelper.instance.sessionCheckResponse;
        Debug.Log("[login-qr] SessionCheck after closing QR hasResponse=" + (response != null)
            + " resultCode=" + (response != null ? response.resultCode : "")
            + " resultMessage=" + (response != null ? response.resultMessage : "")
            + " authState=" + (response != null ? response.authState : "")
            + " isActive=" + (response != null && response.IsActive()));

        // A null response is treated the same as an inactive session.
        if (response == null || !response.IsActive())
        {
            BackToMainMenuAfterLoginQrSessionInvalid("session inactive");
        }
    }

    private void BackToMainMenuAfterLoginQrSessionInvalid(string reason)
    {
        Debug.Log("[login-qr] Returning to MainMenu after QR close: " + reason);
        // Prefers the lobby controller's BackToLogin. The MainMenu scene load is used only when no
        // lobby controller is assigned, and nothing happens if neither controller is set.
        if (axieLobbyController != null)
        {
            axieLobbyController.BackToLogin();
            return;
        }

        if (axieTransitionController != null)
        {
            axieTransitionController.LoadScene("MainMenu");
        }
    }

    private void OpenQrCodePanel()
    {
        if (qrCodePanel != null)
        {
            LobbyUiTransitionUtility.Show(qrCodePanel);
        }
    }

    private string BuildLoginQrPayload(string accessToken)
    {
        // The payload is the access token with surrounding whitespace removed.
        return accessToken.Trim();
    }

    /// <summary>
    /// Encodes the payload as QR pixel data and wraps it in a sprite. The new texture is kept in
    /// generatedQrTexture so ClearGeneratedQrCode can destroy it.
    /// </summary>
    private Sprite CreateQrSprite(string payload)
    {
        BarcodeWriterPixelData writer = new BarcodeWriterPixelData
        {
            Format = BarcodeFormat.QR_CODE,
            Options = new EncodingOptions
            {
                Width = LoginQrTextureSize,
                Height = LoginQrTextureSize,
                Margin = 2
            }
        };

        PixelData pixelData = writer.Write(payload);
        // Sized from pixelData rather than the constant, so LoadRawTextureData receives exactly
        // width*height*4 bytes for RGBA32; the false argument creates no mipmaps.
        generatedQrTexture = new Texture2D(pixelData.Width, pixelData.Height, TextureFormat.RGBA32, false);
        // Point filtering keeps module edges sharp when the image is scaled.
        generatedQrTexture.filterMode = FilterMode.Point;
        generatedQrTexture.wrapMode = TextureWrapMode.Clamp;
        generatedQrTexture.LoadRawTextureData(pixelData.Pixels);
        // Apply uploads the loaded bytes; without it the pixels would not appear in the sprite.
        generatedQrTexture.Apply();

        // Pixels-per-unit equals the width, so the sprite is one world unit wide and pivoted at
        // its center.
        return Sprite.Create(generatedQrTexture, new Rect(0f, 0f, pixelData.Width, pixelData.Height), new Vector2(0.5f, 0.5f), pixelData.Width);
    }

    private void SetQrImageVisible(bool visible)
    {
        if (qrCodeImage != null)
        {
            qrCodeImage.enabled = visible;
        }
    }

    private void ClearGeneratedQrCode()
    {
        // The Image drops its sprite reference before the sprite is destroyed.
        if (qrCodeImage != null)
        {
            qrCodeImage.sprite = null;
        }

        if (generatedQrSprite != null)
        {
            Destroy(generatedQrSprite);
            generatedQrSprite = null;
        }

        if (generatedQrTexture != null)
        {
            Destroy(generatedQrTexture);
            generatedQrTexture = null;
        }
    }

    /// <summary>
    /// Releases the QR texture and sprite when the component goes away.
    /// </summary>
    private void OnDestroy()
    {
        ClearGeneratedQrCode();
    }

    public void Logout()
    {
        MasterAudio.PlaySoundAndForget("ButtonClick");
        // Clears the stored token and the logged-in flag before loading MainMenu.
        AxieSessionHelper.RemoveAccessToken();
        AxieSessionHelper.SetLoggedIn(false);
        axieTransitionController.LoadScene("MainMenu");
    }
}
