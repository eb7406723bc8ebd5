/*
 * Builds a plain-text network report in one coroutine: an HTTP GET to the heartbeat endpoint, then
 * a TLS handshake probe on a worker thread, then a DNS-over-HTTPS A-record lookup, each appending
 * to one shared StringBuilder. The TLS probe is skipped unless the endpoint is HTTPS and not
 * localhost, and the DNS lookup is skipped for localhost. Only after all steps finish is the text
 * stored in diagnostics and the callback invoked. RunDiagnostics passes CompleteResolveDNS as that
 * callback, so the report ends up in the debug panel.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;
using System.Collections;
using System.Text;
using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using System.Threading.Tasks;

public class ResolveDNSController : MonoBehaviour {

	public DebugController debugController;
	public LoginController loginController;
	/// <summary>
	/// Overwritten only at the end of CallRunDiagnostics, so while a run is in progress it still
	/// holds the previous report.
	/// </summary>
	public string diagnostics="";

	public void RunDiagnostics() {
		StartCoroutineRunDiagnostics(CompleteResolveDNS);
    }

	public void StartCoroutineRunDiagnostics(UnityAction callbackAction){
		StartCoroutine(CallRunDiagnostics(callbackAction));
	}

	private IEnumerator CallRunDiagnostics(UnityAction callbackAction) {
		var report = new StringBuilder();
		var target = APIHelper.DEFAULT_BASE_BACKEND_GAME_SERVICES_URL + "check-heartbeat"; // cheaper GET
		report.AppendLine("=== Network Diagnostics ===");

		// UnityWebRequest 基本資訊
		using (var req = UnityWebRequest.Get(target)) {
			// Yielding suspends the coroutine until the request finishes. A failed request does
			// not stop the run; its result, code and error are simply written into the report.
			yield return req.SendWebRequest();
			report.AppendLine($"Result: {req.result}");
			report.AppendLine($"HTTP: {req.responseCode}");
			report.AppendLine($"Error: {req.error}");
			report.AppendLine($"Via: {req.GetResponseHeader("Via")}");
			report.AppendLine($"X-Cache: {req.GetResponseHeader("X-Cache")}");
			report.AppendLine($"X-Amz-Cf-Pop: {req.GetResponseHeader("X-Amz-Cf-Pop")}"); // CloudFront PoP
			report.AppendLine($"Date: {req.GetResponseHeader("Date")}");
			report.AppendLine();
		}

		// 0) TLS 握手探測 (SslStream) — 只有非 localhost/https 才跑
		report.AppendLine("--- TLS Probe (SslStream) ---");
		if (APIHelper.IsUsingHttpsEndpoint() && !APIHelper.IsUsingLocalhostEndpoint()) {
			string tlsProbe = null;
			// DoTlsProbe blocks on the network, so it runs on a worker thread while the coroutine
			// polls each frame. tlsProbe is captured by the lambda and read only after the wait
			// ends.
			yield return RunOnWorker(() => {
				tlsProbe = DoTlsProbe(APIHelper.BASE_HOST_NAME, 443, "/game-services/check-heartbeat", 5000);
			});
			report.AppendLine(tlsProbe);
		} else {
			report.AppendLine("Skipped because the current endpoint is localhost/http.");
		}
		report.AppendLine();
		
		// DNS over HTTPS（A）— 只有非 localhost 才跑
		report.AppendLine("--- DNS over HTTPS (A records) ---");
		if (!APIHelper.IsUsingLocalhostEndpoint()) {
			// Only a successful lookup with at least one answer adds a line; a failure or an empty
			// answer leaves this section with just its header.
			yield return FetchDoH("https://cloudflare-dns.com/dns-query", APIHelper.BASE_HOST_NAME, (ok, json) => {
				if (ok) report.AppendLine(json);
			});
		} else {
			report.AppendLine("Skipped because the current endpoint is localhost.");
		}

		diagnostics = report.ToString();
		if(callbackAction!=null){
			callbackAction.Invoke();
		}
	}

	// 讓 DoTlsProbe 跑在背景 thread，主線程只等待
    static IEnumerator RunOnWorker(Action action) {
        Exception ex = null;
        // The exception is stored rather than thrown so the main thread can log it after the task
        // completes; the coroutine itself always finishes normally.
        var t = Task.Run(() => {
            try { action(); } catch (Exception e) { ex = e; }
        });
        while (!t.IsCompleted) yield return null;
        if (ex != null) Debug.LogError("[Diag] Worker exception: " + ex);
    }

    static string DoTlsProbe(string host, int port, string httpPath, int timeoutMs) {
        var sb = new StringBuilder();
        try {
            var tcp = new TcpClient();
            // Wait returns false if the connect has not finished within timeoutMs (5000 ms from
            // the caller), which becomes a TimeoutException recorded by the catch below.
            if (!tcp.ConnectAsync(host, port).Wait(timeoutMs))
                throw new TimeoutException("TCP connect timeout");

            var ssl = new SslStream(
                tcp.GetStream(),
                false,
                (sender, cert, chain, errors) => {
                    if (cert != null) {
                        var cert2 = new X509Certificate2(cert);
                        sb.AppendLine("[CERT] Subject=" + cert2.Subject);
                        sb.AppendLine("[CERT] Issuer=" + cert2.Issuer);
                        sb.AppendLine($"[CERT] NotBefore={cert2.NotBefore}, NotAfter={cert2.NotAfter}");
                        var sha256 = System.Security.Cryptography.SHA256.Create();
                        var hash = System.BitConverter.ToString(sha256.ComputeHash(cert2.RawData)).Replace("-", "");
                        sb.AppendLine("[CERT] SHA256=" + hash);
                    } else {
                        sb.AppendLine("[CERT] No certificate object provided.");
                    }
                    return errors == SslPolicyErrors.None;
                });

            ssl.AuthenticateAsClient(host);
            sb.AppendLine($"[TLS] Authenticated. Protocol={ssl.SslProtocol}");
        } catch (Exception ex) {
            sb.AppendLine("[TLS] EX: " + ex.GetType().Name + ": " + ex.Message);
            if (ex.InnerException != null)
                sb.AppendLine("[TLS] Inner: " + ex.InnerException.GetType().Name + ": " + ex.InnerException.Message);
        }
        return sb.ToString();
    }


    static IEnumerator FetchDoH(string baseUrl, string name, Action<bool,string> done) {
        // For example, a name of "api.example" gives baseUrl?name=api.example&type=A.
        var url = $"{baseUrl}?name={name}&type=A";
        var req = UnityWebRequest.Get(url);
        req.SetRequestHeader("accept", "application/dns-json"); // 某些 DoH 需要
        req.timeout = 10;
        yield return req.SendWebRequest();
        if (req.result == UnityWebRequest.Result.Success) {
            // Only the first answer's data is reported, even when several records come back.
            var dnsResponse = JsonUtility.FromJson<DNSResponse>(req.downloadHandler.text);
            if (dnsResponse != null && dnsResponse.Answer != null && dnsResponse.Answer.Count > 0)
                done?.Invoke(true, "Resolved: " + dnsResponse.Answer[0].data);
        } else {
            done?.Invoke(false, req.error);
        }
    }



    public void CompleteResolveDNS() {
		// Logs are cleared first so the panel shows only this report.
		debugController.logs="";
		debugController.AddLog(diagnostics);
        debugController.DisplayDebugPanel();
    }
}
