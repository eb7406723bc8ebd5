// The start's host: boots the game as the Unity player would (settings, first scene, frame loop) and carries out the player's commands.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace GameStart
{
    /// <summary>
    /// Holds the settings for one boot, built by Parse. Boot reads most of them once, but Frame
    /// reads Fast and FrameSeconds on every frame, and MapHost reads Hosts on every follow.
    /// </summary>
    public sealed class HostOptions
    {
        // The PlayerPrefs file (null: the stand-in's own setting, env UNITY_PLAYERPREFS or ./playerprefs.json).
        public string PlayerPrefsPath;

        // The first scene: MainMenu, or CraftLab for the Craft Lab tool.
        public string Scene = Scenes.MainMenu;

        // Application.version: the game parses it as a whole number (the stand-in's default "1.0.0" is not one).
        public string Version = "100";

        // The browser's hosts file: "host" or "host:port" -> "host:port" on this machine (the scheme becomes http).
        public Dictionary<string, string> Hosts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        // Fixed-step clock (tests): each frame advances FrameSeconds of game time, whatever the real time.
        public bool Fast;
        /// <summary>
        /// With 0.1 s per frame, a 60-second wait in Fast mode runs at most about 600 ordinary
        /// frames.
        /// </summary>
        public float FrameSeconds = 0.1f;

        // The sign-in sites the game's code names, pointed at the server stand-in.
        public static readonly string[] SignInHosts =
        {
            "www.game-store.example", "localhost:3000", "www.game-login.example", "athena.skymavis.com", "www.quest-game.example",
        };

        // Reads --prefs FILE, --scene NAME, --version N, --hosts a=b,c=d, --fast, --frame SECONDS; env UNITY_APP_VERSION (when a
        // number) and START_HOSTS. The sign-in hosts default to 127.0.0.1:8088 (env GAME_SERVER_PORT changes the port).
        public static HostOptions Parse(string[] args)
        {
            // Sources are applied in layers: defaults, then UNITY_APP_VERSION, then the sign-in
            // host mappings, then START_HOSTS, then the arguments. A later source overrides an
            // earlier one for the same key, so START_HOSTS can remap a sign-in host away from
            // 127.0.0.1.
            HostOptions options = new HostOptions();
            string version = Environment.GetEnvironmentVariable("UNITY_APP_VERSION");
            int number;
            // A missing or non-numeric UNITY_APP_VERSION fails TryParse, and the default version
            // is kept.
            if (int.TryParse(version, out number))
            {
                options.Version = version;
            }
            // An unset GAME_SERVER_PORT gives 8088. The value is used as text here and is parsed
            // only when MapHost builds a URL.
            string port = Environment.GetEnvironmentVariable("GAME_SERVER_PORT") ?? "8088";
            foreach (string host in SignInHosts)
            {
                options.Hosts[host] = "127.0.0.1:" + port;
            }
            options.AddHosts(Environment.GetEnvironmentVariable("START_HOSTS"));
            for (int i = 0; i < args.Length; i++)
            {
                // Holds the word after the option, or null at the end. Options that take a value
                // skip it by advancing i. A repeated option keeps its last value, except --hosts,
                // which adds entries.
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--prefs": options.PlayerPrefsPath = value; i++; break;
                    case "--scene": options.Scene = value; i++; break;
                    case "--version": options.Version = value; i++; break;
                    case "--hosts": options.AddHosts(value); i++; break;
                    case "--fast": options.Fast = true; break;
                    // The invariant culture makes "0.05" parse the same under any locale; a
                    // missing value throws.
                    case "--frame": options.FrameSeconds = float.Parse(value, CultureInfo.InvariantCulture); i++; break;
                    case "-token": i++; break; // the launcher's argument, which the game reads itself (CommandLineUtil)
                    // Any unknown word ends parsing with an error that lists the valid options.
                    default: throw new ArgumentException("unknown option " + args[i] + " (options: --prefs FILE --scene MainMenu|CraftLab --version N --hosts a=b,c=d --fast --frame SECONDS)");
                }
            }
            return options;
        }

        /// <summary>
        /// Parses "a=b,c=d" into Hosts, trimming both sides. Entries without exactly one '=' are
        /// skipped, a repeated key takes the last value, and keys match regardless of case.
        /// </summary>
        public void AddHosts(string list)
        {
            if (string.IsNullOrEmpty(list))
            {
                return;
            }
            foreach (string entry in list.Split(','))
            {
                string[] pair = entry.Split('=');
                if (pair.Length == 2)
                {
                    Hosts[pair[0].Trim()] = pair[1].Trim();
                }
            }
        }
    }

    /// <summary>
    /// Runs the game's player loop on the calling thread and executes text commands against it. Log
    /// lines, errors and opened URLs can arrive from other threads, so they are buffered under
    /// m_Lock until a command or the screen drains them.
    /// </summary>
    public sealed class GameHost
    {
        /// <summary>
        /// Game time with nothing pending before Wait counts the game as settled; any pending work
        /// restarts the count.
        /// </summary>
        private const float SettleSeconds = 3.5f;
        // Quiet must also last this long on the wall clock, so that another thread's answer (the sign-in listener) can still arrive.
        private const double SettleRealSeconds = 0.2;
        /// <summary>
        /// Game-time limit for a bare wait command.
        /// </summary>
        private const float DefaultWaitSeconds = 60f;
        /// <summary>
        /// The last booted host. Boot detaches it, so its log handler stops collecting.
        /// </summary>
        private static GameHost s_Current;

        private readonly HostOptions m_Options;
        private readonly FrameSyncContext m_Sync;
        private readonly object m_Lock = new object();
        /// <summary>
        /// Log lines gathered since the last screen command, read and cleared under m_Lock because
        /// logging can happen on other threads.
        /// </summary>
        private readonly List<string> m_NewLog = new List<string>();
        /// <summary>
        /// Errors and exceptions logged during the current command. They are cleared before and
        /// after each Execute and appended to its result.
        /// </summary>
        private readonly List<string> m_CommandErrors = new List<string>();
        /// <summary>
        /// URLs opened since the last screen. m_LastUrl keeps the latest for follow even after this
        /// list is cleared.
        /// </summary>
        private readonly List<string> m_NewUrls = new List<string>();
        private string m_LastUrl;
        /// <summary>
        /// Created by the first follow with its own cookie container, so cookies carry over between
        /// follows on this host; Detach disposes it.
        /// </summary>
        private HttpClient m_Browser;

        /// <summary>
        /// Set by quit or exit, or by the game's quit through QuitHandler. Frames and Wait stop
        /// when it is set.
        /// </summary>
        public bool HasQuit { get; private set; }

        private GameHost(HostOptions options)
        {
            m_Options = options;
            m_Sync = new FrameSyncContext();
        }

        // Starts the player: settings, [RuntimeInitializeOnLoadMethod]s, the first scene; returns once its Start has run.
        public static GameHost Boot(HostOptions options)
        {
            // Only one host is current. The previous one's log handler is removed first, so no
            // line is collected twice.
            if (s_Current != null)
            {
                s_Current.Detach();
            }
            GameHost host = new GameHost(options);
            s_Current = host;
            // The context is installed before any game code runs, so continuations created at
            // startup post to m_Sync and run inside frames.
            SynchronizationContext.SetSynchronizationContext(host.m_Sync);
            if (!string.IsNullOrEmpty(options.PlayerPrefsPath))
            {
                // The PlayerPrefs path and the version are set before the startup methods and the
                // first scene run.
                PlayerPrefs.FilePath = options.PlayerPrefsPath;
            }
            Application.version = options.Version;
            Application.runInBackground = true;
            // URLs the game opens, through Application or the in-app browser, are recorded instead
            // of launched.
            Application.OpenURLHandler = host.OnOpenUrl;
            InAppBrowser.OpenURLHandler = host.OnOpenUrl;
            Application.QuitHandler = code => host.HasQuit = true;
            Application.logMessageReceived += host.OnLog;
            // Engine and scene state is reset, so a second Boot in the same process starts clean.
            EngineHost.Reset();
            Scenes.Reset();
            EngineHost.SceneLoader = Scenes.Load;
            // The game assembly's startup methods run before the first scene is loaded.
            EngineHost.RunStartupMethods(typeof(LoginController).Assembly);
            SceneManager.LoadScene(options.Scene);
            // Two frames are run so the loaded scene's Start methods have executed before Boot
            // returns.
            host.Frame();
            host.Frame();
            return host;
        }

        private void Detach()
        {
            Application.logMessageReceived -= OnLog;
            if (m_Browser != null)
            {
                m_Browser.Dispose();
            }
        }

        /// <summary>
        /// Can be called from any thread, hence the lock.
        /// </summary>
        private void OnOpenUrl(string url)
        {
            lock (m_Lock)
            {
                m_NewUrls.Add(url);
                m_LastUrl = url;
            }
        }

        /// <summary>
        /// Plain logs are kept as they are; other types are tagged, so an error "x" becomes
        /// "[Error] x". Exceptions also get up to three non-blank stack lines, indented, and errors
        /// and exceptions are also added to the current command's error list.
        /// </summary>
        private void OnLog(string condition, string stackTrace, LogType type)
        {
            string line = type == LogType.Log ? condition : "[" + type + "] " + condition;
            if (type == LogType.Exception && !string.IsNullOrEmpty(stackTrace))
            {
                line += "\n      " + string.Join("\n      ", FirstLines(stackTrace, 3));
            }
            lock (m_Lock)
            {
                m_NewLog.Add(line);
                if (type == LogType.Error || type == LogType.Exception)
                {
                    m_CommandErrors.Add(line);
                }
            }
        }

        /// <summary>
        /// Returns the first count non-blank lines, trimmed and in order.
        /// </summary>
        private static string[] FirstLines(string text, int count)
        {
            string[] lines = text.Split('\n');
            List<string> kept = new List<string>();
            foreach (string line in lines)
            {
                if (kept.Count < count && line.Trim().Length > 0)
                {
                    kept.Add(line.Trim());
                }
            }
            return kept.ToArray();
        }

        // ---- Frames ----

        // One frame of the player loop: the posted work of other threads (UnitySynchronizationContext), then the engine frame.
        private void Frame()
        {
            // Posted work runs both before and after the engine frame, so callbacks queued during
            // the frame are not left for the next one.
            m_Sync.Run();
            if (m_Options.Fast)
            {
                EngineHost.RunFrame(m_Options.FrameSeconds);
            }
            else
            {
                EngineHost.RunFrameRealtime();
            }
            m_Sync.Run();
        }

        // Interactive runs: one real-time frame while the player thinks.
        public void Tick()
        {
            // Makes m_Sync the current context again before any game code runs in this call.
            EnsureContext();
            Frame();
        }

        private void EnsureContext()
        {
            if (SynchronizationContext.Current != m_Sync)
            {
                SynchronizationContext.SetSynchronizationContext(m_Sync);
            }
        }

        /// <summary>
        /// Pending means web requests in flight, a scene load under way, or queued callbacks. what
        /// names them for messages and is empty when nothing is pending.
        /// </summary>
        private bool IsPending(out string what)
        {
            List<string> pending = new List<string>();
            if (EngineHost.PendingWebRequestCount > 0)
            {
                pending.Add(EngineHost.PendingWebRequestCount + " web request(s)");
            }
            if (EngineHost.IsSceneLoadPending)
            {
                pending.Add("a scene load");
            }
            if (m_Sync.HasWork)
            {
                pending.Add("posted callbacks");
            }
            what = string.Join(", ", pending);
            return pending.Count > 0;
        }

        // ---- Commands ----

        public string Execute(string commandLine)
        {
            // Blank lines and lines starting with # give an empty result. Exceptions thrown by a
            // command become "error: message", and errors logged during it are appended, each
            // distinct one once with its count.
            EnsureContext();
            List<string> words = Split(commandLine);
            if (words.Count == 0 || words[0].StartsWith("#", StringComparison.Ordinal))
            {
                return "";
            }
            lock (m_Lock)
            {
                m_CommandErrors.Clear();
            }
            string result;
            try
            {
                // Only the command word is lowercased; arguments keep their case.
                result = Run(words[0].ToLowerInvariant(), words.GetRange(1, words.Count - 1), commandLine);
            }
            catch (Exception e)
            {
                result = "error: " + e.Message;
            }
            StringBuilder output = new StringBuilder(result);
            lock (m_Lock)
            {
                AppendCounted(output, m_CommandErrors, "\n  ! ");
                m_CommandErrors.Clear();
            }
            return output.ToString();
        }

        private string Run(string command, List<string> args, string commandLine)
        {
            switch (command)
            {
                case "help": return Help;
                case "press": return Press(args);
                case "click": return Click(Arg(args, 0, "click <path or name>"));
                // type and pref take their text from the raw line after two words, so inner spaces
                // and quotes are kept.
                case "type": return Type(Arg(args, 0, "type <path or name> <text>"), RestAfter(commandLine, 2));
                case "tap": return Tap(ParseFloat(Arg(args, 0, "tap <x> <y>")), ParseFloat(Arg(args, 1, "tap <x> <y>")));
                case "frames": return Frames(args.Count > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 1);
                case "wait": return Wait(args.Count > 0 ? ParseFloat(args[0]) : DefaultWaitSeconds);
                case "screen": return Screen();
                case "follow": return Follow(args.Count > 0 ? args[0] : null);
                case "pref": return Pref(Arg(args, 0, "pref <key> <value>"), RestAfter(commandLine, 2));
                case "quit":
                case "exit":
                    HasQuit = true;
                    return "bye";
                default: return "unknown command '" + command + "' (type help)";
            }
        }

        public const string Help =
            "commands:\n" +
            "  press Type.Method [args...]   call a public method of the scene's object of that type (or a static one), as a button's onClick would;\n" +
            "                                Type#n.Method: the nth such object in hierarchy order\n" +
            "  click <path or name>          click a GameObject (Button, EventTrigger...); paths as the screen shows them (name#n among same-named siblings)\n" +
            "  type <path or name> <text>    type text into an input field (value changed, then end edit)\n" +
            "  tap <x> <y>                   pointer down and up at a screen point, one frame each (the battle board: the gem in column x, row y)\n" +
            "  frames [n]                    run n frames\n" +
            "  wait [seconds]                run frames until nothing is pending (web requests, scene loads), at most that much game time\n" +
            "  screen                        active texts with their paths, active panels, axies shown, URLs opened, new log lines\n" +
            "  follow [url]                  open the last URL the game opened (or url) in the browser stand-in, following redirects\n" +
            "  pref <key> <value>            set a PlayerPrefs value (int if it parses as one, else string)\n" +
            "  quit";

        /// <summary>
        /// A missing argument throws with the usage text, which Execute turns into "error: usage:
        /// ...".
        /// </summary>
        private static string Arg(List<string> args, int index, string usage)
        {
            if (index >= args.Count)
            {
                throw new ArgumentException("usage: " + usage);
            }
            return args[index];
        }

        /// <summary>
        /// The invariant culture keeps '.' as the decimal point.
        /// </summary>
        private static float ParseFloat(string text)
        {
            return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        // Words, with "double quotes" holding spaces.
        private static List<string> Split(string line)
        {
            // Splits on whitespace outside quotes. A quote toggles quoting and is dropped, and it
            // starts a word even when empty, so "" gives an empty word. Example: press A.B "x y" 3
            // gives press, A.B, x y, 3.
            List<string> words = new List<string>();
            StringBuilder word = null;
            bool quoted = false;
            foreach (char c in line ?? "")
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    word = word ?? new StringBuilder();
                }
                else if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (word != null)
                    {
                        words.Add(word.ToString());
                        word = null;
                    }
                }
                else
                {
                    word = (word ?? new StringBuilder()).Append(c);
                }
            }
            if (word != null)
            {
                words.Add(word.ToString());
            }
            return words;
        }

        // The rest of the line after the first n words, as typed (quotes removed when it is one quoted piece).
        private static string RestAfter(string line, int n)
        {
            // Skips n quote-aware words and the spaces after each. Example: type Name "a b" with n
            // 2 gives a b, while type Name a "b" c keeps a "b" c. A line with fewer than n words
            // gives an empty text.
            string rest = line.Trim();
            for (int i = 0; i < n; i++)
            {
                int space = IndexOfWordEnd(rest);
                rest = space < 0 ? "" : rest.Substring(space).TrimStart();
            }
            if (rest.Length >= 2 && rest[0] == '"' && rest[rest.Length - 1] == '"')
            {
                rest = rest.Substring(1, rest.Length - 2);
            }
            return rest;
        }

        /// <summary>
        /// Returns the index of the first whitespace outside quotes, or -1 when the text is a
        /// single word.
        /// </summary>
        private static int IndexOfWordEnd(string text)
        {
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '"')
                {
                    quoted = !quoted;
                }
                else if (char.IsWhiteSpace(text[i]) && !quoted)
                {
                    return i;
                }
            }
            return -1;
        }

        // press Type.Method args: what a button's onClick does with its persistent call.
        private string Press(List<string> args)
        {
            // Splits on the last dot, so Ns.Type.Method gives the type Ns.Type. An optional #n on
            // the type picks the nth live object.
            string target = Arg(args, 0, "press Type.Method [args...]");
            int dot = target.LastIndexOf('.');
            if (dot <= 0)
            {
                return "usage: press Type.Method [args...]";
            }
            string typeName = target.Substring(0, dot);
            string methodName = target.Substring(dot + 1);
            int ordinal = 1;
            int hash = typeName.IndexOf('#');
            if (hash > 0)
            {
                ordinal = int.Parse(typeName.Substring(hash + 1), CultureInfo.InvariantCulture);
                typeName = typeName.Substring(0, hash);
            }
            System.Type type = FindType(typeName);
            if (type == null)
            {
                return "no type " + typeName;
            }
            List<string> values = args.GetRange(1, args.Count - 1);
            MethodInfo method = null;
            // The first public method with that name wins when the argument count lies between its
            // required and total parameters, with instance and static methods tried alike.
            // Example: two values fit M(a, b = 1, c = 2), which has 1 required and 3 in all.
            foreach (MethodInfo candidate in type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static))
            {
                ParameterInfo[] parameters = candidate.GetParameters();
                int required = 0;
                foreach (ParameterInfo parameter in parameters)
                {
                    required += parameter.IsOptional ? 0 : 1;
                }
                if (candidate.Name == methodName && values.Count >= required && values.Count <= parameters.Length)
                {
                    method = candidate;
                    break;
                }
            }
            if (method == null)
            {
                return "no public method " + typeName + "." + methodName + " taking " + values.Count + " argument(s)";
            }
            UnityEngine.Object instance = null;
            if (!method.IsStatic)
            {
                // Instance methods need a live object; static methods are invoked with null.
                instance = FindLive(type, ordinal);
                if (instance == null)
                {
                    return "no live " + typeName + (ordinal > 1 ? " #" + ordinal : "") + " in the scene";
                }
            }
            ParameterInfo[] infos = method.GetParameters();
            object[] arguments = new object[infos.Length];
            for (int i = 0; i < infos.Length; i++)
            {
                // Given values are converted to the parameter types, and missing trailing
                // arguments take their declared defaults. A bad conversion throws up to Execute.
                arguments[i] = i < values.Count ? Convert(values[i], infos[i].ParameterType) : infos[i].DefaultValue;
            }
            string call = typeName + "." + methodName + "(" + string.Join(", ", values) + ")";
            string on = instance != null ? " on " + PathOf(((Component)instance).gameObject) : "";
            object returned;
            try
            {
                // Exceptions from the method arrive wrapped. They are unwrapped and logged, which
                // also adds them to the command's error lines, and reported in the result.
                returned = method.Invoke(instance, arguments);
            }
            catch (TargetInvocationException e)
            {
                Exception inner = e.InnerException ?? e;
                Debug.LogException(inner);
                return "pressed " + call + on + ": threw " + inner.GetType().Name + ": " + inner.Message;
            }
            return "pressed " + call + on + (method.ReturnType != typeof(void) ? " -> " + Describe(returned) : "");
        }

        /// <summary>
        /// First tries an exact full name in the game assembly. Otherwise it scans the game,
        /// UnityEngine, UI and in-app browser assemblies for a matching short or full name, and the
        /// first match wins.
        /// </summary>
        private static System.Type FindType(string name)
        {
            Assembly game = typeof(LoginController).Assembly;
            System.Type type = game.GetType(name);
            if (type != null)
            {
                return type;
            }
            foreach (Assembly assembly in new[] { game, typeof(GameObject).Assembly, typeof(UnityEngine.UI.Button).Assembly, typeof(InAppBrowser).Assembly })
            {
                foreach (System.Type candidate in SafeTypes(assembly))
                {
                    if (candidate.Name == name || candidate.FullName == name)
                    {
                        return candidate;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// An assembly with types that fail to load still yields the ones that loaded.
        /// </summary>
        private static System.Type[] SafeTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return Array.FindAll(e.Types, t => t != null);
            }
        }

        // The scene's object of a type: the nth active one in hierarchy order, else (first only) any in a loaded scene (not a prefab).
        private static UnityEngine.Object FindLive(System.Type type, int ordinal)
        {
            // FindObjectsOfType skips inactive objects, so ordinal 2 with three active objects
            // returns the second one. The fallback accepts inactive components, but only those in
            // a valid scene, which leaves out assets.
            UnityEngine.Object[] active = UnityEngine.Object.FindObjectsOfType(type);
            if (ordinal >= 1 && ordinal <= active.Length)
            {
                return active[ordinal - 1];
            }
            if (ordinal != 1)
            {
                return null;
            }
            foreach (UnityEngine.Object candidate in Resources.FindObjectsOfTypeAll(type))
            {
                if (candidate is Component component && component.gameObject.scene.IsValid())
                {
                    return candidate;
                }
            }
            return null;
        }

        /// <summary>
        /// Enums parse without regard to case. A bool is true for "1" or "true" in any case and
        /// false otherwise. Other types go through ChangeType with the invariant culture, which
        /// throws on bad text.
        /// </summary>
        private static object Convert(string text, System.Type type)
        {
            if (type == typeof(string))
            {
                return text;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }
            if (type == typeof(bool))
            {
                return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        private static string Describe(object value)
        {
            // Strings are quoted, so an empty returned string shows as "".
            if (value == null)
            {
                return "null";
            }
            if (value is string text)
            {
                return "\"" + text + "\"";
            }
            return value.ToString();
        }

        // An active object by its path as the screen shows it (or the end of that path, or its name).
        private GameObject FindObject(string pathOrName)
        {
            // Slashes at either end are ignored. A match is the full path or a path ending in "/"
            // plus the text, so a bare name matches an active object of that name at any depth,
            // and the first found wins.
            string trimmed = pathOrName.Trim('/');
            foreach (Transform transform in UnityEngine.Object.FindObjectsOfType<Transform>())
            {
                string path = PathOf(transform.gameObject);
                if (path == trimmed || path.EndsWith("/" + trimmed, StringComparison.Ordinal))
                {
                    return transform.gameObject;
                }
            }
            throw new ArgumentException("no active object " + pathOrName);
        }

        private string Click(string pathOrName)
        {
            GameObject go = FindObject(pathOrName);
            // UIInput.Click reports whether anything handled the click, and the result notes it
            // when nothing did.
            bool handled = UIInput.Click(go);
            return "clicked " + PathOf(go) + (handled ? "" : " (nothing handles a click there)");
        }

        private string Type(string pathOrName, string text)
        {
            GameObject go = FindObject(pathOrName);
            TMP_InputField field = go.GetComponent<TMP_InputField>() ?? go.GetComponentInChildren<TMP_InputField>();
            if (field == null)
            {
                return PathOf(go) + " holds no input field";
            }
            // Setting text raises the field's value-changed event before onEndEdit is invoked.
            field.text = text;
            field.onEndEdit.Invoke(field.text);
            return "typed \"" + field.text + "\" into " + PathOf(field.gameObject);
        }

        private string Tap(float x, float y)
        {
            // Down and up each get their own frame, so the game sees a press and then a release.
            EngineHost.SetPointer(new Vector2(x, y), true);
            Frame();
            EngineHost.SetPointer(new Vector2(x, y), false);
            Frame();
            return "tapped (" + x.ToString(CultureInfo.InvariantCulture) + ", " + y.ToString(CultureInfo.InvariantCulture) + ")";
        }

        private string Frames(int count)
        {
            // The seconds reported are unscaled game time; in Fast mode that is the frames run
            // times FrameSeconds.
            float start = Time.unscaledTime;
            for (int i = 0; i < count && !HasQuit; i++)
            {
                Frame();
            }
            return "ran " + count + " frame(s), " + (Time.unscaledTime - start).ToString("0.##", CultureInfo.InvariantCulture) + " s; scene " + SceneManager.GetActiveScene().name;
        }

        // Frames until nothing has been pending for a while (a retry or a transition may follow a short delay), or the limit.
        private string Wait(float limitSeconds)
        {
            // idleSince is the game time the current quiet began (-1 while busy), and
            // realIdleSince is the matching wall time. Wait returns once 3.5 s of game time and
            // 0.2 s of wall time have both passed quiet. Example: in Fast mode with 0.1 s frames,
            // it settles about 35 quiet frames after the last request ends.
            double start = Time.realtimeSinceStartupAsDouble;
            double idleSince = -1;
            double realIdleSince = 0;
            int frames = 0;
            Stopwatch real = Stopwatch.StartNew();
            string what;
            while (true)
            {
                double now = Time.realtimeSinceStartupAsDouble;
                if (IsPending(out what))
                {
                    idleSince = -1;
                }
                else if (idleSince < 0)
                {
                    idleSince = now;
                    realIdleSince = real.Elapsed.TotalSeconds;
                }
                else if (now - idleSince >= SettleSeconds)
                {
                    if (real.Elapsed.TotalSeconds - realIdleSince >= SettleRealSeconds)
                    {
                        return "waited " + frames + " frame(s), " + (now - start).ToString("0.##", CultureInfo.InvariantCulture) + " s; scene " + SceneManager.GetActiveScene().name;
                    }
                    // Quiet in game time: give the other threads their wall-clock moment without running more of the game.
                    Thread.Sleep(2);
                    m_Sync.Run();
                    continue;
                }
                // Gives up at the game-time limit, or on the wall clock after the larger of the
                // limit and 30 s, or on quit, and lists whatever is still pending.
                if (now - start >= limitSeconds || real.Elapsed.TotalSeconds > Math.Max(limitSeconds, 30) || HasQuit)
                {
                    return "stopped waiting after " + frames + " frame(s), " + (now - start).ToString("0.##", CultureInfo.InvariantCulture) + " s" + (what.Length > 0 ? "; still pending: " + what : "") + "; scene " + SceneManager.GetActiveScene().name;
                }
                // A full FrameSeconds step per poll would use up the game-time limit while a real
                // request is out, so the step is capped at 0.005 s.
                if (m_Options.Fast && what.Length > 0)
                {
                    // Real HTTP is in flight: let real time pass, and about as much game time.
                    Thread.Sleep(2);
                    m_Sync.Run();
                    EngineHost.RunFrame(Math.Min(m_Options.FrameSeconds, 0.005f));
                    m_Sync.Run();
                }
                else if (m_Options.Fast)
                {
                    Frame();
                }
                else
                {
                    // Real-time mode sleeps 15 ms before each frame rather than running frames
                    // back to back.
                    Thread.Sleep(15);
                    Frame();
                }
                frames++;
            }
        }

        /// <summary>
        /// A value that parses as an integer is stored as an int, anything else as a string: 5 sets
        /// an int, 5.0 a string. It is saved at once.
        /// </summary>
        private string Pref(string key, string value)
        {
            int number;
            if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
            {
                PlayerPrefs.SetInt(key, number);
            }
            else
            {
                PlayerPrefs.SetString(key, value);
            }
            PlayerPrefs.Save();
            return "pref " + key + " = " + value;
        }

        // ---- The screen ----

        private string Screen()
        {
            // Lists texts, panels and shown axies, then drains the URL and log buffers, so each
            // screen shows only what is new since the last one. Newlines inside texts are escaped
            // to keep one line each.
            StringBuilder output = new StringBuilder();
            output.Append("scene ").Append(SceneManager.GetActiveScene().name);
            output.Append("\ntexts:");
            foreach (TMP_Text text in UnityEngine.Object.FindObjectsOfType<TMP_Text>())
            {
                if (text.isActiveAndEnabled && !string.IsNullOrEmpty(text.text))
                {
                    output.Append("\n  ").Append(PathOf(text.gameObject)).Append(": ").Append(text.text.Replace("\n", "\\n"));
                }
            }
            output.Append("\npanels:");
            foreach (Transform transform in UnityEngine.Object.FindObjectsOfType<Transform>())
            {
                if (IsShownPanel(transform.gameObject))
                {
                    output.Append("\n  ").Append(PathOf(transform.gameObject));
                }
            }
            // The axie figures the mixers draw.
            output.Append("\naxies shown:");
            foreach (AxieMixerController mixer in UnityEngine.Object.FindObjectsOfType<AxieMixerController>())
            {
                // Lists only mixers that are active and show an axie with an id.
                if (mixer.isActiveAndEnabled && mixer.axie != null && !string.IsNullOrEmpty(mixer.axie.id))
                {
                    output.Append("\n  ").Append(PathOf(mixer.gameObject)).Append(": axie ").Append(mixer.axie.id);
                    output.Append(string.IsNullOrEmpty(mixer.axie.name) ? "" : " " + mixer.axie.name).Append(" level ").Append(mixer.axie.level);
                }
            }
            lock (m_Lock)
            {
                output.Append("\nurls opened:");
                foreach (string url in m_NewUrls)
                {
                    output.Append("\n  ").Append(url);
                }
                m_NewUrls.Clear();
                output.Append("\nlog:");
                AppendCounted(output, m_NewLog, "\n  ");
                m_NewLog.Clear();
            }
            return output.ToString();
        }

        // A panel: named so, or shown and hidden through a UiPanelTransition; shown unless its CanvasGroup is faded out.
        // Lines in order, a line that comes again (an error each frame) once, with its count.
        private static void AppendCounted(StringBuilder output, List<string> lines, string prefix)
        {
            // Example: lines a, b, a give a, then a "(2 times)" line, then b.
            Dictionary<string, int> counts = new Dictionary<string, int>();
            List<string> order = new List<string>();
            foreach (string line in lines)
            {
                int count;
                counts.TryGetValue(line, out count);
                if (count == 0)
                {
                    order.Add(line);
                }
                counts[line] = count + 1;
            }
            foreach (string line in order)
            {
                output.Append(prefix).Append(line);
                if (counts[line] > 1)
                {
                    output.Append(prefix).Append("  (" + counts[line] + " times)");
                }
            }
        }

        /// <summary>
        /// Objects come from FindObjectsOfType, so only active ones reach here; a CanvasGroup alpha
        /// of 0 counts as hidden.
        /// </summary>
        private static bool IsShownPanel(GameObject go)
        {
            string name = go.name;
            if (!name.EndsWith("Panel", StringComparison.Ordinal) && !name.EndsWith("Popup", StringComparison.Ordinal) && !name.EndsWith("Modal", StringComparison.Ordinal)
                && go.GetComponent<UiPanelTransition>() == null)
            {
                return false;
            }
            CanvasGroup group = go.GetComponent<CanvasGroup>();
            return group == null || group.alpha > 0f;
        }

        // Names from the root; an object whose siblings share its name gets #n (1-based) after it.
        public static string PathOf(GameObject go)
        {
            // Example: the second of two Items under Canvas/Content gives Canvas/Content/Item#2.
            string path = null;
            for (Transform node = go.transform; node != null; node = node.parent)
            {
                path = path == null ? NameOf(node) : NameOf(node) + "/" + path;
            }
            return path;
        }

        /// <summary>
        /// Root objects never get #n, since only siblings under a shared parent are counted.
        /// </summary>
        private static string NameOf(Transform node)
        {
            Transform parent = node.parent;
            if (parent == null)
            {
                return node.name;
            }
            int index = 0;
            int count = 0;
            foreach (Transform sibling in parent)
            {
                if (sibling.name == node.name)
                {
                    count++;
                    if (sibling == node)
                    {
                        index = count;
                    }
                }
            }
            return count > 1 ? node.name + "#" + index : node.name;
        }

        // ---- The browser stand-in ----

        // GET the URL, following redirects one by one (a redirect to the game's own localhost listener is just another GET).
        private string Follow(string url)
        {
            // With no argument, follow uses the last URL the game opened. It is read under the
            // lock because OnOpenUrl can write it from another thread.
            lock (m_Lock)
            {
                url = url ?? m_LastUrl;
            }
            if (string.IsNullOrEmpty(url))
            {
                return "the game has opened no URL";
            }
            if (m_Browser == null)
            {
                // Redirects are not followed automatically, so each hop can be listed and its host
                // remapped. No proxy is used, and cookies persist across hops and follows.
                m_Browser = new HttpClient(new SocketsHttpHandler { AllowAutoRedirect = false, UseProxy = false, CookieContainer = new CookieContainer() });
                m_Browser.Timeout = TimeSpan.FromSeconds(30);
            }
            StringBuilder output = new StringBuilder();
            // Follows at most ten hops. A non-http(s) scheme ends the chain with a note instead of
            // a request.
            for (int hop = 0; hop < 10; hop++)
            {
                Uri uri = new Uri(url);
                if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                {
                    output.Append(output.Length > 0 ? "\n" : "").Append("link ").Append(url).Append(" is for an app, not a web page");
                    return output.ToString();
                }
                // The request goes to the mapped address, while the output and relative redirects
                // use the original URL.
                Uri mapped = MapHost(uri);
                HttpResponseMessage response = Await(m_Browser.GetAsync(mapped));
                output.Append(output.Length > 0 ? "\n" : "").Append("GET ").Append(url);
                if (mapped != uri)
                {
                    output.Append(" (at ").Append(mapped.Authority).Append(")");
                }
                output.Append(" -> ").Append((int)response.StatusCode);
                if ((int)response.StatusCode >= 300 && (int)response.StatusCode < 400 && response.Headers.Location != null)
                {
                    // Location may be relative, so it is resolved against the original URL of this
                    // hop.
                    url = new Uri(uri, response.Headers.Location).ToString();
                    continue;
                }
                string body = Await(response.Content.ReadAsStringAsync());
                // Style and script blocks and then any tags become spaces, whitespace is
                // collapsed, and at most 200 characters of the result are shown.
                string text = System.Text.RegularExpressions.Regex.Replace(body, "<style[^>]*>.*?</style>|<script[^>]*>.*?</script>|<[^>]+>", " ", System.Text.RegularExpressions.RegexOptions.Singleline);
                text = System.Text.RegularExpressions.Regex.Replace(text, "\\s+", " ").Trim();
                if (text.Length > 0)
                {
                    output.Append("\n  page: ").Append(text.Length > 200 ? text.Substring(0, 200) + "..." : text);
                }
                return output.ToString();
            }
            return output.Append("\ntoo many redirects").ToString();
        }

        private Uri MapHost(Uri uri)
        {
            string target;
            if (m_Options.Hosts.TryGetValue(uri.Authority, out target) || uri.IsDefaultPort && m_Options.Hosts.TryGetValue(uri.Host, out target))
            {
                UriBuilder builder = new UriBuilder(uri);
                builder.Scheme = Uri.UriSchemeHttp;
                string[] hostPort = target.Split(':');
                builder.Host = hostPort[0];
                builder.Port = hostPort.Length > 1 ? int.Parse(hostPort[1], CultureInfo.InvariantCulture) : 80;
                return builder.Uri;
            }
            return uri;
        }

        // Waits for the browser while the game keeps serving its posted work (its localhost listener answers through it).
        private T Await<T>(System.Threading.Tasks.Task<T> task)
        {
            // Polls rather than blocking. A request answered by one of the game's posted callbacks
            // would never finish if this thread stopped draining them.
            while (!task.IsCompleted)
            {
                m_Sync.Run();
                Thread.Sleep(1);
            }
            return task.GetAwaiter().GetResult();
        }
    }

    // Unity's UnitySynchronizationContext: work posted from other threads runs on the main thread during the frame.
    internal sealed class FrameSyncContext : SynchronizationContext
    {
        /// <summary>
        /// done is set only for Send, whose caller blocks on it.
        /// </summary>
        private sealed class Work
        {
            public SendOrPostCallback callback;
            public object state;
            public ManualResetEventSlim done;
        }

        /// <summary>
        /// The thread that created the context; Send runs callbacks inline only on this thread.
        /// </summary>
        private readonly int m_MainThread = Environment.CurrentManagedThreadId;
        private readonly Queue<Work> m_Queue = new Queue<Work>();

        public bool HasWork
        {
            get
            {
                lock (m_Queue)
                {
                    return m_Queue.Count > 0;
                }
            }
        }

        /// <summary>
        /// Only queues the work; it runs at the next Run, in order.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state)
        {
            lock (m_Queue)
            {
                m_Queue.Enqueue(new Work { callback = d, state = state });
            }
        }

        /// <summary>
        /// On the main thread the callback runs at once, since waiting on a queue that only this
        /// thread drains would never end. From other threads the callback is queued, and the caller
        /// blocks until Run has executed it, even if it threw.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state)
        {
            if (Environment.CurrentManagedThreadId == m_MainThread)
            {
                d(state);
                return;
            }
            Work work = new Work { callback = d, state = state, done = new ManualResetEventSlim(false) };
            lock (m_Queue)
            {
                m_Queue.Enqueue(work);
            }
            work.done.Wait();
        }

        /// <summary>
        /// Copies are this same instance, so every captured context feeds the one queue.
        /// </summary>
        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        /// <summary>
        /// Drains the queue, including work the callbacks post themselves. The lock is held only
        /// while dequeuing, so a callback can post without deadlock, and an exception is logged
        /// while the rest still runs.
        /// </summary>
        public void Run()
        {
            while (true)
            {
                Work work;
                lock (m_Queue)
                {
                    if (m_Queue.Count == 0)
                    {
                        return;
                    }
                    work = m_Queue.Dequeue();
                }
                try
                {
                    work.callback(work.state);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                finally
                {
                    if (work.done != null)
                    {
                        work.done.Set();
                    }
                }
            }
        }
    }
}
