using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

// Контролиран CPU load. Всеки поток работи в 20 ms прозорец: натоварен за
// зададения дял от него, после спи до края на прозореца.
// Priority=Lowest: игровите нишки го изпреварват.
internal class CpuEngine
{
    volatile int dutyPermille;          // 0-1000: дял от времето натоварен
    int count = 1;
    /// <summary>
    /// Workers compare their captured generation with this field, so one increment ends every
    /// worker from the earlier Start.
    /// </summary>
    volatile int generation;            // увеличава се при Start/Stop - старите нишки се самоубивaт
    List<Thread> threads = new List<Thread>();

    public int Duty { get { return dutyPermille; } set { dutyPermille = Math.Max(0, Math.Min(1000, value)); } }

    public void Start(int n)
    {
        // Bumping first means workers from a previous Start exit even though the list below
        // forgets them.
        generation++;
        count = Math.Max(1, n);
        int gen = generation;
        lock (threads)
        {
            threads.Clear();
            for (int i = 0; i < count; i++)
            {
                var t = new Thread(Worker);
                t.IsBackground = true;
                t.Priority = ThreadPriority.Lowest;
                t.Name = "load" + i;
                threads.Add(t);
                t.Start(new int[] { i, gen });
            }
        }
    }

    public void Stop() { generation++; }

    // дали всяка нишка е жива (watchdog)
    public bool AllAlive()
    {
        lock (threads) { foreach (var t in threads) if (!t.IsAlive) return false; }
        return true;
    }

    void Worker(object state)
    {
        var args = (int[])state;
        int idx = args[0], gen = args[1];
        // Read after the field is set in Start, so the phase offset uses this run's thread count.
        int n = this.count;                                 // фиксиран брой за тази поколение
        double sink = 1.1;
        try
        {
            long freq = Stopwatch.Frequency;
            long period = freq / 50;                        // 20 ms
            var sw = Stopwatch.StartNew();
            // Staggers starts across the 20 ms window: with 4 threads they begin at 0, 5, 10 and
            // 15 ms.
            Thread.Sleep((idx * 20) / Math.Max(1, n));      // размазване фаза между нишките
            while (gen == generation)
            {
                long windowStart = sw.ElapsedTicks;
                int duty = dutyPermille;
                // Example: duty 250 gives a quarter of the period busy, 5 ms of every 20 ms
                // window.
                long busyTicks = period * duty / 1000;
                if (busyTicks > 0)
                {
                    while (gen == generation && sw.ElapsedTicks - windowStart < busyTicks)
                        for (int i = 0; i < 300; i++) sink = Math.Sqrt(sink * 1.0000001) + 1e-7; // истинска работа
                }
                // At 990 and above the sleep is skipped, since a sub-millisecond rest could only
                // round down to nothing.
                if (duty >= 990)
                {
                    Thread.Yield();                         // 100%: коопериращо въртене, без sleep латентност
                    continue;
                }
                long restTicks = period - (sw.ElapsedTicks - windowStart);
                int sleepMs = (int)(restTicks * 1000 / freq);
                if (sleepMs > 0) Thread.Sleep(sleepMs); else Thread.Yield();
            }
        }
        catch (Exception ex) { Log.Write("cpu worker: " + ex.Message); }
        // Keeps the computed value alive so the arithmetic loop is not dropped as dead work.
        GC.KeepAlive(sink);
    }
}
