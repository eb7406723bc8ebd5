/*
 * xUnit tests drive the game's sign-in flows end to end against a local GameServer: all but one
 * test open a Play, send it text commands such as press, wait, follow and screen, and check both
 * the screen dump it returns and the server's World. Every read or change of World here happens
 * inside lock (World), and a test may move World.Clock or change client settings to steer the
 * server. Restart boots a second GameHost on the same PlayerPrefs file to act as a later run of
 * the game. The helpers at the end play the player's other tools: a browser following links, a
 * phone calling the server, QR screenshots written as PNG files, and the file dialog's answer
 * passed through an environment variable.
 */
using System;
using System.Buffers.Binary;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using GameStart;
using UnityEngine;
using Xunit;
using ZXing;
using ZXing.Common;
using ZXing.Rendering;

public class SignInTests
{
    /// <summary>
    /// The launcher token the server accepts for the seeded player; the launch test signs in with
    /// it, and the wrong-state case sends it so that only the state can cause the 400.
    /// </summary>
    const string SeededLauncherToken = "launcher-token-player-0001";

    [Fact]
    public void StoreLoginReachesTheLobbyAndLogsOut()
    {
        // SignIn returns the text of the step that reached the lobby, so the scene check works on
        // its result directly.
        using (Play play = new Play())
        {
            Assert.Contains("scene Lobby", play.SignIn());
            string lobby = play.Do("screen");
            Assert.Contains("playerName: Lunacian", lobby);
            Assert.Contains("gemCount: 300", lobby);
            Assert.Contains("axieMixers[0]: axie 1001 Brutus", lobby);

            // Logout has to land on MainMenu after the wait, which shows the lobby's sign-out path
            // ends the scene and not only the session.
            play.Do("press AxieSettingController.Logout");
            Assert.Contains("scene MainMenu", play.Do("wait"));
        }
    }

    [Fact]
    public void StoreLoginIgnoresAnAnswerWithAnotherStateAndShowsTheErrorPanelForARefusedToken()
    {
        using (Play play = new Play())
        {
            // The store login URL is read from the opened-URLs part of the screen; its state names
            // the game's own callback, which the test then calls directly as the browser would.
            play.Do("press LoginController.SignInSSO");
            play.Do("wait");
            string storeLogin = LastOpenedUrl(play.Do("screen"));
            string callback = CallbackOf(storeLogin);

            // A correct token with a foreign state must get a 400 from the game's listener and
            // leave the connecting panel up, so the game keeps waiting for the real answer.
            Assert.Contains("-> 400", play.Do("follow " + callback + "?state=another-state&accountTokenId=" + SeededLauncherToken));
            play.Do("wait");
            Assert.Contains("connectingPanel", play.Do("screen"));

            // The right state with an unknown token reaches the server, which refuses it; the game
            // must drop back to MainMenu with the generic error and create no session.
            play.Do("follow " + callback + "?state=" + Query(storeLogin, "state") + "&accountTokenId=not-a-token-of-this-server");
            play.Do("wait");
            string screen = play.Do("screen");
            Assert.Contains("scene MainMenu", screen);
            Assert.Contains("errorPanel/Error_Message: Something went wrong.", screen);
            lock (play.Server.World)
            {
                Assert.Empty(play.Server.World.Sessions);
            }
        }
    }

    [Fact]
    public void ContinueSignsInWithTheTokenAnEarlierRunKept()
    {
        using (Play play = new Play())
        {
            play.SignIn();
            // The token the first run saved in PlayerPrefs; Restart reads the same prefs file, so
            // the Continue button can use it.
            string kept = PlayerPrefs.GetString("accessToken");

            GameHost game = Restart();
            Assert.True(UnityEngine.Object.FindObjectOfType<LoginController>().continueButton.gameObject.activeSelf);
            game.Execute("press LoginController.Continue");
            Assert.Contains("scene Lobby", game.Execute("wait"));
            Assert.Contains("playerName: Lunacian", game.Execute("screen"));
            lock (play.Server.World)
            {
                // Two sessions, the first run's and the one Continue made, yet only one has status
                // 1, and the kept token still maps to the seeded player.
                Assert.Equal(2, play.Server.World.Sessions.Count);
                Assert.Single(play.Server.World.Sessions.Values, session => session.status == 1);
                Assert.Equal(play.Server.World.PlayerId, play.Server.World.Tokens[kept]);
            }
        }
    }

    [Fact]
    public void ContinueWithARefusedTokenFallsBackToTheStoreLogin()
    {
        using (Play play = new Play())
        {
            // A token the server never issued is put in the prefs before the restart, so Continue
            // must fail and open the store login instead.
            play.Do("pref accessToken token-from-another-server-0001");
            GameHost game = Restart();
            game.Execute("press LoginController.Continue");
            game.Execute("wait");
            Assert.Contains("/auth/login?state=", game.Execute("screen"));
            // With no URL, follow opens the last opened one, here the store login, which then
            // completes normally.
            game.Execute("follow");
            Assert.Contains("scene Lobby", game.Execute("wait"));
        }
    }

    // The launcher starts the game with "-token X": the start takes the player's command line as the Unity player does.
    [Fact]
    public void MavisHubLaunchSignsInByItself()
    {
        // A fresh prefs file for the child process; it is removed in finally even when an
        // assertion fails.
        string prefs = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N") + ".json");
        File.WriteAllText(prefs, "{\"LOCALHOST\": 1}");
        try
        {
            using (GameServer server = GameServer.Start())
            {
                // Standard input and output are redirected so the test can send commands to the
                // game and read its screen text.
                ProcessStartInfo launch = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
                foreach (string arg in new[] { Path.Combine(AppContext.BaseDirectory, "Start.dll"), "--prefs", prefs, "--fast", "-token", SeededLauncherToken })
                {
                    launch.ArgumentList.Add(arg);
                }
                string output;
                using (Process game = Process.Start(launch))
                {
                    // Closing standard input after quit ends the command stream for the child.
                    game.StandardInput.Write("wait\nscreen\nquit\n");
                    game.StandardInput.Close();
                    // Reading all output before WaitForExit keeps the child from blocking on a
                    // full output pipe while the test waits for it to exit.
                    output = game.StandardOutput.ReadToEnd();
                    game.WaitForExit();
                }
                Assert.Contains("scene Lobby", output);
                Assert.Contains("playerName: Lunacian", output);
                lock (server.World)
                {
                    // One active session for the seeded wallet proves the -token argument alone
                    // signed the player in.
                    Assert.Single(server.World.Sessions.Values, session => session.status == 1 && session.accountWalletID == server.World.PlayerId);
                }
            }
        }
        finally
        {
            File.Delete(prefs);
        }
    }

    // This build is no mobile one: the scan button is off (SupportsScanQrUi) and the scanner turns to mobile builds only; each
    // kind of payload is then handed on as the scanner hands it.
    [Fact]
    public void ScannedLoginQrPayloadsSignIn()
    {
        using (Play play = new Play())
        {
            // Both presses happen on a desktop build, so the scanner must only report that
            // scanning is for mobile builds.
            play.Do("press LoginController.ShowScanQr");
            play.Do("press MobileQrLoginScanner.StartScan");
            Assert.Contains("statusText: QR scanning is available on mobile builds.", play.Do("screen"));

            string handoffCode;
            string skyMavisToken;
            string accountToken;
            // The three credentials are minted straight on the server, one of each kind a Login QR
            // can carry.
            lock (play.Server.World)
            {
                handoffCode = play.Server.World.CreateHandoff(play.Server.World.Player).code;
                skyMavisToken = play.Server.World.IssueSkyMavisAccessToken(play.Server.World.Player);
                accountToken = play.Server.World.IssueToken(play.Server.World.Player);
            }
            // Each payload goes through the same LoginController entry the scanner would call, and
            // the player logs out between them so the next one starts from MainMenu.
            foreach (string payload in new[] { "CompleteQrHandoffCode " + handoffCode, "CompleteQrSkyMavisAccessToken " + skyMavisToken, "CompleteQrAccountToken " + accountToken })
            {
                play.Do("press LoginController." + payload);
                Assert.Contains("scene Lobby", play.Do("wait"));
                Assert.Contains("playerName: Lunacian", play.Do("screen"));
                play.Do("press AxieSettingController.Logout");
                Assert.Contains("scene MainMenu", play.Do("wait"));
            }
            lock (play.Server.World)
            {
                Assert.True(play.Server.World.Handoffs[handoffCode].used);
                // Three sessions, one per payload, and the handoff code is marked used after its
                // single sign-in.
                Assert.Equal(3, play.Server.World.Sessions.Count);
            }
        }
    }

    [Fact]
    public void RefusedLoginQrPayloadsShowTheirErrors()
    {
        using (Play play = new Play())
        {
            string usedCode;
            string skyMavisToken;
            // Each credential is made unusable in its own way: the handoff is taken once so its
            // code is spent, and the Sky Mavis token is removed from Tokens right after issue.
            lock (play.Server.World)
            {
                usedCode = play.Server.World.CreateHandoff(play.Server.World.Player).code;
                play.Server.World.TakeHandoff(usedCode);
                skyMavisToken = play.Server.World.IssueSkyMavisAccessToken(play.Server.World.Player);
                play.Server.World.Tokens.Remove(skyMavisToken);
            }

            // An account token the server never issued gives the QR-specific message telling the
            // player to make a new QR.
            play.Do("press LoginController.CompleteQrAccountToken unknown-account-token-0001");
            play.Do("wait");
            Assert.Contains("errorPanel/Error_Message: This Login QR could not be verified. Log in on your phone and generate a new QR.", play.Do("screen"));

            // A removed Sky Mavis token gives only the generic error, unlike the account token
            // case.
            play.Do("press LoginController.CompleteQrSkyMavisAccessToken " + skyMavisToken);
            play.Do("wait");
            Assert.Contains("errorPanel/Error_Message: Something went wrong.", play.Do("screen"));

            // A used handoff code falls back to the store login.
            play.Do("press LoginController.CompleteQrHandoffCode " + usedCode);
            play.Do("wait");
            string screen = play.Do("screen");
            // The spent code is refused with result 2, and the game then opens the store login
            // instead of showing an error.
            Assert.Contains("consume rejected | result=2", screen);
            Assert.Contains("/auth/login?state=", screen);
            lock (play.Server.World)
            {
                Assert.Empty(play.Server.World.Sessions);
            }
        }
    }

    [Fact]
    public void UploadedLoginQrScreenshotSignsIn()
    {
        using (Play play = new Play())
        {
            string token;
            lock (play.Server.World)
            {
                // A fresh account token, written into the QR screenshot the file dialog will
                // return.
                token = play.Server.World.IssueToken(play.Server.World.Player);
            }
            using (ChosenFile file = new ChosenFile(QrPng(token)))
            {
                play.Do("press LoginController.ShowUploadQr");
                Assert.Contains("statusText: PNG or JPEG, up to 10 MB. Keep your Login QR private.", play.Do("screen"));
                play.Do("press DesktopQrLoginImporter.ChooseImage");
                // The QR is decoded on another thread in real time, so WaitFor polls instead of
                // relying on a single wait.
                Assert.Contains("scene Lobby", WaitFor(play, "playerName: Lunacian"));
            }
            lock (play.Server.World)
            {
                Assert.Single(play.Server.World.Sessions.Values, session => session.status == 1 && session.accountWalletID == play.Server.World.PlayerId);
            }
        }
    }

    [Fact]
    public void UploadedFilesThatHoldNoLoginQrShowTheirErrorInTheModal()
    {
        using (Play play = new Play())
        {
            play.Do("press LoginController.ShowUploadQr");
            // GetTempFileName creates the file; ChosenFile deletes it once its case is done.
            string text = Path.GetTempFileName();
            File.WriteAllText(text, "accountTokenId=" + SeededLauncherToken);
            // Each case pairs the dialog's answer with the status text expected: null for a
            // cancelled dialog, a text file that only looks like a token, a blank 64 by 64 image
            // of all-zero RGBA pixels, and a QR holding a store URL rather than a Login QR.
            string[][] cases =
            {
                new[] { null, "No image selected. Choose your Login QR screenshot to continue." },
                new[] { text, "Choose a valid PNG or JPEG screenshot." },
                new[] { Png(64, 64, new byte[64 * 64 * 4]), "No QR code found. Crop around the Login QR and try again." },
                new[] { QrPng("https://www.game-store.example/login?handoffCode=abcdef"), "Use AxieQuest Settings > Login QR on your phone, then select its screenshot." },
            };
            // Every case must keep the import modal open with its message, so the player can try
            // again without reopening it.
            foreach (string[] chosen in cases)
            {
                using (new ChosenFile(chosen[0]))
                {
                    play.Do("press DesktopQrLoginImporter.ChooseImage");
                    string screen = WaitFor(play, "statusText: " + chosen[1]);
                    Assert.Contains("statusText: " + chosen[1], screen);
                    Assert.Contains("importModal", screen);
                }
            }
            // After Close, no DesktopQrLoginImporter element may remain on screen, and none of the
            // cases made a session.
            play.Do("press DesktopQrLoginImporter.Close");
            play.Do("wait");
            Assert.DoesNotContain("DesktopQrLoginImporter/", play.Do("screen"));
            lock (play.Server.World)
            {
                Assert.Empty(play.Server.World.Sessions);
            }
        }
    }

    [Fact]
    public void CopiedLoginLinkSignsIn()
    {
        using (Play play = new Play())
        {
            play.Do("press LoginController.ShowCopyLoginLink");
            play.Do("wait");
            Assert.Contains("copyLoginLinkModal", play.Do("screen"));
            // The link is read from the modal's input field, and the same text must also be on the
            // system clipboard.
            string link = UnityEngine.Object.FindObjectOfType<LoginController>().copyLoginLinkInput.text;
            Assert.StartsWith("http://localhost:8088/auth/login?state=", link);
            Assert.Equal(link, GUIUtility.systemCopyBuffer);

            // Following the copied link finishes the login as if the player had pasted it into a
            // browser.
            play.Do("follow " + link);
            Assert.Contains("scene Lobby", play.Do("wait"));
        }
    }

    // The Mavis ID button: SignInSSO(callback) is Auth with a new uuid (a button cannot pass the callback, which it ignores).
    [Fact]
    public void MavisIdLoginReachesTheLobby()
    {
        using (Play play = new Play())
        {
            // Not running in the background, the game goes on while the browser login is open.
            Application.runInBackground = false;
            System.Threading.Tasks.Task<string> press = System.Threading.Tasks.Task.Run(() => play.Do("press MavisIdController.Auth " + Guid.NewGuid()));
            Assert.True(press.Wait(TimeSpan.FromSeconds(10)));
            play.Do("wait");
            Assert.Contains("https://athena.skymavis.com/oauth2/auth?response_type=code", play.Do("screen"));
            play.Do("follow");
            Assert.Contains("scene Lobby", play.Do("wait"));
            Assert.Contains("playerName: Lunacian", play.Do("screen"));
            lock (play.Server.World)
            {
                // The code exchange leaves no auth codes behind, and the only session is the one
                // the client now keeps as its session id.
                Assert.Empty(play.Server.World.AuthCodes);
                Assert.Equal(AxieSessionHelper.GetSessionId(), Assert.Single(play.Server.World.Sessions.Values).id);
            }
        }
    }

    [Fact]
    public void RoninWalletMobileLoginPollsUntilTheWalletApproves()
    {
        using (Play play = new Play())
        {
            play.Do("press LoginController.SignInSSO");
            play.Do("wait");
            string storeLogin = LastOpenedUrl(play.Do("screen"));
            // The bridge message hands the pending store login over to wallet polling; the wait of
            // one second lets the game open the wallet connect page.
            play.Do("press SSOController.HandleInAppBrowserBridgeMessage " + WalletPollingBridgeMessage(storeLogin));
            play.Do("wait 1");
            string wallet = LastOpenedUrl(play.Do("screen"));
            Assert.Contains("/wallet/connect?session=", wallet);

            // Following the wallet page approves the connection, and the next polls then take the
            // game to the lobby.
            Assert.Contains("Connected ronin:", play.Do("follow"));
            Assert.Contains("scene Lobby", play.Do("wait"));
            lock (play.Server.World)
            {
                // One wallet login exists, and it carries the same state the store login was
                // opened with.
                World.WalletLogin login = Assert.Single(play.Server.World.WalletLogins.Values);
                Assert.Equal(Query(storeLogin, "state"), login.state);
                Assert.Single(play.Server.World.Sessions.Values, session => session.status == 1);
            }
        }
    }

    [Fact]
    public void RoninWalletMobileLoginRefusesAnotherStateAndEndsWhenExpired()
    {
        using (Play play = new Play())
        {
            play.Do("press LoginController.SignInSSO");
            play.Do("wait");
            string storeLogin = LastOpenedUrl(play.Do("screen"));

            // Adding x after state= makes the state differ from the one the game sent, so the
            // message must be rejected and no wallet login recorded.
            play.Do("press SSOController.HandleInAppBrowserBridgeMessage " + WalletPollingBridgeMessage(storeLogin.Replace("state=", "state=x")));
            Assert.Contains("Rejected wallet polling auth bridge message.", play.Do("screen"));
            lock (play.Server.World)
            {
                Assert.Empty(play.Server.World.WalletLogins);
            }

            play.Do("press SSOController.HandleInAppBrowserBridgeMessage " + WalletPollingBridgeMessage(storeLogin));
            play.Do("wait 1");
            lock (play.Server.World)
            {
                // Moving the server clock six minutes ahead makes the pending wallet login expired
                // at the next poll.
                play.Server.World.Clock = () => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + 6 * 60 * 1000;
            }
            play.Do("wait");
            string screen = play.Do("screen");
            // Expiry ends the polling with the server-down panel and a return to MainMenu.
            Assert.Contains("status=expired", screen);
            Assert.Contains("serverDownPanel", screen);
            Assert.Contains("scene MainMenu", screen);
        }
    }

    [Fact]
    public void CancelledLoginSignsNobodyInAndLogoutForgetsTheKeptToken()
    {
        using (Play play = new Play())
        {
            play.Do("press LoginController.SignInSSO");
            play.Do("wait");
            // Cancel must take the player back to the login panel at once, without waiting for the
            // browser.
            play.Do("press LoginController.CancelLogin");
            string screen = play.Do("screen");
            Assert.DoesNotContain("connectingPanel", screen);
            Assert.Contains("loginPanel", screen);
            // Following the store login after cancelling returns an error page and signs nobody
            // in.
            Assert.Contains("error:", play.Do("follow"));
            lock (play.Server.World)
            {
                Assert.Empty(play.Server.World.Sessions);
            }

            // The Ronin Wallet button goes the store login's way.
            play.Do("press LoginController.InitiateRoninWalletLogin");
            play.Do("wait");
            play.Do("follow");
            Assert.Contains("scene Lobby", play.Do("wait"));

            // The restart loads the token kept by the wallet sign-in, so Logout has a kept token
            // to forget.
            GameHost game = Restart();
            game.Execute("press LoginController.Logout");
            LoginController login = UnityEngine.Object.FindObjectOfType<LoginController>();
            // Logout must remove the kept token and switch the buttons back, so a later start
            // offers login and not Continue.
            Assert.False(PlayerPrefs.HasKey("accessToken"));
            Assert.True(login.loginButton.gameObject.activeSelf);
            Assert.False(login.continueButton.gameObject.activeSelf);
        }
    }

    [Fact]
    public void LoginQrShowsTheTokenAndClosingItReturnsToLoginOnceAnotherDeviceSignedIn()
    {
        using (Play play = new Play())
        {
            play.SignIn();
            play.Do("press AxieSettingController.ShowLoginQr");
            Assert.Contains("qrCodePanel", play.Do("screen"));
            // The QR image is decoded from the sprite's texture and must hold exactly the kept
            // access token.
            string shown = ReadQr(UnityEngine.Object.FindObjectOfType<AxieSettingController>().qrCodeImage.sprite.texture);
            Assert.Equal(PlayerPrefs.GetString("accessToken"), shown);

            // Closing the QR while the session is still the game's own must leave the player in
            // the lobby.
            play.Do("press AxieSettingController.CloseLoginQr");
            Assert.Contains("scene Lobby", play.Do("wait"));

            // Once the token is used on another device, closing the QR again must send the game
            // back to MainMenu.
            SignInOnAnotherDevice(shown);
            play.Do("press AxieSettingController.ShowLoginQr");
            play.Do("press AxieSettingController.CloseLoginQr");
            string back = play.Do("wait");
            Assert.Contains("scene MainMenu", back);
        }
    }

    // The lobby checks the session a minute after the sign-in (by the server's login date), then every minute.
    [Fact]
    public void LobbyReturnsToLoginOnceTheServerEndsTheSession()
    {
        using (Play play = new Play())
        {
            lock (play.Server.World)
            {
                // The server clock runs 50 seconds behind during the sign-in, so the first session
                // check falls about 10 seconds after it instead of a full minute.
                play.Server.World.Clock = () => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - 50 * 1000;
            }
            play.SignIn();
            long due;
            lock (play.Server.World)
            {
                play.Server.World.Clock = () => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                // Example: with a login date of 1,000,000 ms the check is due at 1,060,000 ms; the
                // clock is restored first so later server replies use real time.
                due = play.Server.World.Player.AccountStat.lastLoginDate + 60 * 1000;
            }
            SignInOnAnotherDevice(PlayerPrefs.GetString("accessToken"));
            // Just after the other device signs in, the lobby must still be shown because no check
            // is due yet.
            Assert.Contains("scene Lobby", play.Do("wait 1"));

            // Sleeps until half a second past the due time, or not at all when that time has
            // already passed, so the next wait sees the check's result.
            Thread.Sleep((int)Math.Max(0, due - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + 500));
            Assert.Contains("scene MainMenu", play.Do("wait"));
        }
    }

    [Fact]
    public void SettingsGateShowsNeedUpdateAndMaintenanceUnlessBypassed()
    {
        using (Play play = new Play())
        {
            // MIN_VERSION above the build's version must stop the sign-in before any store login
            // URL opens.
            SetSetting(play, ClientSettingConstants.MIN_VERSION, "101");
            play.Do("press LoginController.SignInSSO");
            play.Do("wait");
            string screen = play.Do("screen");
            Assert.Contains("needUpdatePanel", screen);
            Assert.DoesNotContain("/auth/login", screen);

            // MIN_VERSION is lowered first, so the maintenance flag alone decides the next
            // attempt.
            SetSetting(play, ClientSettingConstants.MIN_VERSION, "100");
            SetSetting(play, ClientSettingConstants.MAINTENANCE, "1");
            play.Do("press LoginController.SignInSSO");
            play.Do("wait");
            screen = play.Do("screen");
            Assert.Contains("maintenancePanel/maintenanceMsgText: The game is under maintenance. Please come back later.", screen);
            Assert.DoesNotContain("/auth/login", screen);

            // The BYPASS_MAINTENANCE pref lets the login go on while maintenance is still set.
            play.Do("pref BYPASS_MAINTENANCE 1");
            play.Do("press LoginController.SignInSSO");
            play.Do("wait");
            play.Do("follow");
            Assert.Contains("scene Lobby", play.Do("wait"));
        }
    }

    // ---- What the player's other tools do ----

    // Frames until the screen shows the text: the game decodes a QR on another thread, in real time, which "wait" does not see.
    static string WaitFor(Play play, string text)
    {
        // Stops at 20 seconds of real time and returns the last screen even without the text,
        // leaving the caller's assertion to report the failure.
        Stopwatch real = Stopwatch.StartNew();
        string screen = play.Do("screen");
        while (!screen.Contains(text) && real.Elapsed.TotalSeconds < 20)
        {
            Thread.Sleep(20);
            // Each round also advances the game by half a second of game time so its frames run
            // while the decoder thread works.
            play.Do("wait 0.5");
            screen = play.Do("screen");
        }
        return screen;
    }

    // The player quits and starts the game again (same PlayerPrefs, same server).
    static GameHost Restart()
    {
        // Options from an empty command line, pointed at the prefs file the running game uses, so
        // saved values such as the access token carry over.
        HostOptions options = HostOptions.Parse(new string[0]);
        options.PlayerPrefsPath = PlayerPrefs.FilePath;
        options.Fast = true;
        return GameHost.Boot(options);
    }

    // Another device (a phone scanning the Login QR) signs the account in with the token, as the game calls the server.
    static void SignInOnAnotherDevice(string accountToken)
    {
        using (HttpClient phone = new HttpClient())
        {
            // Calls the game services endpoint for account-by-token on the default port; Result
            // blocks until the answer arrives, and resultCode "0" is taken as accepted.
            string answer = phone.GetStringAsync("http://127.0.0.1:" + GameServer.DefaultPort + GameServer.GameServicesPath
                + GameServer.ApiConstant("GET_ACCOUNT_BY_TOKEN_SERVICE_NAME") + "?accessToken=" + Uri.EscapeDataString(accountToken)).Result;
            Assert.Contains("\"resultCode\":\"0\"", answer);
        }
    }

    // What the store page, shown in the wallet's in-app browser, posts to the game to hand its login over to wallet polling.
    static string WalletPollingBridgeMessage(string storeLogin)
    {
        // The page keeps the store login's scheme, host and path, its state, and the in-app and
        // wallet-poll flags; other query parameters are dropped.
        string page = new Uri(storeLogin).GetLeftPart(UriPartial.Path) + "?state=" + Query(storeLogin, "state") + "&inApp=1&walletPoll=1";
        // The page URL is base64url-encoded without padding: + becomes -, / becomes _ and trailing
        // = are removed.
        return "axq.startWalletPolling:" + Convert.ToBase64String(Encoding.UTF8.GetBytes(page)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }

    static void SetSetting(Play play, string name, string value)
    {
        lock (play.Server.World)
        {
            // Find returns null for an unknown setting name, so the assignment then throws a
            // NullReferenceException.
            play.Server.World.ClientSettings.items.Find(setting => setting.name == name).value = value;
        }
    }

    static string LastOpenedUrl(string screen)
    {
        // Takes the screen text from "urls opened:" up to the next log section and splits it into
        // lines; without that heading IndexOf gives -1 and Substring throws.
        string[] urls = screen.Substring(screen.IndexOf("urls opened:", StringComparison.Ordinal)).Split("\nlog:")[0].Split('\n');
        // The last line is the most recently opened URL.
        return urls[urls.Length - 1].Trim();
    }

    static string Query(string url, string key)
    {
        return HttpUtility.ParseQueryString(new Uri(url).Query)[key];
    }

    // The game's own listener, named in the state the game sent.
    static string CallbackOf(string url)
    {
        // The state is base64url JSON; the replaces turn it back into standard base64.
        string state = Query(url, "state").Replace('-', '+').Replace('_', '/');
        // Pads to a multiple of four: a length of 10 gives (4 - 2) % 4 = 2 equals signs, a length
        // of 12 gives (4 - 0) % 4 = 0.
        string json = Encoding.UTF8.GetString(Convert.FromBase64String(state.PadRight(state.Length + (4 - state.Length % 4) % 4, '=')));
        // Captures the redirectUri value; with no match the empty string is returned.
        return Regex.Match(json, "\"redirectUri\":\"([^\"]+)\"").Groups[1].Value;
    }

    static string ReadQr(Texture2D texture)
    {
        return new QrImageDecoder().Decode(texture.GetPixels32(), texture.width, texture.height).Text;
    }

    // A screenshot of a QR code: a PNG file.
    static string QrPng(string text)
    {
        // A 240 by 240 QR with a 2-module margin, big enough for the game's decoder to read.
        PixelData qr = new BarcodeWriterPixelData { Format = BarcodeFormat.QR_CODE, Options = new EncodingOptions { Width = 240, Height = 240, Margin = 2 } }.Write(text);
        return Png(qr.Width, qr.Height, qr.Pixels);
    }

    /// <summary>
    /// Writes an uncompressed-filter RGBA PNG; rgba must hold width * height * 4 bytes, for example
    /// 16,384 for 64 by 64.
    /// </summary>
    static string Png(int width, int height, byte[] rgba)
    {
        MemoryStream rows = new MemoryStream();
        // leaveOpen keeps rows usable after the ZLibStream is disposed, and that disposal flushes
        // the last compressed bytes.
        using (ZLibStream zlib = new ZLibStream(rows, CompressionLevel.Fastest, true))
        {
            for (int y = 0; y < height; y++)
            {
                // Each scanline starts with filter type 0, so its bytes are stored as given.
                zlib.WriteByte(0);
                zlib.Write(rgba, y * width * 4, width * 4);
            }
        }
        // IHDR holds width and height big-endian, bit depth 8 and colour type 6, which PNG defines
        // as RGBA; compression, filter and interlace stay 0.
        byte[] header = new byte[13];
        BinaryPrimitives.WriteInt32BigEndian(header, width);
        BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
        header[8] = 8;
        header[9] = 6;
        string path = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N") + ".png");
        // PNG signature first, then the header, the image data and the closing IEND chunk, in the
        // order PNG requires.
        using (FileStream file = File.Create(path))
        {
            file.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            PngChunk(file, "IHDR", header);
            PngChunk(file, "IDAT", rows.ToArray());
            PngChunk(file, "IEND", new byte[0]);
        }
        return path;
    }

    static void PngChunk(Stream stream, string type, byte[] data)
    {
        // The CRC covers the chunk type and data, but not the length field, so both are gathered
        // in one buffer.
        byte[] typed = new byte[4 + data.Length];
        Encoding.ASCII.GetBytes(type).CopyTo(typed, 0);
        data.CopyTo(typed, 4);
        // Standard CRC-32 as PNG uses it: start at all ones, process each byte bit by bit with the
        // reflected polynomial, complement at the end.
        uint crc = 0xFFFFFFFF;
        foreach (byte value in typed)
        {
            crc ^= value;
            for (int bit = 0; bit < 8; bit++)
            {
                crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
        }
        // The length counts only the data bytes; IEND's is 0.
        byte[] number = new byte[4];
        BinaryPrimitives.WriteInt32BigEndian(number, data.Length);
        stream.Write(number);
        stream.Write(typed);
        BinaryPrimitives.WriteUInt32BigEndian(number, ~crc);
        stream.Write(number);
    }

    // The file the open-file dialog returns (null: the player cancels it); deleted afterwards.
    sealed class ChosenFile : IDisposable
    {
        /// <summary>
        /// The chosen path, or null for a cancelled dialog; it is the file deleted on Dispose.
        /// </summary>
        readonly string path;

        public ChosenFile(string path)
        {
            this.path = path;
            // UNITY_QR_FILE is process-wide, so only one ChosenFile should be alive at a time.
            Environment.SetEnvironmentVariable("UNITY_QR_FILE", path);
        }

        public void Dispose()
        {
            // Clearing the variable first means a later ChooseImage sees no file even if deleting
            // this one throws.
            Environment.SetEnvironmentVariable("UNITY_QR_FILE", null);
            if (path != null)
            {
                File.Delete(path);
            }
        }
    }
}
