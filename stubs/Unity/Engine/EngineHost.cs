// Stand-in for the Unity player's host side (not a Unity API): the entry points a host uses to run frames, load scenes through a callback, feed the pointer and reset everything.
using System;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        private static bool s_InFrame;
        private static Stopwatch s_RealClock;

        // Called by SceneManager.LoadScene with the scene name, after the old scene's objects are destroyed (end of frame).
        // Objects the loader makes go into the new scene; their Awake/OnEnable run once the loader returns.
        public static Action<string> SceneLoader;

        // Runs one frame: clock (+deltaSeconds, scaled by Time.timeScale for scaled time), pointer input, pending Start,
        // physics, Update, coroutines, LateUpdate, destroy, end-of-frame coroutines, destroy, scene loads.
        public static void RunFrame(float deltaSeconds)
        {
            if (s_InFrame)
            {
                throw new InvalidOperationException("EngineHost.RunFrame was called from inside a frame.");
            }
            s_InFrame = true;
            try
            {
                Time.Advance(deltaSeconds);
                Input.BeginFrame();
                Runtime.RunPendingStarts();
                PhysicsWorld.Simulate(Time.deltaTime);
                Runtime.RunUpdate();
                CoroutineScheduler.ResumeFrameWaits();
                Runtime.RunLateUpdate();
                Runtime.ProcessDestroyQueue();
                CoroutineScheduler.ResumeEndOfFrame();
                Runtime.ProcessDestroyQueue();
                Runtime.ProcessSceneLoads();
            }
            finally
            {
                s_InFrame = false;
            }
        }

        // Runs one frame with the real time elapsed since the previous call (the first call uses 1/60 s). Returns that delta.
        public static float RunFrameRealtime()
        {
            float delta;
            if (s_RealClock == null)
            {
                s_RealClock = Stopwatch.StartNew();
                delta = 1f / 60f;
            }
            else
            {
                delta = (float)s_RealClock.Elapsed.TotalSeconds;
                s_RealClock.Restart();
            }
            RunFrame(delta);
            return delta;
        }

        // Destroys every object (OnDisable/OnDestroy run), stops coroutines, forgets scenes, input, physics state and loaded
        // placeholders, and sets the clock back to zero. SceneLoader is kept.
        public static void Reset()
        {
            Runtime.ResetAll();
            PhysicsWorld.Clear();
            Physics2D.ResetSettings();
            Resources.ClearCache();
            Input.ResetState();
            Time.ResetClock();
            s_RealClock = null;
        }

        // Queues a pointer state (screen position, left button down or not). Each RunFrame applies queued moves up to the
        // next button change, so a press and a release queued together give GetMouseButtonDown in one frame and Up in the next.
        public static void SetPointer(Vector2 screenPosition, bool down)
        {
            Input.Enqueue(screenPosition, down);
        }

        // Sends OnApplicationFocus(hasFocus) to the scripts on active objects (and sets Application.isFocused).
        public static void BroadcastApplicationFocus(bool hasFocus)
        {
            Application.isFocused = hasFocus;
            Runtime.Broadcast("OnApplicationFocus", hasFocus);
        }

        // Sends OnApplicationPause(pauseStatus) to the scripts on active objects.
        public static void BroadcastApplicationPause(bool pauseStatus)
        {
            Runtime.Broadcast("OnApplicationPause", pauseStatus);
        }

        // Runs the game's [RuntimeInitializeOnLoadMethod] static methods in Unity's order; AfterSceneLoad ones run after the next scene load.
        public static void RunStartupMethods(Assembly assembly)
        {
            Runtime.RunStartupMethods(assembly);
        }

        // Makes a prefab-like template: a GameObject outside every scene (never gets script messages, not found by Find),
        // to be configured and then cloned with Object.Instantiate. Children parented under it become part of it.
        public static GameObject CreatePrefab(string name)
        {
            return new GameObject(name, new Transform(), null);
        }

        public static int RunningCoroutineCount
        {
            get { return CoroutineScheduler.runningCount; }
        }

        public static bool IsSceneLoadPending
        {
            get { return Runtime.sceneLoadPending; }
        }

        // UnityWebRequests sent whose HTTP exchange has not finished yet.
        public static int PendingWebRequestCount
        {
            get { return System.Threading.Volatile.Read(ref Networking.UnityWebRequest.s_InFlight); }
        }

        public static int PendingDestroyCount
        {
            get { return Runtime.pendingDestroyCount; }
        }
    }
}
