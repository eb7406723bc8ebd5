/*
 * Lets a desktop player pick a screenshot of a login QR code, decode it and pass the account token
 * to the login controller. Open shows the modal, and ChooseImage starts one coroutine that picks a
 * file, loads its pixels, decodes them on a worker task and validates the payload. Failures become
 * status text through FinishImport. Each start and each CloseSilently bumps a generation counter,
 * and the coroutine stops after a wait if its captured attempt no longer matches, so a closed or
 * restarted import never reports stale results.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DesktopQrLoginImporter : MonoBehaviour
{
    public LoginController loginController;
    public GameObject importModal;
    public TextMeshProUGUI statusText;
    public Button chooseImageButton;

    private Coroutine importRoutine;
    private int generation;

    public bool IsOpen { get { return importModal != null && importModal.activeSelf; } }
    public static bool IsSupported { get { return true; } }

    public void Open()
    {
        if (!IsSupported || IsOpen) return;
        importModal.SetActive(true);
        SetStatus("PNG or JPEG, up to 10 MB. Keep your Login QR private.");
    }

    public void ChooseImage()
    {
        // A non-null routine means an import is running, so a second start is refused while the
        // button stays disabled.
        if (!IsSupported || !IsOpen || importRoutine != null) return;
        chooseImageButton.interactable = false;
        // The pre-increment makes the captured attempt equal the new generation.
        importRoutine = StartCoroutine(ImportImage(++generation));
    }

    public void Close()
    {
        if (loginController != null) loginController.CloseUploadQr();
        else CloseSilently();
    }

    public void CloseSilently()
    {
        ++generation;
        if (importRoutine != null) StopCoroutine(importRoutine);
        importRoutine = null;
        if (chooseImageButton != null) chooseImageButton.interactable = true;
        if (importModal != null) importModal.SetActive(false);
    }

    /// <summary>
    /// Disabling the component cancels any running import and hides the modal.
    /// </summary>
    private void OnDisable()
    {
        CloseSilently();
    }

    private IEnumerator ImportImage(int attempt)
    {
        SetStatus("Select a Login QR screenshot from your phone.");
        // Waiting one frame lets the status text draw before the picker call runs.
        yield return null;

        string path = null;
        string error = null;
        try
        {
            path = WindowsQrFilePicker.Open();
        }
        catch (Exception)
        {
            error = "The image picker could not open. Please try again.";
        }

        // A changed generation means the modal was closed or reopened during the picker, so the
        // result is dropped.
        if (attempt != generation) yield break;
        if (error != null || string.IsNullOrEmpty(path))
        {
            FinishImport(error ?? "No image selected. Choose your Login QR screenshot to continue.");
            yield break;
        }

        SetStatus("Reading Login QR...");
        yield return null;

        Color32[] pixels = null;
        int width = 0;
        int height = 0;
        try
        {
            pixels = QrLoginImageFile.LoadPixels(path, out width, out height);
        }
        catch (System.IO.InvalidDataException invalidData)
        {
            error = invalidData.Message;
        }
        catch (Exception)
        {
            error = "Unable to read this image. Save it locally and try again.";
        }

        if (error != null)
        {
            FinishImport(error);
            yield break;
        }

        // Decoding runs off the main thread, and the finally block clears the pixel buffer whether
        // decoding returns or throws.
        var decodeTask = System.Threading.Tasks.Task.Run(() =>
        {
            try
            {
                ZXing.Result result = new QrImageDecoder().Decode(pixels, width, height, true);
                return result != null ? result.Text : null;
            }
            finally { Array.Clear(pixels, 0, pixels.Length); }
        });
        // Reading Exception on a faulted task marks it observed, so no unobserved-exception error
        // is raised later.
        decodeTask.ContinueWith(t => { var ignored = t.Exception; },
            System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
        while (!decodeTask.IsCompleted) yield return null;
        if (attempt != generation) yield break;
        if (decodeTask.IsFaulted)
        {
            // GetBaseException unwraps the AggregateException, so an InvalidDataException from the
            // decoder shows its own message.
            Exception sourceError = decodeTask.Exception.GetBaseException();
            FinishImport(sourceError is System.IO.InvalidDataException
                ? sourceError.Message
                : "Unable to read the QR. Try a clearer screenshot.");
            yield break;
        }

        string text = decodeTask.Result;
        if (string.IsNullOrEmpty(text))
        {
            FinishImport("No QR code found. Crop around the Login QR and try again.");
            yield break;
        }

        QrLoginPayload payload;
        // Only an AccountToken payload is accepted; any other parsed type gets the same guidance
        // message as unparseable text.
        if (!QrLoginPayloadParser.TryParse(text, out payload) ||
            payload.Type != QrLoginPayloadType.AccountToken)
        {
            FinishImport("Use AxieQuest Settings > Login QR on your phone, then select its screenshot.");
            yield break;
        }

        // On success the button is not re-enabled here; only FinishImport or CloseSilently
        // re-enables it.
        importRoutine = null;
        loginController.CompleteUploadedQrAccountToken(payload.Value);
    }

    private void FinishImport(string message)
    {
        importRoutine = null;
        if (chooseImageButton != null) chooseImageButton.interactable = true;
        SetStatus(message);
    }

    private void SetStatus(string message)
    {
        if (statusText != null) statusText.text = message;
    }
}
