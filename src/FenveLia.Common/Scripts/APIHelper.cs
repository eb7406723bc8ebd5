/*
 * Wraps game-service HTTP endpoints as Unity coroutines that run on the static instance. Public
 * static entry points forward to instance methods, which usually serialize the request with
 * JsonUtility and start a coroutine. Each coroutine sends a UnityWebRequest and stores the
 * response it ends with in a matching field on instance. Transport, HTTP and parse failures become
 * a response with resultCode "1". Failed or session-expired attempts are retried after a realtime
 * delay, up to MAX_RETRY tries. The callback takes no arguments and fires once at the end, so
 * callers read the stored field. A transaction id held by AxieSessionHelper is attached when an
 * arena starts, replaced by the server's value, and cleared when a battle or arena ends.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

public partial class APIHelper : MonoBehaviour
{
	/// <summary>
	/// Posts the already-serialized payload to the delete-team service and leaves the outcome in
	/// instance.deleteTeamResponse. The retry loop here is the template that every other coroutine
	/// in this class repeats, with only the URL, body and response type changed.
	/// </summary>
	private IEnumerator CallDeleteTeam(string payload, UnityAction callbackAction)
	{
		// tryCount is raised at the top of each pass, so the first attempt is 1. If MAX_RETRY were
		// 3, attempts 1, 2 and 3 run, and the loop stops after the third even when it failed.
		int tryCount = 0;
		var success = false;

		do
		{
			tryCount++;
			// The wait is skipped on the first attempt and placed before every retry. Realtime
			// seconds keep the delay independent of Time.timeScale.
			if (tryCount > 1) yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);

			// A fresh request is built on each pass because the using block disposes it at the end
			// of that attempt, and a sent UnityWebRequest cannot be sent again.
			using (UnityWebRequest webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + DELETE_TEAM_SERVICE_NAME, UnityWebRequest.kHttpVerbPOST))
			{
				SetRequestHeaders(webRequest);

				// The same payload string is encoded again on every retry, so all attempts send an
				// identical body.
				byte[] bodyRaw = Encoding.UTF8.GetBytes(payload);
				webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
				// A request built with the constructor has no download handler, and without this
				// buffer downloadHandler.text would be unavailable in the Success case.
				webRequest.downloadHandler = new DownloadHandlerBuffer();

				LogApiCall(webRequest);
				yield return webRequest.SendWebRequest();

				// Reset to null on each attempt, so the session check below only ever sees this
				// attempt's reply.
				DeleteTeamResponse deleteTeamResponse = null;

				switch (webRequest.result)
				{
					// Leaves success false, so a connection failure is retried. Unlike the other
					// failure cases, its message does not include webRequest.error.
					case UnityWebRequest.Result.ConnectionError:
						deleteTeamResponse = new DeleteTeamResponse();
						deleteTeamResponse.resultCode = "1";
						deleteTeamResponse.resultMessage = ("ConnectionError");
						// The field is overwritten on every attempt, so after the loop it holds
						// the last attempt's outcome, failed or not.
						instance.deleteTeamResponse = deleteTeamResponse;
						break;
					case UnityWebRequest.Result.DataProcessingError:
						deleteTeamResponse = new DeleteTeamResponse();
						deleteTeamResponse.resultCode = "1";
						deleteTeamResponse.resultMessage = ("DataProcessingError [" + webRequest.error + "]");
						instance.deleteTeamResponse = deleteTeamResponse;
						break;
					// HTTP error statuses land here, and the body is not parsed. Any resultCode
					// the server put in an error reply, including the session-expired one, is
					// therefore not seen.
					case UnityWebRequest.Result.ProtocolError:
						deleteTeamResponse = new DeleteTeamResponse();
						deleteTeamResponse.resultCode = "1";
						deleteTeamResponse.resultMessage = ("ProtocolError [" + webRequest.error + "]");
						instance.deleteTeamResponse = deleteTeamResponse;
						break;
					case UnityWebRequest.Result.Success:
						try
						{
							var json = webRequest.downloadHandler.text;
							ReadResponseHeaders(webRequest);

							// JsonUtility maps JSON keys onto fields by name, and missing keys
							// keep their defaults. If parsing throws, success stays false and the
							// attempt is retried.
							deleteTeamResponse = JsonUtility.FromJson<DeleteTeamResponse>(json);
							instance.deleteTeamResponse = deleteTeamResponse;
							success = true;
						}
						catch (Exception e)
						{
							// The failure response replaces any partial result, so the stored
							// field always holds either a parsed reply or a code "1" message.
							deleteTeamResponse = new DeleteTeamResponse();
							deleteTeamResponse.resultCode = "1";
							deleteTeamResponse.resultMessage = ("Exception [" + e.Message + "]");
							instance.deleteTeamResponse = deleteTeamResponse;
						}

						// C# forbids yield return inside a try block that has a catch, which is
						// why this check sits after it. A parsed reply with the session-expired
						// code counts as a failure, so success is cleared and the loop runs again.
						if (deleteTeamResponse != null &&
							deleteTeamResponse.resultCode != null &&
							deleteTeamResponse.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
						{
							success = false;
							// Runs the refresh coroutine to completion before the retry delay. On
							// the final attempt the refresh still runs, but the loop then exits
							// with the expired reply stored.
							yield return RefreshSessionIfExpired();
						}
						break;
				}
			}
		} while (!success && tryCount < MAX_RETRY);

		// Reached exactly once, either after a success or when attempts run out. The
		// null-conditional call lets callers pass no callback.
		callbackAction?.Invoke();
	}

	/// <summary>
	/// Static entry point that only forwards to the instance, so it needs instance to be set and
	/// active for StartCoroutine to work.
	/// </summary>
	public static void ReorderTeam(ReorderTeamRequest request, UnityAction callbackAction)
	{
		instance.StartCoroutineReorderTeam(request, callbackAction);
	}

	public void StartCoroutineReorderTeam(ReorderTeamRequest request, UnityAction callbackAction)
	{
		// Serializes the request once, before the coroutine starts. Changes the caller makes to
		// request afterwards do not reach any attempt.
		StartCoroutine(instance.CallReorderTeam(JsonUtility.ToJson(request), callbackAction));
	}

	/// <summary>
	/// Same retry flow as CallDeleteTeam, posting to REORDER_TEAM_SERVICE_NAME and storing into
	/// instance.reorderTeamResponse.
	/// </summary>
	private IEnumerator CallReorderTeam(string payload, UnityAction callbackAction)
	{
		int tryCount = 0;
		var success = false;

		do
		{
			tryCount++;
			if (tryCount > 1) yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);

			using (UnityWebRequest webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + REORDER_TEAM_SERVICE_NAME, UnityWebRequest.kHttpVerbPOST))
			{
				SetRequestHeaders(webRequest);

				byte[] bodyRaw = Encoding.UTF8.GetBytes(payload);
				webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
				webRequest.downloadHandler = new DownloadHandlerBuffer();

				LogApiCall(webRequest);
				yield return webRequest.SendWebRequest();

				ReorderTeamResponse reorderTeamResponse = null;

				switch (webRequest.result)
				{
					case UnityWebRequest.Result.ConnectionError:
						reorderTeamResponse = new ReorderTeamResponse();
						reorderTeamResponse.resultCode = "1";
						reorderTeamResponse.resultMessage = ("ConnectionError");
						instance.reorderTeamResponse = reorderTeamResponse;
						break;
					case UnityWebRequest.Result.DataProcessingError:
						reorderTeamResponse = new ReorderTeamResponse();
						reorderTeamResponse.resultCode = "1";
						reorderTeamResponse.resultMessage = ("DataProcessingError [" + webRequest.error + "]");
						instance.reorderTeamResponse = reorderTeamResponse;
						break;
					case UnityWebRequest.Result.ProtocolError:
						reorderTeamResponse = new ReorderTeamResponse();
						reorderTeamResponse.resultCode = "1";
						reorderTeamResponse.resultMessage = ("ProtocolError [" + webRequest.error + "]");
						instance.reorderTeamResponse = reorderTeamResponse;
						break;
					case UnityWebRequest.Result.Success:
						try
						{
							var json = webRequest.downloadHandler.text;
							ReadResponseHeaders(webRequest);

							reorderTeamResponse = JsonUtility.FromJson<ReorderTeamResponse>(json);
							instance.reorderTeamResponse = reorderTeamResponse;
							success = true;
						}
						catch (Exception e)
						{
							reorderTeamResponse = new ReorderTeamResponse();
							reorderTeamResponse.resultCode = "1";
							reorderTeamResponse.resultMessage = ("Exception [" + e.Message + "]");
							instance.reorderTeamResponse = reorderTeamResponse;
						}

						if (reorderTeamResponse != null &&
							reorderTeamResponse.resultCode != null &&
							reorderTeamResponse.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
						{
							success = false;
							yield return RefreshSessionIfExpired();
						}
						break;
				}
			}
		} while (!success && tryCount < MAX_RETRY);

		callbackAction?.Invoke();
	}

	/// <summary>
	/// Takes only a wallet id, so nothing is serialized, and the coroutine builds a query string
	/// instead of a body.
	/// </summary>
	public static void GetTeamList(string accountWalletId, UnityAction callbackAction)
	{
		instance.StartCoroutineCallGetTeamList(accountWalletId, callbackAction);
	}

	public void StartCoroutineCallGetTeamList(string accountWalletId, UnityAction callbackAction)
	{
		StartCoroutine(instance.CallGetTeamList(accountWalletId, callbackAction));
	}

	/// <summary>
	/// Same retry flow as CallDeleteTeam, but as a GET; the result goes to
	/// instance.getTeamListResponse.
	/// </summary>
	private IEnumerator CallGetTeamList(string accountWalletId, UnityAction callbackAction)
	{
		int tryCount = 0;
		var success = false;

		do
		{
			tryCount++;
			if (tryCount > 1) yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);

			// UnityWebRequest.Get attaches its own DownloadHandlerBuffer, so no handlers are set
			// here. The wallet id is concatenated as given: "abc" yields
			// "...?accountWalletId=abc".
			using (UnityWebRequest webRequest = UnityWebRequest.Get(GetBaseGameServicesUrl() + GET_TEAM_LIST_SERVICE_NAME + "?accountWalletId=" + accountWalletId))
			{
				SetRequestHeaders(webRequest);

				LogApiCall(webRequest);
				yield return webRequest.SendWebRequest();

				GetTeamListResponse getTeamListResponse = null;

				switch (webRequest.result)
				{
					case UnityWebRequest.Result.ConnectionError:
						getTeamListResponse = new GetTeamListResponse();
						getTeamListResponse.resultCode = "1";
						getTeamListResponse.resultMessage = ("ConnectionError");
						instance.getTeamListResponse = getTeamListResponse;
						break;
					case UnityWebRequest.Result.DataProcessingError:
						getTeamListResponse = new GetTeamListResponse();
						getTeamListResponse.resultCode = "1";
						getTeamListResponse.resultMessage = ("DataProcessingError [" + webRequest.error + "]");
						instance.getTeamListResponse = getTeamListResponse;
						break;
					case UnityWebRequest.Result.ProtocolError:
						getTeamListResponse = new GetTeamListResponse();
						getTeamListResponse.resultCode = "1";
						getTeamListResponse.resultMessage = ("ProtocolError [" + webRequest.error + "]");
						instance.getTeamListResponse = getTeamListResponse;
						break;
					case UnityWebRequest.Result.Success:
						try
						{
							var json = webRequest.downloadHandler.text;
							ReadResponseHeaders(webRequest);

							getTeamListResponse = JsonUtility.FromJson<GetTeamListResponse>(json);
							instance.getTeamListResponse = getTeamListResponse;
							success = true;
						}
						catch (Exception e)
						{
							getTeamListResponse = new GetTeamListResponse();
							getTeamListResponse.resultCode = "1";
							getTeamListResponse.resultMessage = ("Exception [" + e.Message + "]");
							instance.getTeamListResponse = getTeamListResponse;
						}

						if (getTeamListResponse != null &&
							getTeamListResponse.resultCode != null &&
							getTeamListResponse.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
						{
							success = false;
							yield return RefreshSessionIfExpired();
						}
						break;
				}
			}

		} while (!success && tryCount < MAX_RETRY);

		callbackAction?.Invoke();
	}

	/// <summary>
	/// Runs before serialization so the copied id ends up in the JSON payload. The caller's own
	/// transactionId is kept only when the helper has none stored.
	/// </summary>
	public static void InitiateArena(InitiateArenaRequest request, UnityAction callbackAction)
	{
		if (StringUtil.IsNotBlank(AxieSessionHelper.GetTransactionId()))
		{
			request.data.transactionId = AxieSessionHelper.GetTransactionId();
        }
        // The id lookup happens once per call, so every retry of this arena start carries the same
        // transaction id.
        instance.StartCoroutineInitiateArena(request, callbackAction);
	}

	public void StartCoroutineInitiateArena(InitiateArenaRequest request, UnityAction callbackAction)
	{
		StartCoroutine(instance.CallInitiateArena(JsonUtility.ToJson(request), callbackAction));
	}

	/// <summary>
	/// Same retry flow as CallDeleteTeam, with two extra steps in the Success case: a key rename
	/// before parsing and storage of the returned transaction id.
	/// </summary>
	private IEnumerator CallInitiateArena(string payload, UnityAction callbackAction)
	{
		int tryCount = 0;
		var success = false;

		do
		{
			tryCount++;
			if (tryCount > 1) yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);

			using (UnityWebRequest webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + INITIATE_ARENA_SERVICE_NAME, UnityWebRequest.kHttpVerbPOST))
			{
				SetRequestHeaders(webRequest);

				byte[] bodyRaw = Encoding.UTF8.GetBytes(payload);
				webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
				webRequest.downloadHandler = new DownloadHandlerBuffer();

				LogApiCall(webRequest);
				yield return webRequest.SendWebRequest();

				InitiateArenaResponse initiateArenaResponse = null;

				switch (webRequest.result)
				{
					case UnityWebRequest.Result.ConnectionError:
						initiateArenaResponse = new InitiateArenaResponse();
						initiateArenaResponse.resultCode = "1";
						initiateArenaResponse.resultMessage = ("ConnectionError");
						instance.initiateArenaResponse = initiateArenaResponse;
						break;
					case UnityWebRequest.Result.DataProcessingError:
						initiateArenaResponse = new InitiateArenaResponse();
						initiateArenaResponse.resultCode = "1";
						initiateArenaResponse.resultMessage = ("DataProcessingError [" + webRequest.error + "]");
						instance.initiateArenaResponse = initiateArenaResponse;
						break;
					case UnityWebRequest.Result.ProtocolError:
						initiateArenaResponse = new InitiateArenaResponse();
						initiateArenaResponse.resultCode = "1";
						initiateArenaResponse.resultMessage = ("ProtocolError [" + webRequest.error + "]");
						instance.initiateArenaResponse = initiateArenaResponse;
						break;
					case UnityWebRequest.Result.Success:
						try
						{
							var json = webRequest.downloadHandler.text;
							ReadResponseHeaders(webRequest);

							// A C# field cannot be named class, so every "class": key is renamed
							// to "type": before JsonUtility maps fields by name. For example,
							// {"class":"x"} becomes {"type":"x"}.
							initiateArenaResponse = JsonUtility.FromJson<InitiateArenaResponse>(json.Replace("\"class\":", "\"type\":"));
							instance.initiateArenaResponse = initiateArenaResponse;
							success = true;

							// The returned id is stored only when it is non-blank. A blank one
							// leaves the previously stored id in AxieSessionHelper.
							if (StringUtil.IsNotBlank(initiateArenaResponse.data.transactionId))
							{
								AxieSessionHelper.SetTransactionId(initiateArenaResponse.data.transactionId);
							}
						}
						catch (Exception e)
						{
							initiateArenaResponse = new InitiateArenaResponse();
							initiateArenaResponse.resultCode = "1";
							initiateArenaResponse.resultMessage = ("Exception [" + e.Message + "]");
							instance.initiateArenaResponse = initiateArenaResponse;
						}

						if (initiateArenaResponse != null &&
							initiateArenaResponse.resultCode != null &&
							initiateArenaResponse.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
						{
							success = false;
							yield return RefreshSessionIfExpired();
						}
						break;
				}
			}
		} while (!success && tryCount < MAX_RETRY);

		callbackAction?.Invoke();
	}

	/// <summary>
	/// Unlike InitiateArena, this entry point does not touch the stored transaction id and forwards
	/// the request unchanged.
	/// </summary>
	public static void InitiateTraining(InitiateTrainingRequest request, UnityAction callbackAction)
	{
		instance.StartCoroutineInitiateTraining(request, callbackAction);
	}

	public void StartCoroutineInitiateTraining(InitiateTrainingRequest request, UnityAction callbackAction)
	{
		StartCoroutine(instance.CallInitiateTraining(JsonUtility.ToJson(request), callbackAction));
	}

	/// <summary>
	/// Same retry flow as CallDeleteTeam, posting to INITIATE_TRAINING_SERVICE_NAME and storing
	/// into instance.initiateTrainingResponse.
	/// </summary>
	private IEnumerator CallInitiateTraining(string payload, UnityAction callbackAction)
	{
		int tryCount = 0;
		var success = false;

		do
		{
			tryCount++;
			if (tryCount > 1) yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);

			using (UnityWebRequest webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + INITIATE_TRAINING_SERVICE_NAME, UnityWebRequest.kHttpVerbPOST))
			{
				SetRequestHeaders(webRequest);

				byte[] bodyRaw = Encoding.UTF8.GetBytes(payload);
				webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
				webRequest.downloadHandler = new DownloadHandlerBuffer();

				LogApiCall(webRequest);
				yield return webRequest.SendWebRequest();

				InitiateTrainingResponse initiateTrainingResponse = null;

				switch (webRequest.result)
				{
					case UnityWebRequest.Result.ConnectionError:
						initiateTrainingResponse = new InitiateTrainingResponse();
						initiateTrainingResponse.resultCode = "1";
						initiateTrainingResponse.resultMessage = ("ConnectionError");
						instance.initiateTrainingResponse = initiateTrainingResponse;
						break;
					case UnityWebRequest.Result.DataProcessingError:
						initiateTrainingResponse = new InitiateTrainingResponse();
						initiateTrainingResponse.resultCode = "1";
						initiateTrainingResponse.resultMessage = ("DataProcessingError [" + webRequest.error + "]");
						instance.initiateTrainingResponse = initiateTrainingResponse;
						break;
					case UnityWebRequest.Result.ProtocolError:
						initiateTrainingResponse = new InitiateTrainingResponse();
						initiateTrainingResponse.resultCode = "1";
						initiateTrainingResponse.resultMessage = ("ProtocolError [" + webRequest.error + "]");
						instance.initiateTrainingResponse = initiateTrainingResponse;
						break;
					case UnityWebRequest.Result.Success:
						try
						{
							var json = webRequest.downloadHandler.text;
							ReadResponseHeaders(webRequest);

							initiateTrainingResponse = JsonUtility.FromJson<InitiateTrainingResponse>(json);
							instance.initiateTrainingResponse = initiateTrainingResponse;
							success = true;
						}
						catch (Exception e)
						{
							initiateTrainingResponse = new InitiateTrainingResponse();
							initiateTrainingResponse.resultCode = "1";
							initiateTrainingResponse.resultMessage = ("Exception [" + e.Message + "]");
							instance.initiateTrainingResponse = initiateTrainingResponse;
						}

						if (initiateTrainingResponse != null &&
							initiateTrainingResponse.resultCode != null &&
							initiateTrainingResponse.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
						{
							success = false;
							yield return RefreshSessionIfExpired();
						}
						break;
				}
			}
		} while (!success && tryCount < MAX_RETRY);

		callbackAction?.Invoke();
	}

	public static void EndBattle(EndBattleRequest request, UnityAction callbackAction)
	{
		instance.StartCoroutineEndBattle(request, callbackAction);
	}

	public void StartCoroutineEndBattle(EndBattleRequest request, UnityAction callbackAction)
	{
		StartCoroutine(instance.CallEndBattle(JsonUtility.ToJson(request), callbackAction));
	}

	/// <summary>
	/// Same retry flow as CallDeleteTeam, except the JSON payload is encrypted before sending and
	/// the stored transaction id is cleared once a reply parses.
	/// </summary>
	private IEnumerator CallEndBattle(string payload, UnityAction callbackAction)
	{
		int tryCount = 0;
		var success = false;

		do
		{
			tryCount++;
			if (tryCount > 1) yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);

			using (UnityWebRequest webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + END_BATTLE_SERVICE_NAME, UnityWebRequest.kHttpVerbPOST))
			{
				SetRequestHeaders(webRequest);

				byte[] iv;
				// Encryption runs inside the loop, so each attempt produces its own ciphertext and
				// iv. The iv header set below always matches the body of the same attempt. The key
				// comes from AxieSessionHelper.GetK() at the time of each attempt.
				var encStr = CryptoHelper.Encrypt(payload, AxieSessionHelper.GetK(), out iv);
				// The raw iv bytes are Base64-encoded so they can travel as a header value.
				var ivStr = Convert.ToBase64String(iv);

				// The encrypted string, not the JSON, is the body, encoded as UTF-8 bytes.
				byte[] bodyRaw = Encoding.UTF8.GetBytes(encStr);
				// Called after SetRequestHeaders, so the iv header is added to the ones already
				// set for this attempt.
				SetIVRequestHeaders(webRequest, ivStr);

				webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
				webRequest.downloadHandler = new DownloadHandlerBuffer();

				LogApiCall(webRequest);
				yield return webRequest.SendWebRequest();

				EndBattleResponse endBattleResponse = null;

				switch (webRequest.result)
				{
					case UnityWebRequest.Result.ConnectionError:
						endBattleResponse = new EndBattleResponse();
						endBattleResponse.resultCode = "1";
						endBattleResponse.resultMessage = ("ConnectionError");
						instance.endBattleResponse = endBattleResponse;
						break;
					case UnityWebRequest.Result.DataProcessingError:
						endBattleResponse = new EndBattleResponse();
						endBattleResponse.resultCode = "1";
						endBattleResponse.resultMessage = ("DataProcessingError [" + webRequest.error + "]");
						instance.endBattleResponse = endBattleResponse;
						break;
					case UnityWebRequest.Result.ProtocolError:
						endBattleResponse = new EndBattleResponse();
						endBattleResponse.resultCode = "1";
						endBattleResponse.resultMessage = ("ProtocolError [" + webRequest.error + "]");
						instance.endBattleResponse = endBattleResponse;
						break;
					case UnityWebRequest.Result.Success:
						try
						{
							var json = webRequest.downloadHandler.text;
							ReadResponseHeaders(webRequest);

							endBattleResponse = JsonUtility.FromJson<EndBattleResponse>(json);
							instance.endBattleResponse = endBattleResponse;
							success = true;

							// Cleared as soon as any reply parses, even one carrying the
							// session-expired code. A retry still sends the id because the payload
							// was serialized before the loop began.
							AxieSessionHelper.RemoveTransactionId();
						}
						catch (Exception e)
						{
							endBattleResponse = new EndBattleResponse();
							endBattleResponse.resultCode = "1";
							endBattleResponse.resultMessage = ("Exception [" + e.Message + "]");
							instance.endBattleResponse = endBattleResponse;
						}

						if (endBattleResponse != null &&
							endBattleResponse.resultCode != null &&
							endBattleResponse.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
						{
							success = false;
							yield return RefreshSessionIfExpired();
						}
						break;
				}
			}
		} while (!success && tryCount < MAX_RETRY);

		callbackAction?.Invoke();
	}

	public static void EndArena(EndArenaRequest request, UnityAction callbackAction)
	{
		instance.StartCoroutineEndArena(request, callbackAction);
	}

	public void StartCoroutineEndArena(EndArenaRequest request, UnityAction callbackAction)
	{
		StartCoroutine(instance.CallEndArena(JsonUtility.ToJson(request), callbackAction));
	}

	/// <summary>
	/// Same flow as CallEndBattle, posting to END_ARENA_SERVICE_NAME and storing into
	/// instance.endArenaResponse.
	/// </summary>
	private IEnumerator CallEndArena(string payload, UnityAction callbackAction)
	{
		int tryCount = 0;
		var success = false;

		do
		{
			tryCount++;
			if (tryCount > 1) yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);

			using (UnityWebRequest webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + END_ARENA_SERVICE_NAME, UnityWebRequest.kHttpVerbPOST))
			{
				SetRequestHeaders(webRequest);

				byte[] iv;
				// As in CallEndBattle, each attempt encrypts again, so its iv header and body
				// always belong together.
				var encStr = CryptoHelper.Encrypt(payload, AxieSessionHelper.GetK(), out iv);
				var ivStr = Convert.ToBase64String(iv);

				byte[] bodyRaw = Encoding.UTF8.GetBytes(encStr);
				SetIVRequestHeaders(webRequest, ivStr);

				webRequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
				webRequest.downloadHandler = new DownloadHandlerBuffer();

				LogApiCall(webRequest);
				yield return webRequest.SendWebRequest();

				EndArenaResponse endArenaResponse = null;

				switch (webRequest.result)
				{
					case UnityWebRequest.Result.ConnectionError:
						endArenaResponse = new EndArenaResponse();
						endArenaResponse.resultCode = "1";
						endArenaResponse.resultMessage = ("ConnectionError");
						instance.endArenaResponse = endArenaResponse;
						break;
					case UnityWebRequest.Result.DataProcessingError:
						endArenaResponse = new EndArenaResponse();
						endArenaResponse.resultCode = "1";
						endArenaResponse.resultMessage = ("DataProcessingError [" + webRequest.error + "]");
						instance.endArenaResponse = endArenaResponse;
						break;
					case UnityWebRequest.Result.ProtocolError:
						endArenaResponse = new EndArenaResponse();
						endArenaResponse.resultCode = "1";
						endArenaResponse.resultMessage = ("ProtocolError [" + webRequest.error + "]");
						instance.endArenaResponse = endArenaResponse;
						break;
					case UnityWebRequest.Result.Success:
						try
						{
							var json = webRequest.downloadHandler.text;
							ReadResponseHeaders(webRequest);

							endArenaResponse = JsonUtility.FromJson<EndArenaResponse>(json);
							instance.endArenaResponse = endArenaResponse;
							success = true;

							// Failure paths keep the stored transaction id; only a reply that
							// parses removes it.
							AxieSessionHelper.RemoveTransactionId();
						}
						catch (Exception e)
						{
							endArenaResponse = new EndArenaResponse();
							endArenaResponse.resultCode = "1";
							endArenaResponse.resultMessage = ("Exception [" + e.Message + "]");
							instance.endArenaResponse = endArenaResponse;
						}

						if (endArenaResponse != null &&
							endArenaResponse.resultCode != null &&
							endArenaResponse.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
						{
							success = false;
							yield return RefreshSessionIfExpired();
						}
						break;
				}
			}
		} while (!success && tryCount < MAX_RETRY);

		callbackAction?.Invoke();
	}

	/// <summary>
	/// Takes the callback first, while the coroutine it starts takes the wallet id first; the
	/// instance method swaps the order.
	/// </summary>
	public static void GetArenaLeaderboard(UnityAction callbackAction, string accountWalletId)
	{
        instance.StartCoroutineGetArenaLeaderboard(callbackAction, accountWalletId);
	}

	public void StartCoroutineGetArenaLeaderboard(UnityAction callbackAction, string accountWalletId)
	{
		StartCoroutine(instance.GetArenaLeaderboardCoroutine(accountWalletId, callbackAction));
	}

	/// <summary>
	/// Forwards the wallet id and callback unchanged, with the same argument swap as the arena
	/// leaderboard.
	/// </summary>
	public static void GetExploreLeaderboard(UnityAction callbackAction, string accountWalletId)
	{
		instance.StartCoroutineGetExploreLeaderboard(callbackAction, accountWalletId);
	}

	public void StartCoroutineGetExploreLeaderboard(UnityAction callbackAction, string accountWalletId)
	{
		StartCoroutine(instance.GetExploreLeaderboardCoroutine(accountWalletId, callbackAction));
	}

	/// <summary>
	/// Unlike the leaderboard methods, both the public method and the coroutine take the callback
	/// first.
	/// </summary>
	public static void GetArenaHistory(UnityAction callbackAction, string accountWalletId)
	{
		instance.StartCoroutineGetArenaHistory(callbackAction, accountWalletId);
	}

	public void StartCoroutineGetArenaHistory(UnityAction callbackAction, string accountWalletId)
	{
		StartCoroutine(instance.CallGetArenaHistory(callbackAction, accountWalletId));
	}

	/// <summary>
	/// Same retry flow as CallDeleteTeam, as a GET, with the result stored into
	/// instance.getArenaHistoryResponse.
	/// </summary>
	private IEnumerator CallGetArenaHistory(UnityAction callbackAction, string accountWalletId)
	{
		int tryCount = 0;
		var success = false;

		do
		{
			tryCount++;
			if (tryCount > 1) yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);

			// The size parameter is always MAX_HISTORY, so callers cannot choose how many entries
			// are requested.
			using (UnityWebRequest webRequest = UnityWebRequest.Get(GetBaseGameServicesUrl() + GET_ARENA_HISTORY_SERVICE_NAME + "?accountWalletId=" + accountWalletId + "&size=" + MAX_HISTORY))
			{
				SetRequestHeaders(webRequest);

				LogApiCall(webRequest);
				yield return webRequest.SendWebRequest();

				GetArenaHistoryResponse getArenaHistoryResponse = null;

				switch (webRequest.result)
				{
					case UnityWebRequest.Result.ConnectionError:
						getArenaHistoryResponse = new GetArenaHistoryResponse();
						getArenaHistoryResponse.resultCode = "1";
						getArenaHistoryResponse.resultMessage = ("ConnectionError");
						instance.getArenaHistoryResponse = getArenaHistoryResponse;
						break;
					case UnityWebRequest.Result.DataProcessingError:
						getArenaHistoryResponse = new GetArenaHistoryResponse();
						getArenaHistoryResponse.resultCode = "1";
						getArenaHistoryResponse.resultMessage = ("DataProcessingError [" + webRequest.error + "]");
						instance.getArenaHistoryResponse = getArenaHistoryResponse;
						break;
					case UnityWebRequest.Result.ProtocolError:
						getArenaHistoryResponse = new GetArenaHistoryResponse();
						getArenaHistoryResponse.resultCode = "1";
						getArenaHistoryResponse.resultMessage = ("ProtocolError [" + webRequest.error + "]");
						instance.getArenaHistoryResponse = getArenaHistoryResponse;
						break;
					case UnityWebRequest.Result.Success:
						try
						{
							var json = webRequest.downloadHandler.text;
							ReadResponseHeaders(webRequest);

							getArenaHistoryResponse = JsonUtility.FromJson<GetArenaHistoryResponse>(json);
							instance.getArenaHistoryResponse = getArenaHistoryResponse;
							success = true;
						}
						catch (Exception e)
						{
							getArenaHistoryResponse = new GetArenaHistoryResponse();
							getArenaHistoryResponse.resultCode = "1";
							getArenaHistoryResponse.resultMessage = ("Exception [" + e.Message + "]");
							instance.getArenaHistoryResponse = getArenaHistoryResponse;
						}

						if (getArenaHistoryResponse != null &&
							getArenaHistoryResponse.resultCode != null &&
							getArenaHistoryResponse.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE))
						{
							success = false;
							yield return RefreshSessionIfExpired();
						}
						break;
				}
			}

		} while (!success && tryCount < MAX_RETRY);

		callbackAction?.Invoke();
	}

	/// <summary>
	/// Forwards to the instance, which starts GetDojoLeaderboardCoroutine with the wallet id first
	/// and the callback second.
	/// </summary>
	public static void GetDojoLeaderboard(UnityAction callbackAction, string accountWalletId)
	{
		instance.StartCoroutineGetDojoLeaderboard(callbackAction, accountWalletId);
	}

	public void StartCoroutineGetDojoLeaderboard(UnityAction callbackAction, string accountWalletId)
	{
		StartCoroutine(instance.GetDojoLeaderboardCoroutine(accountWalletId, callbackAction));
	}

	/// <summary>
	/// force defaults to false here and is passed through the instance method to
	/// DoGetHunterLeaderboardApi without change.
	/// </summary>
	public static void GetHunterLeaderboard(UnityAction callbackAction, string accountWalletId, bool force = false)
	{
		instance.StartCoroutineGetHunterLeaderboard(callbackAction, accountWalletId, force);
	}

	public void StartCoroutineGetHunterLeaderboard(UnityAction callbackAction, string accountWalletId, bool force)
	{
		StartCoroutine(instance.DoGetHunterLeaderboardApi(accountWalletId, force, callbackAction));
	}

	/// <summary>
	/// Forwards to the instance, which starts GetAirdropLeaderboardCoroutine with the wallet id
	/// first.
	/// </summary>
	public static void GetAirdropLeaderboard(UnityAction callbackAction, string accountWalletId)
	{
		instance.StartCoroutineGetAirdropLeaderboard(callbackAction, accountWalletId);
	}

	public void StartCoroutineGetAirdropLeaderboard(UnityAction callbackAction, string accountWalletId)
	{
		StartCoroutine(instance.GetAirdropLeaderboardCoroutine(accountWalletId, callbackAction));
	}

	/// <summary>
	/// Forwards to the instance, which starts DoGetLeaderboardValorApi with the wallet id and
	/// callback.
	/// </summary>
	public static void GetValorLeaderboard(UnityAction callbackAction, string accountWalletId)
	{
		instance.StartCoroutineGetValorLeaderboard(callbackAction, accountWalletId);
	}

	public void StartCoroutineGetValorLeaderboard(UnityAction callbackAction, string accountWalletId)
	{
		StartCoroutine(instance.DoGetLeaderboardValorApi(accountWalletId, callbackAction));
	}

	/// <summary>
	/// Forwards to the instance, which starts DoGetLeaderboardApi with the wallet id and callback.
	/// </summary>
	public static void GetLeaderboard(UnityAction callbackAction, string accountWalletId)
	{
		instance.StartCoroutineGetLeaderboard(callbackAction, accountWalletId);
	}

	public void StartCoroutineGetLeaderboard(UnityAction callbackAction, string accountWalletId)
	{
		StartCoroutine(instance.DoGetLeaderboardApi(accountWalletId, callbackAction));
	}

	/// <summary>
	/// Forwards the wallet id, icon id and callback in the same order to the instance method.
	/// </summary>
	public static void UpdateProfileIconId(string walletId, string iconId, UnityAction callbackAction)
	{
		instance.StartCoroutineUpdateProfileIconId(walletId, iconId, callbackAction);
	}
}
