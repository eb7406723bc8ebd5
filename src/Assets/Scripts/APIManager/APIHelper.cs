/*
 * Sends game-service requests to a backend and works out which backend host to use. Each endpoint
 * has a static entry point that serializes the request to JSON, a public starter that runs a
 * coroutine on the shared instance, and a coroutine that sends the call, turns transport or parse
 * failures into a response with resultCode "1", and stores the result in a per-endpoint field on
 * instance. Most coroutines retry up to MAX_RETRY times, with a delay between tries, and refresh
 * the session when the server reports it expired. The endpoint settings are static and are rebuilt
 * from PlayerPrefs before each URL is read, so the host can change between calls.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

public partial class APIHelper : MonoBehaviour {

	public int maxCount = 1;
	
	/// <summary>
	/// Filled from the static BASE_HOST_NAME when the component is created, and set again in Awake
	/// once the endpoint configuration has run.
	/// </summary>
	private string baseIP = BASE_HOST_NAME;

	/// <summary>
	/// The enumerator comes from instance but the coroutine runs on this component, so destroying
	/// or deactivating this GameObject stops the request.
	/// </summary>
	public void StartCoroutineUpdateProfileIconId(string walletId, string iconId, UnityAction callbackAction) {
		StartCoroutine (instance.CallUpdateProfileIconId (walletId, iconId, callbackAction));
	}
	
	/// <summary>
	/// The loop stops on the first parsed reply that is not a session-expired code, or after
	/// MAX_RETRY tries. For example, with MAX_RETRY of 3 and three connection errors, it waits
	/// twice and the callback then sees the third "ConnectionError" response.
	/// </summary>
	private IEnumerator CallUpdateProfileIconId(string walletId, string iconId, UnityAction callbackAction) {
		int tryCount = 0;
		bool success = false;
		do {
			tryCount++;
			if (tryCount > 1) {
				// There is no wait before the first try. WaitForSecondsRealtime ignores
				// Time.timeScale, so retries still go ahead while the game is paused.
				yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
			}
			// UnityWebRequest.Get attaches a download handler itself, so this GET, unlike the POST
			// calls below, needs no handler setup. The using block disposes each attempt's request
			// before the next try.
			using (UnityWebRequest webRequest = UnityWebRequest.Get(GetBaseGameServicesUrl() + UPDATE_PROFILE_ICON_ID_SERVICE_NAME + "?id=" + walletId + "&iconId=" + iconId)){
				SetRequestHeaders(webRequest);
				LogApiCall(webRequest);
				yield return webRequest.SendWebRequest();
				
				GenericResponse response = null;
				// Every failure branch overwrites updateProfileIconIdResponse but leaves success
				// false, so the loop tries again. Code "1" is the shared marker for a failure on
				// the client side.
				switch (webRequest.result){
					case UnityWebRequest.Result.ConnectionError:{
						response = new GenericResponse();
						response.resultCode = "1";
						response.resultMessage = "ConnectionError";
						instance.updateProfileIconIdResponse = response;
						break;
					}
					
					case UnityWebRequest.Result.DataProcessingError:{
						response = new GenericResponse();
						response.resultCode = "1";
						response.resultMessage = "DataProcessingError [" + webRequest.error+ "]";
						instance.updateProfileIconIdResponse = response;
						break;
					}
					
					case UnityWebRequest.Result.ProtocolError:{
						response = new GenericResponse();
						response.resultCode = "1";
						response.resultMessage = "ProtocolError [" + webRequest.error+ "]";
						instance.updateProfileIconIdResponse = response;
						break;
					}

					case UnityWebRequest.Result.Success:{
						try {
							string json = webRequest.downloadHandler.text;
							// Response headers are read only on a transport success, before the
							// body is parsed.
							ReadResponseHeaders(webRequest);
							
							response = JsonUtility.FromJson<GenericResponse>(json);
							instance.updateProfileIconIdResponse = response;

							// Success means only that the body parsed. A server-side error code
							// still ends the loop, so callers must check resultCode themselves.
							success = true;
						}
						catch (Exception e){
							response = new GenericResponse();
							response.resultCode = "1";
							response.resultMessage = "Exception [" + e.Message + "]";
							instance.updateProfileIconIdResponse = response;
						}

						// An expired session forces another attempt after the refresh. The refresh
						// try still counts toward MAX_RETRY, so on the last allowed try the loop
						// ends with the expired response stored.
						if(response != null && response.resultCode != null && response.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE)){
							success = false;
							yield return RefreshSessionIfExpired();
						}
					
						break;
					}
				} //end switch
			}
		}while(!success && tryCount < MAX_RETRY);

		// The callback takes no arguments and runs once, whatever the outcome. Callers read the
		// stored response field to learn the result.
		if(callbackAction != null){
			callbackAction();
		}
	}

	/// <summary>
	/// Goes through the static instance, so it needs Awake to have set instance first. Called
	/// earlier, it would dereference null.
	/// </summary>
	public static void RefineSpirit(GenericAxieRequest request, UnityAction callbackAction){
        instance.StartCoroutineRefineSpirit(request, callbackAction);
    }
	
	public void StartCoroutineRefineSpirit(GenericAxieRequest request, UnityAction callbackAction) {
		// The request is serialized once, before the coroutine starts, so every retry sends the
		// same JSON.
		string jsonString = JsonUtility.ToJson(request);
		StartCoroutine (instance.CallRefineSpirit (jsonString, callbackAction));
	}
	
	/// <summary>
	/// Same retry, refresh and store pattern as the profile-icon call, but as a POST with a JSON
	/// body, storing into refineSpiritResponse.
	/// </summary>
	private IEnumerator CallRefineSpirit(string payload, UnityAction callbackAction) {
		int tryCount = 0;
		bool success = false;
		do{
			tryCount++;
			if(tryCount > 1){
				yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
			}
			// This constructor creates a request with no upload or download handler, so both are
			// attached below.
			using (UnityWebRequest webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + REFINE_SPIRIT_SERVICE_NAME, UnityWebRequest.kHttpVerbPOST)){
				SetRequestHeaders(webRequest);

				byte[] bytes = System.Text.Encoding.UTF8.GetBytes(payload);
				webRequest.uploadHandler = new UploadHandlerRaw(bytes);
				// Without a DownloadHandlerBuffer, downloadHandler.text in the success branch
				// would throw. That exception would be caught and retried as a failure.
				webRequest.downloadHandler = new DownloadHandlerBuffer();
				LogApiCall(webRequest);
				yield return webRequest.SendWebRequest();
				
				GenericResponse response = null;
				switch (webRequest.result){
					case UnityWebRequest.Result.ConnectionError:{
						response = new GenericResponse();
						response.resultCode = "1";
						response.resultMessage = "ConnectionError";
						instance.refineSpiritResponse = response;
						break;
					}
					
					case UnityWebRequest.Result.DataProcessingError:{
						response = new GenericResponse();
						response.resultCode = "1";
						response.resultMessage = "DataProcessingError [" + webRequest.error+ "]";
						instance.refineSpiritResponse = response;
						break;
					}
					
					case UnityWebRequest.Result.ProtocolError:{
						response = new GenericResponse();
						response.resultCode = "1";
						response.resultMessage = "ProtocolError [" + webRequest.error+ "]";
						instance.refineSpiritResponse = response;
						break;
					}

					case UnityWebRequest.Result.Success:{
						try {
							string json = webRequest.downloadHandler.text;
							ReadResponseHeaders(webRequest);
							
							// A parsed GenericResponse replaces any failure response stored by an
							// earlier try.
							response = JsonUtility.FromJson<GenericResponse>(json);
							instance.refineSpiritResponse = response;

							success = true;
						}
						catch (Exception e){
							response = new GenericResponse();
							response.resultCode = "1";
							response.resultMessage = "Exception [" + e.Message + "]";
							instance.refineSpiritResponse = response;
						}

						if(response != null && response.resultCode != null && response.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE)){
							success = false;
							yield return RefreshSessionIfExpired();
						}
					
						break;
					}
				} //end switch
			}
		}while(!success && tryCount < MAX_RETRY);

		if(callbackAction != null){
			callbackAction();
		}
	}

	/// <summary>
	/// The reply is parsed as GenericItemResponse rather than GenericResponse and stored in
	/// craftScrollResponse.
	/// </summary>
	public static void CraftScroll(GenericAxieRequest request, UnityAction callbackAction){
        instance.StartCoroutineCraftScroll(request, callbackAction);
    }
	
	public void StartCoroutineCraftScroll(GenericAxieRequest request, UnityAction callbackAction) {
		string jsonString = JsonUtility.ToJson(request);
		StartCoroutine (instance.CallCraftScroll (jsonString, callbackAction));
	}
	
	private IEnumerator CallCraftScroll(string payload, UnityAction callbackAction) {
		int tryCount = 0;
		bool success = false;
		do{
			tryCount++;
			if(tryCount > 1){
				yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
			}
			using (UnityWebRequest webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + CRAFT_SCROLL_SERVICE_NAME, UnityWebRequest.kHttpVerbPOST)){
				SetRequestHeaders(webRequest);

				byte[] bytes = System.Text.Encoding.UTF8.GetBytes(payload);
				webRequest.uploadHandler = new UploadHandlerRaw(bytes);
				webRequest.downloadHandler = new DownloadHandlerBuffer();
				LogApiCall(webRequest);
				yield return webRequest.SendWebRequest();
				
				// The failure responses use the same GenericItemResponse type, so callers can read
				// craftScrollResponse without checking which path filled it.
				GenericItemResponse response = null;
				switch (webRequest.result){
					case UnityWebRequest.Result.ConnectionError:{
						response = new GenericItemResponse();
						response.resultCode = "1";
						response.resultMessage = "ConnectionError";
						instance.craftScrollResponse = response;
						break;
					}
					
					case UnityWebRequest.Result.DataProcessingError:{
						response = new GenericItemResponse();
						response.resultCode = "1";
						response.resultMessage = "DataProcessingError [" + webRequest.error+ "]";
						instance.craftScrollResponse = response;
						break;
					}
					
					case UnityWebRequest.Result.ProtocolError:{
						response = new GenericItemResponse();
						response.resultCode = "1";
						response.resultMessage = "ProtocolError [" + webRequest.error+ "]";
						instance.craftScrollResponse = response;
						break;
					}

					case UnityWebRequest.Result.Success:{
						try {
							string json = webRequest.downloadHandler.text;
							ReadResponseHeaders(webRequest);
							
							response = JsonUtility.FromJson<GenericItemResponse>(json);
							instance.craftScrollResponse = response;

							success = true;
						}
						catch (Exception e){
							response = new GenericItemResponse();
							response.resultCode = "1";
							response.resultMessage = "Exception [" + e.Message + "]";
							instance.craftScrollResponse = response;
						}

						if(response != null && response.resultCode != null && response.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE)){
							success = false;
							yield return RefreshSessionIfExpired();
						}
					
						break;
					}
				} //end switch
			}
		}while(!success && tryCount < MAX_RETRY);

		if(callbackAction != null){
			callbackAction();
		}
	}

	/// <summary>
	/// Takes its own request and response types; otherwise it follows the retry loop of the other
	/// POST calls.
	/// </summary>
	public static void TransferExp(TransferExpRequest request, UnityAction callbackAction){
        instance.StartCoroutineTransferExp(request, callbackAction);
    }
	
	public void StartCoroutineTransferExp(TransferExpRequest request, UnityAction callbackAction) {
		string jsonString = JsonUtility.ToJson(request);
		StartCoroutine (instance.CallTransferExp (jsonString, callbackAction));
	}
	
	private IEnumerator CallTransferExp(string payload, UnityAction callbackAction) {
		int tryCount = 0;
		bool success = false;
		do{
			tryCount++;
			if(tryCount > 1){
				yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
			}
			using (UnityWebRequest webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + TRANSFER_EXP_SERVICE_NAME, UnityWebRequest.kHttpVerbPOST)){
				SetRequestHeaders(webRequest);

				byte[] bytes = System.Text.Encoding.UTF8.GetBytes(payload);
				webRequest.uploadHandler = new UploadHandlerRaw(bytes);
				webRequest.downloadHandler = new DownloadHandlerBuffer();
				LogApiCall(webRequest);
				yield return webRequest.SendWebRequest();
				
				TransferExpResponse response = null;
				switch (webRequest.result){
					case UnityWebRequest.Result.ConnectionError:{
						response = new TransferExpResponse();
						response.resultCode = "1";
						response.resultMessage = "ConnectionError";
						instance.transferExpResponse = response;
						break;
					}
					
					case UnityWebRequest.Result.DataProcessingError:{
						response = new TransferExpResponse();
						response.resultCode = "1";
						response.resultMessage = "DataProcessingError [" + webRequest.error+ "]";
						instance.transferExpResponse = response;
						break;
					}
					
					case UnityWebRequest.Result.ProtocolError:{
						response = new TransferExpResponse();
						response.resultCode = "1";
						response.resultMessage = "ProtocolError [" + webRequest.error+ "]";
						instance.transferExpResponse = response;
						break;
					}

					case UnityWebRequest.Result.Success:{
						try {
							string json = webRequest.downloadHandler.text;
							ReadResponseHeaders(webRequest);
							
							// A parsed TransferExpResponse sets success right away, so an error
							// code in the body ends the loop unless it is the session-expired
							// code.
							response = JsonUtility.FromJson<TransferExpResponse>(json);
							instance.transferExpResponse = response;
							success = true;
						}
						catch (Exception e){
							response = new TransferExpResponse();
							response.resultCode = "1";
							response.resultMessage = "Exception [" + e.Message + "]";
							instance.transferExpResponse = response;
						}
						
						if(response != null && response.resultCode != null && response.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE)){
							success = false;
							yield return RefreshSessionIfExpired();
						}
						
						break;
					}
				} //end switch
			}
		}while(!success && tryCount < MAX_RETRY);

		if(callbackAction != null){
			callbackAction();
		}
	}
	
	/// <summary>
	/// The JSON result, or a failure built locally, is stored in morphPartResponse before the
	/// callback runs.
	/// </summary>
	public static void MorphPart(MorphPartRequest request, UnityAction callbackAction){
		instance.StartCoroutineMorphPart(request, callbackAction);
	}
	
	public void StartCoroutineMorphPart(MorphPartRequest request, UnityAction callbackAction) {
		string jsonString = JsonUtility.ToJson(request);
		StartCoroutine (instance.CallMorphPart (jsonString, callbackAction));
	}
	
	private IEnumerator CallMorphPart(string payload, UnityAction callbackAction) {
		int tryCount = 0;
		bool success = false;
		do{
			tryCount++;
			if(tryCount > 1){
				yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
			}
			using (UnityWebRequest webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + MORPH_PART_SERVICE_NAME, UnityWebRequest.kHttpVerbPOST)){
				SetRequestHeaders(webRequest);

				byte[] bytes = System.Text.Encoding.UTF8.GetBytes(payload);
				webRequest.uploadHandler = new UploadHandlerRaw(bytes);
				webRequest.downloadHandler = new DownloadHandlerBuffer();
				LogApiCall(webRequest);
				yield return webRequest.SendWebRequest();
				
				GenericResponse response = null;
				switch (webRequest.result){
					case UnityWebRequest.Result.ConnectionError:{
						response = new GenericResponse();
						response.resultCode = "1";
						response.resultMessage = "ConnectionError";
						instance.morphPartResponse = response;
						break;
					}
					
					case UnityWebRequest.Result.DataProcessingError:{
						response = new GenericResponse();
						response.resultCode = "1";
						response.resultMessage = "DataProcessingError [" + webRequest.error+ "]";
						instance.morphPartResponse = response;
						break;
					}
					
					case UnityWebRequest.Result.ProtocolError:{
						response = new GenericResponse();
						response.resultCode = "1";
						response.resultMessage = "ProtocolError [" + webRequest.error+ "]";
						instance.morphPartResponse = response;
						break;
					}

					case UnityWebRequest.Result.Success:{

						try {
							string json = webRequest.downloadHandler.text;
							ReadResponseHeaders(webRequest);
							
							response = JsonUtility.FromJson<GenericResponse>(json);
							instance.morphPartResponse = response;
							success = true;
						}
						catch (Exception e){
							response = new GenericResponse();
							response.resultCode = "1";
							response.resultMessage = "Exception [" + e.Message + "]";
							instance.morphPartResponse = response;
						}

						if(response != null && response.resultCode != null && response.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE)){
							success = false;
							yield return RefreshSessionIfExpired();
						}
					
						break;
					}
				} //end switch
			}
		}while(!success && tryCount < MAX_RETRY);

		if(callbackAction != null){
			callbackAction();
		}
	}

    /// <summary>
    /// The result lands in disenchantItemResponse as a GenericItemResponse, built the same way as
    /// in the craft-scroll call.
    /// </summary>
    public static void DisenchantItem(GenericItemRequest request, UnityAction callbackAction){
        instance.StartCoroutineDisenchantItem(request, callbackAction);
    }
	
	public void StartCoroutineDisenchantItem(GenericItemRequest request, UnityAction callbackAction) {
		string jsonString = JsonUtility.ToJson(request);
		StartCoroutine (instance.CallDisenchantItem (jsonString, callbackAction));
	}
	
	private IEnumerator CallDisenchantItem(string payload, UnityAction callbackAction) {
		int tryCount = 0;
		bool success = false;
		do{
			tryCount++;
			if(tryCount > 1){
				yield return new WaitForSecondsRealtime(API_RETRY_DELAY_SECONDS);
			}
			using (UnityWebRequest webRequest = new UnityWebRequest(GetBaseGameServicesUrl() + DISENCHANT_ITEM_SERVICE_NAME, UnityWebRequest.kHttpVerbPOST)){
				SetRequestHeaders(webRequest);
				
				byte[] bytes = System.Text.Encoding.UTF8.GetBytes(payload);
				webRequest.uploadHandler = new UploadHandlerRaw(bytes);
				webRequest.downloadHandler = new DownloadHandlerBuffer();
				LogApiCall(webRequest);
				yield return webRequest.SendWebRequest();
				
				GenericItemResponse response = null;
				switch (webRequest.result){
					case UnityWebRequest.Result.ConnectionError:{
						response = new GenericItemResponse();
						response.resultCode = "1";
						response.resultMessage = "ConnectionError";
						instance.disenchantItemResponse = response;
						break;
					}
					
					case UnityWebRequest.Result.DataProcessingError:{
						response = new GenericItemResponse();
						response.resultCode = "1";
						response.resultMessage = "DataProcessingError [" + webRequest.error+ "]";
						instance.disenchantItemResponse = response;
						break;
					}
					
					case UnityWebRequest.Result.ProtocolError:{
						response = new GenericItemResponse();
						response.resultCode = "1";
						response.resultMessage = "ProtocolError [" + webRequest.error+ "]";
						instance.disenchantItemResponse = response;
						break;
					}

					case UnityWebRequest.Result.Success:{
						try {
							string json = webRequest.downloadHandler.text;
							ReadResponseHeaders(webRequest);
							
							response = JsonUtility.FromJson<GenericItemResponse>(json);
							instance.disenchantItemResponse = response;
							success = true;
						}
						catch (Exception e){
							response = new GenericItemResponse();
							response.resultCode = "1";
							response.resultMessage = "Exception [" + e.Message + "]";
							instance.disenchantItemResponse = response;
						}

						if(response != null && response.resultCode != null && response.resultCode.Equals(SESSION_EXPIRED_RESULT_CODE)){
							success = false;
							yield return RefreshSessionIfExpired();
						}
					
						break;
					}
				} //end switch
			}
		}while(!success && tryCount < MAX_RETRY);

		if(callbackAction != null){
			callbackAction();
		}
	}

	/// <summary>
	/// Unlike the other calls, the result goes straight to the callback instead of into a shared
	/// field.
	/// </summary>
	public static void ExtractMorphPart(ExtractMorphPartRequest request, Action<ExtractMorphPartResponse> callback) {
		instance.StartCoroutine(instance.CallExtractMorphPart(JsonUtility.ToJson(request), callback));
	}

	/// <summary>
	/// Sends the request once, with no retry loop and no call to LogApiCall. On an expired session
	/// it refreshes once and does not resend, so the callback receives the expired response as
	/// parsed.
	/// </summary>
	private IEnumerator CallExtractMorphPart(string payload, Action<ExtractMorphPartResponse> callback) {
		ExtractMorphPartResponse result = null;

		// The service path is written out here rather than taken from a named constant.
		using (UnityWebRequest request = new UnityWebRequest(GetBaseGameServicesUrl() + "extract-morph-part", UnityWebRequest.kHttpVerbPOST)) {
			SetRequestHeaders(request);
			// Only this call sets an explicit timeout, so a stalled request ends as a non-success
			// result instead of waiting on the default.
			request.timeout = API_REQUEST_TIMEOUT_SECONDS;
			request.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(payload));
			request.downloadHandler = new DownloadHandlerBuffer();
			yield return request.SendWebRequest();
			// Any transport failure skips parsing and leaves result null, which the fallback below
			// replaces.
			if (request.result == UnityWebRequest.Result.Success) {
				ReadResponseHeaders(request);
				try {
					result = JsonUtility.FromJson<ExtractMorphPartResponse>(request.downloadHandler.text);
				} catch (Exception) {
					// A body that cannot be parsed is treated like a transport failure.
					result = null;
				}
				// String == compares values, so this matches the same code that the Equals checks
				// above test for.
				if (result != null && result.resultCode == SESSION_EXPIRED_RESULT_CODE) {
					yield return RefreshSessionIfExpired();
				}
			}
		}

		if (callback != null) {
			// The callback never receives null: a null result becomes a response with resultCode
			// "1" and a message asking the player to refresh or log in again.
			callback(result ?? new ExtractMorphPartResponse {
				resultCode = "1",
				resultMessage = "Unable to confirm extraction. Refresh your account or log in again to see the result."
			});
		}
	}

private void Awake ()
{
	// Runs before the singleton check, so even a duplicate that is about to be destroyed refreshes
	// the static endpoint settings.
	InitializeEndpointConfiguration();

		// The first instance stays and survives scene loads. Any later copy destroys its own
		// GameObject, leaving the static instance unchanged.
		if (instance == null)
		{
			instance = this;
			baseIP = BASE_HOST_NAME;
			DontDestroyOnLoad(gameObject);
		}else
		{
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Forces a refresh on every call, so a change to the localhost PlayerPrefs flag applies to the
	/// next request without a restart.
	/// </summary>
	private string GetBaseGameServicesUrl()
	{
		InitializeEndpointConfiguration(true);
		return DEFAULT_BASE_BACKEND_GAME_SERVICES_URL;
	}

	/// <summary>
	/// SubsystemRegistration runs before BeforeSceneLoad. When domain reload is disabled, static
	/// fields keep their values between play sessions, so clearing these flags makes the startup
	/// step rebuild them.
	/// </summary>
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
	private static void ResetRuntimeConfiguration()
	{
		endpointInitialized = false;
		apiDebugLogEnabled = false;
	}

	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
	private static void InitializeRuntimeConfigurationOnStartup()
	{
		// The debug-log flag is set first, then the endpoint, so both exist before any scene's
		// Awake runs.
		InitializeApiDebugLogConfiguration();
		InitializeEndpointConfiguration();
	}

	public static void InitializeEndpointConfiguration(bool forceRefresh = false)
	{
		// Without forceRefresh this is a no-op once configured. The URL getter and the endpoint
		// queries always pass true.
		if (endpointInitialized && !forceRefresh)
		{
			return;
		}

		// Each call chooses between only the localhost and production pairs. No other prefix or
		// host can be applied here.
		if (ShouldUseLocalhostEndpoint())
		{
			ApplyEndpointConfiguration(LOCALHOST_PREFIX, LOCALHOST_BASE_HOST_NAME);
		}
		else
		{
			ApplyEndpointConfiguration(PROD_PREFIX, PROD_BASE_HOST_NAME);
		}

		endpointInitialized = true;
	}

	public static bool IsUsingLocalhostEndpoint()
	{
		// Refreshes first, so the answer reflects the current PlayerPrefs value rather than a
		// cached one.
		InitializeEndpointConfiguration(true);
		return BASE_HOST_NAME.Equals(LOCALHOST_BASE_HOST_NAME);
	}

	public static bool IsUsingHttpsEndpoint()
	{
		InitializeEndpointConfiguration(true);
		// Reports true only for the production prefix. The localhost prefix counts as not HTTPS
		// here.
		return PREFIX.Equals(PROD_PREFIX);
	}

	/// <summary>
	/// A missing key always means production, with no further checks.
	/// </summary>
	private static bool ShouldUseLocalhostEndpoint()
	{
		if (!PlayerPrefs.HasKey(LOCALHOST_PLAYER_PREFS_KEY))
		{
			return false;
		}

		// Covers a flag stored as an integer. For a key stored as a string, GetInt returns the
		// default 0 here, so the string checks below handle it.
		if (PlayerPrefs.GetInt(LOCALHOST_PLAYER_PREFS_KEY, 0) == LOCALHOST_PLAYER_PREFS_ENABLED_VALUE)
		{
			return true;
		}

		string localhostFlag = PlayerPrefs.GetString(LOCALHOST_PLAYER_PREFS_KEY, string.Empty);
		// Accepts "1" or "true" in any case, so "TRUE" selects localhost while "yes" or "0" does
		// not.
		return localhostFlag.Equals("1") || localhostFlag.Equals("true", StringComparison.OrdinalIgnoreCase);
	}

	/// <summary>
	/// Updates all four static endpoint values together, so the prefix, host, service base URL and
	/// DNS URL stay consistent.
	/// </summary>
	private static void ApplyEndpointConfiguration(string prefix, string baseHostName)
	{
		PREFIX = prefix;
		BASE_HOST_NAME = baseHostName;
		// Service names are appended straight after the trailing slash. For example, a refine call
		// requests prefix + host + "/game-services/" + REFINE_SPIRIT_SERVICE_NAME.
		DEFAULT_BASE_BACKEND_GAME_SERVICES_URL = PREFIX + BASE_HOST_NAME + "/game-services/";
		DNS_QUERY_URL = BuildDnsQueryUrl(BASE_HOST_NAME);
	}

	/// <summary>
	/// Builds a DNS-over-HTTPS query for the host's A records, inserting the host name as given.
	/// </summary>
	private static string BuildDnsQueryUrl(string baseHostName)
	{
		return "https://cloudflare-dns.com/dns-query?name=" + baseHostName + "&type=A";
	}
}
