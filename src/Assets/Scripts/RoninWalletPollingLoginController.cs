/*
 * Runs a mobile wallet sign-in from a Unity component. SignIn asks the backend to start a session
 * and opens the returned launch URL. A coroutine then polls the session every two real-time
 * seconds until it reaches a terminal status. Each attempt gets a numbered id, and every async
 * callback and loop checks IsAttemptActive, so responses from a cancelled or finished attempt are
 * dropped. FinishAttempt is the only place that clears the pending flag. Failures are reported by
 * writing an error response into APIHelper's shared getAccountTokenResponse before the caller's
 * callback runs.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

public class RoninWalletPollingLoginController : MonoBehaviour
{
    private const string debugLogPrefix = "[RoninWalletPolling]";
    private const string pendingStatus = "pending";
    private const string completeStatus = "complete";
    private const string failedStatus = "failed";
    private const string expiredStatus = "expired";
    private const float pollIntervalSeconds = 2f;
    private bool isLoginPending = false;
    private bool hasStartedAccountTokenFetch = false;
    /// <summary>
    /// Bumped once when an attempt starts and again when it finishes, so a captured id stops
    /// matching once the attempt ends; e.g. start makes it 1, finish makes it 2, and a late
    /// callback holding 1 is ignored.
    /// </summary>
    private int loginAttemptId = 0;
    private string sessionId = "";
    private string pollToken = "";
    private Coroutine pollingCoroutine;
    private UnityAction pendingCallback;
    private LoginController loginController;
    private bool hasStoredRunInBackground = false;
    private bool previousRunInBackground = false;

    public bool IsLoginPending => isLoginPending;

    /// <summary>
    /// A call while another attempt is pending is ignored rather than restarting it. Per-attempt
    /// fields are reset first so leftovers from an earlier attempt cannot leak into this one.
    /// </summary>
    public void SignIn (string state, LoginController ownerLoginController, UnityAction callbackAction)
    {
        if (isLoginPending)
        {
            Trace("Ignored duplicate wallet polling login request.");
            return;
        }

        isLoginPending = true;
        hasStartedAccountTokenFetch = false;
        sessionId = "";
        pollToken = "";
        pendingCallback = callbackAction;
        loginController = ownerLoginController;
        // Captured by the start callback so its response is tied to this attempt only.
        int attemptId = ++loginAttemptId;

        if (loginController != null)
        {
            loginController.DisableLoginInputs();
            loginController.DisplayConnectingPanel();
        }

        EnableRunInBackgroundForPolling();
        Trace($"Starting mobile wallet polling login attempt {attemptId}.");
        APIHelper.StartMobileWalletLogin(state, (MobileWalletLoginStartResponseObj response) => HandleStartResponse(attemptId, response));
    }

    public void CancelLogin ()
    {
        if (!isLoginPending)
        {
            return;
        }

        Trace("Wallet polling login cancelled by user.");
        // Passing false drops the caller's callback and writes no error response.
        FinishAttempt(loginAttemptId, invokeCallback: false);
    }

    private void HandleStartResponse (int attemptId, MobileWalletLoginStartResponseObj response)
    {
        if (!IsAttemptActive(attemptId))
        {
            return;
        }

        // Only resultCode "0" counts as success; a null response or any other code fails with the
        // server message or a default text.
        if (response == null || response.resultCode != "0")
        {
            SetLoginError(response?.resultMessage ?? "Unable to start Ronin Wallet login.");
            FinishAttempt(attemptId, invokeCallback: true);
            return;
        }

        // The session id and poll token are needed for polling, and the launch URL is needed to
        // open the wallet page.
        if (string.IsNullOrEmpty(response.sessionId) || string.IsNullOrEmpty(response.pollToken) || string.IsNullOrEmpty(response.launchUrl))
        {
            SetLoginError("Ronin Wallet login session is incomplete. Please try again.");
            FinishAttempt(attemptId, invokeCallback: true);
            return;
        }

        sessionId = response.sessionId;
        pollToken = response.pollToken;

        Trace("Opening Ronin Wallet login page.");
        Application.OpenURL(response.launchUrl);

        // Stops any leftover loop so only one poll coroutine runs at a time.
        if (pollingCoroutine != null)
        {
            StopCoroutine(pollingCoroutine);
        }

        pollingCoroutine = StartCoroutine(PollWalletLoginUntilTerminal(attemptId));
    }

    private IEnumerator PollWalletLoginUntilTerminal (int attemptId)
    {
        while (IsAttemptActive(attemptId))
        {
            bool pollReturned = false;
            MobileWalletLoginPollResponseObj pollResponse = null;

            // The callback only sets flags; the loop below yields one frame at a time until it
            // fires or the attempt ends.
            APIHelper.PollMobileWalletLogin(sessionId, pollToken, (MobileWalletLoginPollResponseObj response) =>
            {
                pollResponse = response;
                pollReturned = true;
            });

            while (IsAttemptActive(attemptId) && !pollReturned)
            {
                yield return null;
            }

            // A cancel or finish during the wait exits without handling the late response.
            if (!IsAttemptActive(attemptId))
            {
                yield break;
            }

            // True means the attempt reached a terminal state or was handed to the token fetch.
            if (HandlePollResponse(attemptId, pollResponse))
            {
                yield break;
            }

            // A real-time wait keeps the interval at two seconds regardless of Time.timeScale.
            yield return new WaitForSecondsRealtime(pollIntervalSeconds);
        }
    }

    private bool HandlePollResponse (int attemptId, MobileWalletLoginPollResponseObj response)
    {
        if (response == null)
        {
            TraceWarning("Poll returned no response. Continuing.");
            return false;
        }

        // A missing status is treated as pending, and trimming plus lowercasing lets " Complete "
        // match.
        string status = (response.status ?? pendingStatus).Trim().ToLowerInvariant();
        // This check runs before the status checks, so a non-zero code whose message starts with
        // "ConnectionError" keeps polling even if the status says failed.
        if (response.resultCode != "0" && IsTransientPollError(response.resultMessage))
        {
            TraceWarning("Transient poll error: " + response.resultMessage);
            return false;
        }

        Trace("Poll result. resultCode=" + (response.resultCode ?? "null") + ", status=" + status + ".");

        if (status == completeStatus)
        {
            // A repeated complete response for the same attempt does not start a second token
            // fetch.
            if (hasStartedAccountTokenFetch)
            {
                Trace("Ignored duplicate completed poll response.");
                return true;
            }

            if (string.IsNullOrEmpty(response.accountTokenId))
            {
                SetLoginError("Wallet login completed without an account token.");
                FinishAttempt(attemptId, invokeCallback: true);
                return true;
            }

            hasStartedAccountTokenFetch = true;
            Trace("Wallet login complete. Fetching game account token.");
            // The attempt stays pending until the fetch returns; if it was cancelled in the
            // meantime, the callback is skipped.
            APIHelper.GetAccountByToken(response.accountTokenId, () =>
            {
                if (IsAttemptActive(attemptId))
                {
                    FinishAttempt(attemptId, invokeCallback: true);
                }
            });
            return true;
        }

        // A code of "0" with any other unrecognised status falls through and keeps polling.
        if (status == failedStatus || status == expiredStatus || response.resultCode != "0")
        {
            SetLoginError(response.resultMessage ?? "Ronin Wallet login failed. Please try again.");
            FinishAttempt(attemptId, invokeCallback: true);
            return true;
        }

        return false;
    }

    /// <summary>
    /// A stale id makes this a no-op, so finishing twice is harmless.
    /// </summary>
    private void FinishAttempt (int attemptId, bool invokeCallback)
    {
        if (!IsAttemptActive(attemptId))
        {
            return;
        }

        isLoginPending = false;
        loginAttemptId++;

        if (pollingCoroutine != null)
        {
            StopCoroutine(pollingCoroutine);
            pollingCoroutine = null;
        }

        sessionId = "";
        pollToken = "";
        hasStartedAccountTokenFetch = false;
        RestoreRunInBackgroundIfNeeded();

        // The callback is copied and cleared before it is invoked, so a callback that calls SignIn
        // again starts from clean state.
        UnityAction callback = pendingCallback;
        pendingCallback = null;
        loginController = null;

        if (invokeCallback && callback != null)
        {
            callback();
        }
    }

    private bool IsAttemptActive (int attemptId)
    {
        // Both conditions are required: the counter alone would still match after a finish if no
        // new attempt had started.
        return isLoginPending && loginAttemptId == attemptId;
    }

    private static bool IsTransientPollError (string message)
    {
        // This is a case-insensitive prefix match; a null or empty message is never transient.
        return !string.IsNullOrEmpty(message) && (
            message.StartsWith("ConnectionError", StringComparison.OrdinalIgnoreCase)
            || message.StartsWith("DataProcessingError", StringComparison.OrdinalIgnoreCase)
            || message.StartsWith("ProtocolError", StringComparison.OrdinalIgnoreCase)
            || message.StartsWith("Exception", StringComparison.OrdinalIgnoreCase));
    }

    private void EnableRunInBackgroundForPolling ()
    {
    }

    private void RestoreRunInBackgroundIfNeeded ()
    {
    }

    private void OnDestroy ()
    {
        RestoreRunInBackgroundIfNeeded();
    }

    /// <summary>
    /// resultCode "1" marks failure, and an empty message is replaced with a default.
    /// </summary>
    private static void SetLoginError (string message)
    {
        APIHelper.instance.getAccountTokenResponse = new GetAccountTokenResponse()
        {
            resultCode = "1",
            resultMessage = string.IsNullOrEmpty(message) ? "Ronin Wallet login failed." : message
        };
    }

    private static void Trace (string message)
    {
        Debug.Log(debugLogPrefix + " " + message);
    }

    private static void TraceWarning (string message)
    {
        Debug.LogWarning(debugLogPrefix + " " + message);
    }
}
