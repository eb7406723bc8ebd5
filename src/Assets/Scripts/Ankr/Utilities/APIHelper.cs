/*
 * Sends marketplace and item actions to a game-services HTTP endpoint as JSON POST requests,
 * retries failed attempts and stores each outcome where callers can read it. Each action follows
 * the same path: a static entry point forwards to an instance method on the shared `instance`,
 * which serializes the request object with JsonUtility and starts a coroutine. The coroutine posts
 * the UTF-8 JSON body to the base URL plus a per-action service name. It turns transport, HTTP or
 * parse failures into a response object with resultCode "1" and writes every response into a
 * per-action field on `instance`. When a parsed body carries the session-expired code, the
 * coroutine waits on RefreshSessionIfExpired and tries again. The callback takes no arguments and
 * runs once after the loop, so callers read the matching response field to learn the outcome.
 */
using System;
using System.Collections;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

public partial class APIHelper : MonoBehaviour
{
    /// <summary>
    /// Posts an already-serialized listing payload for up to MAX_RETRY attempts and leaves the last
    /// attempt's outcome in listItemResponse before invoking callbackAction. Every Call coroutine
    /// below repeats this loop with a different service name, response type and field.
    /// </summary>
    private IEnumerator CallListItem(string payload, UnityAction callbackAction)
    {
        // tryCount counts attempts started. Only a parsed response whose code is not the
        // session-expired code sets success.
        var tryCount = 0;
        var success = false;
        do
        {
            // Because of the pre-increment, the first pass sees 1 and sends at once; only later
            // attempts wait. With MAX_RETRY at 3, there would be waits before attempts 2 and 3, so
            // at most two delays.
            if (++tryCount > 1)
            {
                // A realtime wait is not scaled by Time.timeScale, so retries still go ahead while
                // the game runs at timeScale 0.
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            // A new request is built on every attempt because a UnityWebRequest can be sent only
            // once. The using block disposes it at the end of each pass, including passes that
            // loop again.
            using (var webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + LIST_ITEM_SERVICE_NAME, "POST"))
            {
                // Headers go onto each new request object, since nothing carries over from the
                // previous attempt's disposed request.
                SetRequestHeaders(webRequest);

                // The same payload string is encoded on every attempt. An empty payload still
                // produces a POST with an empty body.
                var bytes = Encoding.UTF8.GetBytes(payload);
                webRequest.uploadHandler = new UploadHandlerRaw(bytes);
                // DownloadHandlerBuffer keeps the whole body in memory so that
                // downloadHandler.text can be read once the send completes.
                webRequest.downloadHandler = new DownloadHandlerBuffer();

                // Logging happens before the send, so each retry produces its own log entry.
                LogApiCall(webRequest);

                // Suspends the coroutine until the request finishes. After that, webRequest.result
                // holds the outcome the switch examines.
                yield return webRequest.SendWebRequest();

                // If the result matches none of the cases below, res stays null: the response
                // field keeps its previous value, success stays false and the loop tries again.
                GenericMarketplaceItemResponse res = null;

                // Each failure branch builds a synthetic response with resultCode "1" and leaves
                // success false, so the loop retries until MAX_RETRY attempts are used.
                switch (webRequest.result)
                {
                    // A connection failure has no server text to keep, so only the category name
                    // is stored.
                    case UnityWebRequest.Result.ConnectionError:
                        res = new GenericMarketplaceItemResponse()
                        {
                            resultCode = "1",
                            resultMessage = "ConnectionError"
                        };
                        // The field is overwritten on every attempt, so after the loop it reflects
                        // only the final attempt. A concurrent ListItem call writes the same
                        // field.
                        instance.listItemResponse = res;
                        break;

                    // The handler failed after data arrived. webRequest.error is wrapped in
                    // brackets after the category name, matching the format of the other failure
                    // branches.
                    case UnityWebRequest.Result.DataProcessingError:
                        res = new GenericMarketplaceItemResponse()
                        {
                            resultCode = "1",
                            resultMessage = "DataProcessingError [" + webRequest.error + "]"
                        };
                        instance.listItemResponse = res;
                        break;

                    // An HTTP error status lands here, and the body is not parsed. A session
                    // expiry reported only through such a status does not trigger the refresh,
                    // because only a parsed body's resultCode is checked.
                    case UnityWebRequest.Result.ProtocolError:
                        res = new GenericMarketplaceItemResponse()
                        {
                            resultCode = "1",
                            resultMessage = "ProtocolError [" + webRequest.error + "]"
                        };
                        instance.listItemResponse = res;

                        break;

                    // Success means only that the transport worked. The parsed body's resultCode
                    // still carries the server's verdict for the caller.
                    case UnityWebRequest.Result.Success:
                        try
                        {
                            var resultString = webRequest.downloadHandler.text;
                            // Headers are read before parsing, so they are processed even when the
                            // JSON that follows fails to parse.
                            ReadResponseHeaders(webRequest);

                            // JsonUtility fills only the fields it can match, so a body without
                            // resultCode leaves it null. Invalid JSON throws, which lands in the
                            // catch below.
                            res = JsonUtility.FromJson<GenericMarketplaceItemResponse>(resultString);
                            instance.listItemResponse = res;
                            // success becomes true for any parsed body, whatever its resultCode,
                            // unless the session check below reverses it.
                            success = true;
                        }
                        catch (Exception e)
                        {
                            // An exception from header reading or parsing is stored with
                            // resultCode "1". success stays false, so the same payload is sent
                            // again.
                            res = new GenericMarketplaceItemResponse()
                            {
                                resultCode = "1",
                                resultMessage = "Exception [" + e.Message + "]"
                            };
                            instance.listItemResponse = res;
                        }
                        // The null checks handle a body that lacked resultCode. string.Equals is
                        // ordinal, so the code must match SESSION_EXPIRED_RESULT_CODE exactly,
                        // including case.
                        if (res != null && res.resultCode != null && res.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            // Reverses the success set above, so the loop sends the request again
                            // once the session refresh has finished.
                            success = false;

                            // Waits for the refresh coroutine to complete before the next attempt.
                            // If this was already attempt MAX_RETRY, the loop ends anyway and
                            // listItemResponse keeps the session-expired response.
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

        // Runs once per call, after the loop, whether the final attempt succeeded or not. A null
        // callback is skipped.
        if (callbackAction != null)
        {
            callbackAction();
        }
    }

    /// <summary>
    /// Static entry point for a bid. It depends on `instance` having been assigned and forwards so
    /// that the coroutine runs on a MonoBehaviour.
    /// </summary>
    public static void BidItem(BidItemRequest request, UnityAction callbackAction)
    {
        instance.StartCoroutineBidItem(request, callbackAction);
    }

    /// <summary>
    /// The request is serialized here, at call time, so changes made to the request object
    /// afterwards are not sent, not even on retries.
    /// </summary>
    public void StartCoroutineBidItem(BidItemRequest request, UnityAction callbackAction)
    {
        // The coroutine belongs to the component this is called on. If its GameObject is
        // deactivated or destroyed mid-flight, Unity stops the coroutine and callbackAction never
        // runs.
        StartCoroutine(instance.CallBidItem(JsonUtility.ToJson(request), callbackAction));
    }

    /// <summary>
    /// Runs the same retry flow as CallListItem against BID_ITEM_SERVICE_NAME. It stores
    /// GenericMarketplaceItemBidResponse objects in bidItemResponse.
    /// </summary>
    private IEnumerator CallBidItem(string payload, UnityAction callbackAction)
    {
        var tryCount = 0;
        var success = false;
        do
        {
            if (++tryCount > 1)
            {
                // No delay precedes the first bid attempt; each later attempt waits
                // API_RETRY_DELAY_SECONDS of real time.
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            // The URL is rebuilt on every attempt, so a retry uses whatever GetBaseGameServicesUrl
            // returns at that moment.
            using (var webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + BID_ITEM_SERVICE_NAME, "POST"))
            {
                SetRequestHeaders(webRequest);

                var bytes = Encoding.UTF8.GetBytes(payload);
                webRequest.uploadHandler = new UploadHandlerRaw(bytes);
                webRequest.downloadHandler = new DownloadHandlerBuffer();

                LogApiCall(webRequest);

                yield return webRequest.SendWebRequest();

                // Typed as the bid response so that a parsed body's bid-specific fields reach
                // bidItemResponse.
                GenericMarketplaceItemBidResponse res = null;

                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        res = new GenericMarketplaceItemBidResponse()
                        {
                            resultCode = "1",
                            resultMessage = "ConnectionError"
                        };
                        // Callers waiting on a bid read this field in their callback. A failed
                        // attempt replaces any earlier response.
                        instance.bidItemResponse = res;
                        break;

                    case UnityWebRequest.Result.DataProcessingError:
                        res = new GenericMarketplaceItemBidResponse()
                        {
                            resultCode = "1",
                            resultMessage = "DataProcessingError [" + webRequest.error + "]"
                        };
                        instance.bidItemResponse = res;
                        break;

                    // The server body is discarded on an HTTP error, so any message it held is
                    // replaced by the bracketed error text.
                    case UnityWebRequest.Result.ProtocolError:
                        res = new GenericMarketplaceItemBidResponse()
                        {
                            resultCode = "1",
                            resultMessage = "ProtocolError [" + webRequest.error + "]"
                        };
                        instance.bidItemResponse = res;
                        break;

                    case UnityWebRequest.Result.Success:
                        try
                        {
                            var resultString = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);

                            // A successful parse replaces the synthetic failure responses of
                            // earlier attempts in bidItemResponse.
                            res = JsonUtility.FromJson<GenericMarketplaceItemBidResponse>(resultString);
                            instance.bidItemResponse = res;
                            success = true;
                        }
                        catch (Exception e)
                        {
                            res = new GenericMarketplaceItemBidResponse()
                            {
                                resultCode = "1",
                                resultMessage = "Exception [" + e.Message + "]"
                            };
                            instance.bidItemResponse = res;
                        }
                        // A bid rejected for an expired session is refreshed and resent with the
                        // same serialized payload.
                        if (res != null && res.resultCode != null && res.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;

                            // The next pass still waits the retry delay first, because tryCount is
                            // already above 1.
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

        // The callback fires after the final attempt. Callers must check
        // bidItemResponse.resultCode, because "1" marks locally built failures.
        if (callbackAction != null)
        {
            callbackAction();
        }
    }

    /// <summary>
    /// Static entry point for collecting a marketplace item return. It forwards the request and
    /// callback unchanged to the shared instance.
    /// </summary>
    public static void CollectMarketplaceItemReturn(GenericMarketplaceItemRequest request, UnityAction callbackAction)
    {
        instance.StartCoroutineCollectMarketplaceItemReturn(request, callbackAction);
    }

    /// <summary>
    /// Serializes the GenericMarketplaceItemRequest once; every retry posts that same string.
    /// </summary>
    public void StartCoroutineCollectMarketplaceItemReturn(GenericMarketplaceItemRequest request, UnityAction callbackAction)
    {
        // The callback passes through to the coroutine, which invokes it only after all attempts
        // finish.
        StartCoroutine(instance.CallCollectMarketplaceItemReturn(JsonUtility.ToJson(request), callbackAction));
    }

    /// <summary>
    /// Posts to COLLECT_ITEM_RETURN_SERVICE_NAME with the shared retry loop. Each attempt's
    /// GenericItemResponse goes into collectMarketplaceItemReturnResponse.
    /// </summary>
    private IEnumerator CallCollectMarketplaceItemReturn(string payload, UnityAction callbackAction)
    {
        var tryCount = 0;
        var success = false;
        do
        {
            // The attempt counter is local to this call, so separate calls each get their own
            // MAX_RETRY budget.
            if (++tryCount > 1)
            {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            // The request is disposed when this block exits, so the response text must be read
            // inside it.
            using (var webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + COLLECT_ITEM_RETURN_SERVICE_NAME, "POST"))
            {
                SetRequestHeaders(webRequest);

                var bytes = Encoding.UTF8.GetBytes(payload);
                webRequest.uploadHandler = new UploadHandlerRaw(bytes);
                webRequest.downloadHandler = new DownloadHandlerBuffer();

                LogApiCall(webRequest);

                yield return webRequest.SendWebRequest();

                // This action and the collect and meta actions below all parse into
                // GenericItemResponse.
                GenericItemResponse res = null;

                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        res = new GenericItemResponse()
                        {
                            resultCode = "1",
                            resultMessage = "ConnectionError"
                        };
                        // Only the connection category is recorded. The loop retries while
                        // attempts remain.
                        instance.collectMarketplaceItemReturnResponse = res;
                        break;

                    case UnityWebRequest.Result.DataProcessingError:
                        res = new GenericItemResponse()
                        {
                            resultCode = "1",
                            resultMessage = "DataProcessingError [" + webRequest.error + "]"
                        };
                        instance.collectMarketplaceItemReturnResponse = res;
                        break;

                    // An HTTP error status counts as a failed attempt and is retried, even if the
                    // status would repeat.
                    case UnityWebRequest.Result.ProtocolError:
                        res = new GenericItemResponse()
                        {
                            resultCode = "1",
                            resultMessage = "ProtocolError [" + webRequest.error + "]"
                        };
                        instance.collectMarketplaceItemReturnResponse = res;

                        break;

                    case UnityWebRequest.Result.Success:
                        try
                        {
                            var resultString = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);

                            // A parsed body counts as success even if its resultCode reports a
                            // business failure; the caller interprets that code.
                            res = JsonUtility.FromJson<GenericItemResponse>(resultString);
                            instance.collectMarketplaceItemReturnResponse = res;
                            success = true;
                        }
                        catch (Exception e)
                        {
                            res = new GenericItemResponse()
                            {
                                resultCode = "1",
                                resultMessage = "Exception [" + e.Message + "]"
                            };
                            instance.collectMarketplaceItemReturnResponse = res;
                        }
                        // The session check runs on the exception path as well, where res holds
                        // the synthetic "1" response.
                        if (res != null && res.resultCode != null && res.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;

                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

        // After the loop, collectMarketplaceItemReturnResponse holds the final attempt's outcome
        // for this callback.
        if (callbackAction != null)
        {
            callbackAction();
        }
    }

    /// <summary>
    /// Static entry point for collecting marketplace sales proceeds. It has the same shape as the
    /// other entry points.
    /// </summary>
    public static void CollectMarketplaceItemSales(GenericMarketplaceItemRequest request, UnityAction callbackAction)
    {
        instance.StartCoroutineCollectMarketplaceItemSales(request, callbackAction);
    }

    /// <summary>
    /// JsonUtility writes the request's serializable fields into the JSON payload string.
    /// </summary>
    public void StartCoroutineCollectMarketplaceItemSales(GenericMarketplaceItemRequest request, UnityAction callbackAction)
    {
        // The coroutine is started from this instance while the iterator comes from `instance`;
        // results are written to `instance` fields.
        StartCoroutine(instance.CallCollectMarketplaceItemSales(JsonUtility.ToJson(request), callbackAction));
    }

    /// <summary>
    /// Posts to COLLECT_ITEM_SALES_SERVICE_NAME and stores the outcome in
    /// collectMarketplaceItemSalesResponse. The loop has the same structure as CallListItem.
    /// </summary>
    private IEnumerator CallCollectMarketplaceItemSales(string payload, UnityAction callbackAction)
    {
        var tryCount = 0;
        var success = false;
        do
        {
            if (++tryCount > 1)
            {
                // WaitForSecondsRealtime measures unscaled time between sales-collection attempts.
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            // Each attempt builds its own POST request; the previous one was disposed by its using
            // block.
            using (var webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + COLLECT_ITEM_SALES_SERVICE_NAME, "POST"))
            {
                SetRequestHeaders(webRequest);

                var bytes = Encoding.UTF8.GetBytes(payload);
                webRequest.uploadHandler = new UploadHandlerRaw(bytes);
                webRequest.downloadHandler = new DownloadHandlerBuffer();

                LogApiCall(webRequest);

                yield return webRequest.SendWebRequest();

                // res starts null on each pass, so values from a previous attempt never carry into
                // this one.
                GenericItemResponse res = null;

                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        res = new GenericItemResponse()
                        {
                            resultCode = "1",
                            resultMessage = "ConnectionError"
                        };
                        // Without a network connection, each attempt ends here and the retry loop
                        // runs to MAX_RETRY.
                        instance.collectMarketplaceItemSalesResponse = res;
                        break;

                    case UnityWebRequest.Result.DataProcessingError:
                        res = new GenericItemResponse()
                        {
                            resultCode = "1",
                            resultMessage = "DataProcessingError [" + webRequest.error + "]"
                        };
                        instance.collectMarketplaceItemSalesResponse = res;
                        break;

                    case UnityWebRequest.Result.ProtocolError:
                        res = new GenericItemResponse()
                        {
                            resultCode = "1",
                            resultMessage = "ProtocolError [" + webRequest.error + "]"
                        };
                        // The error text from webRequest.error is kept in brackets so that a
                        // callback can show or log it.
                        instance.collectMarketplaceItemSalesResponse = res;

                        break;

                    case UnityWebRequest.Result.Success:
                        try
                        {
                            var resultString = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);

                            // The body text was read into resultString before parsing, which the
                            // using block requires.
                            res = JsonUtility.FromJson<GenericItemResponse>(resultString);
                            instance.collectMarketplaceItemSalesResponse = res;
                            success = true;
                        }
                        catch (Exception e)
                        {
                            res = new GenericItemResponse()
                            {
                                resultCode = "1",
                                resultMessage = "Exception [" + e.Message + "]"
                            };
                            instance.collectMarketplaceItemSalesResponse = res;
                        }
                        // A session-expired code from the sales service triggers the refresh
                        // exactly as for the other actions.
                        if (res != null && res.resultCode != null && res.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;

                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

        // Invoked once after the final attempt; the handler reads
        // collectMarketplaceItemSalesResponse.
        if (callbackAction != null)
        {
            callbackAction();
        }
    }

    /// <summary>
    /// Static entry point for reclaiming a bid's return. It takes a
    /// GenericMarketplaceItemBidRequest rather than the item request.
    /// </summary>
    public static void CollectMarketplaceItemBidReturn(GenericMarketplaceItemBidRequest request, UnityAction callbackAction)
    {
        instance.StartCoroutineCollectMarketplaceItemBidReturn(request, callbackAction);
    }

    /// <summary>
    /// Serializes the bid request up front, before any attempt is made.
    /// </summary>
    public void StartCoroutineCollectMarketplaceItemBidReturn(GenericMarketplaceItemBidRequest request, UnityAction callbackAction)
    {
        StartCoroutine(instance.CallCollectMarketplaceItemBidReturn(JsonUtility.ToJson(request), callbackAction));
    }

    /// <summary>
    /// Posts to COLLECT_BID_RETURN_SERVICE_NAME and writes each attempt's GenericItemResponse into
    /// collectMarketplaceItemBidReturnResponse.
    /// </summary>
    private IEnumerator CallCollectMarketplaceItemBidReturn(string payload, UnityAction callbackAction)
    {
        var tryCount = 0;
        var success = false;
        do
        {
            if (++tryCount > 1)
            {
                // The delay applies only between attempts, never after the last one.
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            using (var webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + COLLECT_BID_RETURN_SERVICE_NAME, "POST"))
            {
                SetRequestHeaders(webRequest);

                var bytes = Encoding.UTF8.GetBytes(payload);
                webRequest.uploadHandler = new UploadHandlerRaw(bytes);
                webRequest.downloadHandler = new DownloadHandlerBuffer();

                LogApiCall(webRequest);

                yield return webRequest.SendWebRequest();

                // The response type is the generic item response even though the request is
                // bid-specific.
                GenericItemResponse res = null;

                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        res = new GenericItemResponse()
                        {
                            resultCode = "1",
                            resultMessage = "ConnectionError"
                        };
                        // Each branch writes to the same field, so its value always matches the
                        // most recent attempt.
                        instance.collectMarketplaceItemBidReturnResponse = res;
                        break;

                    case UnityWebRequest.Result.DataProcessingError:
                        res = new GenericItemResponse()
                        {
                            resultCode = "1",
                            resultMessage = "DataProcessingError [" + webRequest.error + "]"
                        };
                        instance.collectMarketplaceItemBidReturnResponse = res;
                        break;

                    case UnityWebRequest.Result.ProtocolError:
                        res = new GenericItemResponse()
                        {
                            resultCode = "1",
                            resultMessage = "ProtocolError [" + webRequest.error + "]"
                        };
                        instance.collectMarketplaceItemBidReturnResponse = res;

                        break;

                    case UnityWebRequest.Result.Success:
                        try
                        {
                            var resultString = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);

                            // Invalid JSON throws here and is retried like a transport failure.
                            res = JsonUtility.FromJson<GenericItemResponse>(resultString);
                            instance.collectMarketplaceItemBidReturnResponse = res;
                            success = true;
                        }
                        catch (Exception e)
                        {
                            res = new GenericItemResponse()
                            {
                                resultCode = "1",
                                resultMessage = "Exception [" + e.Message + "]"
                            };
                            instance.collectMarketplaceItemBidReturnResponse = res;
                        }
                        // If the refresh happens on the last allowed attempt, the session-expired
                        // response stays in collectMarketplaceItemBidReturnResponse.
                        if (res != null && res.resultCode != null && res.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;

                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

        // The callback runs after the loop, whether or not the final attempt succeeded.
        if (callbackAction != null)
        {
            callbackAction();
        }
    }

    /// <summary>
    /// Static entry point for collecting sales proceeds from bids. It forwards to the instance
    /// method.
    /// </summary>
    public static void CollectMarketplaceItemBidSales(GenericMarketplaceItemBidRequest request, UnityAction callbackAction)
    {
        instance.StartCoroutineCollectMarketplaceItemBidSales(request, callbackAction);
    }

    /// <summary>
    /// The payload is fixed at call time from the bid request's serializable fields.
    /// </summary>
    public void StartCoroutineCollectMarketplaceItemBidSales(GenericMarketplaceItemBidRequest request, UnityAction callbackAction)
    {
        StartCoroutine(instance.CallCollectMarketplaceItemBidSales(JsonUtility.ToJson(request), callbackAction));
    }

    /// <summary>
    /// Posts to COLLECT_BID_SALES_SERVICE_NAME and stores each attempt's outcome in
    /// collectMarketplaceItemBidSalesResponse.
    /// </summary>
    private IEnumerator CallCollectMarketplaceItemBidSales(string payload, UnityAction callbackAction)
    {
        var tryCount = 0;
        var success = false;
        do
        {
            if (++tryCount > 1)
            {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            using (var webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + COLLECT_BID_SALES_SERVICE_NAME, "POST"))
            {
                SetRequestHeaders(webRequest);

                var bytes = Encoding.UTF8.GetBytes(payload);
                webRequest.uploadHandler = new UploadHandlerRaw(bytes);
                webRequest.downloadHandler = new DownloadHandlerBuffer();

                LogApiCall(webRequest);

                // The coroutine resumes here once the request completes or fails.
                yield return webRequest.SendWebRequest();

                GenericItemResponse res = null;

                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        res = new GenericItemResponse()
                        {
                            resultCode = "1",
                            resultMessage = "ConnectionError"
                        };
                        // The connection-failure message has no brackets, unlike the other failure
                        // branches.
                        instance.collectMarketplaceItemBidSalesResponse = res;
                        break;

                    case UnityWebRequest.Result.DataProcessingError:
                        res = new GenericItemResponse()
                        {
                            resultCode = "1",
                            resultMessage = "DataProcessingError [" + webRequest.error + "]"
                        };
                        instance.collectMarketplaceItemBidSalesResponse = res;
                        break;

                    case UnityWebRequest.Result.ProtocolError:
                        res = new GenericItemResponse()
                        {
                            resultCode = "1",
                            resultMessage = "ProtocolError [" + webRequest.error + "]"
                        };
                        instance.collectMarketplaceItemBidSalesResponse = res;

                        break;

                    case UnityWebRequest.Result.Success:
                        try
                        {
                            var resultString = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);

                            // On a successful parse, the field holds the server's own resultCode
                            // and resultMessage.
                            res = JsonUtility.FromJson<GenericItemResponse>(resultString);
                            instance.collectMarketplaceItemBidSalesResponse = res;
                            success = true;
                        }
                        catch (Exception e)
                        {
                            res = new GenericItemResponse()
                            {
                                resultCode = "1",
                                resultMessage = "Exception [" + e.Message + "]"
                            };
                            instance.collectMarketplaceItemBidSalesResponse = res;
                        }
                        // An expired session sends this payload again after
                        // RefreshSessionIfExpired has completed.
                        if (res != null && res.resultCode != null && res.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;

                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

        // Runs once after the loop; any earlier attempt's response has already been overwritten.
        if (callbackAction != null)
        {
            callbackAction();
        }
    }

    /// <summary>
    /// Static entry point for upgrading a meta item. It takes a GenericItemRequest.
    /// </summary>
    public static void UpgradeMeta(GenericItemRequest request, UnityAction callbackAction)
    {
        instance.StartCoroutineUpgradeMeta(request, callbackAction);
    }

    /// <summary>
    /// Serializes the item request once; retries send the identical string.
    /// </summary>
    public void StartCoroutineUpgradeMeta(GenericItemRequest request, UnityAction callbackAction)
    {
        StartCoroutine(instance.CallUpgradeMeta(JsonUtility.ToJson(request), callbackAction));
    }

    /// <summary>
    /// Posts to UPGRADE_META_SERVICE_NAME and stores each GenericItemResponse in
    /// upgradeMetaResponse.
    /// </summary>
    private IEnumerator CallUpgradeMeta(string payload, UnityAction callbackAction)
    {
        var tryCount = 0;
        var success = false;
        do
        {
            if (++tryCount > 1)
            {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            // A retry reposts the same upgrade payload in full.
            using (var webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + UPGRADE_META_SERVICE_NAME, "POST"))
            {
                SetRequestHeaders(webRequest);

                var bytes = Encoding.UTF8.GetBytes(payload);
                webRequest.uploadHandler = new UploadHandlerRaw(bytes);
                webRequest.downloadHandler = new DownloadHandlerBuffer();

                LogApiCall(webRequest);

                yield return webRequest.SendWebRequest();

                GenericItemResponse res = null;

                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        res = new GenericItemResponse()
                        {
                            resultCode = "1",
                            resultMessage = "ConnectionError"
                        };
                        // A connection failure leaves this synthetic response until a later
                        // attempt replaces it.
                        instance.upgradeMetaResponse = res;
                        break;

                    case UnityWebRequest.Result.DataProcessingError:
                        res = new GenericItemResponse()
                        {
                            resultCode = "1",
                            resultMessage = "DataProcessingError [" + webRequest.error + "]"
                        };
                        instance.upgradeMetaResponse = res;
                        break;

                    case UnityWebRequest.Result.ProtocolError:
                        res = new GenericItemResponse()
                        {
                            resultCode = "1",
                            resultMessage = "ProtocolError [" + webRequest.error + "]"
                        };
                        instance.upgradeMetaResponse = res;

                        break;

                    case UnityWebRequest.Result.Success:
                        try
                        {
                            var resultString = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);

                            res = JsonUtility.FromJson<GenericItemResponse>(resultString);
                            instance.upgradeMetaResponse = res;
                            // success here ends the loop unless the session check below reverses
                            // it.
                            success = true;
                        }
                        catch (Exception e)
                        {
                            res = new GenericItemResponse()
                            {
                                resultCode = "1",
                                resultMessage = "Exception [" + e.Message + "]"
                            };
                            instance.upgradeMetaResponse = res;
                        }
                        if (res != null && res.resultCode != null && res.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;

                            // The refresh is awaited inside the using block, so this attempt's
                            // request stays open until the refresh ends.
                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

        // The upgrade callback receives nothing; it reads upgradeMetaResponse.
        if (callbackAction != null)
        {
            callbackAction();
        }
    }

    /// <summary>
    /// Static entry point for salvaging a meta item. It uses the same request type as the upgrade
    /// action.
    /// </summary>
    public static void SalvageMeta(GenericItemRequest request, UnityAction callbackAction)
    {
        instance.StartCoroutineSalvageMeta(request, callbackAction);
    }

    /// <summary>
    /// The payload is built from the request before the coroutine starts.
    /// </summary>
    public void StartCoroutineSalvageMeta(GenericItemRequest request, UnityAction callbackAction)
    {
        StartCoroutine(instance.CallSalvageMeta(JsonUtility.ToJson(request), callbackAction));
    }

    /// <summary>
    /// Posts to SALVAGE_META_SERVICE_NAME and writes each attempt's outcome into
    /// salvageMetaResponse.
    /// </summary>
    private IEnumerator CallSalvageMeta(string payload, UnityAction callbackAction)
    {
        var tryCount = 0;
        var success = false;
        do
        {
            if (++tryCount > 1)
            {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            // Same POST construction as the upgrade action, but with a different service name.
            using (var webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + SALVAGE_META_SERVICE_NAME, "POST"))
            {
                SetRequestHeaders(webRequest);

                var bytes = Encoding.UTF8.GetBytes(payload);
                webRequest.uploadHandler = new UploadHandlerRaw(bytes);
                webRequest.downloadHandler = new DownloadHandlerBuffer();

                LogApiCall(webRequest);

                yield return webRequest.SendWebRequest();

                GenericItemResponse res = null;

                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        res = new GenericItemResponse()
                        {
                            resultCode = "1",
                            resultMessage = "ConnectionError"
                        };
                        instance.salvageMetaResponse = res;
                        break;

                    case UnityWebRequest.Result.DataProcessingError:
                        res = new GenericItemResponse()
                        {
                            resultCode = "1",
                            resultMessage = "DataProcessingError [" + webRequest.error + "]"
                        };
                        instance.salvageMetaResponse = res;
                        break;

                    case UnityWebRequest.Result.ProtocolError:
                        res = new GenericItemResponse()
                        {
                            resultCode = "1",
                            resultMessage = "ProtocolError [" + webRequest.error + "]"
                        };
                        // The HTTP error text is stored, and the loop retries while attempts
                        // remain.
                        instance.salvageMetaResponse = res;

                        break;

                    case UnityWebRequest.Result.Success:
                        try
                        {
                            var resultString = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);

                            res = JsonUtility.FromJson<GenericItemResponse>(resultString);
                            // A successful parse stores the server's response in
                            // salvageMetaResponse.
                            instance.salvageMetaResponse = res;
                            success = true;
                        }
                        catch (Exception e)
                        {
                            res = new GenericItemResponse()
                            {
                                resultCode = "1",
                                resultMessage = "Exception [" + e.Message + "]"
                            };
                            instance.salvageMetaResponse = res;
                        }
                        // A session-expired code sends the salvage payload again after the
                        // refresh.
                        if (res != null && res.resultCode != null && res.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;

                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

        // After the loop, the handler reads salvageMetaResponse.
        if (callbackAction != null)
        {
            callbackAction();
        }
    }

    /// <summary>
    /// Static entry point for purchasing an offer. It takes a PurchaseOfferRequest.
    /// </summary>
    public static void PurchaseOffer(PurchaseOfferRequest request, UnityAction callbackAction)
    {
        instance.StartCoroutinePurchaseOffer(request, callbackAction);
    }

    /// <summary>
    /// Serializes the purchase request at call time; all retries send this string.
    /// </summary>
    public void StartCoroutinePurchaseOffer(PurchaseOfferRequest request, UnityAction callbackAction)
    {
        StartCoroutine(instance.CallPurchaseOffer(JsonUtility.ToJson(request), callbackAction));
    }

    /// <summary>
    /// Posts to PURCHASE_OFFER_SERVICE_NAME and stores each attempt's GenericItemResponse in
    /// purchaseOfferResponse.
    /// </summary>
    private IEnumerator CallPurchaseOffer(string payload, UnityAction callbackAction)
    {
        var tryCount = 0;
        var success = false;
        do
        {
            if (++tryCount > 1)
            {
                yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
            }

            // Each attempt builds and sends a fresh POST carrying the same purchase payload.
            using (var webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + PURCHASE_OFFER_SERVICE_NAME, "POST"))
            {
                SetRequestHeaders(webRequest);

                var bytes = Encoding.UTF8.GetBytes(payload);
                webRequest.uploadHandler = new UploadHandlerRaw(bytes);
                webRequest.downloadHandler = new DownloadHandlerBuffer();

                LogApiCall(webRequest);

                yield return webRequest.SendWebRequest();

                GenericItemResponse res = null;

                switch (webRequest.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                        res = new GenericItemResponse()
                        {
                            resultCode = "1",
                            resultMessage = "ConnectionError"
                        };
                        // A connection failure is recorded and retried; the server may or may not
                        // have received the earlier attempt.
                        instance.purchaseOfferResponse = res;
                        break;

                    case UnityWebRequest.Result.DataProcessingError:
                        res = new GenericItemResponse()
                        {
                            resultCode = "1",
                            resultMessage = "DataProcessingError [" + webRequest.error + "]"
                        };
                        instance.purchaseOfferResponse = res;
                        break;

                    case UnityWebRequest.Result.ProtocolError:
                        res = new GenericItemResponse()
                        {
                            resultCode = "1",
                            resultMessage = "ProtocolError [" + webRequest.error + "]"
                        };
                        instance.purchaseOfferResponse = res;

                        break;

                    case UnityWebRequest.Result.Success:
                        try
                        {
                            var resultString = webRequest.downloadHandler.text;
                            ReadResponseHeaders(webRequest);

                            res = JsonUtility.FromJson<GenericItemResponse>(resultString);
                            // The purchase result is visible to the caller only through this
                            // field.
                            instance.purchaseOfferResponse = res;
                            success = true;
                        }
                        catch (Exception e)
                        {
                            res = new GenericItemResponse()
                            {
                                resultCode = "1",
                                resultMessage = "Exception [" + e.Message + "]"
                            };
                            instance.purchaseOfferResponse = res;
                        }
                        // A session-expired code triggers a refresh, then the purchase is sent
                        // again.
                        if (res != null && res.resultCode != null && res.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
                        {
                            success = false;

                            yield return RefreshSessionIfExpired();
                        }
                        break;
                }
            }
        } while (!success && tryCount < MAX_RETRY);

        // Invoked once after all attempts; the handler checks purchaseOfferResponse.resultCode.
        if (callbackAction != null)
        {
            callbackAction();
        }
    }

    /// <summary>
    /// Static entry point for ending a challenge. It forwards an EndChallengeRequest to the shared
    /// instance.
    /// </summary>
    public static void EndChallenge(EndChallengeRequest request, UnityAction callbackAction)
    {
        instance.StartCoroutineEndChallenge(request, callbackAction);
    }

    /// <summary>
    /// Serializes the end-challenge request and starts its coroutine on this component, in the same
    /// way as the other actions.
    /// </summary>
    public void StartCoroutineEndChallenge(EndChallengeRequest request, UnityAction callbackAction)
    {
        StartCoroutine(instance.CallEndChallenge(JsonUtility.ToJson(request), callbackAction));
    }
}
