// Stand-in for the maker's Elements.Core library: only what Program.cs calls.
namespace Elements.Core;

public static class UniLog
{
    public static event Action<string> OnLog, OnWarning, OnError;

    public static void Log(string msg) => OnLog?.Invoke(msg);

    public static void Error(string msg, bool stackTrace) => OnError?.Invoke(msg);
}

public static class UID
{
    /// <summary>Identifies this machine.</summary>
    public static string Compute() => Environment.MachineName;
}
