/*
 * Finds the game's install folder under local application data and the game's running processes. A
 * process counts as the game when its name starts with "FiveM" and also contains "GTAProcess",
 * ignoring case. GameProcs returns the matching Process objects without disposing them, and Exes
 * disposes them after use. Exes merges the executables found in the install folder and its
 * FiveM.app subfolder with the paths of the running game processes, skipping duplicates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;

internal static class FiveM
{
    public static string Root
    {
        get
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "FiveM");
        }
    }

    public static bool IsGame(string name)
    {
        return name.StartsWith("FiveM", StringComparison.OrdinalIgnoreCase)
            && name.IndexOf("GTAProcess", StringComparison.OrdinalIgnoreCase) >= 0;
    }

    public static List<Process> GameProcs()
    {
        var list = new List<Process>();
        foreach (Process p in Process.GetProcesses())
        {
            bool game = false;
            // Reading the name of a process that has already exited can throw; such a process is
            // treated as not the game.
            try { game = IsGame(p.ProcessName); } catch { }
            if (game) list.Add(p); else p.Dispose();
        }
        return list;
    }

    // Изпълнимите файлове от инсталацията плюс пътищата на работещите игрови процеси.
    public static List<string> Exes()
    {
        var list = new List<string>();
        try
        {
            foreach (string d in new[] { Root, Path.Combine(Root, "FiveM.app") })
                if (Directory.Exists(d))
                    foreach (string f in Directory.GetFiles(d, "FiveM*.exe"))
                        if (!list.Contains(f)) list.Add(f);
        }
        catch { }
        foreach (Process p in GameProcs())
        {
            // MainModule can throw for a process this one cannot inspect. That process adds
            // nothing to the list but is still disposed.
            try { string f = p.MainModule.FileName; if (!list.Contains(f)) list.Add(f); } catch { }
            p.Dispose();
        }
        return list;
    }

    public static long DirSize(string path)
    {
        long n = 0;
        try
        {
            // If listing the files throws, the result stays 0. A single unreadable file is skipped
            // and the rest still count.
            foreach (string f in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                try { n += new FileInfo(f).Length; } catch { }
        }
        catch { }
        return n;
    }
}
