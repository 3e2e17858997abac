using System;
using System.Diagnostics;
using System.IO;

namespace RootsAndRemedies.Tests;

/// <summary>
/// Starts the host program as a user does, in a run folder of its own, types the lines into it and
/// returns everything it printed.
/// </summary>
internal static class HostRun
{
    internal static string Run(string[] lines, string arguments = "", Action<string> prepare = null, Action<string> inspect = null)
    {
        var folder = Path.Combine(Path.GetTempPath(), "rnr-host-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        prepare?.Invoke(folder);
        var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\" " + arguments)
        {
            WorkingDirectory = folder,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        using var host = Process.Start(start)!;
        var error = host.StandardError.ReadToEndAsync();
        var output = host.StandardOutput.ReadToEndAsync();
        foreach (var line in lines) host.StandardInput.WriteLine(line);
        host.StandardInput.WriteLine("/quit");
        host.StandardInput.Close();
        if (!host.WaitForExit(120_000)) { host.Kill(); throw new TimeoutException("The host did not end."); }
        inspect?.Invoke(folder);
        Directory.Delete(folder, true);
        return output.Result + error.Result;
    }

    /// <summary>Writes a config file of the plug-in before the host starts (under "server", that of a client's server).</summary>
    internal static Action<string> Config(string text, string under = "BepInEx/config") => folder =>
    {
        Directory.CreateDirectory(Path.Combine(folder, under));
        File.WriteAllText(Path.Combine(folder, under, "pl.rootsandremedies.foods.cfg"), text);
    };
}
