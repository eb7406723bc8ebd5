using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;

public static class SSOUtil
{
    // URL-safe base64 of {"uuid":..,"redirectUri":..}: unique per attempt, and tells the login page where to send the result back.
    public static string GenerateState(string uuid, string redirectUri)
    {
        string json = JsonConvert.SerializeObject(new { uuid = uuid, redirectUri = redirectUri });
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(json)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }

    public static int GetRandomUnusedPort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}
