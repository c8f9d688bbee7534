/*
 * Settings live in an in-memory dictionary. Load fills it from a key=value text file under the
 * roaming application-data folder, and Save rewrites that file in full. The getters and setters
 * touch only the dictionary, so a change is lost unless Save runs later. Log appends timestamped
 * lines to a file in the same folder. Errors while loading, saving or logging are swallowed.
 */
using System;
using System.Collections.Generic;
using System.IO;

// Простo ключ=стойност файл.
internal static class Cfg
{
    public static string Dir = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FiveMBoost");
    static string file = Path.Combine(Dir, "FiveMBoost.cfg");
    static Dictionary<string, string> d = new Dictionary<string, string>();

    public static void Load()
    {
        try
        {
            if (!File.Exists(file)) return;
            foreach (string l in File.ReadAllLines(file))
            {
                int i = l.IndexOf('=');
                // Only the first '=' splits a line, so "a=b=c" stores key "a" with value "b=c".
                // Lines with no '=', or that start with it, are skipped. A key that appears again
                // overwrites the earlier value.
                if (i > 0) d[l.Substring(0, i).Trim()] = l.Substring(i + 1).Trim();
            }
        }
        catch { }
    }

    public static void Save()
    {
        try
        {
            Directory.CreateDirectory(Dir);
            var lines = new List<string>();
            foreach (var kv in d) lines.Add(kv.Key + "=" + kv.Value);
            File.WriteAllLines(file, lines.ToArray());
        }
        catch { }
    }

    public static int GetInt(string k, int def)
    {
        string v; int r;
        // A missing key and a value that does not parse both give def.
        if (d.TryGetValue(k, out v) && int.TryParse(v, out r)) return r;
        return def;
    }
    public static string GetStr(string k) { string v; return d.TryGetValue(k, out v) ? v : null; }
    public static void SetInt(string k, int v) { d[k] = v.ToString(); }
    /// <summary>
    /// Null removes the key, so Save leaves it out of the file.
    /// </summary>
    public static void SetStr(string k, string v) { if (v == null) d.Remove(k); else d[k] = v; }
    public static void Clear() { d.Clear(); }
}

internal static class Log
{
    public static void Write(string m)
    {
        try
        {
            Directory.CreateDirectory(Cfg.Dir);
            string p = Path.Combine(Cfg.Dir, "log.txt");
            // Once the log grows past 200000 bytes it is deleted and started again, not trimmed.
            if (File.Exists(p) && new FileInfo(p).Length > 200000) File.Delete(p);
            File.AppendAllText(p, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + m + "\r\n");
        }
        catch { }
    }
}
