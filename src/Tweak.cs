/*
 * A named setting whose Apply and Revert callbacks are driven by Update, which the caller calls
 * repeatedly with the current game state. While the setting is wanted, every Update calls Apply
 * again, not only on a change. Revert runs only if Apply had run. Status holds the text to show.
 */
using System;

internal class Tweak
{
    public string Id;
    public string Name;
    public string Desc;
    public string Icon;
    public bool NeedsGame;
    public bool Enabled;
    public string Status = "Изключен";
    /// <summary>
    /// Both callbacks must be set before Update. A note or an exception still counts as applied.
    /// </summary>
    public Func<string> Apply;   // връща бележка за състоянието или null при успех
    public Action Revert;
    bool applied;

    public Tweak(string id, string name, string desc, string icon, bool needsGame)
    {
        Id = id; Name = name; Desc = desc; Icon = icon; NeedsGame = needsGame;
    }

    // Прилага или връща настройката според това дали е включена и дали играта върви.
    public void Update(bool gameRunning)
    {
        // A tweak that needs the game is wanted only while the game runs.
        bool want = Enabled && (!NeedsGame || gameRunning);
        if (want)
        {
            string note = null;
            try { note = Apply(); } catch (Exception ex) { note = "Грешка: " + ex.Message; Log.Write(Id + ": " + ex.Message); }
            // This is set even when Apply threw, so Revert will still be attempted later.
            applied = true;
            Status = note == null ? "Активен" : note;
        }
        else
        {
            if (applied)
            {
                try { Revert(); } catch (Exception ex) { Log.Write(Id + " revert: " + ex.Message); }
                applied = false;
            }
            Status = Enabled ? "Чака игра" : "Изключен";
        }
    }

    public void Shutdown()
    {
        // Revert errors here are swallowed without logging.
        if (applied) { try { Revert(); } catch { } applied = false; }
    }
}
