// Stand-in for the BepInEx loader's log sources (BepInEx.Logging.ManualLogSource).
using System;

namespace BepInEx.Logging;

public class ManualLogSource
{
    public ManualLogSource(string sourceName) => SourceName = sourceName;

    public string SourceName { get; }

    public void LogInfo(object data) => Write("Info   ", data);
    public void LogWarning(object data) => Write("Warning", data);
    public void LogError(object data) => Write("Error  ", data);

    /// <summary>
    /// This writes straight to standard output, while BepInEx hands entries to its log listeners.
    /// </summary>
    private void Write(string level, object data) => Console.Out.WriteLine($"[{level}:{SourceName}] {data}");
}
