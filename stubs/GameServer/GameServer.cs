// Stand-in for the game's server: the listener on 127.0.0.1 and the routing of each call to the area handler that answers it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

// One server: an HttpListener, the world it serves, and a route table built from the [Service] and [Page]
// methods of the area files (Areas/*.cs). Each request is answered under the world's lock, one at a time.
public sealed partial class GameServer : IDisposable
{
    public const int DefaultPort = 8088;
    public const string GameServicesPath = "/game-services/";

    readonly HttpListener listener = new HttpListener();
    readonly Dictionary<string, Dictionary<string, Func<Request, object>>> routes = new Dictionary<string, Dictionary<string, Func<Request, object>>>();
    readonly List<KeyValuePair<string, Dictionary<string, Func<Request, object>>>> prefixRoutes = new List<KeyValuePair<string, Dictionary<string, Func<Request, object>>>>();
    Task serving;

    public World World { get; private set; }

    public int Port { get; private set; }

    // Where the game reaches this server (the address the game's LOCALHOST setting points at).
    public string BaseUrl
    {
        get { return "http://localhost:" + Port; }
    }

    // One line per answered request when set (the console program sets it; tests leave it null).
    public TextWriter Log { get; set; }

    GameServer(int port, World world)
    {
        Port = port;
        World = world;
        World.BaseUrl = BaseUrl;
        MapRoutes();
    }

    // Loads the world from the seed file (seed.json beside the program when null) and starts listening on 127.0.0.1:port.
    public static GameServer Start(int port = DefaultPort, string seedPath = null)
    {
        GameServer server = new GameServer(port, World.Load(seedPath ?? DefaultSeedPath()));
        server.listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        server.listener.Prefixes.Add("http://localhost:" + port + "/");
        server.listener.Start();
        server.serving = Task.Run(server.Serve);
        return server;
    }

    public static string DefaultSeedPath()
    {
        return Path.Combine(AppContext.BaseDirectory, "seed.json");
    }

    public void Dispose()
    {
        if (listener.IsListening)
        {
            listener.Stop();
        }
        listener.Close();
        if (serving != null)
        {
            serving.Wait(TimeSpan.FromSeconds(5));
        }
    }

    // The value of one of the game's APIHelper constants (service names, header names), read from the game itself.
    public static string ApiConstant(string name)
    {
        FieldInfo field = typeof(APIHelper).GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        if (field == null || !field.IsLiteral)
        {
            throw new InvalidOperationException("APIHelper has no constant " + name);
        }
        return (string)field.GetRawConstantValue();
    }

    void MapRoutes()
    {
        foreach (MethodInfo method in typeof(GameServer).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
        {
            foreach (ServiceAttribute service in method.GetCustomAttributes<ServiceAttribute>())
            {
                string path = service.Name.EndsWith("_SERVICE_NAME", StringComparison.Ordinal) ? ApiConstant(service.Name) : service.Name;
                Map(service.Verb, GameServicesPath + path, method);
            }
            foreach (PageAttribute page in method.GetCustomAttributes<PageAttribute>())
            {
                Map(page.Verb, page.Path, method);
            }
        }
    }

    void Map(string verb, string path, MethodInfo method)
    {
        Func<Request, object> handler = (Func<Request, object>)method.CreateDelegate(typeof(Func<Request, object>), this);
        Dictionary<string, Func<Request, object>> verbs;
        if (path.EndsWith("*", StringComparison.Ordinal))
        {
            verbs = new Dictionary<string, Func<Request, object>>(StringComparer.OrdinalIgnoreCase);
            prefixRoutes.Add(new KeyValuePair<string, Dictionary<string, Func<Request, object>>>(path.TrimEnd('*'), verbs));
        }
        else if (!routes.TryGetValue(path, out verbs))
        {
            verbs = new Dictionary<string, Func<Request, object>>(StringComparer.OrdinalIgnoreCase);
            routes.Add(path, verbs);
        }
        if (verbs.ContainsKey(verb))
        {
            throw new InvalidOperationException("Two handlers for " + verb + " " + path);
        }
        verbs.Add(verb, handler);
    }

    async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (HttpListenerException)
            {
                break;
            }
            catch (ObjectDisposedException)
            {
                break;
            }
            catch (InvalidOperationException)
            {
                break;
            }
            _ = Task.Run(() => Answer(context));
        }
    }

    void Answer(HttpListenerContext context)
    {
        Reply reply;
        Request request = null;
        try
        {
            request = Request.Read(context.Request);
            lock (World)
            {
                reply = Dispatch(request);
            }
        }
        catch (Exception e)
        {
            reply = Reply.Json(Result<GenericResponse>(Codes.Failed, "Server error: " + e.Message), 500);
            Console.Error.WriteLine("[GameServer] " + (request != null ? request.Method + " " + request.Path : "?") + " failed: " + e);
        }

        TextWriter log = Log;
        if (log != null && request != null)
        {
            log.WriteLine("[GameServer] " + request.Method + " " + request.Path + " -> " + reply.Status);
        }

        try
        {
            reply.Write(context.Response);
        }
        catch (HttpListenerException)
        {
        }
        catch (ObjectDisposedException)
        {
        }
    }

    Reply Dispatch(Request request)
    {
        Dictionary<string, Func<Request, object>> verbs;
        if (!routes.TryGetValue(request.Path, out verbs))
        {
            verbs = null;
            foreach (KeyValuePair<string, Dictionary<string, Func<Request, object>>> prefix in prefixRoutes)
            {
                if (request.Path.StartsWith(prefix.Key, StringComparison.Ordinal))
                {
                    verbs = prefix.Value;
                    break;
                }
            }
        }
        if (verbs == null)
        {
            return Reply.Json(Result<GenericResponse>(Codes.Failed, "Not found: " + request.Path), 404);
        }

        Func<Request, object> handler;
        if (!verbs.TryGetValue(request.Method, out handler))
        {
            return Reply.Json(Result<GenericResponse>(Codes.Failed, request.Method + " not allowed on " + request.Path), 405);
        }

        object answer = handler(request);
        Reply reply = answer as Reply;
        return reply ?? Reply.Json(answer);
    }
}
