/*
 * Runs HTTP GET calls to the game-services backend for item reset and salvage, marketplace item
 * and bid listings, and the gym list, each as a Unity coroutine that retries. Each call has up to
 * three layers: a static method that forwards to the shared `APIHelper.instance`, an instance
 * method that starts the coroutine, and the coroutine itself. The coroutine builds the URL, sets
 * headers, sends, and turns every outcome into a response object with a `resultCode`. It stores
 * that object in a field on `instance` and then invokes the caller's callback. Callers get no
 * return value; they read the matching field after the callback fires, so calls that share a field
 * overwrite each other's results.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;
using System;
using UnityEngine.Events;

public partial class APIHelper : MonoBehaviour {

    /// <summary>
    /// Coroutine behind the reset-item call: it sends a GET to the reset service for one account
    /// item, retrying until a parsed response arrives or MAX_RETRY attempts are spent. Each attempt
    /// stores its outcome in `instance.resetItemResponse`, so after the loop that field holds the
    /// last attempt's result. The callback receives nothing and must read that field.
    /// </summary>
    IEnumerator CallResetItem(String accountWalletId, String accountItemId, int count, UnityAction callbackAction) {
        // Counts attempts, including the first; it is incremented before the delay check, so the
        // first pass sees 1 and skips the wait.
        int tryCount = 0;
        // Becomes true only after a successful HTTP exchange whose body parsed without an
        // exception and whose `resultCode` is not the session-expired code. Every failure branch
        // leaves it false, and that drives another attempt.
        bool success = false;

        do {
            tryCount++;
            // The delay applies only between attempts, never before the first.
            // `WaitForSecondsRealtime` counts unscaled time, so the pause still passes when
            // `Time.timeScale` is 0, for example while the game is paused.
            if(tryCount > 1) {
                // Wait 3 second
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            // The URL is the base game-services URL, then the service name, then the query string,
            // joined without separators. For example, item "42" and wallet "w1" give base +
            // `RESET_ITEM_SERVICE_NAME` + "?id=42&accountWalletId=w1". The `using` block disposes
            // the request at the end of each attempt, and only after any session refresh below has
            // finished, because that yield is inside the block.
            using (UnityWebRequest webRequest = UnityWebRequest.Get(GetBaseGameServicesUrl() + RESET_ITEM_SERVICE_NAME + "?id="+ accountItemId + "&accountWalletId=" + accountWalletId)) {
                // Headers have to be set before `SendWebRequest`; after sending, the request can
                // no longer be changed.
                SetRequestHeaders(webRequest);

                LogApiCall(webRequest);
                // Suspends the coroutine until the request completes; only then is
                // `webRequest.result` meaningful for the switch below.
                yield return webRequest.SendWebRequest();
                // Starts as null so the session-expired check after the switch is skipped for any
                // branch that did not build a response.
                GenericItemResponse genericItemResponse = null;
                switch (webRequest.result) {
                    // Transport failures are turned into a local response with `resultCode` "1"
                    // rather than thrown, so the caller always finds a response object in the
                    // field. `success` stays false, so the loop tries again while attempts remain.
                    case UnityWebRequest.Result.ConnectionError:
                        genericItemResponse = new GenericItemResponse();
                        genericItemResponse.resultCode = "1";
                        genericItemResponse.resultMessage = "ConnectionError";
                        instance.resetItemResponse = genericItemResponse;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        genericItemResponse = new GenericItemResponse();
                        genericItemResponse.resultCode = "1";
                        // `webRequest.error` is appended in brackets to keep Unity's error text
                        // for diagnosis, e.g. "DataProcessingError [some detail]".
                        genericItemResponse.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.resetItemResponse = genericItemResponse;
                        break;
                    // Unity reports HTTP error status codes such as 404 or 500 as `ProtocolError`.
                    // These are retried the same as connection failures, whatever the status.
                    case UnityWebRequest.Result.ProtocolError:
                        genericItemResponse = new GenericItemResponse();
                        genericItemResponse.resultCode = "1";
                        genericItemResponse.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.resetItemResponse = genericItemResponse;
                        break;
                    case UnityWebRequest.Result.Success:
                        try {
                            // The body text is taken before `ReadResponseHeaders`, and both sit
                            // inside the try, so an exception from either step lands in the catch
                            // below.
                            string responseString = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);

                            // `JsonUtility` fills the fields of a new `GenericItemResponse` whose
                            // names match JSON keys; the server's own `resultCode` and
                            // `resultMessage` arrive this way.
                            genericItemResponse = JsonUtility.FromJson<GenericItemResponse>(responseString);
                            instance.resetItemResponse = genericItemResponse;
                            // Set only after the field is assigned, so a thrown parse never counts
                            // as success.
                            success = true;
                        } catch (System.Exception e) {
                            genericItemResponse = new GenericItemResponse();
                            genericItemResponse.resultCode = "1";
                            genericItemResponse.resultMessage = "Exception [" + e.Message + "]";
                            instance.resetItemResponse = genericItemResponse;
                        }
                        // A response that parsed but carries the session-expired code is treated
                        // as a failure. The refresh coroutine runs to completion before the loop
                        // condition is checked, so the next attempt goes out after the refresh. If
                        // this was the final attempt, the loop still ends and the field keeps the
                        // expired response.
                        if(genericItemResponse != null && genericItemResponse.resultCode != null && genericItemResponse.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE)) {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while(!success && tryCount < MAX_RETRY);
        // Runs on every exit path, success or not. The callback must inspect
        // `instance.resetItemResponse.resultCode` to tell them apart. A null callback is skipped.
        callbackAction?.Invoke();
    }

    /// <summary>
    /// Static entry point, so callers need no reference to the component. It always routes through
    /// `APIHelper.instance`, which must be set before this is called.
    /// </summary>
    static public void SalvageItem(String accountWalletId, String accountItemId, UnityAction callbackAction) {
        APIHelper.instance.StartCoroutineCallSalvageItem(accountWalletId, accountItemId, callbackAction);
    }

    /// <summary>
    /// The coroutine runs on this component. If its GameObject is deactivated or destroyed
    /// mid-request, Unity stops the coroutine and the callback is never invoked.
    /// </summary>
    public void StartCoroutineCallSalvageItem(String accountWalletId, String accountItemId, UnityAction callbackAction) {
        StartCoroutine(APIHelper.instance.CallSalvageItem(accountWalletId, accountItemId, callbackAction));
    }

    /// <summary>
    /// Same retry, error-mapping and session-refresh flow as the reset call, but it targets the
    /// item-salvage service and writes every outcome to `instance.salvageItemResponse`.
    /// </summary>
    IEnumerator CallSalvageItem(String accountWalletId, String accountItemId, UnityAction callbackAction) {
        int tryCount = 0;
        bool success = false;

        do {
            tryCount++;
            if(tryCount > 1) {
                // Wait 3 second
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            // Query format matches the reset call, with `id` carrying the account item and
            // `accountWalletId` the wallet; only the service name differs.
            using (UnityWebRequest webRequest = UnityWebRequest.Get(GetBaseGameServicesUrl() + SALVAGE_ITEM_SERVICE_NAME + "?id="+ accountItemId + "&accountWalletId=" + accountWalletId)) {
                SetRequestHeaders(webRequest);

                LogApiCall(webRequest);
                yield return webRequest.SendWebRequest();
                GenericItemResponse genericItemResponse = null;
                switch (webRequest.result) {
                    case UnityWebRequest.Result.ConnectionError:
                        genericItemResponse = new GenericItemResponse();
                        genericItemResponse.resultCode = "1";
                        genericItemResponse.resultMessage = "ConnectionError";
                        instance.salvageItemResponse = genericItemResponse;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        genericItemResponse = new GenericItemResponse();
                        genericItemResponse.resultCode = "1";
                        genericItemResponse.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.salvageItemResponse = genericItemResponse;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        genericItemResponse = new GenericItemResponse();
                        genericItemResponse.resultCode = "1";
                        genericItemResponse.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.salvageItemResponse = genericItemResponse;
                        break;
                    case UnityWebRequest.Result.Success:
                        try {
                            string responseString = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);

                            genericItemResponse = JsonUtility.FromJson<GenericItemResponse>(responseString);
                            // This is the field the salvage callback reads; a failed later attempt
                            // replaces an earlier failure message here, so only the latest outcome
                            // survives.
                            instance.salvageItemResponse = genericItemResponse;
                            success = true;
                        } catch (System.Exception e) {
                            genericItemResponse = new GenericItemResponse();
                            genericItemResponse.resultCode = "1";
                            genericItemResponse.resultMessage = "Exception [" + e.Message + "]";
                            instance.salvageItemResponse = genericItemResponse;
                        }
                        // When the server reports an expired session, the refresh runs and the
                        // salvage is sent again on the next attempt, if one remains.
                        if(genericItemResponse != null && genericItemResponse.resultCode != null && genericItemResponse.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE)) {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while(!success && tryCount < MAX_RETRY);
        // Fires after the last attempt either way; the caller checks `salvageItemResponse` for "1"
        // or a server code.
        callbackAction?.Invoke();
    }
    /// <summary>
    /// Static entry for salvaging a scroll; it takes the same wallet and account-item identifiers
    /// as item salvage.
    /// </summary>
    static public void SalvageScroll(String accountWalletId, String accountItemId, UnityAction callbackAction) {
        APIHelper.instance.StartCoroutineCallSalvageScroll(accountWalletId, accountItemId, callbackAction);
    }

    public void StartCoroutineCallSalvageScroll(String accountWalletId, String accountItemId, UnityAction callbackAction) {
        StartCoroutine(APIHelper.instance.CallSalvageScroll(accountWalletId, accountItemId, callbackAction));
    }

    /// <summary>
    /// Same flow as the other item calls, aimed at the scroll-salvage service, with results kept in
    /// `instance.salvageScrollResponse`.
    /// </summary>
    IEnumerator CallSalvageScroll(String accountWalletId, String accountItemId, UnityAction callbackAction) {
        int tryCount = 0;
        bool success = false;

        do {
            tryCount++;
            if(tryCount > 1) {
                // Wait 3 second
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            // Same id/accountWalletId query shape as item salvage; only
            // `SALVAGE_SCROLL_SERVICE_NAME` changes the endpoint.
            using (UnityWebRequest webRequest = UnityWebRequest.Get(GetBaseGameServicesUrl() + SALVAGE_SCROLL_SERVICE_NAME + "?id="+ accountItemId + "&accountWalletId=" + accountWalletId)) {
                SetRequestHeaders(webRequest);

                LogApiCall(webRequest);
                yield return webRequest.SendWebRequest();
                GenericItemResponse genericItemResponse = null;
                switch (webRequest.result) {
                    case UnityWebRequest.Result.ConnectionError:
                        genericItemResponse = new GenericItemResponse();
                        genericItemResponse.resultCode = "1";
                        genericItemResponse.resultMessage = "ConnectionError";
                        instance.salvageScrollResponse = genericItemResponse;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        genericItemResponse = new GenericItemResponse();
                        genericItemResponse.resultCode = "1";
                        genericItemResponse.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.salvageScrollResponse = genericItemResponse;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        genericItemResponse = new GenericItemResponse();
                        genericItemResponse.resultCode = "1";
                        genericItemResponse.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.salvageScrollResponse = genericItemResponse;
                        break;
                    case UnityWebRequest.Result.Success:
                        try {
                            string responseString = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);

                            genericItemResponse = JsonUtility.FromJson<GenericItemResponse>(responseString);
                            // Scroll results have their own field, so a scroll salvage and an item
                            // salvage running at once do not overwrite each other.
                            instance.salvageScrollResponse = genericItemResponse;
                            success = true;
                        } catch (System.Exception e) {
                            genericItemResponse = new GenericItemResponse();
                            genericItemResponse.resultCode = "1";
                            genericItemResponse.resultMessage = "Exception [" + e.Message + "]";
                            instance.salvageScrollResponse = genericItemResponse;
                        }
                        if(genericItemResponse != null && genericItemResponse.resultCode != null && genericItemResponse.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE)) {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while(!success && tryCount < MAX_RETRY);
        // Invoked whether or not any attempt succeeded.
        callbackAction?.Invoke();
    }

    /// <summary>
    /// Static entry for listing marketplace items filtered by a list type. Unlike the item calls,
    /// the callback comes first in the parameter list.
    /// </summary>
    static public void GetItemsByListType(UnityAction callbackAction, String listType) {
        APIHelper.instance.StartCoroutineCallGetItemsByListType(callbackAction, listType);
    }

    public void StartCoroutineCallGetItemsByListType(UnityAction callbackAction, String listType) {
        StartCoroutine(APIHelper.instance.CallGetItemsByListType(callbackAction, listType));
    }

    /// <summary>
    /// Fetches marketplace items for one list type and parses them as
    /// `GetMarketplaceItemsResponse`. The result goes into `instance.getMarketplaceItemsResponse`,
    /// the same field used by the by-account, by-type and by-base listings. Whichever of those
    /// coroutines writes last decides what every waiting callback sees.
    /// </summary>
    IEnumerator CallGetItemsByListType(UnityAction callbackAction, String listType) {
        int tryCount = 0;
        bool success = false;

        do {
            tryCount++;
            if(tryCount > 1) {
                // Wait 3 second
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            // Only `listType` is sent as a query parameter.
            using (UnityWebRequest webRequest = UnityWebRequest.Get(GetBaseGameServicesUrl() + GET_ITEMS_BY_LIST_TYPE_SERVICE_NAME + "?listType="+ listType)) {
                SetRequestHeaders(webRequest);

                LogApiCall(webRequest);
                yield return webRequest.SendWebRequest();
                GetMarketplaceItemsResponse getMarketplaceItemsResponse = null;
                switch (webRequest.result) {
                    case UnityWebRequest.Result.ConnectionError:
                        getMarketplaceItemsResponse = new GetMarketplaceItemsResponse();
                        getMarketplaceItemsResponse.resultCode = "1";
                        getMarketplaceItemsResponse.resultMessage = "ConnectionError";
                        instance.getMarketplaceItemsResponse = getMarketplaceItemsResponse;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        getMarketplaceItemsResponse = new GetMarketplaceItemsResponse();
                        getMarketplaceItemsResponse.resultCode = "1";
                        getMarketplaceItemsResponse.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.getMarketplaceItemsResponse = getMarketplaceItemsResponse;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        getMarketplaceItemsResponse = new GetMarketplaceItemsResponse();
                        getMarketplaceItemsResponse.resultCode = "1";
                        getMarketplaceItemsResponse.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.getMarketplaceItemsResponse = getMarketplaceItemsResponse;
                        break;
                    case UnityWebRequest.Result.Success:
                        try {
                            string responseString = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);

                            getMarketplaceItemsResponse = JsonUtility.FromJson<GetMarketplaceItemsResponse>(responseString);
                            // Writes to the listing field that the other item-list calls share.
                            instance.getMarketplaceItemsResponse = getMarketplaceItemsResponse;
                            success = true;
                        } catch (System.Exception e) {
                            getMarketplaceItemsResponse = new GetMarketplaceItemsResponse();
                            getMarketplaceItemsResponse.resultCode = "1";
                            getMarketplaceItemsResponse.resultMessage = "Exception [" + e.Message + "]";
                            instance.getMarketplaceItemsResponse = getMarketplaceItemsResponse;
                        }
                        if(getMarketplaceItemsResponse != null && getMarketplaceItemsResponse.resultCode != null && getMarketplaceItemsResponse.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE)) {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while(!success && tryCount < MAX_RETRY);
        // The callback should read `getMarketplaceItemsResponse` right away, before another
        // listing call can replace it.
        callbackAction?.Invoke();
    }

    /// <summary>
    /// Static entry for listing the marketplace items tied to one wallet.
    /// </summary>
    static public void GetItemsByAccount(UnityAction callbackAction, String accountWalletId) {
        APIHelper.instance.StartCoroutineCallGetItemsByAccount(callbackAction, accountWalletId);
    }

    public void StartCoroutineCallGetItemsByAccount(UnityAction callbackAction, String accountWalletId) {
        StartCoroutine(APIHelper.instance.CallGetItemsByAccount(callbackAction, accountWalletId));
    }

    /// <summary>
    /// Same listing flow and shared result field as the list-type call, filtered by wallet instead.
    /// </summary>
    IEnumerator CallGetItemsByAccount(UnityAction callbackAction, String accountWalletId) {
        int tryCount = 0;
        bool success = false;

        do {
            tryCount++;
            if(tryCount > 1) {
                // Wait 3 second
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            // The wallet id is the only query parameter.
            using (UnityWebRequest webRequest = UnityWebRequest.Get(GetBaseGameServicesUrl() + GET_ITEMS_BY_ACCOUNT_SERVICE_NAME + "?accountWalletId=" + accountWalletId)) {
                SetRequestHeaders(webRequest);

                LogApiCall(webRequest);
                yield return webRequest.SendWebRequest();
                GetMarketplaceItemsResponse getMarketplaceItemsResponse = null;
                switch (webRequest.result) {
                    case UnityWebRequest.Result.ConnectionError:
                        getMarketplaceItemsResponse = new GetMarketplaceItemsResponse();
                        getMarketplaceItemsResponse.resultCode = "1";
                        getMarketplaceItemsResponse.resultMessage = "ConnectionError";
                        instance.getMarketplaceItemsResponse = getMarketplaceItemsResponse;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        getMarketplaceItemsResponse = new GetMarketplaceItemsResponse();
                        getMarketplaceItemsResponse.resultCode = "1";
                        getMarketplaceItemsResponse.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.getMarketplaceItemsResponse = getMarketplaceItemsResponse;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        getMarketplaceItemsResponse = new GetMarketplaceItemsResponse();
                        getMarketplaceItemsResponse.resultCode = "1";
                        getMarketplaceItemsResponse.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.getMarketplaceItemsResponse = getMarketplaceItemsResponse;
                        break;
                    case UnityWebRequest.Result.Success:
                        try {
                            string responseString = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);

                            getMarketplaceItemsResponse = JsonUtility.FromJson<GetMarketplaceItemsResponse>(responseString);
                            instance.getMarketplaceItemsResponse = getMarketplaceItemsResponse;
                            success = true;
                        } catch (System.Exception e) {
                            getMarketplaceItemsResponse = new GetMarketplaceItemsResponse();
                            getMarketplaceItemsResponse.resultCode = "1";
                            getMarketplaceItemsResponse.resultMessage = "Exception [" + e.Message + "]";
                            instance.getMarketplaceItemsResponse = getMarketplaceItemsResponse;
                        }
                        if(getMarketplaceItemsResponse != null && getMarketplaceItemsResponse.resultCode != null && getMarketplaceItemsResponse.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE)) {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while(!success && tryCount < MAX_RETRY);
        callbackAction?.Invoke();
    }


    /// <summary>
    /// Static entry for listing marketplace items of one item type.
    /// </summary>
    static public void GetItemsByType(UnityAction callbackAction, String itemType) {
        APIHelper.instance.StartCoroutineCallGetItemsByType(callbackAction, itemType);
    }

    public void StartCoroutineCallGetItemsByType(UnityAction callbackAction, String itemType) {
        StartCoroutine(APIHelper.instance.CallGetItemsByType(callbackAction, itemType));
    }

    /// <summary>
    /// Same listing flow as the other item queries; success parses into
    /// `GetMarketplaceItemsResponse` and lands in the shared listing field.
    /// </summary>
    IEnumerator CallGetItemsByType(UnityAction callbackAction, String itemType) {
        int tryCount = 0;
        bool success = false;

        do {
            tryCount++;
            if(tryCount > 1) {
                // Wait 3 second
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            // Sends the type as the `itemType` query parameter.
            using (UnityWebRequest webRequest = UnityWebRequest.Get(GetBaseGameServicesUrl() + GET_ITEMS_BY_TYPE_SERVICE_NAME + "?itemType="+ itemType)) {
                SetRequestHeaders(webRequest);

                LogApiCall(webRequest);
                yield return webRequest.SendWebRequest();
                GetMarketplaceItemsResponse getMarketplaceItemsResponse = null;
                switch (webRequest.result) {
                    case UnityWebRequest.Result.ConnectionError:
                        getMarketplaceItemsResponse = new GetMarketplaceItemsResponse();
                        getMarketplaceItemsResponse.resultCode = "1";
                        getMarketplaceItemsResponse.resultMessage = "ConnectionError";
                        instance.getMarketplaceItemsResponse = getMarketplaceItemsResponse;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        getMarketplaceItemsResponse = new GetMarketplaceItemsResponse();
                        getMarketplaceItemsResponse.resultCode = "1";
                        getMarketplaceItemsResponse.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.getMarketplaceItemsResponse = getMarketplaceItemsResponse;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        getMarketplaceItemsResponse = new GetMarketplaceItemsResponse();
                        getMarketplaceItemsResponse.resultCode = "1";
                        getMarketplaceItemsResponse.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.getMarketplaceItemsResponse = getMarketplaceItemsResponse;
                        break;
                    case UnityWebRequest.Result.Success:
                        try {
                            string responseString = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);

                            getMarketplaceItemsResponse = JsonUtility.FromJson<GetMarketplaceItemsResponse>(responseString);
                            instance.getMarketplaceItemsResponse = getMarketplaceItemsResponse;
                            success = true;
                        } catch (System.Exception e) {
                            getMarketplaceItemsResponse = new GetMarketplaceItemsResponse();
                            getMarketplaceItemsResponse.resultCode = "1";
                            getMarketplaceItemsResponse.resultMessage = "Exception [" + e.Message + "]";
                            instance.getMarketplaceItemsResponse = getMarketplaceItemsResponse;
                        }
                        if(getMarketplaceItemsResponse != null && getMarketplaceItemsResponse.resultCode != null && getMarketplaceItemsResponse.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE)) {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while(!success && tryCount < MAX_RETRY);
        callbackAction?.Invoke();
    }

    /// <summary>
    /// Static entry for listing marketplace items that share one item base id.
    /// </summary>
    static public void GetItemsByBase(UnityAction callbackAction, String itemBaseId) {
        APIHelper.instance.StartCoroutineCallGetItemsByBase(callbackAction, itemBaseId);
    }

    /// <summary>
    /// Takes lowercase `string`, which is the same type as `String` in the other signatures.
    /// </summary>
    public void StartCoroutineCallGetItemsByBase(UnityAction callbackAction, string itemBaseId) {
        StartCoroutine(APIHelper.instance.CallGetItemsByBase(callbackAction, itemBaseId));
    }

    /// <summary>
    /// Same listing flow as the other item queries, filtered by item base id, with the result in
    /// the shared listing field.
    /// </summary>
    IEnumerator CallGetItemsByBase(UnityAction callbackAction, String itemBaseId) {
        int tryCount = 0;
        bool success = false;

        do {
            tryCount++;
            if(tryCount > 1) {
                // Wait 3 second
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            // The base id is the only query parameter.
            using (UnityWebRequest webRequest = UnityWebRequest.Get(GetBaseGameServicesUrl() + GET_ITEMS_BY_BASE_SERVICE_NAME + "?itemBaseId="+ itemBaseId)) {
                SetRequestHeaders(webRequest);

                LogApiCall(webRequest);
                yield return webRequest.SendWebRequest();
                GetMarketplaceItemsResponse getMarketplaceItemsResponse = null;
                switch (webRequest.result) {
                    case UnityWebRequest.Result.ConnectionError:
                        getMarketplaceItemsResponse = new GetMarketplaceItemsResponse();
                        getMarketplaceItemsResponse.resultCode = "1";
                        getMarketplaceItemsResponse.resultMessage = "ConnectionError";
                        instance.getMarketplaceItemsResponse = getMarketplaceItemsResponse;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        getMarketplaceItemsResponse = new GetMarketplaceItemsResponse();
                        getMarketplaceItemsResponse.resultCode = "1";
                        getMarketplaceItemsResponse.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.getMarketplaceItemsResponse = getMarketplaceItemsResponse;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        getMarketplaceItemsResponse = new GetMarketplaceItemsResponse();
                        getMarketplaceItemsResponse.resultCode = "1";
                        getMarketplaceItemsResponse.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.getMarketplaceItemsResponse = getMarketplaceItemsResponse;
                        break;
                    case UnityWebRequest.Result.Success:
                        try {
                            string responseString = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);

                            getMarketplaceItemsResponse = JsonUtility.FromJson<GetMarketplaceItemsResponse>(responseString);
                            instance.getMarketplaceItemsResponse = getMarketplaceItemsResponse;
                            success = true;
                        } catch (System.Exception e) {
                            getMarketplaceItemsResponse = new GetMarketplaceItemsResponse();
                            getMarketplaceItemsResponse.resultCode = "1";
                            getMarketplaceItemsResponse.resultMessage = "Exception [" + e.Message + "]";
                            instance.getMarketplaceItemsResponse = getMarketplaceItemsResponse;
                        }
                        if(getMarketplaceItemsResponse != null && getMarketplaceItemsResponse.resultCode != null && getMarketplaceItemsResponse.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE)) {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while(!success && tryCount < MAX_RETRY);
        callbackAction?.Invoke();
    }

    /// <summary>
    /// Static entry for fetching the bids placed by one wallet.
    /// </summary>
    static public void GetBidsByAccount(UnityAction callbackAction, String accountWalletId) {
        APIHelper.instance.StartCoroutineCallGetBidsByAccount(callbackAction, accountWalletId);
    }

    public void StartCoroutineCallGetBidsByAccount(UnityAction callbackAction, String accountWalletId) {
        StartCoroutine(APIHelper.instance.CallGetBidsByAccount(callbackAction, accountWalletId));
    }

    /// <summary>
    /// Fetches bids for a wallet and parses them as `GetMarketplaceItemBidsResponse`. It writes
    /// `instance.getMarketplaceItemBidsResponse`, which the bids-by-item call also writes.
    /// </summary>
    IEnumerator CallGetBidsByAccount(UnityAction callbackAction, String accountWalletId) {
        int tryCount = 0;
        bool success = false;

        do {
            tryCount++;
            if(tryCount > 1) {
                // Wait 3 second
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            // Sends the wallet id as `accountWalletId`, the same parameter name the
            // item-by-account call uses.
            using (UnityWebRequest webRequest = UnityWebRequest.Get(GetBaseGameServicesUrl() + GET_BIDS_BY_ACCOUNT_SERVICE_NAME + "?accountWalletId=" + accountWalletId)) {
                SetRequestHeaders(webRequest);

                LogApiCall(webRequest);
                yield return webRequest.SendWebRequest();
                GetMarketplaceItemBidsResponse getMarketplaceItemBidsResponse = null;
                switch (webRequest.result) {
                    case UnityWebRequest.Result.ConnectionError:
                        getMarketplaceItemBidsResponse = new GetMarketplaceItemBidsResponse();
                        getMarketplaceItemBidsResponse.resultCode = "1";
                        getMarketplaceItemBidsResponse.resultMessage = "ConnectionError";
                        instance.getMarketplaceItemBidsResponse = getMarketplaceItemBidsResponse;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        getMarketplaceItemBidsResponse = new GetMarketplaceItemBidsResponse();
                        getMarketplaceItemBidsResponse.resultCode = "1";
                        getMarketplaceItemBidsResponse.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.getMarketplaceItemBidsResponse = getMarketplaceItemBidsResponse;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        getMarketplaceItemBidsResponse = new GetMarketplaceItemBidsResponse();
                        getMarketplaceItemBidsResponse.resultCode = "1";
                        getMarketplaceItemBidsResponse.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.getMarketplaceItemBidsResponse = getMarketplaceItemBidsResponse;
                        break;
                    case UnityWebRequest.Result.Success:
                        try {
                            string responseString = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);

                            // Shared with the bids-by-item call; concurrent bid queries leave only
                            // the last writer's data here.
                            getMarketplaceItemBidsResponse = JsonUtility.FromJson<GetMarketplaceItemBidsResponse>(responseString);
                            instance.getMarketplaceItemBidsResponse = getMarketplaceItemBidsResponse;
                            success = true;
                        } catch (System.Exception e) {
                            getMarketplaceItemBidsResponse = new GetMarketplaceItemBidsResponse();
                            getMarketplaceItemBidsResponse.resultCode = "1";
                            getMarketplaceItemBidsResponse.resultMessage = "Exception [" + e.Message + "]";
                            instance.getMarketplaceItemBidsResponse = getMarketplaceItemBidsResponse;
                        }
                        if(getMarketplaceItemBidsResponse != null && getMarketplaceItemBidsResponse.resultCode != null && getMarketplaceItemBidsResponse.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE)) {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while(!success && tryCount < MAX_RETRY);
        callbackAction?.Invoke();
    }

    /// <summary>
    /// Static entry for fetching the bids on one marketplace item.
    /// </summary>
    static public void GetBidsByItem(UnityAction callbackAction, String marketplaceItemId) {
        APIHelper.instance.StartCoroutineCallGetBidsByItem(callbackAction, marketplaceItemId);
    }

    public void StartCoroutineCallGetBidsByItem(UnityAction callbackAction, String marketplaceItemId) {
        StartCoroutine(APIHelper.instance.CallGetBidsByItem(callbackAction, marketplaceItemId));
    }

    /// <summary>
    /// Same bid flow and shared bid field as the by-account query, keyed by marketplace item id.
    /// </summary>
    IEnumerator CallGetBidsByItem(UnityAction callbackAction, String marketplaceItemId) {
        int tryCount = 0;
        bool success = false;

        do {
            tryCount++;
            if(tryCount > 1) {
                // Wait 3 second
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            // The item id is passed as `marketplaceItemId`.
            using (UnityWebRequest webRequest = UnityWebRequest.Get(GetBaseGameServicesUrl() + GET_BIDS_BY_ITEM_SERVICE_NAME + "?marketplaceItemId=" + marketplaceItemId)) {
                SetRequestHeaders(webRequest);

                LogApiCall(webRequest);
                yield return webRequest.SendWebRequest();
                GetMarketplaceItemBidsResponse getMarketplaceItemBidsResponse = null;
                switch (webRequest.result) {
                    case UnityWebRequest.Result.ConnectionError:
                        getMarketplaceItemBidsResponse = new GetMarketplaceItemBidsResponse();
                        getMarketplaceItemBidsResponse.resultCode = "1";
                        getMarketplaceItemBidsResponse.resultMessage = "ConnectionError";
                        instance.getMarketplaceItemBidsResponse = getMarketplaceItemBidsResponse;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        getMarketplaceItemBidsResponse = new GetMarketplaceItemBidsResponse();
                        getMarketplaceItemBidsResponse.resultCode = "1";
                        getMarketplaceItemBidsResponse.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.getMarketplaceItemBidsResponse = getMarketplaceItemBidsResponse;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        getMarketplaceItemBidsResponse = new GetMarketplaceItemBidsResponse();
                        getMarketplaceItemBidsResponse.resultCode = "1";
                        getMarketplaceItemBidsResponse.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.getMarketplaceItemBidsResponse = getMarketplaceItemBidsResponse;
                        break;
                    case UnityWebRequest.Result.Success:
                        try {
                            string responseString = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);

                            getMarketplaceItemBidsResponse = JsonUtility.FromJson<GetMarketplaceItemBidsResponse>(responseString);
                            instance.getMarketplaceItemBidsResponse = getMarketplaceItemBidsResponse;
                            success = true;
                        } catch (System.Exception e) {
                            getMarketplaceItemBidsResponse = new GetMarketplaceItemBidsResponse();
                            getMarketplaceItemBidsResponse.resultCode = "1";
                            getMarketplaceItemBidsResponse.resultMessage = "Exception [" + e.Message + "]";
                            instance.getMarketplaceItemBidsResponse = getMarketplaceItemBidsResponse;
                        }
                        if(getMarketplaceItemBidsResponse != null && getMarketplaceItemBidsResponse.resultCode != null && getMarketplaceItemBidsResponse.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE)) {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while(!success && tryCount < MAX_RETRY);
        callbackAction?.Invoke();
    }
    /// <summary>
    /// Static entry for the gym list; it takes no filter, only the callback.
    /// </summary>
    static public void GetGymListService(UnityAction callbackAction) {
        APIHelper.instance.StartCoroutineCallGetGymListService(callbackAction);
    }

    public void StartCoroutineCallGetGymListService(UnityAction callbackAction) {
        StartCoroutine(APIHelper.instance.CallGetGymListService(callbackAction));
    }

    /// <summary>
    /// Retrieves the gym list with the same retry loop. Before parsing, it rewrites the JSON key
    /// "class" to "type". Results go to `instance.getGymListResponse`.
    /// </summary>
    IEnumerator CallGetGymListService(UnityAction callbackAction)
    {
        int tryCount = 0;
        bool success = false;

        do {
            tryCount++;
            if(tryCount > 1) {
                // Wait 3 seconds
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }
            

            // No query string; the endpoint is the base URL plus the service name.
            using (UnityWebRequest webRequest = UnityWebRequest.Get(GetBaseGameServicesUrl() + GET_GYM_LIST_SERVICE_NAME)) {
                SetRequestHeaders(webRequest);

                LogApiCall(webRequest);
                yield return webRequest.SendWebRequest();
                GetGymListResponse getGymListResponse = null;
                switch (webRequest.result) {
                    case UnityWebRequest.Result.ConnectionError:
                        getGymListResponse = new GetGymListResponse();
                        getGymListResponse.resultCode = "1";
                        getGymListResponse.resultMessage = "ConnectionError";
                        instance.getGymListResponse = getGymListResponse;
                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        getGymListResponse = new GetGymListResponse();
                        getGymListResponse.resultCode = "1";
                        getGymListResponse.resultMessage = "DataProcessingError [" + webRequest.error + "]";
                        instance.getGymListResponse = getGymListResponse;
                        break;
                    case UnityWebRequest.Result.ProtocolError:
                        getGymListResponse = new GetGymListResponse();
                        getGymListResponse.resultCode = "1";
                        getGymListResponse.resultMessage = "ProtocolError [" + webRequest.error + "]";
                        instance.getGymListResponse = getGymListResponse;
                        break;
                    case UnityWebRequest.Result.Success:
                        try {
                            string responseString = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);
                            // `JsonUtility` matches JSON keys to field names, so every "class" key
                            // is renamed to "type" first. This is a plain text replace: it also
                            // changes the text "class": wherever it appears inside a string value.
                            getGymListResponse = JsonUtility.FromJson<GetGymListResponse>(responseString.Replace("\"class\":", "\"type\":"));
                            
                            instance.getGymListResponse = getGymListResponse;
                            success = true;
                        }
                        catch (System.Exception e) {
                            getGymListResponse = new GetGymListResponse();
                            getGymListResponse.resultCode = "1";
                            getGymListResponse.resultMessage = "Exception [" + e.Message + "]";
                            instance.getGymListResponse = getGymListResponse;
                        }
                        // Session-expired handling matches the other calls: refresh, then retry if
                        // attempts remain.
                        if(getGymListResponse != null && getGymListResponse.resultCode != null && getGymListResponse.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE)) {
                            success = false;
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while(!success && tryCount < MAX_RETRY);
        // Called after the loop regardless of outcome; read `getGymListResponse` for the result.
        callbackAction?.Invoke();
    }

    /// <summary>
    /// Static entry for the explore sessions of one wallet; it forwards through
    /// `APIHelper.instance` like the other calls.
    /// </summary>
    static public void GetExploreSessions(UnityAction callbackAction, String accountWalletId) {
        APIHelper.instance.StartCoroutineCallGetExploreSessions(callbackAction, accountWalletId);
    }

    /// <summary>
    /// Starts `CallGetExploreSessions` as a coroutine on this component, so it stops if the
    /// component's GameObject is deactivated.
    /// </summary>
    public void StartCoroutineCallGetExploreSessions(UnityAction callbackAction, String accountWalletId) {
        StartCoroutine(APIHelper.instance.CallGetExploreSessions(callbackAction, accountWalletId));
    }
}
