// Stand-in for UnityEngine's Debug and LogType (Unity engine): every line goes to Application.logMessageReceived, and to stderr when UNITY_LOG_STDERR=1.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug
    {
        private static readonly bool WriteToStderr = Environment.GetEnvironmentVariable("UNITY_LOG_STDERR") == "1";
        private static readonly object WriteLock = new object();

        public static void Log(object message)
        {
            Write(LogType.Log, message, null);
        }

        public static void Log(object message, Object context)
        {
            // The context argument is ignored in every overload here, whereas Unity uses it to
            // select the object in the Editor when the console entry is clicked.
            Write(LogType.Log, message, null);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Write(LogType.Log, string.Format(format, args), null);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message, null);
        }

        public static void LogWarning(object message, Object context)
        {
            Write(LogType.Warning, message, null);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message, null);
        }

        public static void LogError(object message, Object context)
        {
            Write(LogType.Error, message, null);
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception == null ? null : exception.GetType().Name + ": " + exception.Message, exception);
        }

        public static void LogException(Exception exception, Object context)
        {
            LogException(exception);
        }

        private static void Write(LogType type, object message, Exception exception)
        {
            string condition = message == null ? "Null" : message.ToString();
            bool hasListeners = Application.HasLogListeners;
            if (!hasListeners && !WriteToStderr)
            {
                return;
            }

            string stackTrace = exception != null ? exception.ToString() : hasListeners ? StackTraceUtility.ExtractStackTrace(3) : "";
            if (WriteToStderr)
            {
                lock (WriteLock)
                {
                    Console.Error.WriteLine(type == LogType.Log ? condition : "[" + type + "] " + condition);
                    if (exception != null)
                    {
                        Console.Error.WriteLine(stackTrace);
                    }
                }
            }
            if (hasListeners)
            {
                Application.CallLogCallback(condition, stackTrace, type);
            }
        }
    }

    public static class StackTraceUtility
    {
        public static string ExtractStackTrace()
        {
            return ExtractStackTrace(2);
        }

        internal static string ExtractStackTrace(int skipFrames)
        {
            return new System.Diagnostics.StackTrace(skipFrames, true).ToString();
        }
    }
}
