using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace BlackBoxReborn.Tests;

/// <summary>Runs the stand-in host program in a game folder of its own and returns what it printed.</summary>
internal static class Host
{
    public static string NewFolder() => Directory.CreateTempSubdirectory("blackbox").FullName;

    public static string Play(string script, string folder = null)
    {
        var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "Host.dll")}\"")
        {
            WorkingDirectory = folder ?? NewFolder(),
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        using var process = Process.Start(start)!;
        process.StandardInput.Write(script.Replace("; ", "\n") + "\n");
        process.StandardInput.Close();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output;
    }

    /// <summary>The screens' lines joined with " | ", so that neighbours can be asserted together.</summary>
    public static string Texts(string output) =>
        string.Join(" | ", output.Split('\n').Select(l => l.Trim()).Where(l => l != ""));

    /// <summary>Each `screen` of the output, its lines joined with " | ".</summary>
    public static string[] Screens(string output) =>
        output.Split("canvas BlackBoxPanel").Skip(1).Select(s => Texts("canvas BlackBoxPanel" + s)).ToArray();

    public static string ConfigPath(string folder) => Path.Combine(folder, "BepInEx", "config", "pelrivo.BlackBoxReborn.cfg");

    /// <summary>A game folder whose config file, written by a first start, has these edits.</summary>
    public static string Configured(params string[] edits)
    {
        var folder = NewFolder();
        Play("", folder);
        var path = ConfigPath(folder);
        var text = File.ReadAllText(path);
        foreach (var edit in edits)
            text = Regex.Replace(text, $"(?m)^{edit[..edit.IndexOf(' ')]} = .*$", edit);
        File.WriteAllText(path, text);
        return folder;
    }
}
