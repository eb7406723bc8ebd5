// Stand-in for the game's server: requests as APIHelper sends them, replies, the route attributes and the result codes the game reads.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Web;
using UnityEngine;

public sealed partial class GameServer
{
    // Result codes as the game reads them.
    public static class Codes
    {
        public const string Success = "0";
        public const string Failed = "1";
        public const string SignInFailed = "2";
        public const string NoWallet = "3";
        public const string SessionExpired = "4";
        public const string ConcurrentSession = "5";
        // Anything else is shown to the player through resultMessage.
        public const string Rejected = "6";
    }

    // A game-services call: verb and a *_SERVICE_NAME constant of APIHelper, or a literal sub-path of game-services/.
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ServiceAttribute : Attribute
    {
        public ServiceAttribute(string verb, string name)
        {
            Verb = verb;
            Name = name;
        }

        public string Verb { get; private set; }

        public string Name { get; private set; }
    }

    // Any other address on this server (sign-in pages, tracking, resources); a trailing '*' matches every path below it.
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class PageAttribute : Attribute
    {
        public PageAttribute(string verb, string path)
        {
            Verb = verb;
            Path = path;
        }

        public string Verb { get; private set; }

        public string Path { get; private set; }
    }

    public sealed class Request
    {
        public string Method;
        public string Path;
        public NameValueCollection Query;
        public NameValueCollection Headers;
        public string Body;

        // A query-string value, or null.
        public string this[string name]
        {
            get { return Query[name]; }
        }

        public string SessionId
        {
            get { return Headers[ApiConstant("SESSION_ID_HEADER")]; }
        }

        public string UserId
        {
            get { return Headers[ApiConstant("USER_ID_HEADER")]; }
        }

        public string Authorization
        {
            get { return Headers[ApiConstant("AUTHORIZATION_HEADER")]; }
        }

        // The JSON body read as the game's request type, or null when there is none.
        public T Read<T>() where T : class
        {
            if (string.IsNullOrWhiteSpace(Body))
            {
                return null;
            }
            try
            {
                return JsonUtility.FromJson<T>(Body);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        // An encrypted body (end of battle, arena, dojo challenge, boss raid): decrypted with the IV header, then read.
        public T ReadEncrypted<T>(string key) where T : class
        {
            string json = Crypto.Decrypt(Body, Headers[ApiConstant("IV_HEADER")], key);
            if (json == null)
            {
                return null;
            }
            try
            {
                return JsonUtility.FromJson<T>(json);
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        public static Request Read(HttpListenerRequest source)
        {
            Request request = new Request();
            request.Method = source.HttpMethod;
            request.Path = source.Url.AbsolutePath;
            request.Query = HttpUtility.ParseQueryString(source.Url.Query);
            request.Headers = source.Headers;
            using (StreamReader reader = new StreamReader(source.InputStream, Encoding.UTF8))
            {
                request.Body = reader.ReadToEnd();
            }
            return request;
        }
    }

    public sealed class Reply
    {
        public int Status = 200;
        public string ContentType = "application/json";
        public byte[] Body = new byte[0];
        public string Location;

        // The game's response object in JsonUtility's format.
        public static Reply Json(object response, int status = 200)
        {
            return new Reply { Status = status, Body = Encoding.UTF8.GetBytes(JsonUtility.ToJson(response)) };
        }

        public static Reply Html(string html, int status = 200)
        {
            return new Reply { Status = status, ContentType = "text/html; charset=utf-8", Body = Encoding.UTF8.GetBytes(html) };
        }

        public static Reply Bytes(byte[] body, string contentType)
        {
            return new Reply { ContentType = contentType, Body = body };
        }

        public static Reply Redirect(string url)
        {
            string link = WebUtility.HtmlEncode(url);
            return new Reply { Status = 302, Location = url, ContentType = "text/html; charset=utf-8", Body = Encoding.UTF8.GetBytes("<html><body><a href=\"" + link + "\">Continue</a></body></html>") };
        }

        public void Write(HttpListenerResponse response)
        {
            response.StatusCode = Status;
            response.ContentType = ContentType;
            if (Location != null)
            {
                response.RedirectLocation = Location;
            }
            response.ContentLength64 = Body.Length;
            response.OutputStream.Write(Body, 0, Body.Length);
            response.Close();
        }
    }

    // A game response of type T carrying only a result code and message (the game's types all have resultCode/resultMessage fields).
    public static T Result<T>(string code, string message) where T : new()
    {
        T response = new T();
        typeof(T).GetField("resultCode", BindingFlags.Instance | BindingFlags.Public).SetValue(response, code);
        typeof(T).GetField("resultMessage", BindingFlags.Instance | BindingFlags.Public).SetValue(response, message);
        return response;
    }

    // The live session the request names (session header, or the sid query the freebie call uses), or null.
    public Session LiveSession(Request request)
    {
        return World.LiveSession(request.SessionId ?? request["sid"]);
    }
}
