using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MobileQrLoginScanner : MonoBehaviour
{
    [SerializeField] private LoginController loginController;
    [SerializeField] private GameObject scannerModal;
    [SerializeField] private RawImage cameraPreview;
    [SerializeField] private TextMeshProUGUI statusText;
    [SerializeField] private float decodeIntervalSeconds = 0.2f;
    [SerializeField] private int requestedWidth = 1280;
    [SerializeField] private int requestedHeight = 720;
    [SerializeField] private int requestedFps = 30;

    private readonly QrImageDecoder decoder = new QrImageDecoder();
    private WebCamTexture activeCameraTexture;
    private Coroutine scanCoroutine;
    private Color32[] pixelBuffer;
    private float nextDecodeTime;
    private bool isCompletingLogin;

    public bool IsOpen
    {
        get { return scannerModal != null && scannerModal.activeSelf; }
    }

    private void OnDestroy()
    {
        CancelScan();
    }

    private void Update()
    {
        UpdatePreviewOrientation();
    }

    public void StartScan()
    {
        if (scanCoroutine != null)
        {
            return;
        }

        if (scannerModal != null)
        {
            scannerModal.SetActive(true);
        }

        isCompletingLogin = false;
        SetStatus("Requesting camera access...");
        scanCoroutine = StartCoroutine(ScanRoutine());
    }

    public void CancelScan()
    {
        isCompletingLogin = false;

        if (scanCoroutine != null)
        {
            StopCoroutine(scanCoroutine);
            scanCoroutine = null;
        }

        StopCameraTexture();

        if (scannerModal != null)
        {
            scannerModal.SetActive(false);
        }
    }

    private IEnumerator ScanRoutine()
    {
        if (!SupportsCameraScan())
        {
            SetStatus("QR scanning is available on mobile builds.");
            scanCoroutine = null;
            yield break;
        }

        yield return RequestCameraPermission();
        if (!Application.HasUserAuthorization(UserAuthorization.WebCam))
        {
            SetStatus("Camera access denied.");
            scanCoroutine = null;
            yield break;
        }

        WebCamDevice selectedDevice;
        if (!TrySelectCameraDevice(out selectedDevice))
        {
            SetStatus("No camera found.");
            scanCoroutine = null;
            yield break;
        }

        activeCameraTexture = new WebCamTexture(selectedDevice.name, requestedWidth, requestedHeight, requestedFps);
        if (cameraPreview != null)
        {
            cameraPreview.texture = activeCameraTexture;
        }

        activeCameraTexture.Play();
        SetStatus("Point your camera at the login QR code.");
        nextDecodeTime = 0f;

        while (!isCompletingLogin && IsOpen && activeCameraTexture != null)
        {
            if (activeCameraTexture.width > 16 && activeCameraTexture.height > 16 && activeCameraTexture.didUpdateThisFrame)
            {
                if (Time.unscaledTime >= nextDecodeTime)
                {
                    nextDecodeTime = Time.unscaledTime + decodeIntervalSeconds;
                    ZXing.Result result = DecodeCurrentFrame();
                    if (result != null && !string.IsNullOrEmpty(result.Text))
                    {
                        QrLoginPayload payload;
                        if (QrLoginPayloadParser.TryParse(result.Text, out payload))
                        {
                            CompleteDetectedPayload(payload);
                            scanCoroutine = null;
                            yield break;
                        }

                        SetStatus("That QR code is not a login code.");
                    }
                }
            }

            yield return null;
        }

        StopCameraTexture();
        scanCoroutine = null;
    }

    private IEnumerator RequestCameraPermission()
    {
        if (!Application.HasUserAuthorization(UserAuthorization.WebCam))
        {
            yield return Application.RequestUserAuthorization(UserAuthorization.WebCam);
        }
    }

    private bool TrySelectCameraDevice(out WebCamDevice selectedDevice)
    {
        WebCamDevice[] devices = WebCamTexture.devices;
        if (devices == null || devices.Length == 0)
        {
            selectedDevice = new WebCamDevice();
            return false;
        }

        for (int i = 0; i < devices.Length; i++)
        {
            if (!devices[i].isFrontFacing)
            {
                selectedDevice = devices[i];
                return true;
            }
        }

        selectedDevice = devices[0];
        return true;
    }

    private ZXing.Result DecodeCurrentFrame()
    {
        if (activeCameraTexture == null)
        {
            return null;
        }

        int width = activeCameraTexture.width;
        int height = activeCameraTexture.height;
        if (width <= 0 || height <= 0)
        {
            return null;
        }

        pixelBuffer = activeCameraTexture.GetPixels32(pixelBuffer);
        return decoder.Decode(pixelBuffer, width, height, false);
    }

    private void CompleteDetectedPayload(QrLoginPayload payload)
    {
        if (isCompletingLogin)
        {
            return;
        }

        isCompletingLogin = true;
        StopCameraTexture();
        if (scannerModal != null)
        {
            scannerModal.SetActive(false);
        }

        if (loginController == null)
        {
            SetStatus("Login controller missing.");
            return;
        }

        if (payload.Type == QrLoginPayloadType.AccountToken)
        {
            loginController.CompleteQrAccountToken(payload.Value);
            return;
        }

        if (payload.Type == QrLoginPayloadType.HandoffCode)
        {
            loginController.CompleteQrHandoffCode(payload.Value);
            return;
        }

        if (payload.Type == QrLoginPayloadType.SkyMavisAccessToken)
        {
            loginController.CompleteQrSkyMavisAccessToken(payload.Value);
        }
    }

    private void StopCameraTexture()
    {
        if (activeCameraTexture != null)
        {
            if (activeCameraTexture.isPlaying)
            {
                activeCameraTexture.Stop();
            }

            UnityEngine.Object.Destroy(activeCameraTexture);
            activeCameraTexture = null;
        }

        if (cameraPreview != null)
        {
            cameraPreview.texture = null;
            cameraPreview.uvRect = new Rect(0f, 0f, 1f, 1f);
            cameraPreview.rectTransform.localEulerAngles = Vector3.zero;
        }
    }

    private void UpdatePreviewOrientation()
    {
        if (cameraPreview == null || activeCameraTexture == null)
        {
            return;
        }

        cameraPreview.uvRect = activeCameraTexture.videoVerticallyMirrored
            ? new Rect(0f, 1f, 1f, -1f)
            : new Rect(0f, 0f, 1f, 1f);
        cameraPreview.rectTransform.localEulerAngles = new Vector3(0f, 0f, -activeCameraTexture.videoRotationAngle);
    }

    private void SetStatus(string message)
    {
        if (statusText != null)
        {
            statusText.text = message;
        }
    }

    private bool SupportsCameraScan()
    {
#if UNITY_ANDROID || UNITY_IOS
        return true;
#else
        return false;
#endif
    }
}
