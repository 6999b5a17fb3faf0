// Stand-in for Jotunn's Logger and Main: log lines go to the console and to OnLog listeners.
using System;

namespace Jotunn;

public static class Main
{
    public const string ModGuid = "com.jotunn.jotunn";
}

public static class Logger
{
    public static event Action<string, string> OnLog; // host/test-facing: (level, text)

    public static void LogInfo(object data) => Log("Info", data);
    public static void LogWarning(object data) => Log("Warning", data);
    public static void LogError(object data) => Log("Error", data);

    private static void Log(string level, object data)
    {
        string text = data?.ToString() ?? "null";
        System.Console.Out.WriteLine("[" + level + "] " + text);
        OnLog?.Invoke(level, text);
    }
}
